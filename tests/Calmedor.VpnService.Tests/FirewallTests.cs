using Calmedor.ComLib;
using nfapinet;
using Xunit;

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The firewall behind a blocked network, on the NetFilter stand-in. Its own hub, since the
    /// firewall is freed here.
    /// </summary>
    public class FirewallTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts hosts;

        public FirewallTests(LoopbackHosts hosts)
        {
            this.hosts = hosts;
        }

        [Fact]
        public void Enabling_the_network_sets_the_disconnected_rules_and_firewall_errors_reach_the_client()
        {
            var callbacks = new Callbacks();
            var connection = hosts.Manager.Open<IConnection>(callbacks);
            try
            {
                connection.EnableNetwork();
                // With no limit set, only the reserved rule is left: the network is open.
                Assert.Single(NFAPI.Rules);

                // A freed firewall takes no rules: the error goes to the client.
                Program.Context.FreeFirewall();
                connection.EnableNetwork();
                Assert.NotNull(callbacks.Next<string>(s => s == "OnLanneTecException"));
            }
            finally
            {
                LoopbackHosts.Drop(connection);
            }
        }
    }
}
