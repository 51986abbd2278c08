/*
 * Wires service discovery into the composition container. It registers the discovery source chain,
 * the scheduler, and one singleton discoverer for each settings type listed. It also registers the
 * change notification that those discoverers subscribe to. Because every registration here is a
 * singleton, all the discoverers share one source and one notification instance.
 */
using Foundation.Annotations;
using Foundation.Common.Debugging;
using Foundation.Composition;
using Foundation.ServiceDiscovery.Bandwidth;
using Foundation.ServiceDiscovery.Experiments;
using Foundation.ServiceDiscovery.Features;
using Foundation.ServiceDiscovery.GoogleAnalytics;
using Foundation.ServiceDiscovery.Gpr;
using Foundation.ServiceDiscovery.IfConfig;
using Foundation.ServiceDiscovery.Internal.Providers;
using Foundation.ServiceDiscovery.Internal.Providers.Cache;
using Foundation.ServiceDiscovery.Internal.Providers.Web;
using Foundation.ServiceDiscovery.LatencyChecker;
using Foundation.ServiceDiscovery.NativeCrashReport;
using Foundation.ServiceDiscovery.PropertyOverrides;
using Foundation.ServiceDiscovery.Promotions;
using Foundation.ServiceDiscovery.ServerLoad;
using Foundation.ServiceDiscovery.Tracking;
using Foundation.ServiceDiscovery.Update;
using Foundation.ServiceDiscovery.VirtualLocations;
using Foundation.ServiceDiscovery.VpnProtocols;
using JetBrains.Annotations;
using CompositionRegistrarExtensions = Foundation.Composition.CompositionRegistrarExtensions;

namespace Foundation.ServiceDiscovery
{
	[PublicAPI]
    public sealed class ServiceDiscoveryModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, "registrar");

            registrar.RegisterSingleton<IServiceDiscoveryCache, ServiceDiscoveryCache>();
            registrar.RegisterSingleton<IServiceDiscoveryReportFactory, ServiceDiscoveryReportFactory>();
            // WebApiDiscoverySource is the base implementation; the decorator registrations that
            // follow wrap it, so resolving IServiceDiscoverySource yields the wrapped chain, not
            // the web source directly.
            registrar.RegisterSingleton<IServiceDiscoverySource, WebApiDiscoverySource>();
            // Wraps the source in CachingDiscoverySource, so discoverers query through the cache.
            registrar.RegisterSingletonDecorator<IServiceDiscoverySource, CachingDiscoverySource>();

            // The quirk decorator is added only when the Quirks switch is on at registration time;
            // toggling it later does not change the chain already registered.
            if (Quirks.Instance.IsEnabled)
            {
                registrar.RegisterSingletonDecorator<IServiceDiscoverySource, QuirkDiscoverySource>();
            }

            registrar.RegisterSingleton<IDiscoveryScheduler, DiscoveryScheduler>();
            // Each line below maps IServiceConfigurationDiscoverer of one settings type to the
            // discoverer that knows its section key and default; consumers resolve by settings
            // type.
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<BandwidthSettings>, BandwidthSettingsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<ExperimentsData>, ExperimentsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<ExperimentsToggles>, ExperimentTogglesDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<GoogleAnalyticsSettings>, GoogleAnalyticsSettingsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<GprEndpoints>, GprEndpointsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<GprDomains>, GprDomainsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<UApi>, UapiDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<InterfaceConfig>, InterfaceConfigDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<LatencyCheckerSettings>, LatencyCheckerSettingsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<NativeCrashReportSettings>, NativeCrashReportSettingsDiscoverer>();
			registrar.RegisterSingleton<IServiceConfigurationDiscoverer<ServerLoadSettings>, ServerLoadSettingsDiscoverer>();
            // VirtualLocationsDiscoverer builds its default from embedded resource locations
            // instead of a static instance.
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<VirtualLocationsSettings>, VirtualLocationsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<TrackingSettings>, TrackingSettingsDiscoverer>();
            // UpdateAppConfiguration and UpdateInfo come from the separate "update" and
            // "update_info" sections, so each has its own discoverer.
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<UpdateAppConfiguration>, UpdateAppConfigurationDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<UpdateInfo>, UpdateInfoDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<VpnProtocolsConfiguration>, VpnProtocolsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<PromotionsConfig>, PromotionsDiscoverer>();
            registrar.RegisterSingleton<IServiceConfigurationDiscoverer<ClientOverrides>, ClientOverridesDiscoverer>();
            // A single notification instance is injected into every discoverer, so one
            // SectionsArrivedEvent reaches all of them and each picks out its own key.
            registrar.RegisterSingleton<IServiceConfigurationNotification, ServiceConfigurationNotification>();
            // Appended to a collection instead of registered alone, so it sits alongside other
            // IFeatureConditionResolver implementations.
            registrar.AppendToSingletonCollection<Foundation.Sdk.Features.Toggling.IFeatureConditionResolver, ExperimentsFeatureConditionResolver>();
        }
    }
}
