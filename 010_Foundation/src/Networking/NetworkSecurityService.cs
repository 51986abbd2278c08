using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Foundation.Networking
{
    /// <summary>
    /// Asks the WLAN service about the adapter's current connection: a network is safe when its
    /// connection uses security (any authentication other than open with no cipher).
    /// </summary>
    internal sealed class NetworkSecurityService : INetworkSecurityService
    {
        private const int ClientVersion = 2;
        private const int WlanIntfOpcodeCurrentConnection = 7;

        public bool IsWirelessNetworkSafe(Guid adapterId)
        {
            var error = NativeMethods.WlanOpenHandle(ClientVersion, IntPtr.Zero, out _, out var clientHandle);
            if (error != 0)
            {
                throw new Win32Exception(error);
            }

            try
            {
                error = NativeMethods.WlanQueryInterface(clientHandle, ref adapterId, WlanIntfOpcodeCurrentConnection,
                    IntPtr.Zero, out _, out var data, IntPtr.Zero);
                if (error != 0)
                {
                    throw new Win32Exception(error);
                }

                try
                {
                    var attributes = Marshal.PtrToStructure<WlanConnectionAttributes>(data);
                    return attributes.SecurityAttributes.SecurityEnabled;
                }
                finally
                {
                    NativeMethods.WlanFreeMemory(data);
                }
            }
            finally
            {
                NativeMethods.WlanCloseHandle(clientHandle, IntPtr.Zero);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WlanConnectionAttributes
        {
            public int InterfaceState;
            public int ConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string ProfileName;
            public WlanAssociationAttributes AssociationAttributes;
            public WlanSecurityAttributes SecurityAttributes;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WlanAssociationAttributes
        {
            public uint SsidLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] Ssid;
            public int BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] Bssid;
            public int PhyType;
            public uint PhyIndex;
            public uint SignalQuality;
            public uint RxRate;
            public uint TxRate;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WlanSecurityAttributes
        {
            [MarshalAs(UnmanagedType.Bool)]
            public bool SecurityEnabled;
            [MarshalAs(UnmanagedType.Bool)]
            public bool OneXEnabled;
            public int AuthAlgorithm;
            public int CipherAlgorithm;
        }

        private static class NativeMethods
        {
            [DllImport("wlanapi.dll")]
            public static extern int WlanOpenHandle(int clientVersion, IntPtr reserved, out int negotiatedVersion, out IntPtr clientHandle);

            [DllImport("wlanapi.dll")]
            public static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr reserved);

            [DllImport("wlanapi.dll")]
            public static extern int WlanQueryInterface(IntPtr clientHandle, ref Guid interfaceGuid, int opCode,
                IntPtr reserved, out int dataSize, out IntPtr data, IntPtr opcodeValueType);

            [DllImport("wlanapi.dll")]
            public static extern void WlanFreeMemory(IntPtr memory);
        }
    }
}
