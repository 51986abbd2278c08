using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Common.Tests;
using ComLib;
using GardeRo.Helpers;
using GardeRo.ViewModel;
using Newtonsoft.Json.Linq;
using Xunit;

namespace GardeRo.Tests
{
    internal class TestRasHelper : RasHelper
    {
    }

    /// <summary>
    /// Stands in for the service's connection session where the test has to see what the client asks.
    /// </summary>
    internal class RecordingConnection : IConnection
    {
        public readonly BlockingCollection<VPNConnectionDisconnectReason> Disconnects = new BlockingCollection<VPNConnectionDisconnectReason>();

        public void Connect(VPNProtocol protocol, string configPath, string username, string password) { }
        public void Disconnect(VPNConnectionDisconnectReason reason) { Disconnects.Add(reason); }
        public ConnectionState GetCurrentConnectionState() { return ConnectionState.Connected; }
        public void UpdateDNS(IPAddress[] dnsServer) { }
        public void FlushARPCache() { }
        public bool CheckforExistingRASConnections(string phonebook) { return true; }
    }

    /// <summary>
    /// 028's own logic that loads without WPF; its view models that hold pages or WPF values do not
    /// load under Mono.
    /// </summary>
    [Collection("client")]
    public class ClientTests
    {
        private readonly ClientFixture _fixture;

        public ClientTests(ClientFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public async Task Disconnect_asks_the_service_to_end_the_connection_for_the_reason_given()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            var service = new RecordingConnection();
            serviceInterface.Connection.Proxy = service;
            RasHelper.Instance = new TestRasHelper();

            await ConnectionHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal);

            Assert.Equal(VPNConnectionDisconnectReason.Normal, service.Disconnects.Take());
            Assert.True(DateTime.Now - ConnectionHelper.Instance.LastUserDisconnectAttempt < TimeSpan.FromMinutes(1));
        }

        [Fact]
        public void A_changed_setting_is_saved_and_reaches_the_service()
        {
            _fixture.NewServiceInterface();
            GlobalInfo.Settings = new SettingsData();
            try
            {
                MainViewSettingsPageViewModel.Instance.KillSwitch = true;

                Assert.True(vpnlib.Configuration.KillSwitch);
                Assert.True((bool)JObject.Parse(File.ReadAllText(GlobalInfo.AppDataFolder + "vpn.settings"))["KillSwitch"]);
            }
            finally
            {
                vpnlib.Configuration.KillSwitch = false;
            }
        }

        [Fact]
        public void The_warning_shows_traffic_left_or_the_expiry_mark_or_an_error()
        {
            var warning = new ExpireTrafficWarningViewModel();

            warning.SetPercentage(15, -1, false);
            Assert.Equal("15%", warning.PercentageText);
            warning.SetPercentage(-1, 2, true);
            Assert.Equal("  !", warning.PercentageText);
            warning.SetPercentage(-1, 0, true);
            Assert.Equal("ERROR", warning.PercentageText);
        }

        [Fact]
        public void Every_state_the_service_reports_has_its_own_state_on_the_connection_page()
        {
            // The page maps the service's state by name and takes any name it lacks for Paused.
            foreach (ConnectionState state in Enum.GetValues(typeof(ConnectionState)))
            {
                MainViewConnectionPageViewModel.ConnectionStateExtended mapped;
                Assert.True(Enum.TryParse(state.ToString(), out mapped));
                Assert.Equal(state.ToString(), mapped.ToString());
            }
        }
    }
}
