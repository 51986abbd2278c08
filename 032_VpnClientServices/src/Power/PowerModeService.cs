/*
 * Reconnects the VPN after the system resumes from sleep, but only if it was connected at suspend
 * and ReconnectAfterResume is on. Suspend records whether a connection existed and the current
 * location. Resume waits for the primary network, then disconnects any connection still reported
 * so that the service picks an adapter again. It then tries up to three times to connect to the
 * saved location, all within a 60-second budget. Power events arrive only between Initialize and
 * Teardown.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;
using Foundation.Common.Power;
using Foundation.Common.Vpn;
using Vpn.Client.Services.Connection;
using Vpn.Client.Services.Location;
using Vpn.Client.Services.NetworkAvailability;

namespace Vpn.Client.Services.Power
{
    internal sealed class PowerModeService : IPowerModeService, IDisposable
    {
        private const int MaximumConnectRetries = 3;

        /// <summary>
        /// Overall budget for one resume. It caps both the network wait (which has its own 30 s
        /// limit) and the delays between retries.
        /// </summary>
        private static readonly TimeSpan ReconnectTimeout = TimeSpan.FromSeconds(60);

        private static readonly TimeSpan NetworkAdapterDiscoveryDelay = TimeSpan.FromSeconds(3);
        private static readonly TimeSpan NetworkAdapterDiscoveryTimeout = TimeSpan.FromSeconds(30);

        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Written at suspend only when connected. Resume falls back to VpnLocation.Default when it
        /// is null.
        /// </summary>
        private VpnLocation _location;
        /// <summary>
        /// This lock guards only _reconnectAfterResume. _wasConnected and _location are plain
        /// fields written at suspend and read at resume.
        /// </summary>
        private readonly ReaderWriterLockSlim _reconnectAfterResumeLock = new ReaderWriterLockSlim();
        private bool _reconnectAfterResume;
        private bool _wasConnected;

        public PowerModeService(IConnectionService connectionService, IConnectionStateInfo connectionStateInfo,
            ICurrentLocationService currentLocationService, INetworkAvailabilityChecker networkAvailabilityChecker)
        {
            ConnectionService = Check.NotNull(connectionService, nameof(connectionService));
            ConnectionStateInfo = Check.NotNull(connectionStateInfo, nameof(connectionStateInfo));
            CurrentLocationService = Check.NotNull(currentLocationService, nameof(currentLocationService));
            NetworkAvailabilityChecker = Check.NotNull(networkAvailabilityChecker, nameof(networkAvailabilityChecker));
        }

        private IConnectionStateInfo ConnectionStateInfo { get; }

        private IConnectionService ConnectionService { get; }

        private ICurrentLocationService CurrentLocationService { get; }

        private INetworkAvailabilityChecker NetworkAvailabilityChecker { get; }

        public bool ReconnectAfterResume
        {
            get
            {
                _reconnectAfterResumeLock.EnterReadLock();
                try
                {
                    return _reconnectAfterResume;
                }
                finally
                {
                    _reconnectAfterResumeLock.ExitReadLock();
                }
            }
            set
            {
                // An upgradeable read lets an unchanged value return without taking the write
                // lock.
                _reconnectAfterResumeLock.EnterUpgradeableReadLock();
                try
                {
                    if (_reconnectAfterResume == value)
                    {
                        return;
                    }
                    _reconnectAfterResumeLock.EnterWriteLock();
                    try
                    {
                        _reconnectAfterResume = value;
                        return;
                    }
                    finally
                    {
                        _reconnectAfterResumeLock.ExitWriteLock();
                    }
                }
                finally
                {
                    _reconnectAfterResumeLock.ExitUpgradeableReadLock();
                }
            }
        }

        public void Initialize()
        {
            PowerModeEvents.Attach();
            PowerModeEvents.Resume += HandleResume;
            PowerModeEvents.Suspend += HandleSuspend;
        }

        public void Teardown()
        {
            PowerModeEvents.Resume -= HandleResume;
            PowerModeEvents.Suspend -= HandleSuspend;
            PowerModeEvents.Detach();
        }

        public void Dispose()
        {
            _reconnectAfterResumeLock.Dispose();
        }

        private void HandleSuspend(object sender, EventArgs e)
        {
            // When not connected, _location keeps its old value but is unused, because resume
            // returns early on _wasConnected.
            _wasConnected = ConnectionStateInfo.State == ConnectionState.Connected;
            if (!_wasConnected)
            {
                return;
            }
            _location = CurrentLocationService.CurrentLocation;
        }

        /// <summary>
        /// Runs as an async void event handler. Connect and disconnect failures inside are caught
        /// and logged.
        /// </summary>
        private async void HandleResume(object sender, EventArgs e)
        {
            if (!ReconnectAfterResume || !_wasConnected)
            {
                return;
            }

            using (var timeoutSource = new CancellationTokenSource(ReconnectTimeout))
            {
                // The wait ends at whichever comes first: its own 30-second timeout or the
                // 60-second token. A false result abandons the reconnect.
                var result =
                    await
                        NetworkAvailabilityChecker.WaitForPrimaryNetworkInterface(NetworkAdapterDiscoveryTimeout,
                            timeoutSource.Token);
                if (!result)
                {
                    // unable to get primary network interface
                    return;
                }

                // The state is read again after the network wait, because the connection may have
                // changed during sleep or the wait.
                if (ConnectionStateInfo.State == ConnectionState.Connected)
                {
                    try
                    {
                        // disconnect before automatically reconnecting.
                        // this will have the service lookup the best adapter for a connection.
                        await ConnectionService.DisconnectAsync("a_sleep");
                    }
                    catch (InvalidOperationException)
                    {
                        // already disconnecting
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, "Failed to handle resume.");
                        ExceptionPolicy.ReportException(ex);
                    }
                }

                // Example: each failed attempt is followed by a 3-second delay, so three failures
                // take about 9 s of delays before the loop ends. If the 60-second token expires
                // during a delay, the method returns early.
                for (var i = 0; i < MaximumConnectRetries; ++i)
                {
                    try
                    {
                        // A successful connect returns at once, and any exception goes to the
                        // retry handling below.
                        await ConnectionService.ConnectAsync(_location ?? VpnLocation.Default, "a_sleep");
                        return;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, CultureInfo.InvariantCulture, "Failed to reconnect, attempt {0}/{1}",
                            i + 1, MaximumConnectRetries);
                        try
                        {
                            await Task.Delay(NetworkAdapterDiscoveryDelay, timeoutSource.Token);
                        }
                        catch (OperationCanceledException ocex)
                        {
                            Logger.Error(ocex, CultureInfo.InvariantCulture,
                                $"{nameof(HandleResume)}: Failed to reconnect due to reconnect timeout.");
                            return;
                        }
                    }
                }
            }
        }
    }
}
