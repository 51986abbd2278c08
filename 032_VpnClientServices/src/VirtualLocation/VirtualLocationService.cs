/*
 * Maintains the sorted list of available VPN locations and the user's selected location. The list
 * comes from service discovery in three ways: the default configuration, parsed synchronously in
 * the constructor; one background query; and every ConfigurationChanged event. Each is parsed into
 * VpnLocation entries, sorted with optimal first, then US, then UK or GB, then by resolved country
 * name, and published only when it differs from the current list. The selection is persisted under
 * "VirtualLocation"; the constructor restores it only for premium users. Each user type change
 * resets it, and setting it writes the store and raises CurrentLocationChanged.
 */
namespace Vpn.Client.Services.VirtualLocation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Foundation.Annotations;
    using Foundation.Common;
    using Foundation.Common.Data;
    using Foundation.Common.Diagnostics;
    using Foundation.Common.Vpn;
    using Foundation.Extensions;
    using Foundation.ServiceDiscovery;
    using Foundation.ServiceDiscovery.VirtualLocations;
    using Subscription;
    using NLog;
    using static System.String;

    internal sealed class VirtualLocationService : IVirtualLocationService, IDisposable
    {
        /// <summary>
        /// Code that CompareVirtualLocations always places first in the list.
        /// </summary>
        private const string OptimalLocation = "OP";

        /// <summary>
        /// Suffix appended to a country code to form that country's optimal-city code, for example
        /// "DE" + "OPT" = "DEOPT".
        /// </summary>
        private const string OptimalCity = "OPT";

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Built from an instance method because the final ordering step needs CountryNameResolver.
        /// </summary>
        private readonly IComparer<VpnLocation> _orderByCountry;

        /// <summary>
        /// Persisted selection code; it holds VpnLocation.Default.Code when no location is
        /// selected.
        /// </summary>
        private readonly IValuable<string> _virtualLocation;

        private VpnLocation _currentLocation;

        private IReadOnlyCollection<VpnLocation> _availableLocations;

        public VirtualLocationService(IServiceConfigurationDiscoverer<VirtualLocationsSettings> serviceDiscoverer, ICountryNameResolver countryNameResolver, IUserService userService, IValueProviderCatalog valueProviderCatalog)
        {
            ServiceDiscoverer = Check.NotNull(serviceDiscoverer, nameof(serviceDiscoverer));
            CountryNameResolver = Check.NotNull(countryNameResolver, nameof(countryNameResolver));
            UserService = Check.NotNull(userService, nameof(userService));
            Check.NotNull(valueProviderCatalog, nameof(valueProviderCatalog));
            _orderByCountry = Comparer<VpnLocation>.Create(CompareVirtualLocations);
            // Populates AvailableLocations before the constructor returns, so the list is never
            // null afterwards; no handler can be attached yet, so this first list raises no
            // visible event.
            UpdateVirtualLocations(ServiceDiscoverer.DefaultConfiguration.Locations);
            ServiceDiscoverer.ConfigurationChanged += HandleServiceDiscovererConfigurationChanged;
            UserService.UserTypeChanged += HandleUserTypeChanged;
            // Must be assigned before CurrentLocation is set below, because the CurrentLocation
            // setter writes to this value.
            _virtualLocation = valueProviderCatalog.Get<string>("VirtualLocation")
                .GetValuableOrDefault(VpnLocation.Default.Code, "VirtualLocation");
            // A stored default code, or a user who is not premium, starts with no selection (null)
            // instead of a restored location.
            CurrentLocation = _virtualLocation.Value == VpnLocation.Default.Code || UserService.UserType != UserType.Premium
                ? null
                : new VpnLocation(_virtualLocation.Value);
            // Fire-and-forget on the thread pool: its exceptions are caught and reported inside.
            // If the result differs, AvailableLocations may be replaced and
            // AvailableLocationsChanged raised on a background thread after construction.
            Task.Run(InvalidateVirtualLocations);
        }

        public event ValueEventHandler<VpnLocation> CurrentLocationChanged;

        public event ValueEventHandler<IReadOnlyCollection<VpnLocation>> AvailableLocationsChanged;

        private IServiceConfigurationDiscoverer<VirtualLocationsSettings> ServiceDiscoverer { get; }

        private ICountryNameResolver CountryNameResolver { get; }

        private IUserService UserService { get; }

        public IReadOnlyCollection<VpnLocation> AvailableLocations
        {
            get
            {
                return _availableLocations;
            }

            private set
            {
                // Publishes only on a real change. The same reference, or two non-null lists with
                // equal elements in the same order, raise nothing, so rediscovering an identical
                // configuration is silent. null to null is caught by the reference check.
                if (ReferenceEquals(_availableLocations, value))
                {
                    return;
                }
                if (_availableLocations != null &&
                    value != null &&
                    _availableLocations.SequenceEqual(value))
                {
                    return;
                }
                _availableLocations = value;
                AvailableLocationsChanged.SafeEmit(this, value);
            }
        }

        public VpnLocation CurrentLocation
        {
            get
            {
                return _currentLocation;
            }

            set
            {
                // An unchanged value, as judged by VpnLocation's ==, skips both the store write
                // and the event.
                if (_currentLocation == value)
                {
                    return;
                }
                _currentLocation = value;
                // No selection (null) is stored as the default code, which the constructor reads
                // back as no selection.
                _virtualLocation.Value = value?.Code ?? VpnLocation.Default.Code;
                OnCurrentLocationChanged(value);
            }
        }

        /// <summary>
        /// For each raw location, children are parsed recursively and only their codes are kept.
        /// Null Children yields a location without children. A non-empty child list that lacks the
        /// optimal-city code gets the parent's own code prepended: "DE" with ["DEBER", "DEFRA"]
        /// becomes ["DE", "DEBER", "DEFRA"], while a list containing "DEOPT" is kept as is. An
        /// empty list stays empty.
        /// </summary>
        private static IEnumerable<VpnLocation> ParseVirtualLocations(IEnumerable<VirtualLocation> rawLocations)
        {
            VpnLocation CreateVpnLocation(VirtualLocation virtualLocation)
            {
                var childrenCodes = virtualLocation.Children?.Select(CreateVpnLocation).Select(location => location.Code)
                    .ToArray();

                var optimalCity = virtualLocation.Code + OptimalCity;

                if (childrenCodes == null)
                {
                    return new VpnLocation(virtualLocation.Code);
                }
                if (childrenCodes.Length != 0 && !childrenCodes.Contains(optimalCity))
                {
                    childrenCodes = new[] { virtualLocation.Code }.Concat(childrenCodes).ToArray();
                }
                return new VpnLocation(virtualLocation.Code, childrenCodes);
            }

            // Deferred; the Select runs only when UpdateVirtualLocations sorts and materializes
            // the result.
            return rawLocations.Select(CreateVpnLocation);
        }

        /// <summary>
        /// Every code comparison ignores case. Equal codes give 0, then "OP", then "US", then "UK"
        /// or "GB" go first; any other pair is ordered by resolved country name. For ["DE", "OP",
        /// "GB", "US", "FR"], the result starts OP, US, GB, and FR comes before DE if the resolver
        /// returns "France" and "Germany".
        /// </summary>
        private int CompareVirtualLocations(VpnLocation first, VpnLocation second)
        {
            const string usCode = "US";
            const string ukCode = "UK";
            const string gbCode = "GB";

            if (string.Equals(first.Code, second.Code, StringComparison.OrdinalIgnoreCase))
            {
                return 0;
            }
            if (string.Equals(first.Code, OptimalLocation, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            if (string.Equals(second.Code, OptimalLocation, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            if (string.Equals(first.Code, usCode, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            if (string.Equals(second.Code, usCode, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            if (string.Equals(first.Code, ukCode, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(first.Code, gbCode, StringComparison.OrdinalIgnoreCase))
            {
                return -1;
            }
            if (string.Equals(second.Code, ukCode, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(second.Code, gbCode, StringComparison.OrdinalIgnoreCase))
            {
                return 1;
            }
            // Compare is String.Compare through the static import, applied to the resolved names
            // rather than the codes.
            return Compare(CountryNameResolver.Resolve(first.Code), CountryNameResolver.Resolve(second.Code),
                StringComparison.OrdinalIgnoreCase);
        }

        private async Task InvalidateVirtualLocations()
        {
            try
            {
                var virtualLocationsSettings = await ServiceDiscoverer.QueryConfigurationAsync().ConfigureAwait(false);
                // On failure this line is skipped, so the list keeps the one parsed from the
                // default configuration or a later change event.
                UpdateVirtualLocations(virtualLocationsSettings.Locations);
            }
            catch (Exception exception)
            {
                Logger.Error("Failed to invalidate virtual locations list!");
                ExceptionPolicy.ReportException(exception);
            }
        }

        private void UpdateVirtualLocations(IEnumerable<VirtualLocation> locations)
        {
            var availableLocations =
                ParseVirtualLocations(locations).OrderBy(x => x, _orderByCountry).ToReadOnlyCollection();
            AvailableLocations = availableLocations;
        }

        private void HandleServiceDiscovererConfigurationChanged(
            object sender,
            ValueEventArgs<VirtualLocationsSettings> e)
        {
            UpdateVirtualLocations(e.Value.Locations);
        }

        private void OnCurrentLocationChanged(VpnLocation e)
        {
            CurrentLocationChanged?.Invoke(this, new ValueEventArgs<VpnLocation>(e));
        }

        private void HandleUserTypeChanged(object sender, ValueEventArgs<UserType> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture, "{0}({1} = {2})", nameof(HandleUserTypeChanged), nameof(e.Value),
                e.Value);

            // Free users get no selection; any other type gets VpnLocation.Default. In both cases
            // the store ends up holding VpnLocation.Default.Code, so the constructor reads it back
            // as no selection after a restart.
            CurrentLocation = e.Value == UserType.Free ? null : VpnLocation.Default;
        }

        public void Dispose()
        {
            // Detaches from discovery updates so later configuration changes no longer rebuild
            // this instance's list.
            ServiceDiscoverer.ConfigurationChanged -= HandleServiceDiscovererConfigurationChanged;
        }
    }
}
