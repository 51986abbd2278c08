/*
 * Reads Wi-Fi data from the native Windows WLAN API through P/Invoke: visible network names, and
 * the current connection for one interface or for every interface. Each public method opens a
 * client handle and asks the API for blocks of unmanaged memory. It copies those blocks into the
 * private sequential structs declared here, then frees them with WlanFreeMemory and closes the
 * handle in a finally block. The list structs read a count at offset 0 and an index at offset 4,
 * then copy fixed-size entries that start at offset 8. SSIDs are decoded from their raw bytes as
 * UTF-8, and bytes that do not decode give an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Calmedor.ComLib;

namespace WlanScanner
{
    abstract partial class WlanApi
    {
        #region DLL

        /// <summary>
        /// Every call below is treated as failed when it returns anything other than zero.
        /// </summary>
        [DllImport("Wlanapi.dll")]
        private static extern UInt32 WlanOpenHandle(UInt32 clientVersion, IntPtr pReserved, out UInt32 negotiatedVersion, out IntPtr clientHandle);

        [DllImport("Wlanapi.dll")]
        private static extern UInt32 WlanCloseHandle(IntPtr clientHandle, IntPtr pReserved);

        [DllImport("Wlanapi.dll")]
        private static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("Wlanapi.dll")]
        private static extern UInt32 WlanEnumInterfaces(IntPtr clientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("Wlanapi.dll")]
        private static extern uint WlanGetAvailableNetworkList(IntPtr clientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, uint flags, IntPtr pReserved, out IntPtr availableNetworkListPtr);

        [DllImport("wlanapi.dll")]
        static extern uint WlanQueryInterface(IntPtr clientHandle, [MarshalAs(UnmanagedType.LPStruct)] Guid interfaceGuid, WLAN_INTF_OPCODE OpCode, IntPtr pReserved, out uint pdwDataSize, ref IntPtr ppData, IntPtr pWlanOpcodeValueType);
        #endregion
        #region Struct

        /// <summary>
        /// The constructor fills the variable-length Items array by hand, because the marshaler
        /// cannot size an inline array from a count read at run time.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct InterfaceInfoList
	{
		public UInt32 NumberOfItems;
		public UInt32 Index;
		
		// WLAN_INTERFACE_INFO[]
		public InterfaceInfo[] Items;

		/// <summary>Initialize InterfaceInfoList from IntPtr.</summary>
		/// <param name="availableNetworkListPtr">Value of the IntPtr.</param>
		public InterfaceInfoList(IntPtr availableNetworkListPtr)
		{
			NumberOfItems = (UInt32)Marshal.ReadInt32(availableNetworkListPtr, 0);
			Index = (UInt32)Marshal.ReadInt32(availableNetworkListPtr, 4);

			// A count of zero yields an empty array, and the loop below does not run.
			Items = new InterfaceInfo[(int)NumberOfItems];

			for (int n = 0; n < NumberOfItems; n++)
			{
				// Entries follow the two 4-byte header fields, so entry n sits at base + 8 + n *
				// size. With a 532-byte entry (16-byte Guid, 512-byte name, 4-byte state), entry 2
				// starts at byte 1072.
				IntPtr destAddress = new IntPtr(availableNetworkListPtr.ToInt64() + 8L + (Marshal.SizeOf(typeof(InterfaceInfo)) * n));

				Items[n] = (InterfaceInfo)Marshal.PtrToStructure(destAddress, typeof(InterfaceInfo));
			}
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct InterfaceInfo
	{
		public Guid InterfaceGuid;

		/// <summary>
		/// With the Unicode charset, ByValTStr reserves 256 UTF-16 characters, or 512 bytes, inline
		/// in the struct.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string Description;

		public WLAN_INTERFACE_STATE State;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct AvailableNetworkList
	{
		public UInt32 NumberOfItems;
		public UInt32 Index;

		// Can't use generic list in structure for
		// marshalling to unmanaged code.
		public AvailableNetwork[] Networks;

		/// <summary>Initialize AvailableNetworkList from IntPtr.</summary>
		/// <param name="availableNetworkListPtr">Value of the IntPtr.</param>
		public AvailableNetworkList(IntPtr availableNetworkListPtr)
		{
			NumberOfItems = (UInt32)Marshal.ReadInt32(availableNetworkListPtr, 0);
			Index = (UInt32)Marshal.ReadInt32(availableNetworkListPtr, 4);

			Networks = new AvailableNetwork[(int)NumberOfItems];

			for (int n = 0; n < NumberOfItems; n++)
			{
				// Uses the same offset rule as the interface list: skip the 8 header bytes, then
				// step by the marshaled size of one entry.
				IntPtr destAddress = new IntPtr(availableNetworkListPtr.ToInt64() + 8L + (Marshal.SizeOf(typeof(AvailableNetwork)) * n));

				Networks[n] = (AvailableNetwork)Marshal.PtrToStructure(destAddress, typeof(AvailableNetwork));
			}
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct AvailableNetwork
	{
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string ProfileName;

		public Ssid Ssid;

		public DOT11_BSS_TYPE BssType;

		public UInt32 NumberOfBssids;

		/// <summary>
		/// A Boolean without MarshalAs marshals as a 4-byte Win32 BOOL in a struct, which keeps the
		/// later fields at their offsets.
		/// </summary>
		public Boolean NetworkConnectable;
		public UInt32 NotConnectableReason;

		public UInt32 NumberOfPhyTypes;
		/// <summary>
		/// Always holds 8 slots; NumberOfPhyTypes says how many of them are filled.
		/// </summary>
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]//WLAN_MAX_PHY_TYPE_NUMBER
		public DOT11_PHY_TYPE[] PhyTypes;

		public Boolean HasMorePhyTypes;
		public UInt32 SignalQuality;
		
		public Boolean SecurityEnabled;
		public DOT11_AUTH_ALGORITHM DefaultAuthAlgorithm;
		public DOT11_CIPHER_ALGORITHM DefaultCipherAlgorithm;

		public UInt32 Flags;
		public UInt32 Reserved;
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct Ssid 
	{
		/// <summary>
		/// Counts the meaningful bytes in Value, which always marshals as 32 bytes padded past the
		/// SSID.
		/// </summary>
		public UInt32 Length;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)] //DOT11_SSID_MAX_LENGTH
		public byte[] Value;

		/// <summary>
		/// Code page 65001 is UTF-8. The exception fallback makes invalid byte sequences throw, and
		/// ToString catches that.
		/// </summary>
		private static Encoding encoding = Encoding.GetEncoding(65001, EncoderFallback.ReplacementFallback, DecoderFallback.ExceptionFallback);

		public byte[] GetValueBytes()
		{
			if(Value == null)
				return null;
			// Take stops at Length, so an SSID of 4 bytes followed by 28 zero bytes returns just
			// the 4 bytes, and a Length above 32 returns all 32.
			return Value.Take((int)Length).ToArray();
		}
		
		/// <summary>Override ToString for display purposes.</summary>
		/// <returns>UTF8 encoded string.</returns>
		public override string ToString()
		{
			if(Value == null)
				return string.Empty;
			string str;
			try
			{
				str = encoding.GetString(GetValueBytes());
			}
			catch (DecoderFallbackException)
			{
				// Invalid UTF-8 becomes an empty string, so callers cannot tell it apart from a
				// zero-length SSID.
				str = string.Empty;

			}
			return str;
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	private struct MacAddress
	{
		[MarshalAs( UnmanagedType.ByValArray, SizeConst = 6 )]
		public byte[] Bytes;

		public byte[] GetBytes()
		{
			if(Bytes == null)
				return null;
			// ToArray returns a copy, so callers cannot change the struct's own array.
			return Bytes.ToArray();
		}
		
		/// <summary>Override ToString for display purposes.</summary>
		/// <returns>string of Mac Address.</returns>
		public override string ToString()
		{
			if(Bytes == null)
				return string.Empty;
			// BitConverter writes hyphen-separated pairs, so 00-1A-2B-3C-4D-5E becomes
			// 00:1A:2B:3C:4D:5E.
			return BitConverter.ToString(Bytes).Replace('-', ':');
		}
	}

	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct AssociationAttributes
	{
		public Ssid Ssid;
		public DOT11_BSS_TYPE BssType;
		public MacAddress Bssid;
		
		public DOT11_PHY_TYPE PhyType;
		public UInt32 PhyIndex;

		public UInt32 SignalQuality;
		public UInt32 RxRate;
		public UInt32 TxRate;
	}

	[StructLayout(LayoutKind.Sequential)]
	struct SecurityAttributes
	{
		/// <summary>
		/// Explicit 4-byte BOOL marshaling keeps AuthAlgorithm and CipherAlgorithm at their native
		/// offsets.
		/// </summary>
		[MarshalAs(UnmanagedType.Bool)]
		public Boolean IsSecurityEnabled;
		[MarshalAs(UnmanagedType.Bool)]
		public Boolean OneXEnabled;
		public DOT11_AUTH_ALGORITHM AuthAlgorithm;
		public DOT11_CIPHER_ALGORITHM CipherAlgorithm;
	}

	/// <summary>
	/// Copied from the block that WlanQueryInterface returns for the current-connection opcode.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
	struct ConnectionAttributes
	{
		public WLAN_INTERFACE_STATE State;
		public WLAN_CONNECTION_MODE ConnectionMode;
		[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
		public string ProfileName;
		public AssociationAttributes Association;
		public SecurityAttributes Security;
	}

	#endregion


        #region Util
        /// <summary>
        /// As an iterator, this does no work until enumerated. Its finally block runs when
        /// enumeration ends or the enumerator is disposed, so a caller that stops early must
        /// dispose it, as foreach does. It yields one SSID per available-network entry across all
        /// interfaces, so the same name can appear more than once.
        /// </summary>
        public static IEnumerable<string> EnumerateNetworkNames()
        {
            IntPtr clientHandle = IntPtr.Zero;
            IntPtr wlan_interface_info_list = IntPtr.Zero;
            IntPtr p = IntPtr.Zero;
            try
            {
                uint negotiatedVersion;
                // Requests client version 2. A yield break here still runs the finally block,
                // which skips pointers that are still zero.
                if (WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out clientHandle) != 0)
                    yield break;

                if (WlanEnumInterfaces(clientHandle, IntPtr.Zero, out wlan_interface_info_list) != 0)
                    yield break;
                InterfaceInfoList interfaceInfoList = new InterfaceInfoList(wlan_interface_info_list);

                foreach (var per in interfaceInfoList.Items)
                {
                    
                    // An interface whose query fails is skipped, and the remaining interfaces are
                    // still scanned. The same variable p receives each interface's list in turn.
                    if (WlanGetAvailableNetworkList(clientHandle, per.InterfaceGuid, 2, IntPtr.Zero, out p) != 0)
                        continue;

                    AvailableNetworkList availableNetworkList = new AvailableNetworkList(p);

                    foreach (var av in availableNetworkList.Networks)
                    {
                        // The SSID is decoded at the moment each item is yielded, so an entry
                        // whose bytes are not valid UTF-8 yields an empty string.
                        yield return av.Ssid.ToString();
                    }
                }
            }
            finally
            {
                // Memory blocks are released before the handle that produced them is closed.
                if (p != IntPtr.Zero)
                {
                    WlanFreeMemory(p);
                }
                if (wlan_interface_info_list != IntPtr.Zero)
                {
                    WlanFreeMemory(wlan_interface_info_list);
                }
                if (clientHandle != IntPtr.Zero)
                {
                    WlanCloseHandle(clientHandle, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Returns null when the handle cannot be opened, when the query fails, or when the
        /// interface is not in the connected state. Otherwise it returns the security flag and the
        /// SSID. Because this is not an iterator, the finally block runs before the caller receives
        /// the result.
        /// </summary>
        public static WifiInfo GetConnectedWifi(Guid interfaceID)
        {
            IntPtr clientHandle = IntPtr.Zero;
            IntPtr wlan_con_attr = IntPtr.Zero;
            try
            {
                uint negotiatedVersion;
                if (WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out clientHandle) != 0)
                    return null;

                uint conAttrSize;
                if (WlanQueryInterface(clientHandle, interfaceID, WLAN_INTF_OPCODE.wlan_intf_opcode_current_connection, IntPtr.Zero, out conAttrSize, ref wlan_con_attr, IntPtr.Zero) != 0)
                {
                    return null;
                }

                // The generic PtrToStructure copies the data into a managed struct, so wcAttr
                // stays valid after the finally block frees the block.
                ConnectionAttributes wcAttr = Marshal.PtrToStructure<ConnectionAttributes>(wlan_con_attr);
                if (wcAttr.State == WLAN_INTERFACE_STATE.wlan_interface_state_connected)
                {
                    WifiInfo inf = new WifiInfo();
                    inf.IsSecure = wcAttr.Security.IsSecurityEnabled;
                    // This can be empty if the SSID bytes are not valid UTF-8.
                    inf.Ssid = wcAttr.Association.Ssid.ToString();

                    return inf;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                if (wlan_con_attr != IntPtr.Zero)
                {
                    WlanFreeMemory(wlan_con_attr);
                }

                if (clientHandle != IntPtr.Zero)
                {
                    WlanCloseHandle(clientHandle, IntPtr.Zero);
                }
            }
        }

        /// <summary>
        /// Yields the SSID of each interface that reports the connected state. Interfaces whose
        /// query fails, or that are not connected, contribute nothing. Disposal follows the same
        /// rules as EnumerateNetworkNames.
        /// </summary>
        public static IEnumerable<string> EnumerateConnectedSsids()
        {
            IntPtr clientHandle = IntPtr.Zero;
            IntPtr wlan_interface_info_list = IntPtr.Zero;
            IntPtr wlan_con_attr = IntPtr.Zero;
            try
            {
                uint negotiatedVersion;
                if (WlanOpenHandle(2, IntPtr.Zero, out negotiatedVersion, out clientHandle) != 0)
                    yield break;

                if (WlanEnumInterfaces(clientHandle, IntPtr.Zero, out wlan_interface_info_list) != 0)
                    yield break;
                InterfaceInfoList interfaceInfoList = new InterfaceInfoList(wlan_interface_info_list);

                foreach (var per in interfaceInfoList.Items)
                {
                    uint conAttrSize;
                    // wlan_con_attr is passed by ref and reused for each interface in turn.
                    if (WlanQueryInterface(clientHandle, per.InterfaceGuid, WLAN_INTF_OPCODE.wlan_intf_opcode_current_connection, IntPtr.Zero, out conAttrSize, ref wlan_con_attr, IntPtr.Zero) != 0)
                        continue;

                    // The struct is copied before the yield, so the value handed to the caller
                    // does not depend on the unmanaged block.
                    ConnectionAttributes wcAttr = Marshal.PtrToStructure<ConnectionAttributes>(wlan_con_attr);
                    if (wcAttr.State == WLAN_INTERFACE_STATE.wlan_interface_state_connected)
                    {
                        yield return wcAttr.Association.Ssid.ToString();
                    }
                }
            }
            finally
            {
                if (wlan_con_attr != IntPtr.Zero)
                {
                    WlanFreeMemory(wlan_con_attr);
                }
                if (wlan_interface_info_list != IntPtr.Zero)
                {
                    WlanFreeMemory(wlan_interface_info_list);
                }
                if (clientHandle != IntPtr.Zero)
                {
                    WlanCloseHandle(clientHandle, IntPtr.Zero);
                }
            }
        }

        #endregion

    }

}
