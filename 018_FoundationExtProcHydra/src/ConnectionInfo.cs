/*
 * Holds the outcome of a connection attempt as two collections of per-domain results: domains that
 * connected and domains that failed. Equality compares both collections item by item, in order,
 * using DomainInfo's own equality. GetHashCode hashes the same items in the same order, so equal
 * values hash alike. A value whose Connected or Failed is null never equals anything, not even
 * itself.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Foundation.ExtProc.Hydra
{
    public struct ConnectionInfo : IEquatable<ConnectionInfo>
    {
        public ICollection<DomainInfo> Connected
        {
            get; internal set;
        }

        public ICollection<DomainInfo> Failed
        {
            get; internal set;
        }

        public static bool operator ==(ConnectionInfo left, ConnectionInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ConnectionInfo left, ConnectionInfo right)
        {
            return !left.Equals(right);
        }

        public bool Equals(ConnectionInfo other)
        {
            if (this.Connected == null || other.Connected == null)
            {
                return false;
            }

            if (this.Failed == null || other.Failed == null)
            {
                return false;
            }

            // SequenceEqual is order-sensitive, so the same domains listed in a different order
            // make the values unequal.
            return this.Connected.SequenceEqual(other.Connected) && this.Failed.SequenceEqual(other.Failed);
        }

        public override bool Equals(object obj)
        {
            if (obj is ConnectionInfo other)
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
                // Hashes collection contents in order, consistent with Equals.
                return (HashItems(this.Connected) * 397) ^ HashItems(this.Failed);
            }
        }

        private static int HashItems(IEnumerable<DomainInfo> items)
        {
            // A null collection hashes to 0 while an empty one hashes to 17, so the two stay
            // distinct.
            if (items == null)
            {
                return 0;
            }

            unchecked
            {
                int hash = 17;
                foreach (var item in items)
                {
                    // Each step multiplies by 31 and adds the item's hash. For items hashing to 5
                    // and 9 the result is (17*31+5)*31+9 = 16501, and unchecked lets larger
                    // results wrap instead of throwing.
                    hash = (hash * 31) + EqualityComparer<DomainInfo>.Default.GetHashCode(item);
                }

                return hash;
            }
        }
        // ReSharper restore NonReadonlyMemberInGetHashCode

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override string ToString()
        {
            // Each domain is rendered through DomainInfo.ToString with items separated by a comma
            // and a space, and the doubled braces print as literal braces.
            return string.Format(CultureInfo.InvariantCulture, "{{ Connected = [{0}], Failed = [{1}] }}", string.Join(", ", this.Connected), string.Join(", ", this.Failed));
        }
    }
}
