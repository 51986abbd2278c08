using System;
using System.Globalization;

namespace Foundation.Common
{
    public static class ChronoExtensions
    {
        extension(Chrono)
        {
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
}
