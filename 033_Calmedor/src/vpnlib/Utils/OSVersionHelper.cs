using System;

namespace vpnlib.Utils
{
    internal static class OSVersionHelper
    {
        public static bool IsWindowsVistaOrGreater
        {
            get { return IsWindowsNT(6, 0); }
        }

        public static bool IsWindows7OrGreater
        {
            get { return IsWindowsNT(6, 1); }
        }

        private static bool IsWindowsNT(int major, int minor)
        {
            OperatingSystem os = Environment.OSVersion;
            return os.Platform == PlatformID.Win32NT && os.Version >= new Version(major, minor);
        }
    }
}
