using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Foundation.Annotations;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Named values that services share, e.g. "IsTrafficDiverted".
    /// </summary>
    public interface IValueProviderCatalog
    {
        /// <exception cref="KeyNotFoundException">No value has the name.</exception>
        /// <exception cref="InvalidCastException">The value is not of type T.</exception>
        IValueProvider<T> Get<T>(string name);
    }

    public interface IValueProviderRegistrar
    {
        void Register<T>(string name, IValuable<T> valuable);
    }

    public sealed class ValueProviderCatalog : IValueProviderCatalog, IValueProviderRegistrar
    {
        private readonly ConcurrentDictionary<string, object> _providers = new ConcurrentDictionary<string, object>(StringComparer.Ordinal);

        public IValueProvider<T> Get<T>(string name)
        {
            if (!_providers.TryGetValue(name, out var provider))
            {
                throw new KeyNotFoundException($"No value provider is registered as '{name}'.");
            }

            return (IValueProvider<T>) provider;
        }

        /// <exception cref="ArgumentException">A value already has the name.</exception>
        public void Register<T>(string name, IValuable<T> valuable)
        {
            Check.NotNull(name, nameof(name));
            Check.NotNull(valuable, nameof(valuable));

            if (!_providers.TryAdd(name, valuable))
            {
                throw new ArgumentException($"A value provider is already registered as '{name}'.", nameof(name));
            }
        }
    }
}
