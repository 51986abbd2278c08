// Stand-in for DotRas: an active RAS connection, listed and hung up through rasapi32.
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace DotRas
{
    public partial class RasConnection
    {
        private RasConnection(NativeMethods.RASCONN native)
        {
            Handle = new RasHandle(native.handle);
            EntryName = native.entryName;
            Device = new RasDevice(native.deviceName, native.deviceType);
        }

        public RasHandle Handle { get; private set; }
        public string EntryName { get; private set; }
        public RasDevice Device { get; private set; }

        public static ReadOnlyCollection<RasConnection> GetActiveConnections()
        {
            int size = Marshal.SizeOf(typeof(NativeMethods.RASCONN));
            int cb = size, count = 0;
            var connections = new NativeMethods.RASCONN[1];
            connections[0].size = size;
            int result = NativeMethods.RasEnumConnections(connections, ref cb, ref count);
            if (result == NativeMethods.ERROR_BUFFER_TOO_SMALL)
            {
                connections = new NativeMethods.RASCONN[cb / size];
                connections[0].size = size;
                result = NativeMethods.RasEnumConnections(connections, ref cb, ref count);
            }
            NativeMethods.Check(result);
            return connections.Take(count).Select(c => new RasConnection(c)).ToList().AsReadOnly();
        }

        public RasConnectionStatus GetConnectionStatus()
        {
            var status = new NativeMethods.RASCONNSTATUS { size = Marshal.SizeOf(typeof(NativeMethods.RASCONNSTATUS)) };
            NativeMethods.Check(NativeMethods.RasGetConnectStatus(Handle.Value, ref status));
            return new RasConnectionStatus((RasConnectionState)status.connectionState);
        }

        /// <summary>
        /// Hangs up and waits until RAS has released the connection, as RasHangUp requires.
        /// </summary>
        public void HangUp()
        {
            HangUp(Handle.Value);
        }

        internal static void HangUp(IntPtr handle)
        {
            NativeMethods.Check(NativeMethods.RasHangUp(handle));
            var status = new NativeMethods.RASCONNSTATUS { size = Marshal.SizeOf(typeof(NativeMethods.RASCONNSTATUS)) };
            for (int i = 0; i < 300 && NativeMethods.RasGetConnectStatus(handle, ref status) != NativeMethods.ERROR_INVALID_HANDLE; i++)
                Thread.Sleep(10);
        }
    }
}
