using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Calmedor.ComLib;
using Calmedor.VpnLib;
using Calmedor.VpnLib.Vpn;
using nfapinet;
using Xunit;

namespace Calmedor.VpnService.Tests
{
    /// <summary>
    /// The firewall on the settings GlobalConfig.json ships: the kill switch's block and the DNS
    /// filter, driven through the contracts.
    /// </summary>
    public class ShippedSettingsTests : IClassFixture<LoopbackHosts>
    {
        private readonly LoopbackHosts hosts;

        public ShippedSettingsTests(LoopbackHosts hosts)
        {
            this.hosts = hosts;
        }

        [Fact]
        public void A_drop_blocks_everything_through_a_settings_change_until_the_client_enables_the_network()
        {
            var connection = hosts.Manager.Open<IConnection>(new Callbacks());
            var config = hosts.Manager.Open<IConfiguration>();
            try
            {
                // A connected tunnel drops only on Windows: the connection's restore is run as a drop does.
                var drop = Enum.Parse(typeof(Connection).GetNestedType("NetworkRestoreParams", BindingFlags.NonPublic), "Drop");
                typeof(Connection).GetMethod("HandleNetworkRestore", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Program.Context.Connection, new[] { drop });
                Assert.Equal(FilterAction.BlockEverything, Program.Context.LanneTec.GetState());
                Assert.Equal(6, NFAPI.Rules.Count);

                config.SetServiceSettings(new ServiceSettings { BindVpn = true });
                Assert.Equal(FilterAction.BlockEverything, Program.Context.LanneTec.GetState());
                Assert.Equal(6, NFAPI.Rules.Count);

                connection.EnableNetwork();
                Assert.Equal(FilterAction.BlockAll, Program.Context.LanneTec.GetState());
                Assert.Single(NFAPI.Rules);
            }
            finally
            {
                LoopbackHosts.Drop(config);
                LoopbackHosts.Drop(connection);
            }
        }

        [Fact]
        public void Dns_queries_are_dropped_while_connectivity_is_limited_to_the_vpn()
        {
            var config = hosts.Manager.Open<IConfiguration>();
            try
            {
                var settings = new ServiceSettings();
                settings.FirewallParams.LimitConnectivityToVpn = true;
                config.SetServiceSettings(settings);

                var answer = Query("host.test");
                Assert.Equal(NFAPI.PostKind.UdpReceive, answer.Kind);
                Assert.Empty(answer.Data);
            }
            finally
            {
                LoopbackHosts.Drop(config);
            }
        }

        /// <summary>
        /// An A query for host as the driver hands it to the firewall, and what the firewall posted.
        /// </summary>
        private static NFAPI.Post Query(string host)
        {
            var packet = new List<byte> { 0x12, 0x34, 0x01, 0x00, 0, 1, 0, 0, 0, 0, 0, 0 };
            foreach (string label in host.Split('.'))
            {
                packet.Add((byte)label.Length);
                packet.AddRange(Encoding.ASCII.GetBytes(label));
            }
            packet.AddRange(new byte[] { 0, 0, 1, 0, 1 });
            IntPtr buffer = Marshal.AllocHGlobal(packet.Count);
            try
            {
                Marshal.Copy(packet.ToArray(), 0, buffer, packet.Count);
                NFAPI.EventHandler.udpSend(7, IntPtr.Zero, buffer, packet.Count, IntPtr.Zero, 0);
                return NFAPI.Posts.Last();
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
