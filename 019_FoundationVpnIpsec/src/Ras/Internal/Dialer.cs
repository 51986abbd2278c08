/*
 * Starts an asynchronous RAS dial and reports its progress. StartDial builds dial parameters from
 * the entry and credential, calls RasDial with a version-2 callback, and stores the returned
 * handle as the current one under a lock. RAS then calls RasDialCallback for each state: it raises
 * StateChanged, and on an error it hangs up and reports a failed completion, while on Connected it
 * reports success. OnCompleted raises DialCompleted on the thread pool and clears the current
 * handle, so CancelDial and Dispose only hang up a dial that has not yet completed.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class Dialer : IDialer
{
    private readonly object _currentConnectionLock;
    /// <summary>
    /// The callback delegate lives in a field so it stays reachable for as long as native code may
    /// call it; a delegate made inline at the call could be collected.
    /// </summary>
    private readonly Delegates.RasDialFunc2 _rasDialCallback;
    private ConnectionHandle _currentConnectionHandle;

    public Dialer()
    {
        _currentConnectionLock = new object();
        _rasDialCallback = RasDialCallback;
    }

    public event EventHandler<DialCompletedEventArgs> DialCompleted;

    public event EventHandler<ErrorEventArgs> Error;

    public event ValueEventHandler<RasDialState> StateChanged;

    private static ConnectionHandle Dial(string phoneBookPath, RASDIALPARAMS parameters, RASDIALEXTENSIONS extensions, Delegates.RasDialFunc2 callback)
    {
        // Stays null until RasDial assigns it, so Abort in the catch does nothing when the failure
        // came before a handle existed.
        RasConnectionHandle handle = null;

        var cbExtensions = Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
        var extBuffer = Marshal.AllocHGlobal(cbExtensions);
        try
        {
            // Both size fields are set before marshalling, because the native call reads them from
            // the buffer.
            extensions.size = cbExtensions;
            extensions.devSpecificInfo.size = Marshal.SizeOf(typeof(RASDEVSPECIFICINFO));

            Marshal.StructureToPtr(extensions, extBuffer, true);

            var paramSize = Marshal.SizeOf(typeof(RASDIALPARAMS));
            var paramBuffer = Marshal.AllocHGlobal(paramSize);

            try
            {
                parameters.size = paramSize;

                Marshal.StructureToPtr(parameters, paramBuffer, true);
                RasErrorHelper.ThrowIfNotSuccess(
                    NativeMethods.RasDial(
                        extBuffer,
                        phoneBookPath,
                        paramBuffer,
                        (int) Delegates.RasDialVersion.Version2,
                        callback,
                        out handle));

                // Since a callback is supplied, RasDial returns while the dial is still in
                // progress and later states arrive through the callback.
                return handle;
            }
            catch
            {
                // A handle RasDial produced before failing is hung up before the exception is
                // rethrown; both buffers are still freed by the finally blocks.
                Abort(handle);
                throw;
            }
            finally
            {
                Marshal.FreeHGlobal(paramBuffer);
            }
        }
        finally
        {
            Marshal.FreeHGlobal(extBuffer);
        }
    }

    private static void Abort(ConnectionHandle handle)
    {
        if (handle != null)
        {
            // Blocks on the asynchronous HangUp, which polls every 50 ms and then waits another
            // second, so every abort stalls the calling thread for at least that long.
            Connection.HangUp(handle).GetAwaiter().GetResult();
        }
    }

    private static RASDIALPARAMS CreateDialParameters(string entryName, NetworkCredential credential)
    {
        var parameters = new RASDIALPARAMS
                         {
                                 entryName = entryName, 
                                 userName = credential.UserName, 
                                 password = credential.Password, 
                                 domain = credential.Domain
                         };
        return parameters;
    }

    public ConnectionHandle StartDial(IEntry entry, NetworkCredential credential)
    {
        Check.NotNull(entry, nameof(entry));
        Check.NotNull(credential, nameof(credential));

        var dialParameters = CreateDialParameters(entry.ProfileName, credential);
        lock (_currentConnectionLock)
        {
            // The lock covers the native call, so a completion callback that arrives early waits
            // for StartDial to return before it clears the stored handle.
            _currentConnectionHandle = Dial(entry.PhoneBookPath, dialParameters, new RASDIALEXTENSIONS(), _rasDialCallback);
            return _currentConnectionHandle;
        }
    }

    public void CancelDial()
    {
        lock (_currentConnectionLock)
        {
            Abort(_currentConnectionHandle);
            // With no dial in progress the stored handle is null and OnCompleted raises nothing;
            // the nested lock in OnCompleted is taken again on the same thread.
            OnCompleted(_currentConnectionHandle, null, true, false, false);
        }
    }

    public void Dispose()
    {
        lock (_currentConnectionLock)
        {
            Abort(_currentConnectionHandle);
            // After a completed dial the stored handle was already cleared, so Dispose leaves that
            // connection up.
            _currentConnectionHandle?.Dispose();
        }
    }

    private bool RasDialCallback(IntPtr callbackId, int subEntryId, IntPtr dangerousHandle, int message, RasDialState state, int errorCode, int extendedErrorCode)
    {
        // Each callback wraps the raw handle in a new wrapper; handedOff marks a wrapper that went
        // into DialCompletedEventArgs, and every other wrapper is disposed in finally.
        var handle = new RasConnectionHandle(dangerousHandle);
        var handedOff = false;
        try
        {
            OnStateChanged(state);
            if (errorCode != 0)
            {
                Abort(handle);
                handedOff = true;
                OnCompleted(handle, RasErrorHelper.CreateRasException(errorCode), false, false, false);
                // Returning false tells RAS to send no further notifications for this dial.
                return false;
            }

            // Intermediate states only raise StateChanged, and returning true keeps notifications
            // coming.
            if (state == RasDialState.Connected)
            {
                handedOff = true;
                OnCompleted(handle, null, false, false, true);
            }
        }
        catch (Exception e)
        {
            // Exceptions from handlers are raised as Error, and the callback still returns true.
            Error?.Invoke(this, new ErrorEventArgs(e));
        }
        finally
        {
            if (!handedOff)
            {
                handle.Dispose();
            }
        }

        return true;
    }

    private void OnCompleted(ConnectionHandle handle, Exception error, bool cancelled, bool timedOut, bool connected)
    {
        if (handle == null)
        {
            return;
        }

        // Raise the completion event on a separate thread so a slow handler does not block the dial callback.
        ThreadPool.QueueUserWorkItem(
            state =>
            {
                try
                {
                    DialCompleted?.Invoke(this, new DialCompletedEventArgs(handle, error, cancelled, timedOut, connected, null));
                }
                catch (Exception e)
                {
                    Error?.Invoke(this, new ErrorEventArgs(e));
                }
            });

        // Clearing happens for success, failure and cancellation alike, which ends the handle's
        // role as the current dial.
        lock (_currentConnectionLock)
        {
            _currentConnectionHandle = null;
        }
    }

    private void OnStateChanged(RasDialState state)
    {
        StateChanged?.Invoke(this, new ValueEventArgs<RasDialState>(state));
    }
}
