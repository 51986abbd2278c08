/*
 * Builds the API client's connection settings: the endpoint to call, the stored authorization
 * token and the metadata sent with requests. The constructor only gathers providers and opens the
 * data container; Initialize builds every object that Endpoint, AuthorizationToken and
 * CreateMetadata return, so it must run before them. Endpoint coalesces a Quirks override with a
 * switch between the fixed direct endpoint and a shuffled cycling list of bypass endpoints, and
 * changes to the use-direct setting move that switch through OnUsageUpdated. Discovered endpoints
 * replace the bypass set with a compare-and-swap, then go to the discovery cache and are
 * reshuffled into the cycling provider.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Composition;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using Foundation.Annotations;
using Foundation.Backend;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Debugging;
using Foundation.Common.Diagnostics;
using Foundation.Common.Security;
using Foundation.Composition;
using Foundation.Extensions;
using Foundation.ServiceDiscovery;
using Foundation.Sdk;
using Foundation.UnifiedApi;
using NLog;

namespace Foundation.Backend.Elite {
	/// <summary>
	/// Shared makes the composition container hand out one instance, so all consumers see the same
	/// endpoint state and token.
	/// </summary>
	[Export(typeof (IServiceControls))]
	[Shared]
	[DependsOn(ServiceNames.Product)]
	[DependsOn(ServiceNames.Computer)]
	[DependsOn(ServiceNames.ValueProvider)]
	[DependsOn(typeof (ModuleSetup))]
	internal sealed class ApiClientConfiguration : IServiceControls, IApiClientConfiguration, IApiClientConfigurationInternal, IDisposable {
		//---------------------------------------------------------------------
		//	class-private properties
		//---------------------------------------------------------------------
		internal static readonly string TokenKeySecure;
		/// <summary>
		/// Static, so every instance shares one provider for the first direct endpoint from the
		/// default discovery data.
		/// </summary>
		internal static readonly IValueProvider<Uri> DirectEndpointProvider;
		//---------------------------------------------------------------------
		private static readonly ILogger Logger;
		//---------------------------------------------------------------------
		private readonly IProductInstance Product;
		private readonly IComputerSystem ComputerSystem_;
		private readonly IServiceDiscoveryCache _serviceDiscoveryCache;
		private readonly IValueChangedProvider<Bool> _useDirectEndpointProvider;
		private readonly IValueProvider<string> _languageCodeProvider;
		private readonly IValueProvider<string> _deviceIdProvider;
		private readonly IValueProvider<string> _timeZoneProvider;
		//---------------------------------------------------------------------
		private readonly IDataContainer _dataContainer;
		//---------------------------------------------------------------------
		private volatile ImmutableSortedSet<Uri> _bypassEndpoints;
		/// <summary>
		/// Cycles through a shuffled copy of the bypass set; OnEndpointsDiscovered reassigns its
		/// list in place, so the switch keeps pointing at it.
		/// </summary>
		private CyclingValueProvider<Uri> _bypassEndpointProvider;
		/// <summary>
		/// Its Source is either DirectEndpointProvider or the bypass provider, depending on the
		/// use-direct setting.
		/// </summary>
		private ValueProviderSwitch<Uri> _directEndpointProvider;
		private IValueProvider<Uri> _overrideEndpointProvider;
		private IValueProvider<Uri> _endpointProvider;
		/// <summary>
		/// Token kept as a secure value in the opened data container, keyed by TokenKeySecure.
		/// </summary>
		private Valuable<string> _hashedTokenAccess;
		private ClientMetadata _metadataStructure;

		// Constructors
		//---------------------------------------------------------------------
		[MethodImpl(MethodImplOptions.NoInlining)]
		static ApiClientConfiguration() {
			// Computed once per type load and used only as the key for the secure token valuable.
			TokenKeySecure = ObjectProtector.DeriveSecureString(Symbols.TokenKeySecureSeed, 16);
			// First() throws on an empty list, which here would fail type initialization.
			DirectEndpointProvider = ValueProvider.Create(Foundation.ServiceDiscovery.Gpr.UApi.Default.Endpoints.Direct.First());
			Logger = LogManager.GetCurrentClassLogger();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public ApiClientConfiguration(IProductInstance product, IComputerSystem computerSystem, IValueProviderCatalog valueProviderCatalog, IDataContainer dataContainer, IServiceDiscoveryCache serviceDiscoveryCache) {
			// Each of these fails construction early; the discovery cache is stored without a
			// check.
			Check.NotNull(product, nameof(product));
			Check.NotNull(computerSystem, nameof(computerSystem));
			Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
			Check.NotNull(dataContainer, nameof(dataContainer));

			Product = product;
			ComputerSystem_ = computerSystem;
			_serviceDiscoveryCache = serviceDiscoveryCache;
			//-----------------------------------------------------------------
			_useDirectEndpointProvider = valueProviderCatalog.Get<Bool>(Symbols.UseDirectEndpointPropertyName).WithChangeNotification();
			// The fallback is the culture's two-letter code at construction time, for example "en"
			// for English cultures.
			_languageCodeProvider = valueProviderCatalog.Get(Symbols.TwoLetterCurrentCultureProviderName, CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
			_deviceIdProvider = valueProviderCatalog.Get(Symbols.DeviceDesignationProviderName, string.Empty);
			_timeZoneProvider = valueProviderCatalog.Get(Symbols.TimeZoneProviderName, string.Empty);
			//-----------------------------------------------------------------
			_dataContainer = dataContainer.Open(Symbols.DataContainerName);
		}

		// Primary members
		//---------------------------------------------------------------------
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Initialize() {
			// The cache is used only when it holds a non-null, non-empty collection; otherwise the
			// defaults apply. Both paths sort by ordinal absolute URI, so the same URIs always
			// give the same order.
			if(_serviceDiscoveryCache.TryGetObject(Symbols.CachedEndpointsKey, out ICollection<Uri> cachedBypassEndpoints) && (cachedBypassEndpoints != null) && (cachedBypassEndpoints.Count > 0))
				_bypassEndpoints = cachedBypassEndpoints.ToImmutableSortedSet(Comparer.AbsoluteUriOrdinal);
			else
				_bypassEndpoints = ApiClient.DefaultBypassEndpoints.ToImmutableSortedSet(Comparer.AbsoluteUriOrdinal);
			//-----------------------------------------------------------------
			_bypassEndpointProvider = new CyclingValueProvider<Uri>(_bypassEndpoints.ToReadOnlyList().Shuffle());
			// Starts on the endpoints chosen by the current use-direct setting; later changes
			// switch the source.
			_directEndpointProvider = new ValueProviderSwitch<Uri>(_useDirectEndpointProvider.Value ? DirectEndpointProvider : _bypassEndpointProvider);
			//-----------------------------------------------------------------
			_overrideEndpointProvider = Quirks.Instance.Get<Uri>(Symbols.QuirkApiClientSvcProxyApiUri);
			// The override comes first in the coalesce, ahead of the direct/bypass switch.
			_endpointProvider = ValueProvider.Coalesce(_overrideEndpointProvider, _directEndpointProvider ?? (IValueProvider<Uri>) ValueProvider.Create(ApiClient.DefaultDirectEndpoints[0]));
			//-----------------------------------------------------------------
			_hashedTokenAccess = _dataContainer.CreateSecureValuable<string>(TokenKeySecure, Symbols.TokenKeySecureName);
			//-----------------------------------------------------------------
			_metadataStructure = new ClientMetadata(ComputerSystem_) {
				DeviceHash = Product.DeviceHash,
				AuthorizationToken = _hashedTokenAccess,
				LanguageCodeIso2 = _languageCodeProvider,
				PackageName = Product.PackageId,
				PackageVersion = Product.Version,
				Tag = Product.Channel,
				DeviceId = _deviceIdProvider,
				TimeZone = _timeZoneProvider
			};
			//-----------------------------------------------------------------
			this._useDirectEndpointProvider.ValueChanged += this.OnUsageUpdated;
		}

		/// <summary>
		/// Unsubscribing first stops a late setting change from touching the switch after it is
		/// disposed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose() {
			this._useDirectEndpointProvider.ValueChanged -= this.OnUsageUpdated;
			_directEndpointProvider?.Dispose();
			_bypassEndpointProvider?.Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnUsageUpdated(object sender, ValueEventArgs<Bool> args) {
			// Only the switch's source changes, so holders of Endpoint keep the same provider
			// object and see the new source.
			_directEndpointProvider.Source = args.Value ? DirectEndpointProvider : _bypassEndpointProvider;
		}

		// Interface `IApiClientConfiguration`
		//---------------------------------------------------------------------
		public IValueProvider<string> AuthorizationToken {
			// Exposes the secure token as read-only, so callers cannot write it through this
			// property.
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this._hashedTokenAccess.AsReadOnly();
		}
		public IValueProvider<Uri> Endpoint {
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => this._endpointProvider;
		}
		/// <summary>
		/// Returns the single instance built in Initialize on every call, not a new object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public ClientMetadata CreateMetadata() => this._metadataStructure;


		// Interface `IApiClientConfigurationInternal`
		//---------------------------------------------------------------------
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryAssignEndpoints<EndpointCollectionType>(EndpointCollectionType endpointColl, out ImmutableSortedSet<Uri> result) where EndpointCollectionType: class, ICollection<Uri> {
			// Sorted with the same comparer as Initialize, so the candidate has the set's
			// canonical order.
			Check.NotNull(endpointColl, nameof(endpointColl));
			//-----------------------------------------------------------------
			ImmutableSortedSet<Uri> candidate = endpointColl.ToImmutableSortedSet(Comparer.AbsoluteUriOrdinal);
			//-----------------------------------------------------------------
			result = Interlocked.CompareExchange(ref _bypassEndpoints, null, null);
			// The loop starts from a snapshot of the current set and ends once that set matches
			// the input element by element, which returns false because nothing changed.
			while(!result.SequenceEqual(endpointColl)) {
				// The swap succeeds only if no other thread replaced the set since the snapshot.
				ImmutableSortedSet<Uri> candidate2 = Interlocked.CompareExchange(ref _bypassEndpoints, candidate, result);
				if(candidate2 == result) {
					result = candidate;
					return true;
				}
				// On failure the set another thread stored becomes the new snapshot, and the loop
				// compares again.
				result = candidate2;
				Logger.Warn("Failed to swap endpoints - contention detected");
			}
			// Reached when the current set already equals the input, so the caller skips the cache
			// and cycler updates.
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		void IApiClientConfigurationInternal.OnEndpointsDiscovered(ICollection<Uri> endpoints) {
			// Only a real change is written to the cache and pushed to the cycler, so repeated
			// identical discoveries cause no reshuffle.
			if(this.TryAssignEndpoints(endpoints, out var newEndpoints)) {
				_serviceDiscoveryCache.UpdateObject<ICollection<Uri>>(Symbols.CachedEndpointsKey, newEndpoints);
				//-------------------------------------------------------------
				_bypassEndpointProvider.Assign(newEndpoints.ToReadOnlyList().Shuffle());
			}
		}
	}
}
