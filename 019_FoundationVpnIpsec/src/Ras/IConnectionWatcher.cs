using System;
using System.IO;

namespace Foundation.Vpn.Ipsec.Ras
{
    /// <summary>
    /// Watcher interface for connections.
    /// </summary>
    internal interface IConnectionWatcher : IDisposable
    {
        /// <summary>
        /// Raised when a connection has been established.
        /// </summary>
        event EventHandler<ConnectionEventArgs> Connected;

        /// <summary>
        /// Raised when a connection has been disconnected.
        /// </summary>
        event EventHandler Disconnected;

        /// <summary>
        /// Raised when an error has occured.
        /// </summary>
        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        /// Begin watching a connection.
        /// </summary>
        void Watch(ConnectionHandle connectionHandle);
    }
}
