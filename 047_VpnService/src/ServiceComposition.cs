using Foundation.Backend;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Common.Diagnostics;
using Foundation.Common.Events;
using Foundation.Common.Rpc.Subscription;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Firewall;
using Foundation.Firewall.NetFilter;
using Foundation.Networking;
using Foundation.Networking.Vpn;
using Foundation.Premium;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.Sdk.Features;
using Foundation.ServiceDiscovery;
using Foundation.Tracking;
using Foundation.Vpn;
using Foundation.Vpn.Firewall;
using Foundation.Vpn.Hydra;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Ipsec;
using Foundation.Vpn.Networking;
using Vpn.Common.Rpc;
using Vpn.Common.Sdk.Tracking;

namespace Vpn.Service
{
    /// <summary>
    /// Composes the service: the product and shared values, features, service discovery with what it
    /// takes (premium status, tracking), the backend, networking, the firewall (NetFilter's rule
    /// consumers before FirewallModule) with the VPN firewall modules, the protocols, the RPC
    /// endpoint, and the service's own session, bandwidth, channel end and host.
    /// </summary>
    internal static class ServiceComposition
    {
        public static IServiceRegistry Build(ServiceProduct product, params ICompositionModule[] modules)
        {
            var values = new ValueProviderCatalog();
            values.Register(SdkValueProvider.IsTrafficDiverted, Valuable.Create(Bool.False));
            // The client signs in; the service knows no subscription, so the user counts as not premium.
            values.Register(SdkValueProvider.SubscriptionStatus, Valuable.Create<SubscriptionStatus>(null));
            values.Register(SdkValueProvider.GprTopic, Valuable.Create(product.PrimaryCanonicalName.ToLowerInvariant()));
            // The backend is reached through its bypass endpoints, as the client's product module sets it.
            values.Register("UseDirectEndpointPropertyName", Valuable.Create(Bool.False));

            var compositor = Compositor.Create("service")
                .AddModule(ServiceModule.Create(x =>
                {
                    x.RegisterInstance<IValueProviderCatalog>(values);
                    x.RegisterInstance(new[] { typeof(IProductInstance), typeof(IStaticProductInfo), typeof(IPathCatalog) }, product);
                    x.RegisterSingleton<IEventBus, EventBus>();
                    x.RegisterSingleton<IRegistryDataContainerFactory, RegistryDataContainerFactory>();
                    x.RegisterSingleton<IComputerSystem, ComputerSystem>();
                    // The machine's container of the product, the one the client reads as its system container.
                    x.RegisterSingleton(typeof(IDataContainer),
                        r => r.GetInstance<IRegistryDataContainerFactory>().Open($"HKLM32:Software\\{product.PrimaryCanonicalName}"));
                }))
                .AddModule(new FeaturesModule())
                .AddModule(new PremiumModule())
                .AddModule(new ServiceDiscoveryModule())
                .AddModule(new BackendModule())
                .AddModule(new TrackingModule())
                .AddModule(new AppTrackingModule())
                .AddModule(new NetworkingModule())
                .AddModule(new NetFilterSdkModule())
                .AddModule(new FirewallModule())
                .AddModule(new VpnFirewallModule(values))
                .AddModule(new HydraModule())
                .AddModule(new IpsecModule())
                .AddModule(new RpcCommonModule())
                .AddModule(ServiceModule.Create(x =>
                {
                    x.RegisterSingleton(new[] { typeof(VpnSession), typeof(IVpnSessionEvents), typeof(INetworkStateAwareness), typeof(INetworkAdapterInfoService) },
                        typeof(VpnSession));
                    x.RegisterSingleton<IAuthorizationStringBuilderFactory, AuthorizationStringBuilderFactory>();
                    x.RegisterSingleton<ServiceBandwidth>();
                    x.RegisterSingleton<ServiceManagement>();
                    x.AppendToSingletonCollection<IModuleScopeService, RpcHost>();
                }));

            foreach (var module in modules)
            {
                compositor.AddModule(module);
            }

            return compositor.Build();
        }
    }
}
