/*
 * Turns RAS connect and disconnect notifications into Connected, Disconnected and Error events.
 * Each Watch makes two registrations, each pairing an AutoResetEvent that RAS signals with a
 * thread-pool wait that runs the matching callback. The connect registration listens on the -1
 * handle, so its callback looks up the watched handle among active connections and raises
 * Connected only on a match; the disconnect registration is tied to the watched handle itself.
 * Registrations pile up in a list until Dispose unregisters them all.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Foundation.Annotations;
using Microsoft.Win32.SafeHandles;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Enums;
using static Foundation.Vpn.Ipsec.Ras.Internal.RasBindings.Structures;

namespace Foundation.Vpn.Ipsec.Ras.Internal;

internal sealed class ConnectionWatcher : IConnectionWatcher
{
    /// <summary>
    /// Filled by Register only after a native registration succeeds; Dispose walks it.
    /// </summary>
    private readonly List<Registration> _registrations;

    public ConnectionWatcher()
    {
        _registrations = new List<Registration>();
    }

    public event EventHandler<ConnectionEventArgs> Connected;

    public event EventHandler Disconnected;

    public event EventHandler<ErrorEventArgs> Error;

    public void Watch(ConnectionHandle connectionHandle)
    {
        Check.NotNull(connectionHandle, nameof(connectionHandle));

        // A handle of -1 asks RAS for connection events on any connection, so the wrapper is
        // needed only for the native call.
        using (var invalidSafeHandle = new RasConnectionHandle(new IntPtr(-1)))
        {
            Register(invalidSafeHandle, RASCN.Connection, OnConnectedCallback, connectionHandle);
        }

        // If this second registration throws, the connect registration made above stays in the
        // list and is only released by Dispose.
        Register(connectionHandle, RASCN.Disconnection, OnDisconnectedCallback, connectionHandle);
    }

    public void Dispose()
    {
        foreach (var registration in _registrations)
        {
            registration.Dispose();
        }
    }

    private void OnConnectedCallback(object state, bool timedOut)
    {
        try
        {
            var connections = ConnectionCatalog.GetActiveConnections();

            var watchedHandle = (ConnectionHandle) state;
            // Matches by raw handle value against each active record; with no match FirstOrDefault
            // yields a default RASCONN whose handle is zero, so no event is raised and the next
            // signal tries again.
            var rasConnection = connections.FirstOrDefault(con => watchedHandle.DangerousGetHandle() == con.handle);

            if (rasConnection.handle != default) {
                Connected?.Invoke(this, new ConnectionEventArgs(new Connection(rasConnection)));
            }
        }
        catch (Exception e)
        {
            // Handler exceptions and enumeration failures both arrive here instead of escaping
            // onto the pool thread.
            Error?.Invoke(this, new ErrorEventArgs(e));
        }
    }

    private void OnDisconnectedCallback(object state, bool timedOut)
    {
        try
        {
            Disconnected?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception e)
        {
            Error?.Invoke(this, new ErrorEventArgs(e));
        }
    }

    private void Register(ConnectionHandle connectionHandle, RASCN eventType, WaitOrTimerCallback callback, object state)
    {
        // On a failed native call the new registration is disposed before the throw, so neither
        // its wait nor its event lingers.
        var registration = new Registration(callback, state);
        var ret = NativeMethods.RasConnectionNotification(connectionHandle, registration.SafeWaitHandle, eventType);
        if (ret != (int) RasErrors.SUCCESS)
        {
            registration.Dispose();
            throw RasErrorHelper.CreateRasException(ret);
        }

        _registrations.Add(registration);
    }

    private sealed class Registration : IDisposable
    {
        private readonly AutoResetEvent _event;
        private readonly RegisteredWaitHandle _registeredWaitHandle;

        public Registration(WaitOrTimerCallback callback, object state)
        {
            Check.NotNull(callback, nameof(callback));

            _event = new AutoResetEvent(false);
            // With an infinite timeout and executeOnlyOnce false, the callback runs on every
            // signal, timedOut stays false, and the auto-reset event rearms itself.
            _registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(
                _event,
                callback,
                state,
                Timeout.Infinite,
                false);
        }

        public SafeWaitHandle SafeWaitHandle => _event.SafeWaitHandle;

        public void Dispose()
        {
            // The pool wait is unregistered before the event it waits on is disposed.
            _registeredWaitHandle.Unregister(_event);
            _event.Dispose();
        }
    }
}
