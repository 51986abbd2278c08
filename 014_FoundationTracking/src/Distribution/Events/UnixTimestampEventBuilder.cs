using System;
using System.Collections.Generic;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Coding;

namespace Foundation.Tracking.Distribution.Events
{
    /// <summary>
    ///     Event builder that adds a Unix timestamp to events.
    /// </summary>
    public sealed class UnixTimestampEventBuilder : IEventBuilder
    {
        private readonly string _timestampPropertyName;
        private readonly UnixTimeKind _unixTimeKind;

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnixTimestampEventBuilder" /> class.
        /// </summary>
        /// <param name="timestampPropertyName">Event timestamp parameter name.</param>
        public UnixTimestampEventBuilder(string timestampPropertyName)
            : this(timestampPropertyName, UnixTimeKind.Milliseconds)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="UnixTimestampEventBuilder" /> class.
        /// </summary>
        /// <param name="timestampPropertyName">Event timestamp parameter name.</param>
        /// <param name="unixTimeKind">Unix timestamp unit.</param>
        public UnixTimestampEventBuilder(string timestampPropertyName, UnixTimeKind unixTimeKind)
        {
            _timestampPropertyName = Check.NotEmpty(timestampPropertyName, nameof(timestampPropertyName));
            _unixTimeKind = unixTimeKind;
        }

        /// <summary>
        ///     Adds event properties to a specified collection.
        /// </summary>
        /// <param name="eventName">Event name.</param>
        /// <param name="propertiesBag">Target event parameter collection.</param>
        public IReadOnlyDictionary<string, object> UpdateProperties(string eventName, IReadOnlyDictionary<string, object> propertiesBag)
        {
            Check.NotEmpty(eventName, nameof(eventName));
            Check.NotNull(propertiesBag, nameof(propertiesBag));

            // Always based on UTC. Any kind other than Milliseconds produces seconds.
            var newTimestampValue = _unixTimeKind == UnixTimeKind.Milliseconds ? Chrono.ToUnixTimeMilliseconds(DateTime.UtcNow) : Chrono.ToUnixTimeSeconds(DateTime.UtcNow);
            var newProperties = new Dictionary<string, object> {{_timestampPropertyName, newTimestampValue}};
            return propertiesBag.Merge(newProperties, false);
        }
    }
}
