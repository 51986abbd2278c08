using System.Linq;
using System.Net.NetworkInformation;
using System.ServiceModel;
using Calmedor.ComLib;
using Xunit;

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The external adapter: its changes, its MAC address and its ARP cache. Picking the adapter
    /// needs iphlpapi, so the tests select one of this machine's interfaces the way the hub does.
    /// </summary>
    public class NetworkTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts hosts;

        public NetworkTests(LoopbackHosts hosts)
        {
            this.hosts = hosts;
        }

        private static void Select(NetworkInterface adapter)
        {
            var adapters = Program.Context.Configuration.NetworkAdapters;
            adapters.SetSelectedAdapter(adapter == null ? adapters.NoNetworkAdapter() : new AdapterData.NetworkAdapter(adapter));
        }

        private static NetworkInterface Loopback()
        {
            return NetworkInterface.GetAllNetworkInterfaces().First(i => i.NetworkInterfaceType == NetworkInterfaceType.Loopback);
        }

        [Fact]
        public void Network_changes_go_to_the_client_or_wait_for_it()
        {
            var config = hosts.Manager.Open<IConfiguration>();
            config.SetServiceSettings(new ServiceSettings { AutoConnect = true });
            LoopbackHosts.Drop(config);

            // No client listens yet: the change waits for one to ask.
            Select(Loopback());
            var callbacks = new Callbacks();
            var connection = hosts.Manager.Open<IConnection>(callbacks);
            try
            {
                Assert.Equal(NetworkInterfaceType.Loopback, connection.GetLastNonHandledNetworkChange().NetworkInterfaceType);

                // Losing the network is no change to tell of; finding it again is.
                Select(null);
                Select(Loopback());
                Assert.Equal(NetworkInterfaceType.Loopback, callbacks.Next<NetworkChangeInfo>(i => true).NetworkInterfaceType);
                Assert.Null(connection.GetLastNonHandledNetworkChange());
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }

        [Fact]
        public void Mac_address_and_arp_flush_are_the_external_adapters()
        {
            var network = hosts.Manager.Open<INetwork>();
            try
            {
                var adapter = NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault(i => i.NetworkInterfaceType == NetworkInterfaceType.Ethernet && i.Supports(NetworkInterfaceComponent.IPv4)) ?? Loopback();
                Select(adapter);
                Assert.Equal(adapter.GetPhysicalAddress().ToString(), network.GetMacAddress());
                // The flush goes through iphlpapi, which is Windows-only.
                Assert.Contains("iphlpapi", Assert.Throws<FaultException<ExceptionDetail>>(() => network.FlushArpCache()).Detail.Message);
            }
            finally
            {
                LoopbackHosts.Drop(network);
            }
        }
    }
}
