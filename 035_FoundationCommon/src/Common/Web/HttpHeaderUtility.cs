using System;
using System.Globalization;

namespace Foundation.Common.Web
{
    public static class HttpHeaderUtility
    {
        /// <summary>
        /// A User-Agent value that names the system: "Mozilla/5.0 (Windows NT 10.0; Win64; x64)".
        /// </summary>
        public static string SystemUserAgent
        {
            get
            {
                var version = Environment.OSVersion.Version;
                var platform = Environment.Is64BitOperatingSystem
                    ? (Environment.Is64BitProcess ? "; Win64; x64" : "; WOW64")
                    : string.Empty;
                return string.Format(CultureInfo.InvariantCulture, "Mozilla/5.0 (Windows NT {0}.{1}{2})",
                    version.Major, version.Minor, platform);
            }
        }
    }
}
