using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Networking;
using Foundation.Common.Vpn;
using Foundation.Networking;
using Foundation.Sdk;
using Foundation.Vpn.Identity;
using Foundation.Vpn.Ipsec.Ras;
using Foundation.Vpn.Ipsec.Ras.Internal;
using Xunit;

namespace Foundation.Vpn.Ipsec.Tests
{
    public class IpsecProtocolTests
    {
        [Fact]
        public async Task Attempt_takes_the_next_server_of_the_location_and_credentials_for_it()
        {
            var source = new IpsecServerCatalogTests.DiscoverySource { Domains = "[\"a.example\"]" };
            var protocol = new IpsecProtocol(new AuthorizationStrings(), new IpsecServerCatalog(source), new RasFactory(), new Interfaces(), new Product());
            var adapter = new NetworkAdapter("WAN Miniport (IKEv2)", "RasAgileVpn");

            var attempt = (IpsecConnectionConfiguration) await protocol.CreateConnectionAttemptAsync(new VpnOptions { VirtualLocation = new VpnLocation("us") }, new ConnectionReportProperties(), new[] { adapter });

            Assert.Equal("IPSec", attempt.Protocol);
            Assert.Equal("a.example", attempt.Domain);
            Assert.Equal("Ipsec|a.example", attempt.Credentials.UserName);
            Assert.Equal(new[] { adapter }, attempt.NetworkAdapters);
            Assert.Contains("ipsec_servers", attempt.Configuration.Keys);
        }

        [Fact]
        public async Task Dial_failure_reported_by_ras_ends_the_dial_as_a_vpn_error()
        {
            var factory = new RasFactory();
            using (var dialer = new Dialer(factory))
            {
                var dial = dialer.DialAsync(new Entry(Guid.Empty, "Product", "rasphone.pbk"), new NetworkCredential("user", "password"), CancellationToken.None);
                factory.Dialer.Complete(new RasException("The remote server did not respond.", 809));

                var error = await Assert.ThrowsAsync<VpnException>(() => dial);
                Assert.Equal("The remote server did not respond.", error.Message);
            }
        }

        [Fact]
        public async Task A_connect_that_fails_before_dialing_still_logs_its_fault_and_completes_the_log()
        {
            var source = new IpsecServerCatalogTests.DiscoverySource { Domains = "[\"a.example\"]" };
            var protocol = new IpsecProtocol(new AuthorizationStrings(), new IpsecServerCatalog(source), new RasFactory(), new Interfaces { ActiveTunnel = true }, new Product());
            var attempt = await protocol.CreateConnectionAttemptAsync(new VpnOptions { VirtualLocation = new VpnLocation("us") }, new ConnectionReportProperties(), new NetworkAdapter[0]);
            var log = new ConnectionLog();

            // Here the RAS services cannot be reached; on Windows another tunnel is up.
            await Assert.ThrowsAnyAsync<Exception>(() => protocol.ConnectAsync(attempt, log, CancellationToken.None));

            Assert.True(log.Completed);
            Assert.Equal(1, Assert.Single(log.Entries).Fault);
        }

        private sealed class ConnectionLog : IVpnConnectionLogConsumer
        {
            public readonly List<VpnConnectionLogEntry> Entries = new List<VpnConnectionLogEntry>();
            public bool Completed;

            public void AddEntry(VpnConnectionLogEntry entry) => Entries.Add(entry);

            public void Complete() => Completed = true;
        }

        /// <summary>
        /// An empty phone book: adding an entry fails.
        /// </summary>
        private sealed class Entries : IEntryCatalog
        {
            public IEntry AddVpnEntry(string profileName, string deviceName, string serverAddress) => throw new VpnAdapterException(NetworkAdapterStatus.ActionFailed);

            public bool TryGetEntry(string profileName, out IEntry entry)
            {
                entry = null;
                return false;
            }

            public void RemoveEntry(string profileName)
            {
            }
        }

        private sealed class RasFactory : IRasFactory
        {
            public FakeDialer Dialer { get; } = new FakeDialer();

            public IConnectionWatcher CreateConnectionWatcher() => throw new NotSupportedException();

            public IDialer CreateDialer() => Dialer;

            public IConnectionCatalog CreateConnectionCatalog() => throw new NotSupportedException();

            public IEntryCatalog CreateEntryCatalog() => new Entries();
        }

        private sealed class FakeDialer : IDialer
        {
            private readonly ConnectionHandle _handle = new RasConnectionHandle(new IntPtr(7));

            public event EventHandler<DialCompletedEventArgs> DialCompleted;

            public event EventHandler<ErrorEventArgs> Error;

            public event ValueEventHandler<RasDialState> StateChanged;

            public ConnectionHandle StartDial(IEntry entry, NetworkCredential credential) => _handle;

            public void Complete(Exception error) => DialCompleted?.Invoke(this, new DialCompletedEventArgs(_handle, error, false, false, error == null, null));

            public void CancelDial()
            {
            }

            public void Dispose()
            {
            }
        }

        private sealed class AuthorizationStrings : IAuthorizationStringBuilderFactory
        {
            public IAuthorizationStringBuilder Create(VpnOptions options, VpnConnectionProperties properties) => new Builder();

            private sealed class Builder : IAuthorizationStringBuilder
            {
                private string _protocol, _domain;

                public void Protocol(Protocol protocol) => _protocol = protocol.ToString();

                public void ServerEndPoint(IPEndPoint endPoint)
                {
                }

                public void ServerDomain(string domain) => _domain = domain;

                public string Build() => $"{_protocol}|{_domain}";

                public void Dispose()
                {
                }
            }
        }

        private sealed class Interfaces : INetworkInterfaceCatalog
        {
            public IEnumerable<NetworkInterface> GetAllNetworkInterfaces() => new NetworkInterface[0];

            public bool TryGetNetworkInterface(NetworkInterfaceIndex index, out NetworkInterface networkInterface)
            {
                networkInterface = null;
                return false;
            }

            public bool ActiveTunnel;

            public bool HasActiveTunnelConnections() => ActiveTunnel;
        }

        private sealed class Product : IProductInstance
        {
            public string PrimaryCanonicalName => "Product";
            public string FullImageName => "app.exe";
            public string DisplayName => "Product";
            public ICollection<string> AlternativeCanonicalNames { get; } = new List<string>();
            public string Brand => "brand";
            public Version Version => new Version(1, 0);
            public int Release => 1;
            public string PackageId => "package";
            public IValueProvider<string> Channel => null;
            public IValueProvider<string> ServiceDiscoveryChannel => null;
            public IValueProvider<string> Tag => null;
            public IValueProvider<string> DeviceHash => null;
        }
    }
}
