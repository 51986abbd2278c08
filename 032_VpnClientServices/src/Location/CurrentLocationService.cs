/*
 * Wraps another connection service and tracks the location of the pending or active connection. A
 * connect records the requested location before delegating. Disconnect, a reported connect
 * failure, and any state other than Connecting or Connected reset it to VpnLocation.Default. State
 * and failure events from the wrapped service are re-raised with this object as sender, after the
 * location has been reset.
 */
using System;
using System.Globalization;
using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Vpn;
using Vpn.Client.Services.Connection;
using Vpn.Common.Rpc;
using ConnectionState = Vpn.Client.Services.Connection.ConnectionState;

namespace Vpn.Client.Services.Location
{
    [UsedImplicitly]
    internal sealed class CurrentLocationService : ICurrentLocationService, IConnectionService, IConnectionStateInfo, IDisposable
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Guarded by _currentLocationLocker and accessed only through CurrentLocation.
        /// </summary>
        private VpnLocation _currentLocation
            ;
        private readonly object _currentLocationLocker = new object();

        public CurrentLocationService(IConnectionService decoratedService)
        {
            DecoratedService = Check.NotNull(decoratedService, nameof(decoratedService));
            DecoratedService.StateChanged += HandleStateChanged;
            DecoratedService.FailedToConnect += DecoratedServiceOnFailedToConnect;
        }

        public event ValueEventHandler<ConnectionState> StateChanged;

        public event ValueEventHandler<VpnLocation> CurrentLocationChanged;

        public event ValueEventHandler<ConnectionFailedState> FailedToConnect;

        private IConnectionService DecoratedService { get; }

        public ConnectionState State => DecoratedService.State;

        public VpnLocation CurrentLocation
        {
            get
            {
                lock (_currentLocationLocker)
                {
                    return _currentLocation;
                }
            }
            private set
            {
                lock (_currentLocationLocker)
                {
                    // Assigning the location it already holds (by ==) raises no event.
                    if (_currentLocation == value)
                    {
                        return;
                    }
                    _currentLocation = value;
                }
                // The event is raised after the lock is released, so handlers run without holding
                // it.
                CurrentLocationChanged.SafeEmit(this, value);
            }
        }

        public async System.Threading.Tasks.Task ConnectAsync(VpnLocation location, string reason)
        {
            Check.NotNull(location, nameof(location));

            Logger.Trace(CultureInfo.InvariantCulture, $"{nameof(ConnectAsync)}({nameof(location)} = {location})");

            // Setting the location before the await lets listeners see the target while
            // Connecting. A failure reported through FailedToConnect resets it.
            CurrentLocation = location;

            await DecoratedService.ConnectAsync(location, reason);
        }

        public async System.Threading.Tasks.Task<bool> DisconnectAsync(string reason)
        {
            Logger.Trace(nameof(DisconnectAsync));
            // The reset happens before the wrapped disconnect and does not depend on its result.
            CurrentLocation = VpnLocation.Default;
            return await DecoratedService.DisconnectAsync(reason).ConfigureAwait(false);
        }

        public void Dispose()
        {
            DecoratedService.StateChanged -= HandleStateChanged;
            DecoratedService.FailedToConnect -= DecoratedServiceOnFailedToConnect;
        }

        private void HandleStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            Logger.Trace(CultureInfo.InvariantCulture,
                $"{nameof(HandleStateChanged)}({nameof(e.Value)} = {e.Value})");
            // Connecting and Connected keep the recorded location; every other state clears it.
            if (e.Value != ConnectionState.Connecting && e.Value != ConnectionState.Connected)
            {
                CurrentLocation = VpnLocation.Default;
            }

            // Re-raised after the reset, so handlers already see the default location.
            StateChanged.SafeEmit(this, e.Value);
        }

        private void DecoratedServiceOnFailedToConnect(object sender, ValueEventArgs<ConnectionFailedState> e)
        {
            CurrentLocation = VpnLocation.Default;
            FailedToConnect.SafeEmit(this, e.Value);
        }
    }
}
