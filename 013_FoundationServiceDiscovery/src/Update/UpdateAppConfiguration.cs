/*
 * Models the "update" section: retry counts, check intervals, the update file name and accepted
 * certificate thumbprints. Intervals travel as whole seconds and are exposed as TimeSpan through
 * paired internal properties. Thumbprints travel as an array but are exposed as an immutable set.
 * Default supplies values for code paths that get no section, and OnDeserialized backfills the
 * file name and thumbprints when a payload omits them.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using System.Runtime.Serialization;
using JetBrains.Annotations;
using Foundation.Extensions;

namespace Foundation.ServiceDiscovery.Update
{
    [PublicAPI]
    [DataContract(Name = "update", Namespace = "urn:sd")]
    public sealed class UpdateAppConfiguration
    {
        /// <summary>
        /// Thirty seconds and four hours become 30 and 14400 through the seconds setters.
        /// </summary>
        public static UpdateAppConfiguration Default { get; } = new UpdateAppConfiguration
        {
            UpdateCheckIntervalSeconds = (long) TimeSpan.FromSeconds(30).TotalSeconds,
            OutOfTunnelUpdateCheckIntervalSeconds = (long) TimeSpan.FromHours(4).TotalSeconds,
            MaxDownloadUpdateTries = 2,
            AttemptsToKeep = 10,
            UpdateFilename = "update.upd",
            Thumbprints = new string[0]
        };

        [DataMember(Name = "max-download-update-tries", IsRequired = false)]
        public int MaxDownloadUpdateTries { get; internal set; }


        [DataMember(Name = "attempts-to-keep", IsRequired = false)]
        public int AttemptsToKeep { get; internal set; }

        [IgnoreDataMember]
        public TimeSpan UpdateCheckInterval { get; private set; }

        [DataMember(Name = "update-check-interval", IsRequired = false)]
        internal long UpdateCheckIntervalSeconds
        {
            // The cast truncates, so an interval of 90.7 seconds serializes as 90.
            get { return (long) UpdateCheckInterval.TotalSeconds; }
            set { UpdateCheckInterval = TimeSpan.FromSeconds(value); }
        }

        [IgnoreDataMember]
        public TimeSpan OutOfTunnelUpdateCheckInterval { get; private set; }

        [DataMember(Name = "out-of-tunnel-check-interval", IsRequired = false)]
        internal long OutOfTunnelUpdateCheckIntervalSeconds
        {
            get { return (long) OutOfTunnelUpdateCheckInterval.TotalSeconds; }
            set { OutOfTunnelUpdateCheckInterval = TimeSpan.FromSeconds(value); }
        }

        [IgnoreDataMember]
        public IImmutableSet<string> CertificateThumbprints { get; private set; }

        [DataMember(Name = "update-filename", IsRequired = false)]
        public string UpdateFilename { get; internal set; }

        [DataMember(Name = "thumbprints", IsRequired = false)]
        internal string[] Thumbprints
        {
            // Returns a new array on each read, or an empty one when no set has been assigned.
            get { return CertificateThumbprints?.ToArray() ?? new string[0]; }
            set
            {
                // A null array becomes an empty set, and duplicate thumbprints collapse into one
                // entry.
                CertificateThumbprints = value != null
                    ? ImmutableHashSet.CreateRange(value)
                    : ImmutableHashSet<string>.Empty;
            }
        }

        public override string ToString()
        {
            var parameters = new[]
            {
                $"{nameof(UpdateCheckIntervalSeconds)}: {UpdateCheckIntervalSeconds}",
                $"{nameof(OutOfTunnelUpdateCheckIntervalSeconds)}: {OutOfTunnelUpdateCheckIntervalSeconds}",
                $"{nameof(MaxDownloadUpdateTries)}: {MaxDownloadUpdateTries}",
                $"{nameof(AttemptsToKeep)}: {AttemptsToKeep}",
                $"UpdateFilename: {UpdateFilename}",
                $"Thumbprints: {Thumbprints.Format()}"
            };

            return $"[{string.Join(", ", parameters)}]";
        }

        /// <summary>
        /// The data contract serializer does not run constructors or initializers, so members
        /// missing from the payload would otherwise stay null.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            // A blank or whitespace-only name also falls back to "update.upd", the same value
            // Default uses.
            if (string.IsNullOrWhiteSpace(UpdateFilename))
            {
                UpdateFilename = "update.upd";
            }

            if (CertificateThumbprints == null)
            {
                CertificateThumbprints = ImmutableHashSet<string>.Empty;
            }
        }
    }
}
