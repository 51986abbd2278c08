/*
 * Defines an abstract Prism module that builds the product's SDK service registry and exposes
 * chosen services from it to the Prism container. RegisterTypes passes the product's static info
 * and the subclass's additional-module callback to SdkBootstrapper, which returns the registry. It
 * then resolves each listed service from that registry and registers the object itself in Prism as
 * a singleton instance, and registers the registry too. OnInitialized does nothing, so all the
 * work happens during type registration.
 */
using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Backend;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Events;
using Foundation.Composition;
using Foundation.Networking;
using Foundation.Networking.Web;
using Foundation.Sdk;
using Foundation.ServiceDiscovery;
using Foundation.ServiceDiscovery.GoogleAnalytics;
using Foundation.ServiceDiscovery.PropertyOverrides;
using Foundation.ServiceDiscovery.Update;
using Foundation.ServiceDiscovery.VirtualLocations;
using Foundation.Tracking;
using Foundation.Tracking.Distribution.Events;
using JetBrains.Annotations;
using Prism.Ioc;
using Prism.Modularity;
using Foundation.Analytics.GA;
using Foundation.Analytics.GA.Parameters;
using Foundation.Vpn.BandwidthLimit;
using Vpn.Client.Rpc;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// A product module derives from this type and supplies Product and GetAdditionalSdkModules.
    /// </summary>
    [PublicAPI]
    public abstract class SdkModule : IModule
    {
        /// <summary>
        /// Gets product side static information and defaults such as its ID, name, version, and URLs
        /// for checkin service and project description.
        /// </summary>
        [NotNull]
        protected abstract IStaticProductInfo Product { get; }

        /// <summary>
        /// Passed to the bootstrapper as a method group, so the bootstrapper decides when to call
        /// it and which registrar to pass in.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        protected abstract IEnumerable<ICompositionModule> GetAdditionalSdkModules([NotNull] IValueProviderRegistrar valueProviderRegistrar);

        /// <inheritdoc />
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // The registry is built from scratch each time RegisterTypes runs.
            var serviceRegistry = SdkBootstrapper.BuildServiceRegistry(Product, GetAdditionalSdkModules);

            // Each service is resolved from the registry now, and Prism then serves that same
            // object to every consumer. A service left out of this list can only be reached
            // through the registry.
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IApiClient>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IDataContainer>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<INetworkEvents>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IEventTracker>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IMetaEventTracker>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IProductInstance>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IDataContainerCatalog>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceConfigurationDiscoverer<VirtualLocationsSettings>>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceConfigurationDiscoverer<UpdateAppConfiguration>>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IRegistryDataContainerFactory>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<GlobalPropertiesEventBuilder>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IValueProviderCatalog>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceRegistryFinalizer>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IBandwidthEvents>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IBandwidth24HoursService>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceRegistryFinalizer>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<Foundation.Rpc.Client.IServiceCommunication>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceManagement>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IGoogleAnalyticsParameters>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IPropertyTrackerFactory>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IAnalyticsHitFactory>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceConfigurationDiscoverer<GoogleAnalyticsSettings>>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IEventBus>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IIPInformationService>());
            containerRegistry.RegisterInstance(serviceRegistry.GetInstance<IServiceConfigurationDiscoverer<ClientOverrides>>());
            // Registering the registry itself lets code resolved from Prism reach registry
            // services that are not listed above.
            containerRegistry.RegisterInstance(serviceRegistry);
        }

        /// <inheritdoc />
        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
