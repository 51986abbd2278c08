/*
 * Records the last connection state the client was told about. When communication with the backend
 * is established again, it compares that record with the backend's current state. If the client
 * last saw Connected and the backend now reports something else, it reconnects to the current
 * location, or to the default one. Nothing is tracked until Initialize attaches the handlers.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using Foundation.Rpc.Client;
using JetBrains.Annotations;
using System;
using System.Threading.Tasks;
using Vpn.Client.Infrastructure.Initialization;
using Vpn.Client.Services.Location;

namespace Vpn.Client.Services.Connection
{
    /// <summary>
    /// Ensures that the user interface's connection state is the same as the connection state of the backend.
    /// </summary>
    internal sealed class ConnectionStateSynchronizationService : IInitializable, IDisposable
    {
        private readonly IServiceCommunication _serviceCommunication;
        private readonly IConnectionService _connectionService;
        private readonly ICurrentLocationService _currentLocationService;
        /// <summary>
        /// Holds the enum's default value until the first StateChanged event arrives.
        /// </summary>
        private ConnectionState _lastKnownState;

        public ConnectionStateSynchronizationService(
            [NotNull] IServiceCommunication serviceCommunication,
            [NotNull] IConnectionService connectionService,
            [NotNull] ICurrentLocationService currentLocationService)
        {
            Check.NotNull(serviceCommunication, nameof(serviceCommunication));
            Check.NotNull(connectionService, nameof(connectionService));
            Check.NotNull(currentLocationService, nameof(currentLocationService));

            _serviceCommunication = serviceCommunication;
            _connectionService = connectionService;
            _currentLocationService = currentLocationService;
        }

        public void Initialize()
        {
            _connectionService.StateChanged += HandleStateChanged;
            _serviceCommunication.Establish += HandleCommunicationEstablish;
        }

        public void Dispose()
        {
            _connectionService.StateChanged -= HandleStateChanged;
            _serviceCommunication.Establish -= HandleCommunicationEstablish;
        }

        private void HandleStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            _lastKnownState = e.Value;
        }

        private void HandleCommunicationEstablish(object sender, EventArgs e)
        {
            // State queries the backend and reads Disconnected if that call fails with a
            // communication error.
            if (_connectionService.State == _lastKnownState)
                return;

            // Only a lost connection is restored. For example, if the client last saw Disconnected
            // but the backend reports Connected, nothing happens.
            if (_lastKnownState == ConnectionState.Connected)
            {
                // Started on the thread pool so the handler does not wait. The returned task is
                // not observed; connection faults surface through FailedToConnect.
                Task.Run(() => _connectionService.ConnectAsync(_currentLocationService.CurrentLocation ?? VpnLocation.Default, "a_reconnect"));
            }
        }
    }
}
