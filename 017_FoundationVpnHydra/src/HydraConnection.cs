using System;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Interop;
using Foundation.ExtProc.Hydra;
using NLog;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// A started engine as an IVpnConnection: reports the engine's disconnect, errors and exit as
    /// ConnectionBroken (an error with its ValueEventArgs&lt;OperationalError&gt;), and collects the
    /// final connection log until it is disposed.
    /// </summary>
    internal sealed class HydraConnection : IVpnConnection
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly MelraDor _host;
        private readonly HydraConnectionInfo _connectionInfo;
        private readonly HydraFinalConnectionLogCollector _finalLogCollector;
        private readonly Action _onDispose;

        public HydraConnection([NotNull] MelraDor host, NetworkDeviceInfo networkDevice, [NotNull] IVpnConnectionLogConsumer connectionLogConsumer, [NotNull] Action onDispose)
        {
            _host = Check.NotNull(host, nameof(host));
            _onDispose = Check.NotNull(onDispose, nameof(onDispose));
            _connectionInfo = new HydraConnectionInfo(host, networkDevice);
            _finalLogCollector = new HydraFinalConnectionLogCollector(host, connectionLogConsumer);

            _host.StateChanged += HostOnStateChanged;
            _host.ErrorOccurred += HostOnErrorOccurred;
            _host.Exhausted.ContinueWith(_ => OnConnectionBroken(), TaskScheduler.Default);
        }

        public event EventHandler ConnectionBroken;

        public IVpnConnectionInfo ConnectionInfo => _connectionInfo;

        public VpnConnectionCounters GetStatistics() => _connectionInfo.GetStatistics();

        /// <summary>
        /// Stops the engine before the firewall permits and the socket factory go (onDispose), and
        /// releases the engine last.
        /// </summary>
        public void Dispose()
        {
            _host.StateChanged -= HostOnStateChanged;
            _host.ErrorOccurred -= HostOnErrorOccurred;
            ConnectionBroken = null;

            _finalLogCollector.DisposeAsync().AsTask().GetAwaiter().GetResult();
            _connectionInfo.Dispose();
            try
            {
                _host.Stop().GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is ExtProcException || e is HydraException)
            {
                Logger.Warn(e, "Failed to stop the VPN host.");
            }

            _onDispose();
            _host.Dispose();
        }

        private void HostOnStateChanged(object sender, ValueEventArgs<OperationalState> e)
        {
            if (e.Value == OperationalState.Disconnected)
            {
                OnConnectionBroken();
            }
        }

        private void HostOnErrorOccurred(object sender, ValueEventArgs<OperationalError> e)
        {
            Logger.Warn("VPN host error {0}.", e.Value);
            ConnectionBroken?.Invoke(this, e);
        }

        private void OnConnectionBroken()
        {
            ConnectionBroken?.Invoke(this, EventArgs.Empty);
        }
    }
}
