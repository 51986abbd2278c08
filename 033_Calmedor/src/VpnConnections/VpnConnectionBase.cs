/*
 * Base class for VPN clients that keeps the logger and connection info given at construction and a
 * connection state read with a volatile read. Derived classes supply the protocol and SetActive,
 * and extend the standard dispose pattern.
 */
using System;
using System.Threading;
using ConnectionModel;
using VpnClients;
using Calmedor.Common.Logging;
using Calmedor.ComLib;

namespace VpnConnections
{
    internal abstract partial class VpnConnectionBase : IVpnClient, IDisposable
    {
        /// <summary>
        /// Stored as object so Volatile.Read can read it; State casts it back to ConnectionState.
        /// </summary>
        private object _state;
#pragma warning disable 67
        /// <inheritdoc />
        public event EventHandler<ConnectionStateChanged> StateChanged;
#pragma warning restore 67

        /// <inheritdoc />
        public abstract VpnProtocol Protocol { get; }

        /// <summary>
        /// The current connection state.
        /// </summary>
        protected ConnectionState State => (ConnectionState) Volatile.Read(ref _state);

        /// <summary>
        /// The logger used by this class.
        /// </summary>
        protected ILogger Logger { get; }

        /// <summary>
        /// The connection's private infos
        /// </summary>
        protected ConnectionInfo Connection { get; }

        /// <summary/>
        protected VpnConnectionBase(ILogger logger, ConnectionInfo connection)
        {
            Logger = logger;
            Connection = connection;
        }

        /// <summary/>
        public abstract void SetActive(bool cleanUp);

        /// <inheritdoc />
        protected virtual void Dispose(bool disposing)
        {
            // Only logs here; overrides in derived classes release their own resources and should
            // call this base.
            if (disposing)
                Logger.Debug("Cleaning up ConnectionBase");
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            // Stops a finalizer, if a derived class declares one, from running after explicit
            // disposal.
            GC.SuppressFinalize(this);
        }    
    }
}
