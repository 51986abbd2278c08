/*
 * Wraps the backend service-management connection calls in the client's own ConnectionState model.
 * Backend states are mapped by MapState, both when read through State and when pushed through
 * ConnectionStateChanged. Communication failures become Disconnected or false instead of
 * exceptions. Connection faults become FailedToConnect events.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using Foundation.Rpc.Client;
using JetBrains.Annotations;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Vpn.Client.Rpc;
using Vpn.Client.Rpc.Faults;
using Vpn.Common.Rpc;

namespace Vpn.Client.Services.Connection
{
    /// <summary>
    /// Provides service for connection to VPN and for monitoring state of the connection.
    /// </summary>
    internal sealed class ConnectionService : IConnectionService, IConnectionStateInfo, IDisposable
    {
        private readonly IServiceManagement _serviceManagement;

        public ConnectionService([NotNull] IServiceManagement serviceManagement)
        {
            Check.NotNull(serviceManagement, nameof(serviceManagement));

            _serviceManagement = serviceManagement;
            _serviceManagement.ConnectionStateChanged += HandleConnectionStateChanged;
        }

        /// <summary>
        /// Occurs when connection state has changed.
        /// </summary>
        public event ValueEventHandler<ConnectionState> StateChanged;

        /// <summary>
        /// Occurs when connection could not get established.
        /// </summary>
        public event ValueEventHandler<ConnectionFailedState> FailedToConnect;

        /// <summary>
        /// Gets the current state of connection.
        /// </summary>
        public ConnectionState State
        {
            get
            {
                try
                {
                    // Every read makes a backend call, and nothing is cached. If the backend
                    // returns a state outside the four mapped values, InvalidEnumArgumentException
                    // reaches the caller.
                    return MapState(_serviceManagement.GetConnectionState());
                }
                catch (ServiceCommunicationException)
                {
                    return ConnectionState.Disconnected;
                }
            }
        }

        /// <summary>
        /// Connects to VPN using the given location.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="reason">The reason for connection.</param>
        /// <returns></returns>
        public async Task ConnectAsync(VpnLocation location, string reason = "m_ui")
        {
            Check.NotNull(location, nameof(location));

            try
            {
                // Only the location code is sent. ConfigureAwait(false) lets the continuation,
                // including the FailedToConnect emit, run off the caller's context.
                await _serviceManagement.ConnectAsync(location.Code, reason).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (VpnConnectionFaultException ex)
            {
                // The task completes normally after a fault, so awaiting ConnectAsync does not
                // reveal failure; listeners learn of it through the event. Other exceptions,
                // including communication failures, propagate.
                FailedToConnect.SafeEmit(this, ex.FaultType);
            }
        }

        /// <summary>
        /// Disconnects from the VPN.
        /// </summary>
        /// <returns>Returns <see langword="true"/> when connection has been disconnected; 
        /// otherwise returns <see langword="false"/>.</returns>
        public async Task<bool> DisconnectAsync(string reason = "m_ui")
        {
            // True once the backend call completes, false on a communication failure. Any other
            // exception propagates.
            try
            {
                await _serviceManagement.DisconnectAsync(reason).ConfigureAwait(continueOnCapturedContext: false);
                return true;
            }
            catch (ServiceCommunicationException)
            {
                return false;
            }
        }

        public void Dispose()
        {
            _serviceManagement.ConnectionStateChanged -= HandleConnectionStateChanged;
        }

        /// <summary>
        /// Applies the same one-to-one mapping as ConnectionStateExtensions.ToConnectionState. Any
        /// value outside the four states throws.
        /// </summary>
        private static ConnectionState MapState(Common.Rpc.ConnectionState state)
        {
            switch (state)
            {
                case Common.Rpc.ConnectionState.Disconnected:
                    return ConnectionState.Disconnected;
                case Common.Rpc.ConnectionState.Connected:
                    return ConnectionState.Connected;
                case Common.Rpc.ConnectionState.Connecting:
                    return ConnectionState.Connecting;
                case Common.Rpc.ConnectionState.Disconnecting:
                    return ConnectionState.Disconnecting;
                default:
                    throw new InvalidEnumArgumentException("Unknown value " + state);
            }
        }

        private void HandleConnectionStateChanged(object sender, ValueEventArgs<Common.Rpc.ConnectionState> e)
        {
            ConnectionState connectionState = MapState(e.Value);
            // Raised on the thread that delivered the backend event. A mapping exception
            // propagates back to that event source.
            StateChanged?.Invoke(this, new ValueEventArgs<ConnectionState>(connectionState));
        }
    }
}
