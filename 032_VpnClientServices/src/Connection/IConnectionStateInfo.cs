using Foundation.Annotations;
using Foundation.Common;
using JetBrains.Annotations;
using Vpn.Common.Rpc;

namespace Vpn.Client.Services.Connection
{
    /// <summary>
    /// Defines possible states of an VPN connection.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary>
        /// Canceling is separate from Disconnecting and covers aborting a connect that is still in
        /// progress.
        /// </summary>
        Disconnected,
        Connecting,
        Connected,
        Disconnecting,
        Canceling
    }

    /// <summary>
    /// Read-only view of the connection state for consumers that must not connect or disconnect.
    /// </summary>
    public interface IConnectionStateInfo
    {
        /// <summary>
        /// Gets the State of the connection. 
        /// </summary>
        ConnectionState State { get; }
        
        /// <summary>
        /// Occurs when <see cref="State"/> is changed.
        /// </summary>
        [UsedImplicitly]
        event ValueEventHandler<ConnectionState> StateChanged;

        /// <summary>
        /// Raised when a connection attempt fails, carrying the failure details.
        /// </summary>
        event ValueEventHandler<ConnectionFailedState> FailedToConnect;
    }
}
