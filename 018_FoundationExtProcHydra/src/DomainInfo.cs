/*
 * Describes the resolution of one host name: the name, a DomainError code and the per-address
 * connection results. Equality ignores case in the host name, compares the error code, and
 * compares Addresses item by item in order. GetHashCode mirrors those rules so that equal values
 * hash alike. A value whose Addresses is null never equals another value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Foundation.Extensions;

namespace Foundation.ExtProc.Hydra
{
    public struct DomainInfo : IEquatable<DomainInfo>
    {
        public string HostName
        {
            get; internal set;
        }

        public DomainError Error
        {
            get; internal set;
        }

        public ICollection<IPConnInfo> Addresses
        {
            get; internal set;
        }

        public static bool operator ==(DomainInfo left, DomainInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(DomainInfo left, DomainInfo right)
        {
            return !left.Equals(right);
        }

        public bool Equals(DomainInfo other)
        {
            // Only Addresses is null-checked here. A null HostName on both sides still matches,
            // because string.Equals treats two nulls as equal.
            if (this.Addresses == null || other.Addresses == null)
            {
                return false;
            }

            // Host names compare ordinally ignoring case, so "Example.com" and "EXAMPLE.COM" with
            // the same error and the same addresses in the same order are equal.
            return string.Equals(this.HostName, other.HostName, StringComparison.OrdinalIgnoreCase) && this.Error == other.Error && this.Addresses.SequenceEqual(other.Addresses);
        }

        public override bool Equals(object obj)
        {
            if (obj is DomainInfo other)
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
                // HostName hashes case-insensitively and Addresses by their ordered contents,
                // matching Equals.
                return ((((this.HostName != null ? StringComparer.OrdinalIgnoreCase.GetHashCode(this.HostName) : 0) * 397) ^ (int) this.Error) * 397) ^ (this.Addresses != null ? this.Addresses.Aggregate(0, (h, a) => unchecked((h * 397) ^ EqualityComparer<IPConnInfo>.Default.GetHashCode(a))) : 0);
            }
        }
        // ReSharper restore NonReadonlyMemberInGetHashCode

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override string ToString()
        {
            return $"{{ HostName = {this.HostName}, Error = {this.Error}, Addresses = {this.Addresses.Format()} }}";
        }
    }
}
