using System;
using System.IO;
using BraroTor.Client.Common;
using BraroTor.Views;
using ComLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraroTor.Tests
{
    [Collection("brarotor")]
    public class ConnectionTests
    {
        private readonly ProgramFixture _fixture;

        public ConnectionTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Connect_dials_the_selected_server_with_the_chosen_protocol_and_disconnect_hangs_up()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            var connection = new RecordingConnection();
            var phonebook = new RecordingPhonebook();
            serviceInterface.UseRecorders(connection, phonebook);
            NinjectBindings.Init2();
            GlobalInfo.Settings = new SettingsData { Username = "user", VpnType = VPNProtocol.SSTP };
            var view = new SettingsViewModel();
            GlobalInfo.APIInstance.RefreshServerList();

            Assert.True(view.Connect());
            Assert.Equal("de.valvidex.me", phonebook.Server);
            Assert.Equal("Connect SSTP user", connection.Calls.Take());

            view.Disconnect();
            Assert.Equal("Disconnect Normal", connection.Calls.Take());
        }

        [Fact]
        public void Saved_settings_are_applied_to_the_service()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            GlobalInfo.Settings = new SettingsData();
            var view = new SettingsViewModel();

            view.Settings.KillSwitch = true;
            view.Settings.AvoidDnsLeaks = true;
            view.Settings.UseCustomMTU = true;
            view.Settings.MTU = 1280;
            view.Apply();

            Assert.True(vpnlib.Configuration.KillSwitch);
            Assert.True(vpnlib.Configuration.AvoidDNSLeak);
            Assert.Equal(1280, vpnlib.Configuration.VPNAdapaterMTU);
            Assert.True((bool)JObject.Parse(File.ReadAllText(GlobalInfo.AppDataFolder + "vpn.settings"))["KillSwitch"]);
            vpnlib.Configuration.KillSwitch = false;
            vpnlib.Configuration.AvoidDNSLeak = false;
        }
    }
}
