using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Vpn;
using Foundation.ServiceDiscovery;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Foundation.Vpn.Ipsec.Tests
{
    public class IpsecServerCatalogTests
    {
        internal sealed class DiscoverySource : IServiceDiscoverySource
        {
            public string Domains { get; set; }

            public List<VpnLocation> Locations { get; } = new List<VpnLocation>();

            public Task<ICollection<Section>> QuerySections(VpnLocation virtualLocation, IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken)
            {
                Locations.Add(virtualLocation);
                if (Domains == null)
                {
                    throw new ServiceDiscoveryException("not served");
                }

                ICollection<Section> sections = new[] { new Section(SectionMetadata.Create("ipsec_servers"), JObject.Parse("{\"domains\":" + Domains + "}")) };
                return Task.FromResult(sections);
            }
        }

        [Fact]
        public async Task Location_gets_three_of_its_domains_in_turn_and_keeps_them_while_the_section_is_unchanged()
        {
            var source = new DiscoverySource { Domains = "[\"a.example\",\"b.example\",\"c.example\",\"d.example\",\"e.example\"]" };
            var catalog = new IpsecServerCatalog(source);
            var location = new VpnLocation("us");

            var domains = await catalog.GetServerDomains(location, CancellationToken.None);
            var turns = Enumerable.Range(0, 4).Select(_ => domains.GetNextDomain()).ToArray();
            var again = await catalog.GetServerDomains(location, CancellationToken.None);
            source.Domains = "[\"f.example\"]";
            var changed = await catalog.GetServerDomains(location, CancellationToken.None);

            Assert.Equal(3, turns.Take(3).Distinct().Count());
            Assert.All(turns, domain => Assert.Contains(domain, new[] { "a.example", "b.example", "c.example", "d.example", "e.example" }));
            Assert.Equal(turns[0], turns[3]);
            Assert.Same(domains, again);
            Assert.Equal("f.example", changed.GetNextDomain());
            Assert.All(source.Locations, asked => Assert.Equal(location, asked));
            Assert.Contains("ipsec_servers", domains.ConfigData.Keys);
        }

        [Fact]
        public async Task Location_without_served_domains_is_unavailable()
        {
            var catalog = new IpsecServerCatalog(new DiscoverySource());

            var domains = await catalog.GetServerDomains(new VpnLocation("us"), CancellationToken.None);

            var error = Assert.Throws<VpnException>(() => domains.GetNextDomain());
            Assert.Equal("Virtual location is unavailable.", error.Message);
        }
    }
}
