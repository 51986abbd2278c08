/*
 * Holds the Google Analytics section: an enable flag, an optional events cap and an optional
 * tracking id, with a disabled, zero-cap, empty-id Default. Equality compares values, with the
 * tracking id compared case-insensitively, and the hash code uses the same case-insensitive
 * comparer so equal instances hash alike.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.GoogleAnalytics
{
    [DataContract(Name = "google_analytics", Namespace = "urn:sd")]
    public sealed class GoogleAnalyticsSettings : IEquatable<GoogleAnalyticsSettings>
    {
        public static readonly GoogleAnalyticsSettings Default = new GoogleAnalyticsSettings
        {
            IsEnabled = false,
            MaxEventsCap = 0L,
            TrackingId = string.Empty
        };

        [DataMember(Name = "enabled", IsRequired = true)]
        public bool IsEnabled { get; internal set; }

        [DataMember(Name = "events_cap", IsRequired = false, EmitDefaultValue = false)]
        public long MaxEventsCap { get; internal set; }

        [DataMember(Name = "tracking_id", IsRequired = false, EmitDefaultValue = false)]
        public string TrackingId { get; internal set; }

        public static bool operator ==(GoogleAnalyticsSettings left, GoogleAnalyticsSettings right)
        {
            return Equals(left, right);
        }

        public static bool operator !=(GoogleAnalyticsSettings left, GoogleAnalyticsSettings right)
        {
            return !Equals(left, right);
        }

        public bool Equals(GoogleAnalyticsSettings other)
        {
            // This goes through the overloaded ==, which calls object.Equals; with a null right
            // side that returns without calling back into this method, so there is no recursion.
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) ||
                   IsEnabled == other.IsEnabled &&
                   MaxEventsCap == other.MaxEventsCap &&
                   string.Equals(TrackingId, other.TrackingId, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            var other = obj as GoogleAnalyticsSettings;
            return ReferenceEquals(this, obj) || other != null && Equals(other);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before each XOR mixes the fields, so enabled with cap 5 and
            // disabled with cap 5 hash differently; a null id adds 0.
            return (IsEnabled.GetHashCode() * 397 ^ MaxEventsCap.GetHashCode()) * 397 ^
                   (TrackingId != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(TrackingId) : 0);
        }
    }
}
