using System.Collections.Generic;
using Foundation.Common.Data;
using Foundation.Composition;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.Update;
using Prism.Events;
using Prism.Ioc;
using Prism.Modularity;
using Velbelor.Client.Interface.Services;
using Vpn.Client.Sdk;
using Vpn.Client.Sdk.Management;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Tracking.Kochava;
using Vpn.Common.Sdk.Analytics;

namespace Velbelor.Client.Interface.Product
{
    /// <summary>
    /// The product module: the SDK composed for this product (its static info, instance, service name,
    /// paths, analytics id, update notice and the backend's direct-endpoint switch), and what the client services take
    /// from the product (the fallback plans, the paths, no install tracker).
    /// </summary>
    internal sealed class VelbelorModule : SdkModule, IModule
    {
        private readonly StaticProductInfo _product;
        private readonly PathCatalog _pathCatalog;
        private readonly AnalyticsInfo _analyticsInfo;
        private readonly UpdateNotificator _updateNotificator;

        public VelbelorModule(IEventAggregator eventAggregator)
        {
            _product = new StaticProductInfo();
            _pathCatalog = new PathCatalog(_product);
            _analyticsInfo = new AnalyticsInfo();
            _updateNotificator = new UpdateNotificator(eventAggregator);
        }

        protected override IStaticProductInfo Product => _product;

        protected override IEnumerable<ICompositionModule> GetAdditionalSdkModules(IValueProviderRegistrar valueProviderRegistrar)
        {
            // The backend client's direct-endpoint switch (a hidden name in 024, given there as its member's name).
            valueProviderRegistrar.Register("UseDirectEndpointPropertyName", Valuable.Create(Bool.False));

            yield return ServiceModule.Create(x =>
            {
                x.RegisterSingleton<IProductInstance, ProductInstance>();
                x.RegisterSingleton<IServiceNameInfo, ServiceNameInfo>();
                x.RegisterInstance<IPathCatalog>(_pathCatalog);
                x.RegisterInstance<IAnalyticsInfo>(_analyticsInfo);
                x.RegisterInstance<IUpdateNotificator>(_updateNotificator);
            });
        }

        void IModule.RegisterTypes(IContainerRegistry containerRegistry)
        {
            RegisterTypes(containerRegistry);

            containerRegistry.RegisterInstance<IPathCatalog>(_pathCatalog);
            containerRegistry.RegisterSingleton<IDefaultProductsProvider, VelbelorDefaultProductsProvider>();
            containerRegistry.RegisterInstance(KochavaInfo.NoKochavaTracking());
        }
    }
}
