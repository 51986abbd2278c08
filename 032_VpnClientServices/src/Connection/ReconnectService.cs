using Foundation.Common.Vpn;
using JetBrains.Annotations;
using NLog;
using System.Threading.Tasks;
using Vpn.Client.Services.VirtualLocation;

namespace Vpn.Client.Services.Connection
{
    /// <summary>
    /// Reconnect service.
    /// </summary>
    internal sealed class ReconnectService : IReconnectService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly IConnectionService _connectionService;
        private readonly IVirtualLocationService _virtualLocationService;

        public ReconnectService([NotNull] IConnectionService connectionService,
            [NotNull] IVirtualLocationService virtualLocationService)
        {
            _connectionService = connectionService;
            _virtualLocationService = virtualLocationService;
        }

        /// <summary>
        /// Gets value indicating whether the reconnect is available.
        /// </summary>
        public bool CanReconnect => _connectionService.State == ConnectionState.Connected;

        /// <summary>
        /// Starts the reconnect process. If the VPN is active it will ask to disconnect first.
        /// </summary>
        public async Task ReconnectAsync()
        {
            // A failed disconnect is only logged; the connect below runs regardless.
            bool isDisconnected = await _connectionService.DisconnectAsync().ConfigureAwait(continueOnCapturedContext: false);

            if (!isDisconnected)
            {
                Logger.Error("Failed to stop VPN connection, please investigate.");
            }

            // Falls back to the default location when no virtual location is selected.
            VpnLocation reconnectLocation = _virtualLocationService.CurrentLocation ?? VpnLocation.Default;
            // Awaited without ConfigureAwait, unlike the disconnect; on a pool continuation this
            // makes no difference.
            await _connectionService.ConnectAsync(reconnectLocation);
        }
    }
}
