using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Calmedor.Common {
    /// <summary>
    /// OSVersionHelper provides static methods to check the running OS against known versions known by this library.
    /// </summary>
    public abstract class OSVersionHelper {
        [DllImport("kernel32.dll")]
        private static extern bool VerifyVersionInfo([In] ref OsVersionInfoEx versionInfo, uint typeMask, ulong conditionMask);
        [DllImport("kernel32.dll")]
        private static extern ulong VerSetConditionMask(ulong conditionMask, uint typeBitMask, byte condition);

        private static ulong? conditionMask;
        private static uint? typeMask;

        /// <summary>
        /// Each entry is major, minor and service pack major. Windows 8.1 and 10 are only seen as
        /// such when the process is manifested for them; otherwise the system may report an older
        /// version and these checks return false.
        /// </summary>
        private static readonly Dictionary<KnownOS, VersionRequirement> MAP = new Dictionary<KnownOS, VersionRequirement>() {
            { KnownOS.WindowsXP, new VersionRequirement(5, 1, 0) },
            { KnownOS.WindowsXPSP1, new VersionRequirement(5, 1, 1) },
            { KnownOS.WindowsXPSP2, new VersionRequirement(5, 1, 2) },
            { KnownOS.WindowsXPSP3, new VersionRequirement(5, 1, 3) },
            { KnownOS.WindowsVista, new VersionRequirement(6, 0, 0) },
            { KnownOS.WindowsVistaSP1, new VersionRequirement(6, 0, 1) },
            { KnownOS.WindowsVistaSP2, new VersionRequirement(6, 0, 2) },
            { KnownOS.Windows7, new VersionRequirement(6, 1, 0) },
            { KnownOS.Windows7SP1, new VersionRequirement(6, 1, 1) },
            { KnownOS.Windows8, new VersionRequirement(6, 2, 0) },
            { KnownOS.Windows8Point1, new VersionRequirement(6, 3, 0) },
            { KnownOS.Windows10, new VersionRequirement(10, 0, 0) }
        };

        /// <summary>
        /// Enumeration for checking against a relatively known version of the OS
        /// </summary>
        public enum KnownOS {
            WindowsXP,
            WindowsXPSP1,
            WindowsXPSP2,
            WindowsXPSP3,
            WindowsVista,
            WindowsVistaSP1,
            WindowsVistaSP2,
            Windows7,
            Windows7SP1,
            Windows8,
            Windows8Point1,
            Windows10,
        }

        /// <summary>
        ///  Checks to see if the running OS is same or later than a particular OS version
        /// </summary>
        /// <param name="major">major OS version</param>
        /// <param name="minor">minor OS version</param>
        /// <param name="sp">service pack major version</param>
        /// <returns>true if the running OS is the same or later than the one represented by the 3 parameters, false otherwise</returns>
        public static bool IsWindowsVersionOrGreater(uint major, uint minor, ushort sp) {
            OsVersionInfoEx versionInfo = default;
            if (!conditionMask.HasValue) {
                // Each call ORs a condition for one field into the mask: 2 is the major version, 1
                // the minor and 32 the service pack major, each with condition 3 (greater or
                // equal). The mask is built once and cached.
                conditionMask = VerSetConditionMask(VerSetConditionMask(VerSetConditionMask(0L, 2u, 3), 1u, 3), 32u, 3);
            }

            if (!typeMask.HasValue) {
                // These bits tell VerifyVersionInfo which fields of the structure to compare, and
                // they must match the fields set in the condition mask above.
                typeMask = (uint)(0x2 | 0x1 | 0x20);
            }

            // The size has to be set from the managed layout so the structure is accepted; all
            // fields left at their defaults are ignored because their bits are not in the type
            // mask.
            versionInfo.DwOSVersionInfoSize = (uint)Marshal.SizeOf(versionInfo);
            versionInfo.DwMajorVersion = major;
            versionInfo.DwMinorVersion = minor;
            versionInfo.WServicePackMajor = sp;
            // The condition mask's per-field rules make the check hierarchical: for 6.1 SP1, any
            // 6.2 or 10.0 system passes regardless of its service pack.
            return VerifyVersionInfo(ref versionInfo, typeMask.Value, conditionMask.Value);
        }


        /// <summary>
        /// Checks to see if the running OS is the same or later than one the specified KnownOS
        /// </summary>
        /// <param name="os">the OS to check against running OS</param>
        /// <returns>true if the running OS is the same or later than the one passed in as argument</returns>
        public static bool IsWindowsVersionOrGreater(KnownOS os) {
            bool retVal;
            try {
                // An enum value with no map entry throws KeyNotFoundException, which is rethrown
                // below as ArgumentException.
                VersionRequirement kos = MAP[os];
                bool? rv = kos.ReadResult();
                // The answer is computed on the first call for each OS and then reused, because
                // the running OS does not change during the process. Two threads may both compute
                // it, and both write the same value.
                if (!rv.HasValue) {
                    kos.WriteResult(IsWindowsVersionOrGreater(kos.ReadMajor(), kos.ReadMinor(), kos.ReadServicePack()));
                }
                rv = kos.ReadResult();
                retVal = rv.Value;
            }
            catch (KeyNotFoundException e) {
                throw new ArgumentException("Unknown OS", e);
            }
            return retVal;
        }


        /// <summary>
        /// Checks if running OS is same or later than Windows 7
        /// </summary>
        public static bool IsWindows7OrGreater { get => IsWindowsVersionOrGreater(KnownOS.Windows7); }
        /// <summary>
        /// Checks if running OS is same or later than Windows 8
        /// </summary>
        public static bool IsWindows8OrGreater { get => IsWindowsVersionOrGreater(KnownOS.Windows8); }
        /// <summary>
        /// Checks if running OS is same or later than Windows 10
        /// </summary>
        public static bool IsWindows10OrGreater { get => IsWindowsVersionOrGreater(KnownOS.Windows10); }

        /// <summary>
        /// Holds one version requirement and its cached result; a null result means it has not been
        /// checked yet.
        /// </summary>
        private sealed class VersionRequirement {
            private readonly uint major;
            private readonly uint minor;
            private readonly ushort sp;
            private bool? rv;

            public VersionRequirement(uint major, uint minor, ushort sp) {
                this.major = major;
                this.minor = minor;
                this.sp = sp;
            }

            public uint ReadMajor() { return major; }
            public uint ReadMinor() { return minor; }
            public ushort ReadServicePack() { return sp; }

            public bool? ReadResult() { return rv; }
            public void WriteResult(bool? rv) { this.rv = rv; }
        };

        [StructLayout(LayoutKind.Sequential)]
        private struct OsVersionInfoEx {
            /// <summary>
            /// Size of this structure
            /// </summary>
            public uint DwOSVersionInfoSize;
            public uint DwMajorVersion;
            public uint DwMinorVersion;
            public uint DwBuildNumber;
            public uint DwPlatformId;
            /// <summary>
            /// Fixed 128-character inline buffer, matching the native structure's layout, so the
            /// marshalled size is correct.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string SzCSDVersion;
            public ushort WServicePackMajor;
            public ushort WServicePackMinor;
            public ushort WSuiteMask;
            public byte WProductType;
            public byte WReserved;
        }

    }
}
