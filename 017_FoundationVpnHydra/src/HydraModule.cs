using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Common.Networking;
using Foundation.ExtProc.Hydra;
using Foundation.Firewall.Modules;
using Foundation.Networking.Sockets;
using Foundation.Sdk.Features;
using Foundation.Vpn.Identity;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// Provides services for hydra VPN client driver.
    /// </summary>
    [UsedImplicitly]
    [PublicAPI]
    public sealed class HydraModule : ICompositionModule
    {
        /// <inheritdoc />
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // Registration order within each singleton collection may decide the order the
            // consumer sees.
            registrar.RegisterSingleton<IHydraConfigurationValidator, HydraConfigurationValidator>();
            registrar.RegisterSingleton<IHydraConfigurationFactory, HydraConfigurationFactory>();
            registrar.RegisterSingleton<ISupportedNetworkDevicesProvider, DefaultSupportedNetworkDevicesProvider>();
            registrar.AppendToSingletonCollection<IVpnProtocol, HydraProtocol>();
            // HydraFirewallModule is registered twice, as a firewall module and as
            // IHydraConsumeFirewallRules; the registrar keeps one singleton per implementation
            // type, so the firewall reads the instance that is fed with socket events.
            registrar.AppendToSingletonCollection<IFirewallModule, HydraFirewallModule>();
            registrar.RegisterSingleton<IHydraConsumeFirewallRules, HydraFirewallModule>();
            registrar.RegisterSingleton<HydraExecutablePathProvider>();
            registrar.RegisterSingleton<IHydraLauncher, DefaultHydraLauncher>();
            registrar.RegisterSingleton<IExtProcConfiguration, ExtProcConfiguration>();
            // HydraProtocol puts the engine's socket factory in place through this registrar.
            registrar.RegisterSingleton(new[] { typeof(ISocketFactoryRegistrar), typeof(ISocketFactory) }, typeof(SocketFactoryRegistrar));
        }
    }
}
