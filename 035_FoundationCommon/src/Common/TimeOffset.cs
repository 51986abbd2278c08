using System;
using System.Globalization;

namespace Foundation.Common
{
    /// <summary>
    /// A point in time that may be absent: a reference to it is null when no time is known. Times
    /// compare by the instant they stand for, whatever their offset.
    /// </summary>
    public sealed class TimeOffset : IEquatable<TimeOffset>
    {
        private readonly DateTimeOffset _value;

        private TimeOffset(DateTimeOffset value)
        {
            _value = value;
        }

        public static implicit operator TimeOffset(DateTimeOffset value) => new TimeOffset(value);

        public static implicit operator TimeOffset(DateTime value) => new TimeOffset(new DateTimeOffset(value));

        public static implicit operator DateTimeOffset(TimeOffset value) => value._value;

        public long ToUnixTimeSeconds() => _value.ToUnixTimeSeconds();

        public bool Equals(TimeOffset other) => !ReferenceEquals(other, null) && _value.Equals(other._value);

        public override bool Equals(object obj) => Equals(obj as TimeOffset);

        public override int GetHashCode() => _value.GetHashCode();

        /// <summary>
        /// ISO 8601 in UTC, e.g. "2016-02-01T00:55:11Z".
        /// </summary>
        public override string ToString() => _value.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
    }
}
