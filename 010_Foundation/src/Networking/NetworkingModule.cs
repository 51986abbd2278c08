using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Networking.Availability;
using Foundation.Networking.DomainName;
using Foundation.Networking.DomainName.Internal;
using Foundation.Networking.Internet;
using Foundation.Networking.Web;
using JetBrains.Annotations;

namespace Foundation.Networking
{
    /// <summary>
    /// Registers the networking services: discovery and its events, network-change decisions, the
    /// interface catalog, Wi-Fi safety, internet checking, the DNS helpers and the public address lookup.
    /// </summary>
    [PublicAPI]
    public sealed class NetworkingModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IInternetConnectionCheckingStrategy, NetworkAwarenessServiceInternetConnectionCheckingStrategy>();
            registrar.RegisterSingleton<INetworkDiscoveryManager, NetworkDiscoveryManager>();
            registrar.RegisterSingleton<INetworkEvents, NetworkEvents>();
            registrar.RegisterSingleton<INetworkInterfaceCatalog, NetworkInterfaceCatalog>();
            registrar.RegisterSingleton<INetworkSecurityService, NetworkSecurityService>();
            registrar.RegisterSingleton(
                new[] { typeof(INetworkChangePropertiesProvider), typeof(INetworkChangePropertiesProviderInternal) },
                typeof(NetworkChangePropertiesProvider));
            registrar.RegisterSingleton<INetworkChangeManager, NetworkChangeManager>();
            registrar.RegisterSingleton<IDnsPacketParser, DnsPacketParser>();
            registrar.RegisterSingleton<IDnsCacheService, DnsCacheService>();
            registrar.RegisterSingleton<IIPInformationService, IPInformationService>();
        }
    }
}
