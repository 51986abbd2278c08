using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Foundation.Annotations;
using Foundation.Common;

namespace Foundation.Tracking
{
    /// <summary>
    /// One tracked event as it is queued, serialized and sent: its name, its properties and the
    /// time it was made ("event", "payload" and "ts" in JSON, ts in Unix milliseconds).
    /// </summary>
    [DataContract]
    public sealed class TrackMetadata
    {
        public TrackMetadata([NotNull] string eventName, [NotNull] Dictionary<string, object> properties)
        {
            EventName = Check.NotEmpty(eventName, nameof(eventName));
            Properties = Check.NotNull(properties, nameof(properties));
            ConstructionTime = DateTimeOffset.UtcNow;
        }

        [DataMember(Name = "event", Order = 0)]
        public string EventName { get; private set; }

        [DataMember(Name = "payload", Order = 2)]
        public IReadOnlyDictionary<string, object> Properties { get; private set; }

        public DateTimeOffset ConstructionTime { get; private set; }

        [DataMember(Name = "ts", Order = 1)]
        private long Timestamp
        {
            get => Chrono.ToUnixTimeMilliseconds(ConstructionTime);
            set => ConstructionTime = Chrono.FromUnixTimeMilliseconds(value);
        }
    }
}
