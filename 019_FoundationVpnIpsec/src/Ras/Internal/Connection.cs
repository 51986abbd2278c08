/*
 * Represents one active RAS connection. Identity fields are copied from a RASCONN snapshot at
 * construction, while the endpoint properties and the statistics query the native connection
 * afresh on every call, each through an unmanaged buffer freed in finally. Hanging up goes through
 * the static HangUp, which issues RasHangUp and then polls the connection status until the native
 * side stops reporting it, so awaiting it returns only once the connection is gone.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Foundation.Annotations;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Enums;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class Connection : IConnection
{
    /// <summary>
    /// RAS error code that HangUp accepts like success, because there is no connection left to end.
    /// </summary>
    private const int ErrorNoConnection = 668;

    public Connection(RASCONN rasConnection)
    {
        CorrelationId = rasConnection.correlationId;
        EntryId = rasConnection.entryId;
        DeviceName = rasConnection.deviceName;
        Handle = new RasConnectionHandle(rasConnection.handle);
    }

    public ConnectionHandle Handle { get; }

    public Guid CorrelationId { get; }

    public Guid EntryId { get; }

    public string DeviceName { get; }

    /// <summary>
    /// Each read calls RasGetConnectStatus, so reading both endpoints makes two native calls, and
    /// either one goes through RasErrorHelper.ThrowIfNotSuccess if the connection has dropped
    /// meanwhile.
    /// </summary>
    public IPAddress LocalEndPoint => ConvertIPAddress(GetStatus(Handle).localEndPoint);

    public IPAddress RemoteEndPoint => ConvertIPAddress(GetStatus(Handle).remoteEndPoint);

    public static async Task HangUp(ConnectionHandle handle)
    {
        Check.NotNull(handle, nameof(handle));

        // One call: success, or no connection left to hang up, then waits below until it is gone.
        var ret = NativeMethods.RasHangUp(handle);

        if ((ret == (int) RasErrors.SUCCESS) || (ret == ErrorNoConnection))
        {
            // Polls every 50 ms; the loop ends at the first status call that returns anything but
            // zero.
            while (IsConnectionActive(handle))
            {
                await Task.Delay(50).ConfigureAwait(false);
            }

            // A further second passes before the managed wrapper is marked invalid, so the call
            // lasts at least one second even when the connection was already gone.
            await Task.Delay(1000).ConfigureAwait(false);
            handle.SetHandleAsInvalid();
        }
        else
        {
            // Any other code leaves the handle valid and surfaces as the exception built by
            // RasErrorHelper.
            throw RasErrorHelper.CreateRasException(ret);
        }
    }

    private static RASCONNSTATUS GetStatus(ConnectionHandle handle)
    {
        var size = Marshal.SizeOf(typeof(RASCONNSTATUS));
        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            // The size field has to hold the structure size before marshalling so the native call
            // can tell which layout it was given; the filled buffer is then read back into a new
            // struct.
            var status = new RASCONNSTATUS { size = size };
            Marshal.StructureToPtr(status, buffer, true);
            RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasGetConnectStatus(handle, buffer));

            return (RASCONNSTATUS) Marshal.PtrToStructure(buffer, typeof(RASCONNSTATUS));
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Same native call as GetStatus, but a failure comes back as false instead of being thrown,
    /// which lets the HangUp loop end once the connection disappears.
    /// </summary>
    private static bool IsConnectionActive(ConnectionHandle handle)
    {
        var size = Marshal.SizeOf(typeof(RASCONNSTATUS));
        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(new RASCONNSTATUS() { size = size }, buffer, true);
            return NativeMethods.RasGetConnectStatus(handle, buffer) == 0;
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// IPv4 takes only the first four bytes of addr and IPv6 the whole array; for example bytes
    /// 192, 168, 1, 1 followed by more bytes give 192.168.1.1. Any other endpoint type throws.
    /// </summary>
    private static IPAddress ConvertIPAddress(RASTUNNELENDPOINT rasEndpoint)
    {
        IPAddress address;
        switch (rasEndpoint.type)
        {
            case RASTUNNELENDPOINTTYPE.IPv4:
                address = new IPAddress(rasEndpoint.addr.Take(4).ToArray());
                break;

            case RASTUNNELENDPOINTTYPE.IPv6:
                address = new IPAddress(rasEndpoint.addr);
                break;

            default:
                throw new InvalidOperationException($"Unsupported endpoint type: {rasEndpoint.type}");
        }

        return address;
    }

    /// <summary>
    /// Reads this connection's byte counters through RasGetConnectionStatistics, with the same
    /// size-then-marshal pattern as GetStatus.
    /// </summary>
    public ConnectionStatistics GetConnectionStatistics()
    {
        var size = Marshal.SizeOf(typeof(RAS_STATS));
        var rasBuffer = new RAS_STATS { size = size };
        var buffer = Marshal.AllocHGlobal(size);
        try
        {
            Marshal.StructureToPtr(rasBuffer, buffer, true);
            RasErrorHelper.ThrowIfNotSuccess(NativeMethods.RasGetConnectionStatistics(Handle, buffer));

            rasBuffer = (RAS_STATS) Marshal.PtrToStructure(buffer, typeof(RAS_STATS));
            return new ConnectionStatistics(rasBuffer.bytesReceived, rasBuffer.bytesTransmitted);
        }
        finally
        {
            Marshal.FreeHGlobal(buffer);
        }
    }

    public Task HangUp()
    {
        return HangUp(Handle);
    }
}
