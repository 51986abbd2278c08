/*
 * Supplies IPsec server domains per VPN location from the "ipsec_servers" service discovery
 * section. Each request re-queries the section and compares its JSON content with the cached one;
 * only for a new location or changed content is a new ServerDomains built, which shuffles the
 * listed domains once and keeps at most three. Callers take domains round-robin from that fixed
 * subset, so an unchanged section keeps its rotation position across requests, while a changed one
 * restarts it. A failed query counts as a null section, which yields no domains.
 */
using Foundation.Annotations;
using Foundation.Common.Data;
using Foundation.Common.Vpn;
using Foundation.Extensions;
using Foundation.ServiceDiscovery;
using JetBrains.Annotations;
using NLog;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Foundation.Vpn.Ipsec
{
    internal sealed class IpsecServerCatalog
    {
        /// <summary>
        /// Upper bound on how many shuffled domains are kept per location for rotation.
        /// </summary>
        private const int RotationCount = 3;

        private readonly IServiceDiscoverySource _serviceDiscoverySource;
        /// <summary>
        /// Cache keyed by location, so look-ups depend on VpnLocation's equality.
        /// </summary>
        private readonly Dictionary<VpnLocation, ServerDomains> _serverDomainsByLocation;

        public IpsecServerCatalog(IServiceDiscoverySource serviceDiscoverySource)
        {
            Check.NotNull(serviceDiscoverySource, nameof(serviceDiscoverySource));

            _serviceDiscoverySource = serviceDiscoverySource;
            _serverDomainsByLocation = new Dictionary<VpnLocation, ServerDomains>();
        }

        public async Task<IServerDomains> GetServerDomains(VpnLocation location, CancellationToken cancellationToken)
        {
            Check.NotNull(location, nameof(location));

            var section = await GetSection(location, cancellationToken).ConfigureAwait(false);

            // A null section equals a cached null section by reference, so a location whose query
            // keeps failing keeps the same empty instance.
            if (!_serverDomainsByLocation.TryGetValue(location, out var serverDomains) || !serverDomains.Equals(section))
            {
                serverDomains = new ServerDomains(section);
                _serverDomainsByLocation[location] = serverDomains;
            }

            return serverDomains;
        }

        private async Task<Section> GetSection(VpnLocation virtualLocation, CancellationToken cancellationToken)
        {
            try
            {
                var sectionsToFetch = ImmutableList.Create(SectionMetadata.Create("ipsec_servers"));
                var sections = await _serviceDiscoverySource.QuerySections(virtualLocation, sectionsToFetch, cancellationToken).ConfigureAwait(false);

                return sections.Find("ipsec_servers");
            }
            catch (ServiceDiscoveryException ex)
            {
                Logger.Trace(ex, "Unable to fetch section ipsec_servers");
                // Failures become null, so callers get an empty domain list and GetNextDomain
                // reports the location as unavailable instead of a discovery error.
                return null;
            }
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private sealed class ServerDomains : IServerDomains, IEquatable<Section>
        {
            private readonly Section _serversSection;
            private readonly IReadOnlyList<string> _rotatedServerDomains;
            private int _index;

            public ServerDomains(Section section)
            {
                _serversSection = section;
                // Shuffled once per instance: five listed domains leave three random ones, while
                // two domains are both kept.
                _rotatedServerDomains = ExtractIPSecServers(section).Shuffle().Take(RotationCount).ToReadOnlyList();
                _index = 0;
            }

            /// <summary>
            /// Rebuilt on every read; empty for a null section, otherwise one entry keyed by the
            /// section's metadata key holding its JSON object.
            /// </summary>
            public DynamicBag ConfigData
            {
                get
                {
                    var configData = new DynamicBag();
                    if (_serversSection != null)
                    {
                        configData.Add(new KeyValuePair<string, object>(_serversSection.Metadata.Key,
                            _serversSection.ExtractObject()));
                    }

                    return configData;
                }
            }

            private static IReadOnlyList<string> ExtractIPSecServers(Section section)
            {
                if (section == null)
                {
                    Logger.Trace("Unable to fetch section ipsec_servers");
                    return new string[0];
                }

                if (section.ValueType != JTokenType.Object)
                {
                    Logger.Trace("No values for section ipsec_servers");
                    return new string[0];
                }

                // Expects an object with a "domains" string array; a missing object or key yields
                // an empty list.
                return section.ExtractObject()?["domains"]?.ToObject<IReadOnlyList<string>>() ?? new string[0];
            }

            public bool Equals(Section other)
            {
                if (ReferenceEquals(_serversSection, other))
                {
                    return true;
                }

                if (_serversSection == null)
                {
                    return false;
                }

                if (other == null)
                {
                    return false;
                }

                // Compares deep JSON content, so a re-fetched section with the same data counts as
                // equal even though it is a different object.
                return JToken.EqualityComparer.Equals(_serversSection.ExtractObject(), other.ExtractObject());
            }

            public string GetNextDomain()
            {
                if (_rotatedServerDomains.Count == 0)
                {
                    throw new VpnException("Virtual location is unavailable.");
                }

                // Round-robin over the kept domains: with three, successive calls return indexes
                // 0, 1, 2, 0 and so on.
                return _rotatedServerDomains[_index++ % _rotatedServerDomains.Count];
            }
        }
    }
}
