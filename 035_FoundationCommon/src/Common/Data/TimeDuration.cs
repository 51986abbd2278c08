using System;

namespace Foundation.Common.Data
{
    /// <summary>
    /// A length of time as an event property; it converts from TimeSpan.
    /// </summary>
    public readonly struct TimeDuration : IEquatable<TimeDuration>
    {
        public static readonly TimeDuration Zero = new TimeDuration(TimeSpan.Zero);

        private TimeDuration(TimeSpan value)
        {
            Value = value;
        }

        public TimeSpan Value { get; }

        public static implicit operator TimeDuration(TimeSpan value) => new TimeDuration(value);

        public bool Equals(TimeDuration other) => Value.Equals(other.Value);

        public override bool Equals(object obj) => obj is TimeDuration other && Equals(other);

        public override int GetHashCode() => Value.GetHashCode();

        public override string ToString() => Value.ToString();
    }
}
