/*
 * Builds the application's dependency-injection registry and keeps the time-zone value current
 * afterwards. BuildServiceRegistry opens the registry-backed data containers, creates the shared
 * valuables and publishes them by name in a value-provider catalog. It then composes the container
 * from the built-in modules followed by the caller's modules. The resulting registry is wrapped so
 * that the registry factory and data-container catalog, which are created outside the container,
 * are disposed with it. After building, a system time-change handler refreshes the time-zone
 * valuable held in a static field, which is the same instance the catalog exposes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Diagnostics;
using Foundation.Common.Events;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Vpn;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.Sdk.Features;
using Foundation.Vpn.BandwidthLimit;
using Microsoft.Win32;
using NLog;
using TimeZoneConverter;
using Vpn.Client.Rpc;
using Vpn.Client.Sdk.Diagnostics;
using Vpn.Client.Sdk.Management;
using Vpn.Common.Rpc;
using Vpn.Common.Sdk.Diagnostics;
using Vpn.Common.Sdk.Tracking;

namespace Vpn.Client.Sdk;

internal static class SdkBootstrapper
{
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    /// <summary>
    /// These static fields keep the valuables reachable after BuildServiceRegistry returns; only
    /// _timeZone is written again later, by HandleTimeChanged.
    /// </summary>
    private static Valuable<SubscriptionStatus> _subscriptionProvider;
    private static Valuable<string> _virtualLocation;
    private static Valuable<string> _timeZone;

    internal static IServiceRegistry BuildServiceRegistry([NotNull] IStaticProductInfo productInfo,
        Func<IValueProviderRegistrar, IEnumerable<ICompositionModule>> additionalModulesFunc)
    {
        Check.NotNull(productInfo, nameof(productInfo));

        Logger.Trace("Start building service registry");

        // crucial resources
        var registryDataContainerFactory = new RegistryDataContainerFactory();
        var dataContainerCatalog = new ClientDataContainerCatalog(registryDataContainerFactory, productInfo);

        // Subscription status and virtual location are backed by the user data container under the
        // keys shown, starting from Undefined and the default location code. The subscription
        // valuable compares values with DataContractComparer.
        _subscriptionProvider = dataContainerCatalog.UserDataContainer.CreateValuable("Subscription",
            SubscriptionStatus.Undefined, SubscriptionStatus.DataContractComparer);

        _virtualLocation = dataContainerCatalog.UserDataContainer.CreateValuable("VirtualLocation", VpnLocation.Default.Code);

        var subscriptionConfiguratorProvider = dataContainerCatalog.UserDataContainer.CreateValuable("SubscriptionConfiguration",
            SubscriptionConfiguration.Undefined);

        // The time zone is not stored in the data container; it is computed now and replaced on
        // each system time change.
        _timeZone = Valuable.Create(GetTimeZone());

        // external crucial resources
        var valueProviderCatalog = new ValueProviderCatalog();
        // The names registered here are the keys other modules look values up by; the same catalog
        // instance is registered in the container and passed to the additional-modules function.
        valueProviderCatalog.Register("IsTrafficDiverted", Valuable.Create(Bool.False));
        valueProviderCatalog.Register("SubscriptionStatus", _subscriptionProvider);
        valueProviderCatalog.Register("SubscriptionConfiguration", subscriptionConfiguratorProvider);
        valueProviderCatalog.Register("VirtualLocation", _virtualLocation);
        valueProviderCatalog.Register("TimeZone", _timeZone);
        // The topic Foundation.Tracking posts the product's events to.
        valueProviderCatalog.Register("GprTopic", Valuable.Create(productInfo.PrimaryCanonicalName.ToLowerInvariant()));

        var compositionContainerBuilder = Compositor.Create("root")
            .AddModule(ServiceModule.Create(x => x.RegisterInstance<IValueProviderCatalog>(valueProviderCatalog)))
            .AddModule(ServiceModule.Create(x => x.RegisterSingleton<IEventBus, EventBus>()))
            .AddModule(ServiceModule.Create(x => x.RegisterSingleton<IComputerSystem, ComputerSystem>()))
            .AddModule(ServiceModule.Create(x => x.RegisterInstance(new[] { typeof(IDataContainer), typeof(IDataContainerReader) }, dataContainerCatalog.UserDataContainer)))
            .AddModule(ServiceModule.Create(x => x.RegisterInstance<IRegistryDataContainerFactory>(registryDataContainerFactory)))
            .AddModule(ServiceModule.Create(x => x.RegisterInstance(productInfo)))
            .AddModule(ServiceModule.Create(x => x.RegisterInstance<IDataContainerCatalog>(dataContainerCatalog)))
            .AddModule(new DiagnosticsModule())
            .AddModule(ServiceModule.Create(x => x.RegisterSingletonDecorator<IExceptionPreviewer, DuceChannelSyncFlushExceptionPreviewer>()))
            .AddModule(new FeaturesModule())
            .AddModule(new Foundation.Premium.PremiumModule())
            .AddModule(new Foundation.ServiceDiscovery.ServiceDiscoveryModule())
            .AddModule(new Foundation.Update.UpdateModule())
            .AddModule(new Foundation.Backend.BackendModule())
            .AddModule(new Foundation.Networking.NetworkingModule())
            .AddModule(new Foundation.Analytics.AnalyticsModule())
            .AddModule(new Foundation.Tracking.TrackingModule())
            .AddModule(new AppTrackingModule())

            .AddModule(ServiceModule.Create(x => x.RegisterSingleton<IServiceRegistryFinalizer, ServiceRegistryFinalizer>()))
            .AddModule(new RpcCommonModule())                        // Vpn.Common.Rpc.RpcCommonModule
            .AddModule(new ServiceManagementModule())                // Vpn.Client.Rpc.ServiceManagementModule
            .AddModule(ServiceModule.Create(x =>
            {
                x.RegisterSingleton<IServiceLauncher, ServiceLauncher>();
                x.AppendToSingletonCollection<IModuleScopeService>(typeof(ServiceLauncherService));
            }))
            .AddModule(ServiceModule.Create(x =>
            {
                x.RegisterSingleton(new[] { typeof(IBandwidthEvents), typeof(IBandwidth24HoursService) }, typeof(BandwidthLimitServiceRelay));
            }))
            .AddModule(ServiceModule.Create(x =>
            {
                x.AppendToSingletonCollection<IModuleScopeService>(typeof(TrafficDivertedValuableUpdateService));
            }))
            ;

        // Caller-supplied modules are added after all built-in modules and receive the
        // value-provider catalog, so they can register further named values before Build is
        // called.
        foreach (var module in additionalModulesFunc.Invoke(valueProviderCatalog))
        {
            compositionContainerBuilder.AddModule(module);
        }

        var serviceRegistry = new ServiceRegistryWrapper(compositionContainerBuilder.Build());
        // Disposal follows the order of these calls: the factory is disposed before the catalog,
        // and both come after the inner registry.
        serviceRegistry.AddDisposable(registryDataContainerFactory);
        serviceRegistry.AddDisposable(dataContainerCatalog);

        Logger.Trace("Service registry has been built");

        // The handler is attached only after _timeZone has been assigned, so HandleTimeChanged
        // always finds it set.
        SystemEvents.TimeChanged += HandleTimeChanged;

        return serviceRegistry;
    }

    private static void HandleTimeChanged(object sender, EventArgs e)
    {
        Logger.Trace(CultureInfo.InvariantCulture, "{0}: The system time has been changed.", nameof(HandleTimeChanged));

        // Clearing the cached data makes TimeZoneInfo.Local and the current culture re-read system
        // settings, so GetTimeZone sees the new zone. Assigning Value then updates the same
        // valuable registered under "TimeZone".
        TimeZoneInfo.ClearCachedData();
        CultureInfo.CurrentCulture.ClearCachedData();

        _timeZone.Value = GetTimeZone();
    }

    private static string GetTimeZone()
    {
        var localZone = TimeZoneInfo.Local;
        // Windows zone IDs are mapped to IANA names; for example, "Pacific Standard Time" becomes
        // "America/Los_Angeles". When no mapping exists, a warning is logged and an empty string
        // is returned instead of throwing.
        if (TZConvert.TryWindowsToIana(localZone.Id, out var ianaZoneName))
        {
            return ianaZoneName;
        }
        else
        {
            Logger.Warn(CultureInfo.InvariantCulture, "{0}: Unable to convert timezone id: {1} to IANA format.",
                nameof(GetTimeZone), localZone.Id);
            return string.Empty;
        }
    }

    /// <summary>
    /// Forwards all lookups to the composed registry and keeps a list of extra objects to dispose
    /// after it.
    /// </summary>
    private sealed class ServiceRegistryWrapper : IServiceRegistry 
    {
        private readonly IServiceRegistry _serviceRegistry;
        private readonly List<object> _disposables;

        public ServiceRegistryWrapper(IServiceRegistry serviceRegistry)
        {
            _serviceRegistry = serviceRegistry;
            _disposables = new List<object>();
        }

        public IEnumerable<object> GetAllInstances(Type serviceType)
        {
            return _serviceRegistry.GetAllInstances(serviceType);
        }

        public object GetInstance(Type serviceType)
        {
            return _serviceRegistry.GetInstance(serviceType);
        }

        public bool IsRegistered(Type serviceType)
        {
            return _serviceRegistry.IsRegistered(serviceType);
        }

        public void Dispose()
        {
            // The inner registry is disposed first, then each added object in insertion order;
            // DisposeAsync follows the same order, awaiting each step.
            _serviceRegistry.TryDispose();

            foreach (var disposable in _disposables)
            {
                disposable.TryDispose();
            }
        }

        public async ValueTask DisposeAsync()
        {
            await _serviceRegistry.TryAsyncDispose().ConfigureAwait(false);

            foreach (var disposable in _disposables)
            {
                await disposable.TryAsyncDispose().ConfigureAwait(false);
            }
        }
        
        public void AddDisposable(object disposable)
        {
            _disposables.Add(disposable);
        }
    }
}
