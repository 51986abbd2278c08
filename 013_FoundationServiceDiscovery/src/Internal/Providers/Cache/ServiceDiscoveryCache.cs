using System;
using System.Collections.Concurrent;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Serialization;
using Foundation.Common.Vpn;

namespace Foundation.ServiceDiscovery.Internal.Providers.Cache
{
    /// <summary>
    /// Keeps objects in memory by key (ignoring case) and writes each through, as protected JSON, to
    /// the data container, where a later start reads it back on a memory miss; a stored value that
    /// cannot be read back counts as missing. Each defined location has a cache of its own, kept in
    /// the container nested under its code; an undefined location uses this one.
    /// </summary>
    internal sealed class ServiceDiscoveryCache : IServiceDiscoveryCache
    {
        private readonly ConcurrentDictionary<string, object> _objects = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, ServiceDiscoveryCache> _locations = new ConcurrentDictionary<string, ServiceDiscoveryCache>(StringComparer.OrdinalIgnoreCase);
        private readonly IDataContainer _container;

        public ServiceDiscoveryCache([NotNull] IDataContainer container)
        {
            _container = Check.NotNull(container, nameof(container));
        }

        public bool TryGetObject<T>([NotNull] string key, out T cachedObject)
        {
            Check.NotNull(key, nameof(key));

            if (_objects.TryGetValue(key, out var value) && value is T typed)
            {
                cachedObject = typed;
                return true;
            }

            cachedObject = default;
            if (!_container.TryReadSecure(key, out var json))
            {
                return false;
            }

            try
            {
                cachedObject = ObjectFormatter.FromJson<T>(json);
            }
            catch (SerializationException)
            {
                return false;
            }

            _objects[key] = cachedObject;
            return true;
        }

        public void UpdateObject<T>([NotNull] string key, T cachedObject)
        {
            Check.NotNull(key, nameof(key));

            _objects[key] = cachedObject;
            _container.TryWriteSecure(key, ObjectFormatter.FormatToJson(cachedObject));
        }

        /// <summary>
        /// Always finds one: the location's cache is made on first use.
        /// </summary>
        public bool TryGetForLocation([NotNull] VpnLocation location, out IServiceDiscoveryCache result)
        {
            Check.NotNull(location, nameof(location));

            result = location.IsDefined ? _locations.GetOrAdd(location.Code, code => new ServiceDiscoveryCache(_container.Open(code))) : this;
            return true;
        }
    }
}
