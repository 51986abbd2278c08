/*
 * Immutable pair of whether a network interface is Wi-Fi and its wireless safety level, with value
 * equality over both fields. Its default value, not Wi-Fi with NotApplicable, is what non-wireless
 * interfaces get.
 */
using System;
using System.Diagnostics;

namespace Foundation.Networking.Availability
{
    [DebuggerDisplay("IsWifi = {" + nameof(IsWifi) + "}, SafetyLevel = {" + nameof(SafetyLevel) + "}")]
    internal readonly struct NetworkMetadata : IEquatable<NetworkMetadata>
    {
        internal NetworkMetadata(bool isWifi, WirelessSafetyLevel safetyLevel)
        {
            IsWifi = isWifi;
            SafetyLevel = safetyLevel;
        }

        public bool IsWifi { get; }

        public WirelessSafetyLevel SafetyLevel { get; }

        public static bool operator ==(NetworkMetadata left, NetworkMetadata right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NetworkMetadata left, NetworkMetadata right)
        {
            return !left.Equals(right);
        }

        public override bool Equals(object obj)
        {
            // Null and boxed values of any other type compare unequal.
            if (obj is NetworkMetadata other)
            {
                return Equals(other);
            }

            return false;
        }

        public bool Equals(NetworkMetadata other)
        {
            return  IsWifi == other.IsWifi
                && SafetyLevel == other.SafetyLevel;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Example: IsWifi true hashes to 1, and 1 * 397 = 397. Safe is 1, so 397 ^ 1 =
                // 396.
                return (IsWifi.GetHashCode() * 397) ^ SafetyLevel.GetHashCode();
            }
        }
    }
}
