/*
 * Carries the connection that a Connected notification from ConnectionWatcher reports.
 */
using System;

namespace Foundation.Vpn.Ipsec.Ras;

internal sealed class ConnectionEventArgs : EventArgs
{
    public ConnectionEventArgs(IConnection connection)
    {
        Connection = connection;
    }

    public IConnection Connection { get; }
}
