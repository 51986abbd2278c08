/*
 * Immutable settings for one update cycle: the running product version, the update file path, the
 * download retry count and pause, the check interval, and the accepted certificate thumbprints.
 * Each instance is built once by the configuration factory and then shared through the
 * configuration event and provider, so none of its values change after construction.
 */
using System;
using System.Collections.Immutable;
using Foundation.Annotations;

namespace Foundation.Update.Configuration
{
    internal sealed class UpdateConfig
    {
        /// <summary>
        /// Delegates to the full constructor with no thumbprints, which leaves
        /// CertificateThumbprints as an empty set.
        /// </summary>
        public UpdateConfig(
            [NotNull] Version currentVersion,
            [NotNull] string updateFilePath,
            int maxDownloadUpdateTries,
            TimeSpan pauseBetweenTries,
            TimeSpan updateInterval)
            : this(currentVersion, updateFilePath, maxDownloadUpdateTries, pauseBetweenTries, updateInterval,
                certificateThumbprints: null)
        {
        }

        public UpdateConfig(
            [NotNull] Version currentVersion,
            [NotNull] string updateFilePath,
            int maxDownloadUpdateTries,
            TimeSpan pauseBetweenTries,
            TimeSpan updateInterval,
            [CanBeNull] [ItemNotNull] System.Collections.Generic.IEnumerable<string> certificateThumbprints)
        {
            CurrentVersion = Check.NotNull(currentVersion, nameof(currentVersion));
            UpdateFilePath = Check.NotEmpty(updateFilePath, nameof(updateFilePath));
            MaxDownloadUpdateTries = maxDownloadUpdateTries;
            PauseBetweenTries = pauseBetweenTries;
            UpdateInterval = updateInterval;
            // A null sequence becomes an empty set, so the property is never null. Duplicate
            // thumbprints collapse into one entry because the result is a hash set.
            CertificateThumbprints = certificateThumbprints != null
                ? certificateThumbprints.ToImmutableHashSet()
                : ImmutableHashSet<string>.Empty;
        }

        [NotNull]
        public Version CurrentVersion { get; }

        [NotNull]
        public string UpdateFilePath { get; }

        public int MaxDownloadUpdateTries { get; }

        public TimeSpan PauseBetweenTries { get; }

        public TimeSpan UpdateInterval { get; }

        [NotNull]
        [ItemNotNull]
        public IImmutableSet<string> CertificateThumbprints { get; }

        /// <summary>
        /// Lists the version, path, tries and pause in a bracketed, comma-separated form;
        /// UpdateInterval and the thumbprints are not included.
        /// </summary>
        public override string ToString()
        {
            var formats = new[]
            {
                $"{nameof(CurrentVersion)}: {CurrentVersion}",
                $"{nameof(UpdateFilePath)}: {UpdateFilePath}",
                $"{nameof(MaxDownloadUpdateTries)}: {MaxDownloadUpdateTries}",
                $"{nameof(PauseBetweenTries)}: {PauseBetweenTries}"
            };
            
            return "[" + string.Join(", ", formats) + "]";
        }
    }
}
