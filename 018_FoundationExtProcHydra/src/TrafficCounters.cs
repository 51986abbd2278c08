/*
 * Holds a pair of received (Rx) and transmitted (Tx) traffic counts as 64-bit values, equal only
 * when both counts match. ToString prints them as Rx/Tx with the invariant culture, so 1500
 * received and 200 sent reads "1500/200" on any locale.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Foundation.ExtProc.Hydra
{
    public struct TrafficCounters : IEquatable<TrafficCounters>
    {
        public long Rx
        {
            get; internal set;
        }

        public long Tx
        {
            get; internal set;
        }

        public static bool operator ==(TrafficCounters left, TrafficCounters right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(TrafficCounters left, TrafficCounters right)
        {
            return !left.Equals(right);
        }

        public bool Equals(TrafficCounters other)
        {
            return this.Rx == other.Rx && this.Tx == other.Tx;
        }

        public override bool Equals(object obj)
        {
            if (obj is TrafficCounters other)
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
                // Each long's hash folds its high and low 32-bit halves together. The Rx hash is
                // multiplied by 397, so swapping Rx and Tx usually changes the result.
                return (this.Rx.GetHashCode() * 397) ^ this.Tx.GetHashCode();
            }
        }
        // ReSharper restore NonReadonlyMemberInGetHashCode

        [SuppressMessage("ReSharper", "NonReadonlyMemberInGetHashCode")]
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}", this.Rx, this.Tx);
        }
    }
}
