using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Foundation.Common.Networking
{
    /// <summary>
    /// The system's DNS resolver cache.
    /// </summary>
    public static class DnsCache
    {
        /// <summary>
        /// Flushes every cached name; throws <see cref="Win32Exception"/> when the resolver refuses.
        /// </summary>
        public static void Clear()
        {
            if (!DnsFlushResolverCache())
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
        }

        [DllImport("dnsapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool DnsFlushResolverCache();
    }
}
