/*
 * Holds a serializable settings entry that pairs a domain with an exclusion flag; equality and
 * hashing look only at the domain, ignoring letter case, so entries that differ only in Excluded
 * count as equal.
 */
using System;
using System.Runtime.Serialization;

using Foundation.Annotations;

namespace Vpn.Client.Services.UserSettings
{
    [DataContract]
    public sealed class ExcludedDomain : IEquatable<ExcludedDomain>
    {
        public ExcludedDomain()
        {
        }

        /// <summary>
        /// Copies both members from other, which must not be null.
        /// </summary>
        public ExcludedDomain(ExcludedDomain other)
        {
            Check.NotNull(other, nameof(other));

            Domain = other.Domain;
            Excluded = other.Excluded;
        }

        [DataMember]
        public string Domain { get; set; }

        [DataMember]
        public bool Excluded { get; set; }

        public static bool operator ==(ExcludedDomain left, ExcludedDomain right)
        {
            // object.Equals returns true when both sides are null and false when only one is, then
            // calls the instance Equals.
            return Equals(left, right);
        }

        public static bool operator !=(ExcludedDomain left, ExcludedDomain right)
        {
            return !Equals(left, right);
        }

        public bool Equals(ExcludedDomain other)
        {
            if (other is null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // Excluded is ignored here, so "Example.com" equals "example.COM"; two null domains
            // are also equal.
            return string.Equals(Domain, other.Domain, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj)
        {
            return obj is ExcludedDomain src && Equals(src);
        }

        public override int GetHashCode()
        {
            // Uses the same case-insensitive comparer as Equals so equal entries always hash
            // alike; a null domain hashes to 0.
            return Domain != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(Domain) : 0;
        }
    }
}
