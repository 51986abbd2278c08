using System.Collections.Concurrent;
using Foundation.Common.Data.Persistence;

namespace Foundation.Update.Tests
{
    /// <summary>
    /// Values kept in memory, with nested containers.
    /// </summary>
    public sealed class MemoryContainer : IDataContainer
    {
        private readonly ConcurrentDictionary<string, object> _values = new ConcurrentDictionary<string, object>();
        private readonly ConcurrentDictionary<string, MemoryContainer> _containers = new ConcurrentDictionary<string, MemoryContainer>();

        public bool TryRead<T>(string key, out T value)
        {
            var found = _values.TryGetValue(key, out var stored) && stored is T;
            value = found ? (T) stored : default;
            return found;
        }

        public bool TryWrite<T>(string key, T value)
        {
            _values[key] = value;
            return true;
        }

        public IDataContainer Open(string name) => _containers.GetOrAdd(name, _ => new MemoryContainer());
    }
}
