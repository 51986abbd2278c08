using System;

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
    }
}
