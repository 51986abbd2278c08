using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace RASAPI
{
    /// <summary>
    /// Providing functionalities to manager RAS connections.
    /// </summary>
    public class RASManager
    {
        [DllImport("rasapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern uint RasEnumEntries(IntPtr reserved, IntPtr lpszPhonebook, [Out][In] RASENTRYNAME[] lprasentryname, ref int lpcb, ref int lpcEntries);

        [DllImport("rasapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RasEnumConnections([Out][In] RASCONN[] lprasconn, ref int lpcb, ref int lpcConnections);
        
        //Note that this DLL is loaded at run-time, this may case a problem if the user executes the build in a PC that does not have RASAPI32.DLL.
        [DllImport("RASAPI32", CharSet = CharSet.Auto, SetLastError = true)]
        private static extern int RasGetConnectStatus(IntPtr hrasconn, ref RASCONNSTATUS lprasconnstatus);
        
        private const int MAX_PATH = 260;
        private const int RAS_MaxDeviceType = 16;
        private const int RAS_MaxPhoneNumber = 128;
        private const int RAS_MaxEntryName = 256;
        private const int RAS_MaxDeviceName = 128;
        private const int RAS_Connected = 0x2000; //8192

        private int rasConnectionsAmount;

        private RASErrorCodes errorCodeList = new RASErrorCodes();

        public RASManager()
        {
        }

        /// <summary>
        /// Gets the names of the RAS entries, for example the names of dial-up connections.
        /// </summary>
        /// <returns>An array with RAS entries names, if no entries found the method returns empty array.</returns>
        public string[] GetEntryNames()
        {
            int fileSize = Marshal.SizeOf(typeof(RASENTRYNAME));
            int entriesAmount = 0;
            RASENTRYNAME[] entries = new RASENTRYNAME[1];
            entries[0].dwSize = Marshal.SizeOf(typeof(RASENTRYNAME));
            // The first call is made with room for one entry only, so that entriesAmount reports
            // how many entries exist; its return code is not checked.
            RasEnumEntries(IntPtr.Zero, IntPtr.Zero, entries, ref fileSize, ref entriesAmount);
            if (entriesAmount == 0)
            {//No entries found.
                return new string[0];
            }
            string[] resArray = new string[entriesAmount];
            // Every element needs dwSize set before the second call, and fileSize must cover the
            // whole array in bytes.
            entries = new RASENTRYNAME[entriesAmount];
            for (int i = 0; i < entriesAmount; ++i)
            {
                entries[i].dwSize = Marshal.SizeOf(typeof(RASENTRYNAME));
            }
            // If entries are added between the two calls, the count can change and this call's
            // result is not checked.
            RasEnumEntries(IntPtr.Zero, IntPtr.Zero, entries, ref fileSize, ref entriesAmount);
            for (int i = 0; i < entriesAmount; i++)
            {
                resArray[i] = entries[i].szEntryName;
            }
            return resArray;
        }

        /// <summary>
        /// Gets all active RAS connections
        /// </summary>
        /// <returns>A array of RASCONN objects, each element contains information about a RAS connection.</returns>
        public RASCONN[] GetRasConnections()
        {
            int res;
            // The array holds up to RAS_MaxEntryName (256) slots, so at most 256 connections can
            // be returned; the unused tail stays default with null names.
            RASCONN[] rasConnectionsStruct = new RASCONN[RAS_MaxEntryName];
            rasConnectionsStruct.Initialize();
            // Only the first element needs dwSize; RasEnumConnections reads it from the first
            // structure to decide which layout version the buffer uses.
            rasConnectionsStruct[0].dwSize = Marshal.SizeOf(typeof(RASCONN));
            // lpcb must describe the whole buffer in bytes, e.g. a 256-element array gives 256
            // times the size of one RASCONN.
            int structBuffSize = rasConnectionsStruct[0].dwSize * rasConnectionsStruct.Length;

            // The connection count is stored in a field so that GetRasConnectionNames and
            // GetConnectedRasEntries can read it after this call; sharing one instance between
            // threads mixes counts.
            res = RasEnumConnections(rasConnectionsStruct, ref structBuffSize, ref rasConnectionsAmount);
            if (res != 0)
            {
                throw new Exception(errorCodeList.GetDescription(res));
            }
            // The returned array always has 256 elements, not rasConnectionsAmount; callers must
            // bound their loops by the count or skip empty names.
            return rasConnectionsStruct;
        }

        /// <summary>
        /// Gets the unique name of all active RAS connections.
        /// </summary>
        /// <returns>The unique name of all active connections.</returns>
        public string[] GetRasConnectionNames()
        {
            var res = new List<string>();
            RASCONN[] connections = GetRasConnections();
            if (rasConnectionsAmount == 0)
            {//No active connections found.
                return new string[0];
            }
            foreach (RASCONN conn in connections)
            {
                if (!String.IsNullOrEmpty(conn.szEntryName))
                {
                    res.Add(conn.szEntryName);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Gets all RAS connections which have "Connected" status.
        /// </summary>
        /// <returns>An array with RAS connections.</returns> 
        public string[] GetConnectedRasEntries()
        {
            var res = new List<string>();
            RASCONN[] rasConn = GetRasConnections();
            RASCONNSTATUS rasStatus = new RASCONNSTATUS();
            // dwSize is set once and reused; RasGetConnectStatus overwrites the other fields on
            // every call.
            rasStatus.dwSize = Marshal.SizeOf(typeof(RASCONNSTATUS));
            // The loop runs only up to the count from the last enumeration, not the 256-element
            // array length.
            for (int i = 0; i < rasConnectionsAmount; i++)
            {
                RASCONN conn = rasConn[i];
                int ret = RasGetConnectStatus(conn.hrasconn, ref rasStatus);
                if (ret != 0)
                {
                    throw new Exception(ret.ToString());
                }
                // Only the fully established state counts; connections still dialing or
                // authenticating are left out.
                if (rasStatus.rasconnstate == RAS_Connected)
                {
                    res.Add(conn.szEntryName);
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Pack = 4 and the +1 sizes for the terminating character must match the native layout, or
        /// dwSize will be rejected by the API.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack =4)]
        struct RASENTRYNAME
        {
            public int dwSize;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            public string szEntryName;
            public int dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH + 1)]
            public string szPhonebook;
        }

        /// <summary>
        /// Used to enumerate active RAS connections.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto, Pack = 4)]
        public struct RASCONN
        {
            public int dwSize;
            public IntPtr hrasconn;
            //Contains the entry name for the RAS connection.
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxEntryName + 1)]
            public string szEntryName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
            public string szDeviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
            public string szDeviceName;
            /// <summary>
            /// This field is MAX_PATH long without +1, unlike the other strings, and follows the
            /// native declaration.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_PATH)]
            public string szPhonebook;
            public int dwSubEntry;
        }

        /// <summary>
        /// Contains information about the state of a remote access connection.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct RASCONNSTATUS
        {
            public int dwSize;
            public int rasconnstate;
            public int dwError;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceType + 1)]
            public string szDeviceType;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxDeviceName + 1)]
            public string szDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = RAS_MaxPhoneNumber + 1)]
            public string szPhoneNumber;
        }
    }
}
