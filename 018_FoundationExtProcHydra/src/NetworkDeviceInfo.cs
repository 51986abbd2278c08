/*
 * Describes the network device chosen for a connection: its NetworkDevice type, the primary
 * adapter index and an optional virtual adapter index. Equality compares all three fields, and
 * GetHashCode combines them the same way.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Foundation.ExtProc.Hydra
{
    public struct NetworkDeviceInfo : IEquatable<NetworkDeviceInfo>
    {
        public NetworkDevice NetDeviceType
        {
            get; internal set;
        }

        public int PrimaryAdapterIndex
        {
            get; internal set;
        }

        public int? VirtualAdapterIndex
        {
            get; internal set;
        }

        public static bool operator ==(NetworkDeviceInfo left, NetworkDeviceInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(NetworkDeviceInfo left, NetworkDeviceInfo right)
        {
            return !left.Equals(right);
        }

        public bool Equals(NetworkDeviceInfo other)
        {
            // Comparing nullable ints with == gives true when both are null and false when only
            // one is null.
            return this.NetDeviceType == other.NetDeviceType && this.PrimaryAdapterIndex == other.PrimaryAdapterIndex && this.VirtualAdapterIndex == other.VirtualAdapterIndex;
        }

        public override bool Equals(object obj)
        {
            if (obj is NetworkDeviceInfo other)
            {
                return this.Equals(other);
            }

            return false;
        }

        // ReSharper disable NonReadonlyMemberInGetHashCode
        public override int GetHashCode()
        {
            unchecked
            {
                // A null VirtualAdapterIndex hashes to 0 through Nullable.GetHashCode, so it mixes
                // in like index 0. The unchecked block lets the multiply steps wrap on overflow.
                return ((((int) this.NetDeviceType * 397) ^ this.PrimaryAdapterIndex) * 397) ^ this.VirtualAdapterIndex.GetHashCode();
            }
        }
        // ReSharper restore NonReadonlyMemberInGetHashCode
    }
}
