/*
 * Records the connection result for one IP address: the address, a ConnectionState and an integer
 * error detail. Equality requires all three to match, with addresses compared through IPAddress
 * equality, so two separate instances of the same address match. GetHashCode combines the same
 * three fields.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace Foundation.ExtProc.Hydra
{
    public struct IPConnInfo : IEquatable<IPConnInfo>
    {
        public IPAddress Address
        {
            get; internal set;
        }

        public ConnectionState State
        {
            get; internal set;
        }

        public int ErrorDetail
        {
            get; internal set;
        }

        public static bool operator ==(IPConnInfo left, IPConnInfo right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IPConnInfo left, IPConnInfo right)
        {
            return !left.Equals(right);
        }

        public bool Equals(IPConnInfo other)
        {
            // The static object.Equals handles a null Address: two nulls are equal, and one null
            // against a non-null address is not.
            return Equals(this.Address, other.Address) && this.State == other.State && this.ErrorDetail == other.ErrorDetail;
        }

        public override bool Equals(object obj)
        {
            if (obj is IPConnInfo other)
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
                // A null Address contributes 0, and unchecked lets the multiply-by-397 steps wrap
                // rather than throw on overflow.
                return ((((this.Address != null ? this.Address.GetHashCode() : 0) * 397) ^ (int) this.State) * 397) ^ this.ErrorDetail;
            }
        }
        // ReSharper restore NonReadonlyMemberInGetHashCode

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override string ToString()
        {
            return $"{{ Address = {this.Address}, State = {this.State}, ErrorDetail = {this.ErrorDetail} }}";
        }
    }
}
