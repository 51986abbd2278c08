using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery.Internal.Providers.Cache
{
    /// <summary>
    /// Answers from the cache while a section has not expired, and asks the next source for the
    /// rest, sending back the version of an expired copy. A section that comes back without a value
    /// is unchanged: the cached copy stays and takes the new metadata; an expired copy the answer
    /// leaves out is kept as it is. What arrives is cached and handed to the scheduler, which asks
    /// again when it expires. A request that carries a version token always goes to the next source.
    /// </summary>
    internal sealed class CachingDiscoverySource : IServiceDiscoverySource
    {
        private readonly IServiceDiscoverySource _source;
        private readonly IServiceDiscoveryCache _cache;
        private readonly IDiscoveryScheduler _scheduler;

        public CachingDiscoverySource([NotNull] IServiceDiscoverySource source, [NotNull] IServiceDiscoveryCache cache, [NotNull] IDiscoveryScheduler scheduler)
        {
            _source = Check.NotNull(source, nameof(source));
            _cache = Check.NotNull(cache, nameof(cache));
            _scheduler = Check.NotNull(scheduler, nameof(scheduler));
        }

        public async Task<ICollection<Section>> QuerySections([NotNull] VpnLocation virtualLocation, [NotNull] IReadOnlyCollection<SectionMetadata> items, CancellationToken cancellationToken)
        {
            Check.NotNull(virtualLocation, nameof(virtualLocation));
            Check.NotNull(items, nameof(items));

            _cache.TryGetForLocation(virtualLocation, out var cache);

            var now = DateTimeOffset.UtcNow;
            var result = new List<Section>();
            var expired = new List<Section>();
            var requests = new List<SectionMetadata>();
            foreach (var item in items)
            {
                if (item.Token == null && cache.TryGetObject(item.Key, out Section cached))
                {
                    if (cached.Metadata.ExpiresAt != null && (DateTimeOffset) cached.Metadata.ExpiresAt > now)
                    {
                        result.Add(cached);
                        continue;
                    }

                    expired.Add(cached);
                    requests.Add(cached.Metadata);
                    continue;
                }

                requests.Add(item);
            }

            if (requests.Count == 0)
            {
                return result;
            }

            var arrived = await _source.QuerySections(virtualLocation, requests, cancellationToken).ConfigureAwait(false);
            foreach (var section in arrived)
            {
                result.Add(Store(cache, section));
            }

            result.AddRange(expired.Where(x => SectionExtensionsInternal.Find(result, x.Metadata.Key) == null));
            _scheduler.Schedule(virtualLocation, arrived.Select(x => x.Metadata).ToList());
            return result;
        }

        private static Section Store(IServiceDiscoveryCache cache, Section section)
        {
            if (!section.HasValue && cache.TryGetObject(section.Metadata.Key, out Section cached))
            {
                cached.Metadata = section.Metadata;
                return cached;
            }

            cache.UpdateObject(section.Metadata.Key, section);
            return section;
        }
    }
}
