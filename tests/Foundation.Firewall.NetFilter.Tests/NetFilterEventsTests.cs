using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Foundation.Common.Networking;
using Foundation.Firewall.Events;
using Foundation.Firewall.Rules;
using nfapinet;
using Xunit;

// The driver stand-in calls the handlers that NetFilterSdkService handed it; the firewall's
// event mediator passes each event on to the subscribers of ITcpEvents, IUdpEvents and IIPEvents.
public class NetFilterEventsTests
{
    private static IntPtr Native(byte[] bytes)
    {
        var buffer = Marshal.AllocHGlobal(bytes.Length);
        Marshal.Copy(bytes, 0, buffer, bytes.Length);
        return buffer;
    }

    [Fact]
    public void A_tcp_connect_request_takes_the_redirect_and_flags_a_handler_sets()
    {
        using (var host = new NetFilterHost(driverLoaded: true))
        {
            var proxy = new IPEndPoint(IPAddress.Parse("10.8.0.1"), 8443);
            var seen = new List<string>();
            host.Get<ITcpEvents>().ConnectRequest += (sender, e) =>
            {
                seen.Add($"{e.Value.ProcessId} {e.Value.Direction} {e.Value.LocalEndPoint} {e.Value.RemoteEndPoint}");
                if (e.Value.ProcessId == 42)
                {
                    e.Value.RemoteEndPoint = proxy;
                    e.Value.FilteringFlags = FilteringFlags.Callout;
                }
            };
            var server = new IPEndPoint(IPAddress.Parse("93.184.216.34"), 443).ToBytes();
            var redirected = new NF_TCP_CONN_INFO { processId = 42, direction = 2, ip_family = 2, filteringFlag = 0,
                localAddress = new IPEndPoint(IPAddress.Parse("192.168.1.5"), 50000).ToBytes(), remoteAddress = server };
            var untouched = redirected;
            untouched.processId = 7;

            NFAPI.EventHandler.tcpConnectRequest(1, ref redirected);
            NFAPI.EventHandler.tcpConnectRequest(2, ref untouched);

            Assert.Equal("42 Outbound 192.168.1.5:50000 93.184.216.34:443", seen[0]);
            Assert.Equal(proxy, redirected.remoteAddress.CreateFromBytes());
            Assert.Equal((uint)FilteringFlags.Callout, redirected.filteringFlag);
            Assert.Same(server, untouched.remoteAddress);
            Assert.Equal(0u, untouched.filteringFlag);
        }
    }

    [Fact]
    public void Tcp_data_goes_back_to_the_driver_unless_a_handler_drops_it_even_when_a_handler_fails()
    {
        using (var host = new NetFilterHost(driverLoaded: true))
        {
            host.Get<ITcpEvents>().Receive += (sender, e) =>
            {
                var first = e.Value.Data.First();
                if (first == 0xEE) throw new InvalidOperationException("handler failed");
                if (first == 0xFF) e.Value.Action = PacketAction.Drop;
            };

            foreach (var data in new[] { new byte[] { 1, 2, 3 }, new byte[] { 0xFF, 0 }, new byte[] { 0xEE } })
            {
                NFAPI.EventHandler.tcpReceive(5, Native(data), data.Length);
            }

            Assert.All(NFAPI.Posts, x => Assert.Equal(NFAPI.PostKind.TcpReceive, x.Kind));
            Assert.Equal(new[] { new byte[] { 1, 2, 3 }, new byte[] { 0xEE } }, NFAPI.Posts.Select(x => x.Data));
        }
    }

    [Fact]
    public void A_udp_datagram_shows_its_remote_end_point_and_data_and_goes_back_with_its_address()
    {
        using (var host = new NetFilterHost(driverLoaded: true))
        {
            var seen = new List<string>();
            host.Get<IUdpEvents>().Receive += (sender, e) => seen.Add($"{e.Value.RemoteEndPoint} {string.Join(",", e.Value.Data.ToArray())}");
            var dns = new IPEndPoint(IPAddress.Parse("9.9.9.9"), 53).ToBytes();

            NFAPI.EventHandler.udpReceive(9, Native(dns), Native(new byte[] { 0x12, 0x34 }), 2, IntPtr.Zero, 0);

            Assert.Equal(new[] { "9.9.9.9:53 18,52" }, seen);
            var post = Assert.Single(NFAPI.Posts);
            Assert.Equal(NFAPI.PostKind.UdpReceive, post.Kind);
            Assert.Equal(dns, post.RemoteAddress);
        }
    }

    [Fact]
    public void An_ip_packet_shows_its_options_and_is_sent_on_unless_dropped()
    {
        using (var host = new NetFilterHost(driverLoaded: true))
        {
            var seen = new List<string>();
            host.Get<IIPEvents>().IPSend += (sender, e) =>
            {
                seen.Add($"{e.Value.AddressFamily} {e.Value.HeaderSize} {e.Value.InterfaceIndex} {e.Value.IsReadOnly} {e.Value.Data.Count}");
                if (!e.Value.IsReadOnly) e.Value.Action = PacketAction.Drop;
            };
            var readOnly = new NF_IP_PACKET_OPTIONS { ip_family = 2, ipHeaderSize = 20, interfaceIndex = 7, flags = 1 };
            var writable = readOnly;
            writable.flags = 0;
            var packet = new byte[28];

            NFAPI.IPEventHandler.ipSend(Native(packet), packet.Length, ref readOnly);
            NFAPI.IPEventHandler.ipSend(Native(packet), packet.Length, ref writable);

            Assert.Equal(new[] { "InterNetwork 20 7 True 28", "InterNetwork 20 7 False 28" }, seen);
            var post = Assert.Single(NFAPI.Posts);
            Assert.Equal(NFAPI.PostKind.IpSend, post.Kind);
            Assert.Equal(1u, post.IpOptions.flags);
        }
    }
}
