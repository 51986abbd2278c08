using System;
using System.IO;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Services;
using ComLib;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BraroTor.Client.Common.Tests
{
    [Collection("client")]
    public class SettingsTests
    {
        private readonly ClientFixture _fixture;

        public SettingsTests(ClientFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void Settings_are_saved_to_and_loaded_from_vpn_settings_as_json()
        {
            GlobalInfo.Settings = new SettingsData
            {
                Token = "token",
                Dns = "203.0.113.5",
                SelectedServer = new VPNServerInfo { Host = "de.vpn.example", Country = "DE" }
            };
            Settings.SaveSettings();

            var json = JObject.Parse(File.ReadAllText(GlobalInfo.AppDataFolder + "vpn.settings"));
            Assert.Equal("203.0.113.5", (string)json["DnsPref"]);
            Assert.True((bool)json["AutosStart"]);

            GlobalInfo.Settings = null;
            Settings.LoadSettings();
            Assert.Equal("token", GlobalInfo.Settings.Token);
            Assert.Equal("de.vpn.example", GlobalInfo.Settings.SelectedServer.Host);
            Assert.Equal(VPNProtocol.IKEV2, GlobalInfo.Settings.VpnType);
        }

        [Fact]
        public void Settings_reach_the_service_through_a_configuration_made_on_first_call()
        {
            var serviceInterface = _fixture.NewServiceInterface();
            int renewed = 0;
            serviceInterface.ConfigurationRenewed += delegate { renewed++; };
            GlobalInfo.Settings = new SettingsData
            {
                AvoidDnsLeaks = true,
                BindVpn = false,
                KillSwitch = true,
                ReconnectIfConnectionDrops = false,
                UseCustomMTU = true,
                MTU = 1300
            };

            Settings.ConfigureService();

            Assert.Equal(1, renewed);
            Assert.True(vpnlib.Configuration.AvoidDNSLeak);
            Assert.False(vpnlib.Configuration.BindVPN);
            Assert.True(vpnlib.Configuration.KillSwitch);
            Assert.False(vpnlib.Configuration.ReconnectIfConnectionDrops);
            Assert.Equal(1300, vpnlib.Configuration.VPNAdapaterMTU);

            // The settings-only push keeps the service's MTU; the full push clears it without a custom MTU.
            GlobalInfo.Settings.UseCustomMTU = false;
            Settings.ConfigureServiceSettingsOnly();
            Assert.Equal(1300, vpnlib.Configuration.VPNAdapaterMTU);
            Settings.ConfigureService();
            Assert.Null(vpnlib.Configuration.VPNAdapaterMTU);
            vpnlib.Configuration.KillSwitch = false;
        }

        [Fact]
        public void Service_faults_reach_the_caller_as_plain_exceptions()
        {
            var configuration = _fixture.NewServiceInterface().Configuration;

            var argument = Assert.Throws<ArgumentException>(() => configuration.SetAppDataFolder("relative"));
            Assert.Equal("path", argument.ParamName);
            // The service cannot start a file that is not there; its fault comes as a plain exception.
            Assert.IsType<Exception>(Record.Exception(() => configuration.ExecuteFromAppData("missing.exe", "")));

            var closedPort = new EndpointAddressOnClosedPort();
            ServiceInterface.Instance = new LoopbackServiceInterface(closedPort.AddressOf);
            Assert.IsType<Exception>(Record.Exception(() => ServiceInterface.Instance.Configuration.GetVersion()));
        }

        private class EndpointAddressOnClosedPort
        {
            private readonly int _port = TcpHosts.FreePort();

            public System.ServiceModel.EndpointAddress AddressOf(Type contract)
            {
                return new System.ServiceModel.EndpointAddress("net.tcp://localhost:" + _port + "/LorlaVikService/Configuration");
            }
        }
    }
}
