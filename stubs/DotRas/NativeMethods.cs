// Stand-in for DotRas: the rasapi32.dll structures and functions that the classes below wrap.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DotRas
{
    internal static class NativeMethods
    {
        private const string RasApi = "rasapi32.dll";
        public const int MaxEntryName = 256, MaxPath = 260, MaxAreaCode = 10, MaxPhoneNumber = 128, MaxDeviceType = 16,
            MaxDeviceName = 128, MaxPadType = 32, MaxX25Address = 200, MaxFacilities = 200, MaxUserData = 200,
            MaxDnsSuffix = 256, UNLEN = 256, PWLEN = 256, DNLEN = 15;
        public const int ERROR_SUCCESS = 0, ERROR_INVALID_HANDLE = 6, ERROR_BUFFER_TOO_SMALL = 603;
        public const uint RASEO_RemoteDefaultGateway = 0x10, RASEO_RequireEncryptedPassword = 0x400, RASEO_RequireMSEncryptedPassword = 0x800,
            RASEO_RequireChap = 0x08000000, RASEO_RequireMSChap = 0x10000000, RASEO_RequireMSChap2 = 0x20000000;
        public const uint RASEO2_SecureFileAndPrint = 0x1, RASEO2_SecureClientForMSNet = 0x2, RASEO2_UsePreSharedKey = 0x10,
            RASEO2_ReconnectIfDropped = 0x100, RASEO2_RegisterIpWithDns = 0x4000, RASEO2_UseDnsSuffixForRegistration = 0x8000,
            RASEO2_DisableMobility = 0x00200000;
        public const int RASNP_Ip = 0x4, RASNP_Ipv6 = 0x8;
        public const int RASCM_UserName = 0x1, RASCM_Password = 0x2, RASCM_Domain = 0x4, RASCM_PreSharedKey = 0x10,
            RASCM_ServerPreSharedKey = 0x20, RASCM_DDMPreSharedKey = 0x40;
        public const int RASCN_Connection = 0x1, RASCN_Disconnection = 0x2;

        public delegate bool RasDialFunc2(IntPtr callbackId, int subEntryId, IntPtr handle, int message, int state, int errorCode, int extendedErrorCode);

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASCONN
        {
            public int size;
            public IntPtr handle;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxEntryName + 1)] public string entryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceType + 1)] public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceName + 1)] public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string phoneBook;
            public int subEntryId;
            public Guid entryId;
            public int flags;
            public long luid;
            public Guid correlationId;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASTUNNELENDPOINT
        {
            public int type;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] addr;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASCONNSTATUS
        {
            public int size;
            public int connectionState;
            public int errorCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceType + 1)] public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceName + 1)] public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPhoneNumber + 1)] public string phoneNumber;
            public RASTUNNELENDPOINT localEndPoint;
            public RASTUNNELENDPOINT remoteEndPoint;
            public int connectionSubState;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASCREDENTIALS
        {
            public int size;
            public int options;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)] public string userName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)] public string password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)] public string domain;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASDIALPARAMS
        {
            public int size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxEntryName + 1)] public string entryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPhoneNumber + 1)] public string phoneNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPhoneNumber + 1)] public string callbackNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = UNLEN + 1)] public string userName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = PWLEN + 1)] public string password;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = DNLEN + 1)] public string domain;
            public int subEntryId;
            public IntPtr callbackId;
            public int interfaceIndex;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASENTRYNAME
        {
            public int size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxEntryName + 1)] public string name;
            public int flags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath + 1)] public string phoneBookPath;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASDEVINFO
        {
            public int size;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceType + 1)] public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceName + 1)] public string deviceName;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASIPADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)] public byte[] addr;
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct RASIPV6ADDR
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] public byte[] addr;
        }

        /// <summary>
        /// The RASENTRY of Windows 7 and later.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        public struct RASENTRY
        {
            public int size;
            public uint options;
            public int countryId;
            public int countryCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxAreaCode + 1)] public string areaCode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPhoneNumber + 1)] public string phoneNumber;
            public int alternateOffset;
            public RASIPADDR address;
            public RASIPADDR dnsAddress;
            public RASIPADDR dnsAddressAlt;
            public RASIPADDR winsAddress;
            public RASIPADDR winsAddressAlt;
            public int frameSize;
            public int networkProtocols;
            public int framingProtocol;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string script;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string autoDialDll;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string autoDialFunc;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceType + 1)] public string deviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDeviceName + 1)] public string deviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPadType + 1)] public string x25PadType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxX25Address + 1)] public string x25Address;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxFacilities + 1)] public string x25Facilities;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxUserData + 1)] public string x25UserData;
            public int channels;
            public int reserved1;
            public int reserved2;
            public int subentries;
            public int dialMode;
            public int dialExtraPercent;
            public int dialExtraSampleSeconds;
            public int hangUpExtraPercent;
            public int hangUpExtraSampleSeconds;
            public int idleDisconnectSeconds;
            public int entryType;
            public int encryptionType;
            public int customAuthKey;
            public Guid id;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string customDialDll;
            public int vpnStrategy;
            public uint options2;
            public int options3;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxDnsSuffix)] public string dnsSuffix;
            public int tcpWindowSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxPath)] public string prerequisitePhoneBook;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MaxEntryName + 1)] public string prerequisiteEntryName;
            public int redialCount;
            public int redialPause;
            public RASIPV6ADDR ipv6DnsAddress;
            public RASIPV6ADDR ipv6DnsAddressAlt;
            public int ipv4InterfaceMetric;
            public int ipv6InterfaceMetric;
            public RASIPV6ADDR ipv6Address;
            public int ipv6PrefixLength;
            public int networkOutageTime;
        }

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasEnumEntries(IntPtr reserved, string phoneBook, [In, Out] RASENTRYNAME[] entries, ref int cb, ref int count);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasGetEntryProperties(string phoneBook, string entryName, IntPtr entry, ref int size, IntPtr deviceInfo, IntPtr deviceInfoSize);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasSetEntryProperties(string phoneBook, string entryName, IntPtr entry, int size, IntPtr deviceInfo, int deviceInfoSize);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasDeleteEntry(string phoneBook, string entryName);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasSetCredentials(string phoneBook, string entryName, ref RASCREDENTIALS credentials, [MarshalAs(UnmanagedType.Bool)] bool clear);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasEnumDevices([In, Out] RASDEVINFO[] devices, ref int cb, ref int count);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasEnumConnections([In, Out] RASCONN[] connections, ref int cb, ref int count);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasGetConnectStatus(IntPtr handle, ref RASCONNSTATUS status);

        [DllImport(RasApi)]
        public static extern int RasHangUp(IntPtr handle);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasDial(IntPtr dialExtensions, string phoneBook, ref RASDIALPARAMS dialParams, int notifierType, RasDialFunc2 notifier, out IntPtr handle);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasConnectionNotification(IntPtr handle, IntPtr eventHandle, int flags);

        [DllImport(RasApi, CharSet = CharSet.Unicode)]
        public static extern int RasGetErrorString(int error, StringBuilder text, int size);

        public static string GetErrorString(int error)
        {
            var text = new StringBuilder(512);
            return RasGetErrorString(error, text, text.Capacity) == ERROR_SUCCESS ? text.ToString() : "RAS error " + error;
        }

        public static void Check(int result)
        {
            if (result != ERROR_SUCCESS)
                throw new RasException(GetErrorString(result));
        }
    }

    public class RasException : Exception
    {
        public RasException(string message) : base(message)
        {
        }
    }
}
