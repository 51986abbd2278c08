using System;
using System.Collections.Concurrent;
using Foundation.Annotations;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery.Internal.Providers.Cache
{
    /// <summary>
    /// Keeps objects in memory by key (ignoring case). Each defined location has a cache of its
    /// own; an undefined location uses this one.
    /// </summary>
    internal sealed class ServiceDiscoveryCache : IServiceDiscoveryCache
    {
        private readonly ConcurrentDictionary<string, object> _objects = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, ServiceDiscoveryCache> _locations = new ConcurrentDictionary<string, ServiceDiscoveryCache>(StringComparer.OrdinalIgnoreCase);

        public bool TryGetObject<T>([NotNull] string key, out T cachedObject)
        {
            Check.NotNull(key, nameof(key));

            if (_objects.TryGetValue(key, out var value) && value is T typed)
            {
                cachedObject = typed;
                return true;
            }

            cachedObject = default;
            return false;
        }

        public void UpdateObject<T>([NotNull] string key, T cachedObject)
        {
            Check.NotNull(key, nameof(key));

            _objects[key] = cachedObject;
        }

        /// <summary>
        /// Always finds one: the location's cache is made on first use.
        /// </summary>
        public bool TryGetForLocation([NotNull] VpnLocation location, out IServiceDiscoveryCache result)
        {
            Check.NotNull(location, nameof(location));

            result = location.IsDefined ? _locations.GetOrAdd(location.Code, _ => new ServiceDiscoveryCache()) : this;
            return true;
        }
    }
}
