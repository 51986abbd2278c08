using System.Linq;
using Vpn.Client.Services.UserSettings;
using Xunit;

namespace Vpn.Client.Services.Tests
{
    public class UserSettingsTests
    {
        [Fact]
        public void Settings_are_kept_and_sent_to_the_VPN_service_on_each_change()
        {
            using (var host = new ServicesHost())
            {
                var settings = host.Resolve<IUserSettingsService>();
                Assert.Equal("auto", settings.Protocol.Value);
                Assert.True(settings.PreventIPLeaks.Value);
                Assert.False(settings.ExcludeDomains.Value);

                settings.ExcludeDomains.Value = true;
                settings.ExcludedDomainsList.Value = new[]
                {
                    new ExcludedDomain { Domain = "bank.example", Excluded = true },
                    new ExcludedDomain { Domain = "news.example", Excluded = false }
                };

                var sent = host.Vpn.Settings.Last();
                Assert.Equal(3, host.Vpn.Settings.Count);
                Assert.True(sent.ExcludeDomains);
                Assert.Equal(new[] { "bank.example" }, sent.ExcludeDomainsList);
                Assert.Equal("auto", sent.VpnProtocol);

                using (var restarted = new ServicesHost(host.Data))
                {
                    var kept = restarted.Resolve<IUserSettingsService>();
                    Assert.True(kept.ExcludeDomains.Value);
                    Assert.Equal(new[] { "bank.example", "news.example" }, kept.ExcludedDomainsList.Value.Select(x => x.Domain));
                    Assert.True(restarted.Vpn.Settings.Single().ExcludeDomains);
                }
            }
        }

        [Fact]
        public void An_excluded_domain_is_one_domain_whatever_its_case_or_state()
        {
            var domain = new ExcludedDomain { Domain = "Bank.Example", Excluded = true };

            Assert.Equal(domain, new ExcludedDomain { Domain = "bank.example", Excluded = false });
            Assert.Single(new[] { domain, new ExcludedDomain(domain) { Domain = "BANK.example" } }.Distinct());
            Assert.NotEqual(domain, new ExcludedDomain { Domain = "bank.example.org" });
        }
    }
}
