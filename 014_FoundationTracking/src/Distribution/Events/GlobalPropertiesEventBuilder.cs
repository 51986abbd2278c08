using System.Collections.Generic;
using System.Collections.Immutable;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common.Data;

namespace Foundation.Tracking.Distribution.Events
{
    /// <summary>
    ///     Global event property builder. Event parameters in this builder override event parameters from a source dictionary.
    /// </summary>
    public class GlobalPropertiesEventBuilder : IEventBuilder
    {
        private ImmutableDictionary<string, object> _propertiesDictionary = ImmutableDictionary<string, object>.Empty;

        /// <summary>
        ///     Adds a global event property or updates an existing one.
        /// </summary>
        /// <param name="name">Global event name.</param>
        /// <param name="value">Global event value.</param>
        public void AddGlobalProperty(string name, object value)
        {
            Check.NotEmpty(name, nameof(name));

            // Atomic compare-and-swap update, so concurrent additions do not lose each other's
            // entries.
            ImmutableInterlocked.AddOrUpdate(ref _propertiesDictionary, name, value, (_, __) => value);
        }

        /// <summary>
        ///     Sets multiple global values.
        /// </summary>
        /// <param name="propertiesBag">Global property collection.</param>
        public void AddGlobalProperties(IEnumerable<KeyValuePair<string, object>> propertiesBag)
        {
            Check.NotNull(propertiesBag, nameof(propertiesBag));
            // Not atomic as a whole. SetItems reads the current dictionary before the exchange, so
            // a concurrent AddGlobalProperty between the read and the exchange can be lost. Keys
            // already present are overwritten.
            Interlocked.Exchange(ref _propertiesDictionary, _propertiesDictionary.SetItems(propertiesBag));
        }

        /// <summary>
        ///     Returns a global value.
        /// </summary>
        /// <param name="name">Global property name.</param>
        /// <returns>Global property value or null.</returns>
        public object GetGlobalProperty(string name)
        {
            Check.NotEmpty(name, nameof(name));

            return _propertiesDictionary.TryGetValue(name, out var value) ? value : null;
        }

        /// <summary>
        ///     Adds event properties to a specified collection.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="propertiesBag">Target event parameter collection.</param>
        public IReadOnlyDictionary<string, object> UpdateProperties(string eventName, IReadOnlyDictionary<string, object> propertiesBag)
        {
            // No null check here, unlike the other builders.
            return propertiesBag.Merge(_propertiesDictionary, false);
        }
    }
}
