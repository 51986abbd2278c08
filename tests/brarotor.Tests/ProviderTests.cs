using System.Linq;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Providers;
using Xunit;

namespace BraroTor.Tests
{
    [Collection("brarotor")]
    public class ProviderTests
    {
        [Fact]
        public void Each_login_API_lists_its_servers_and_keeps_the_chosen_one_by_host()
        {
            var apis = new LoginAPI[]
            {
                new BelranixVPNLoginAPI(), new BelranixVPNLoginAPI2(), new TalroFenLoginAPI(), new TalroFenLoginAPI2(),
                new DalririoVPNLoginAPI(), new LorlaVikPLoginAPI(), new QuavatorVPNLoginAPI()
            };
            foreach (var api in apis)
            {
                int updates = 0;
                api.VPNServersUpdated += () => updates++;
                GlobalInfo.Settings = new SettingsData();

                Assert.True(api.RefreshServerList());
                var servers = api.VPNServers.Values.ToList();
                Assert.True(servers.Count >= 2, api.GetType().Name);
                Assert.Same(servers[0], GlobalInfo.Settings.SelectedServer);

                // A saved choice is swapped for the listed server of the same host.
                GlobalInfo.Settings.SelectedServer = new VPNServerInfo { Host = servers[1].Host };
                api.RefreshServerList();
                Assert.Equal(servers[1].Host, GlobalInfo.Settings.SelectedServer.Host);
                Assert.Contains(GlobalInfo.Settings.SelectedServer, api.VPNServers.Values);
                Assert.Equal(2, updates);
            }
        }
    }
}
