/*
 * Lists the RAS connections that are currently active. GetActiveConnections calls
 * RasEnumConnections in a loop, growing the buffer to the size the call reports until the records
 * fit. ConnectionWatcher uses that snapshot directly, and EnumerateActiveConnections takes it at
 * once but wraps each record in a Connection lazily as the result is enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class ConnectionCatalog : IConnectionCatalog
{
    private const int ErrorBufferTooSmall = 603;

    internal static IReadOnlyCollection<RASCONN> GetActiveConnections()
    {
        var cb = Marshal.SizeOf(typeof(RASCONN));
        // Starts with room for one record; on the buffer-too-small result the call writes the
        // needed byte count into lpcb, and the next pass allocates that much after finally has
        // freed the old buffer.
        var lpcb = new IntPtr(cb);
        var lpcConnections = IntPtr.Zero;

        while (true)
        {
            var rasConnection = new RASCONN { size = cb };
            var lprasConn = Marshal.AllocHGlobal(lpcb);
            try
            {
                Marshal.StructureToPtr(rasConnection, lprasConn, true);
                var ret = NativeMethods.RasEnumConnections(lprasConn, ref lpcb, ref lpcConnections);

                if (ret == ErrorBufferTooSmall)
                {
                    continue;
                }

                RasErrorHelper.ThrowIfNotSuccess(ret);

                var connectionCount = lpcConnections.ToInt32();
                return lprasConn.CreateArrayOfUnmanagedStructures<RASCONN>(cb, connectionCount);
            }
            finally
            {
                Marshal.FreeHGlobal(lprasConn);
            }
        }
    }

    public IEnumerable<IConnection> EnumerateActiveConnections()
    {
        return GetActiveConnections().Select(rasConnection => new Connection(rasConnection));
    }
}
