using System;
using System.IO;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Tests;
using GardeRo.Providers;
using Newtonsoft.Json.Linq;
using Xunit;
using UserType = GardeRo.Helpers.UserType;

namespace GardeRo.Tests
{
    /// <summary>
    /// The provider's REST client, pointed at a local server by its base-address setting.
    /// </summary>
    [Collection("client")]
    public sealed class LoginApiTests : IDisposable
    {
        private readonly ApiServer _server = new ApiServer();
        private readonly string _savedEndpoint = LorlaVikPLoginAPI.API_ENDPOINT;

        public LoginApiTests()
        {
            LorlaVikPLoginAPI.API_ENDPOINT = _server.BaseAddress;
        }

        public void Dispose()
        {
            LorlaVikPLoginAPI.API_ENDPOINT = _savedEndpoint;
            _server.Dispose();
        }

        [Fact]
        public void Account_server_list_and_ip_come_from_the_api_with_the_saved_session()
        {
            GlobalInfo.Settings = new SettingsData { Token = "saved-token", LanguageCodeTwoLetter = "de" };
            _server.Reply("/user", @"{""ok"":{""user"":{""username"":""anna"",""bw"":300,""bw_available"":1000,""expires_at"":""2030-01-01"",""type"":""premium"",""noplan"":false}}}");
            _server.Reply("/network", @"{""ok"":{""list"":[
                {""ip"":""198.51.100.7"",""name"":""Germany"",""plan"":""premium"",""countrycode"":""de_fra"",""hostname"":""de.vpn.example"",""names"":{""de"":""Deutschland""}},
                {""ip"":""198.51.100.8"",""name"":""Netherlands"",""plan"":""free"",""countrycode"":""nl"",""hostname"":""nl.vpn.example"",""names"":{}}]}}");
            _server.Reply("/ip", @"{""ip"":""203.0.113.9""}");
            var api = new LorlaVikPLoginAPI();
            int serversUpdated = 0, ipUpdated = 0;
            api.VPNServersUpdated += () => serversUpdated++;
            api.IPAddressUpdated += () => ipUpdated++;

            var user = api.User();
            Assert.True(api.RefreshServerList());
            var ip = api.RefreshIP();

            Assert.Equal("GET /user saved-token ", _server.Requests.Take());
            Assert.Equal("anna", user.Username);
            Assert.Equal(700, user.BwAvailable - user.Bw);
            Assert.Equal(UserType.premium, api.CurrentUserType);
            Assert.Equal("PREMIUM", api.UserAccountType);
            Assert.Same(user, api.VeryFirstUserInfo);

            // Servers are listed by their name in the user's language; the first becomes the selection.
            var germany = (LorlaVikPLoginAPI.VPNServerInfoExtended)api.VPNServers["Deutschland"];
            Assert.Equal("premium", germany.Plan);
            Assert.Equal("de.vpn.example", germany.Host);
            Assert.Equal("free", ((LorlaVikPLoginAPI.VPNServerInfoExtended)api.VPNServers["Netherlands"]).Plan);
            Assert.Equal("de.vpn.example", GlobalInfo.Settings.SelectedServer.Host);
            Assert.Equal(1, serversUpdated);

            Assert.Equal("203.0.113.9", ip.IP);
            Assert.Equal("203.0.113.9", api.IPAddress);
            Assert.Equal(1, ipUpdated);
        }

        [Fact]
        public void An_account_without_a_type_counts_as_free()
        {
            GlobalInfo.Settings = new SettingsData { Token = "saved-token" };
            _server.Reply("/user", @"{""ok"":{""user"":{""username"":""anna"",""bw"":0,""bw_available"":1000,""expires_at"":null,""type"":null,""noplan"":false}}}");
            var api = new LorlaVikPLoginAPI();

            var user = api.User();

            Assert.Equal("anna", user.Username);
            Assert.Equal(UserType.free, api.CurrentUserType);
            Assert.Equal(string.Empty, user.Type);
        }

        [Fact]
        public void A_server_error_other_than_unauthorized_keeps_the_session()
        {
            GlobalInfo.Settings = new SettingsData { Token = "saved-token", Username = "anna" };

            // No reply is set for /user, so the server answers 404.
            Assert.Null(new LorlaVikPLoginAPI().User());

            Assert.Equal("saved-token", GlobalInfo.Settings.Token);
            Assert.Equal("anna", GlobalInfo.Settings.Username);
        }

        [Fact]
        public void Logout_ends_the_session_at_the_server_and_forgets_it()
        {
            GlobalInfo.Settings = new SettingsData { Token = "saved-token", Username = "anna", PrivateData = "secret" };
            _server.Reply("/logout", @"{""ok"":{}}");
            var api = new LorlaVikPLoginAPI();

            Assert.True(api.Logout());

            Assert.Equal("GET /logout saved-token ", _server.Requests.Take());
            Assert.Null(api.Token);
            var saved = JObject.Parse(File.ReadAllText(GlobalInfo.AppDataFolder + "vpn.settings"));
            Assert.Equal(JTokenType.Null, saved["Token"].Type);
            Assert.Equal(JTokenType.Null, saved["Username"].Type);
            Assert.Equal(JTokenType.Null, saved["PrivateData"].Type);
        }

        [Fact]
        public void An_unreachable_api_gives_no_ip_instead_of_an_error()
        {
            GlobalInfo.Settings = new SettingsData();
            LorlaVikPLoginAPI.API_ENDPOINT = "http://127.0.0.1:" + TcpHosts.FreePort() + "/v1";

            Assert.Null(new LorlaVikPLoginAPI().RefreshIP());
        }
    }
}
