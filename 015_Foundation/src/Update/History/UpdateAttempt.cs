/*
 * JSON-serializable record of one update attempt: when it happened, its number, the last error,
 * the source URL, and the old and target versions.
 */
using System;
using Foundation.Update;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Foundation.Update.History
{
    [JsonObject]
    public class UpdateAttempt
    {
        [JsonProperty]
        public DateTime AttemptTime { get; set; }

        [JsonProperty]
        public int AttemptNo { get; set; }

        [JsonProperty]
        public UpdateError LastError { get; set; }

        [JsonProperty]
        public Uri UpdateUrl { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(VersionConverter))]
        public Version OldVersion { get; set; }

        [JsonProperty]
        [JsonConverter(typeof(VersionConverter))]
        public Version UpdateVersion { get; set; }
    }
}
