using System;
using System.Globalization;

namespace Foundation.Common
{
    /// <summary>
    /// Conversions between times and Unix time (since 1970-01-01 UTC). A DateTime of unspecified
    /// kind counts as local time.
    /// </summary>
    public static class Chrono
    {
        public static long ToUnixTimeMilliseconds(DateTimeOffset time) => time.ToUnixTimeMilliseconds();

        public static long ToUnixTimeMilliseconds(this DateTime time) => new DateTimeOffset(time).ToUnixTimeMilliseconds();

        public static long ToUnixTimeSeconds(DateTimeOffset time) => time.ToUnixTimeSeconds();

        public static long ToUnixTimeSeconds(DateTime time) => new DateTimeOffset(time).ToUnixTimeSeconds();

        public static DateTimeOffset FromUnixTimeMilliseconds(long milliseconds) => DateTimeOffset.FromUnixTimeMilliseconds(milliseconds);

        public static DateTimeOffset FromUnixTimeSeconds(long seconds) => DateTimeOffset.FromUnixTimeSeconds(seconds);

        /// <summary>
        /// Reads an ISO 8601 time in UTC, e.g. "2016-02-01T00:55:11Z" (fractions of a second
        /// allowed); false for any other text.
        /// </summary>
        public static bool TryParseIso8601Utc(string text, out DateTimeOffset time)
        {
            var formats = new[] { "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF'Z'" };
            return DateTimeOffset.TryParseExact(text, formats, CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time);
        }
    }
}
