using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Rpc;
using Foundation.Vpn;
using Foundation.Vpn.Firewall.KillSwitch;
using Foundation.Vpn.Firewall.PreventIPLeak;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;
using Xunit;
using static Vpn.Common.Rpc.ConnectionState;

namespace Vpn.Service.Tests
{
    /// <summary>
    /// Mono's WCF carries no Task-returning operation (it serializes the Task itself), so the tests
    /// call ConnectAsync and DisconnectAsync on the instance the host serves; every other call and
    /// the state callbacks go through the client's IServiceManagement over the channel.
    /// </summary>
    public sealed class ServiceTests
    {
        [Fact]
        public void StartSignalsReadyServesTheClientAndStopsOnTheStopEvent()
        {
            using (var loopback = new Loopback())
            {
                Assert.True(EventWaitHandle.OpenExisting(loopback.ReadyEventName).WaitOne(0));

                Assert.Equal(Disconnected, loopback.Management.GetConnectionState());
                Assert.Equal(new[] { "auto", "hydra", "IPSec", "Test" }, loopback.Management.GetVpnProtocolOptions());

                EventWaitHandle.OpenExisting(loopback.StopEventName).Set();
                Assert.True(loopback.Runner.StopEvent.WaitOne(0));
            }
        }

        [Fact]
        public async Task ConnectAndDisconnectReachTheChosenProtocolAndTheStateComesBack()
        {
            using (var loopback = new Loopback())
            {
                loopback.Management.UpdateUserSettings(new UserSettingsData
                {
                    VpnProtocol = "test", PreventIPLeaks = true, ExcludeDomains = true, ExcludeDomainsList = new[] { "example.org" }
                });
                Assert.True(loopback.Get<IPreventIPLeakFirewallModuleProperties>().Enabled);

                await loopback.Service.ConnectAsync("de", "m_ui");

                Assert.Equal("de", loopback.Protocol.Options.VirtualLocation.Code);
                Assert.True(loopback.Protocol.Options.EnableIPLeakPrevention);
                Assert.Equal(new[] { "example.org" }, loopback.Protocol.Options.BypassDomains);
                Assert.True(loopback.Received(Connecting, Connected));
                Assert.Equal(Connected, loopback.Management.GetConnectionState());
                Assert.True(loopback.Value("WasConnected"));
                Assert.True(loopback.Value("IsTrafficDiverted"));

                await loopback.Service.DisconnectAsync("m_ui");

                Assert.True(loopback.Protocol.Connection.IsDisposed);
                Assert.True(loopback.Received(Connecting, Connected, Disconnecting, Disconnected));
                Assert.False(loopback.Value("WasConnected"));
                Assert.False(loopback.Value("IsTrafficDiverted"));
            }
        }

        [Fact]
        public async Task FailedConnectsReachTheClientAsConnectionFaults()
        {
            using (var loopback = new Loopback())
            {
                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "none" });
                await Assert.ThrowsAsync<FaultException<VpnConnectionFault>>(() => loopback.Service.ConnectAsync("de", "m_ui"));
                Assert.Null(loopback.Protocol.Options);

                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                loopback.Protocol.Failure = new VpnException("refused");
                await Assert.ThrowsAsync<FaultException<VpnConnectionFault>>(() => loopback.Service.ConnectAsync("de", "m_ui"));

                Assert.True(loopback.Received(Connecting, Disconnected));
                Assert.Equal(Disconnected, loopback.Management.GetConnectionState());
                Assert.False(loopback.Value("WasConnected"));
            }
        }

        [Fact]
        public async Task DisconnectWhileConnectingCancelsTheAttempt()
        {
            using (var loopback = new Loopback())
            {
                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                loopback.Protocol.Hang = true;

                var connect = loopback.Service.ConnectAsync("de", "m_ui");
                Assert.True(loopback.Protocol.Started.Wait(TimeSpan.FromSeconds(5)));
                await loopback.Service.DisconnectAsync("m_ui");
                await connect;

                Assert.True(loopback.Protocol.WasCanceled);
                Assert.True(loopback.Received(Connecting, Disconnected));
            }
        }

        [Fact]
        public async Task ABreakBlocksTrafficWithTheKillSwitchOnAndAUserDisconnectDoesNot()
        {
            using (var loopback = new Loopback())
            {
                loopback.Management.UpdateUserSettings(new UserSettingsData { VpnProtocol = "Test" });
                loopback.Get<IKillSwitchFirewallModuleProperties>().Enabled = true;

                await loopback.Service.ConnectAsync("de", "m_ui");
                loopback.Protocol.Connection.Break();

                Assert.True(loopback.Value("BlockFilterState"));
                Assert.True(loopback.Received(Connecting, Connected, Disconnected));
                Assert.True(SpinWait.SpinUntil(() => loopback.Protocol.Connection.IsDisposed, TimeSpan.FromSeconds(5)));

                await loopback.Service.ConnectAsync("de", "m_ui");
                Assert.False(loopback.Value("BlockFilterState"));
                await loopback.Service.DisconnectAsync("m_ui");
                Assert.False(loopback.Value("BlockFilterState"));
            }
        }

        [Fact]
        public void UnexpectedErrorsBecomeTheDeclaredGenericOperationFault()
        {
            Message fault = null;
            var behavior = new GenericOperationFaultBehavior();

            behavior.ProvideFault(new FaultException<VpnConnectionFault>(new VpnConnectionFault()), MessageVersion.Soap12WSAddressing10, ref fault);
            Assert.Null(fault);

            behavior.ProvideFault(new NotSupportedException("no count"), MessageVersion.Soap12WSAddressing10, ref fault);
            var detail = MessageFault.CreateFault(fault, int.MaxValue).GetDetail<GenericOperationFault>();
            Assert.Equal("no count", detail.Problem);
        }
    }
}
