/*
 * Completion data for an asynchronous dial: the base holds error, cancellation and user state, and
 * this adds the connection handle and the timeout and connected flags.
 */
using System;
using System.ComponentModel;

namespace Foundation.Vpn.Ipsec.Ras;

internal sealed class DialCompletedEventArgs : AsyncCompletedEventArgs
{
    public DialCompletedEventArgs(ConnectionHandle handle, Exception error, bool cancelled, bool timedOut, bool connected, object userState)
        : base(error, cancelled, userState)
    {
        Handle = handle;
        TimedOut = timedOut;
        Connected = connected;
    }

    public ConnectionHandle Handle { get; }

    public bool TimedOut { get; }

    public bool Connected { get; }
}
