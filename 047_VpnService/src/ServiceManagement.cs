using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Rpc;
using Foundation.Common.Rpc.Subscription;
using Foundation.Common.Vpn;
using Foundation.Sdk.Features;
using Foundation.Vpn;
using Foundation.Vpn.Firewall.PreventIPLeak;
using NLog;
using Vpn.Common.Rpc;
using Vpn.Common.Rpc.Faults;

namespace Vpn.Service
{
    /// <summary>
    /// The service's end of the RPC channel: one instance serves every client session. Connects and
    /// disconnects go to the VPN session with the user's settings; the connection state, feature
    /// changes, the user's traffic and the bandwidth go back to every subscribed client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
    internal sealed class ServiceManagement : IServiceManagementChannel, IDisposable
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly VpnSession _session;
        private readonly IFeatureManager _featureManager;
        private readonly IPreventIPLeakFirewallModuleProperties _preventIPLeak;
        private readonly ServiceBandwidth _bandwidth;
        private readonly List<IServiceManagementCallback> _subscribers = new List<IServiceManagementCallback>();
        private volatile UserSettingsData _settings = new UserSettingsData();

        public ServiceManagement([NotNull] VpnSession session, [NotNull] IFeatureManager featureManager,
            [NotNull] IPreventIPLeakFirewallModuleProperties preventIPLeak, [NotNull] ServiceBandwidth bandwidth)
        {
            _session = Check.NotNull(session, nameof(session));
            _featureManager = Check.NotNull(featureManager, nameof(featureManager));
            _preventIPLeak = Check.NotNull(preventIPLeak, nameof(preventIPLeak));
            _bandwidth = Check.NotNull(bandwidth, nameof(bandwidth));

            _session.StateChanged += HandleStateChanged;
            _featureManager.FeatureChanged += HandleFeatureChanged;
            _bandwidth.TrafficChanged += HandleTrafficChanged;
            _bandwidth.BandwidthStatusChanged += HandleBandwidthStatusChanged;
            _bandwidth.BandwidthNotification += HandleBandwidthNotification;
        }

        public void SubscribeToEvents()
        {
            var callback = OperationContext.Current.GetCallbackChannel<IServiceManagementCallback>();
            lock (_subscribers)
            {
                if (!_subscribers.Contains(callback))
                {
                    _subscribers.Add(callback);
                }
            }
        }

        public void UnsubscribeFromEvents()
        {
            Unsubscribe(OperationContext.Current.GetCallbackChannel<IServiceManagementCallback>());
        }

        public ConnectionState GetConnectionState() => _session.State;

        /// <summary>
        /// A failed connection attempt, whatever its cause, reaches the client as
        /// <see cref="VpnConnectionFault"/>.
        /// </summary>
        public async Task ConnectAsync(string locationCode, string reason)
        {
            Logger.Info("Connect to '{0}' ({1}).", locationCode, reason);

            var settings = _settings;
            var options = new VpnOptions
            {
                VirtualLocation = new VpnLocation(locationCode),
                EnableIPLeakPrevention = settings.PreventIPLeaks,
                EnableBypassDomains = settings.ExcludeDomains,
                BypassDomains = settings.ExcludeDomainsList ?? new string[0]
            };

            try
            {
                await _session.ConnectAsync(settings.VpnProtocol, options).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                throw new FaultException<VpnConnectionFault>(new VpnConnectionFault(), e.Message);
            }
        }

        public Task DisconnectAsync(string reason)
        {
            Logger.Info("Disconnect ({0}).", reason);

            return _session.DisconnectAsync();
        }

        public bool IsFeatureEnabled(FeatureKey featureKey) => _featureManager.IsFeatureEnabled(featureKey);

        public string[] GetVpnProtocolOptions() => new[] { VpnSession.AutoProtocol }.Concat(_session.ProtocolNames).ToArray();

        /// <summary>
        /// Kept for the next connect (protocol, leak prevention, excluded domains); leak prevention
        /// also switches the firewall's leak guard.
        /// </summary>
        public void UpdateUserSettings([NotNull] UserSettingsData settings)
        {
            _settings = Check.NotNull(settings, nameof(settings));
            _preventIPLeak.Enabled = settings.PreventIPLeaks;
        }

        public UserTrafficStatistics[] GetTrafficStatistics() => _session.GetTrafficStatistics();

        public Task<BandwidthStatus> QueryBandwidthFor24HoursAsync() => _bandwidth.QueryBandwidthFor24Hours();

        public void Dispose()
        {
            _session.StateChanged -= HandleStateChanged;
            _featureManager.FeatureChanged -= HandleFeatureChanged;
            _bandwidth.TrafficChanged -= HandleTrafficChanged;
            _bandwidth.BandwidthStatusChanged -= HandleBandwidthStatusChanged;
            _bandwidth.BandwidthNotification -= HandleBandwidthNotification;
        }

        private void HandleStateChanged(object sender, ValueEventArgs<ConnectionState> e)
        {
            Broadcast(x => x.OnConnectionStateChanged(e.Value));
        }

        private void HandleFeatureChanged(object sender, FeatureChangedEventArgs e)
        {
            Broadcast(x => x.OnFeatureChanged(e.FeatureKey, e.IsFeatureEnabled));
        }

        private void HandleTrafficChanged(object sender, ValueEventArgs<UserTrafficStatistics[]> e)
        {
            Broadcast(x => x.OnUserTrafficChanged(e.Value));
        }

        private void HandleBandwidthStatusChanged(object sender, ValueEventArgs<BandwidthStatus> e)
        {
            Broadcast(x => x.OnBandwidthStatusChanged(e.Value));
        }

        private void HandleBandwidthNotification(object sender, ValueEventArgs<BandwidthNotificationData> e)
        {
            Broadcast(x => x.OnBandwidthNotification(e.Value));
        }

        /// <summary>
        /// A client that cannot be reached is dropped from the subscribers.
        /// </summary>
        private void Broadcast(Action<IServiceManagementCallback> notify)
        {
            IServiceManagementCallback[] subscribers;
            lock (_subscribers)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (var subscriber in subscribers)
            {
                try
                {
                    notify(subscriber);
                }
                catch (Exception e) when (e is CommunicationException || e is TimeoutException || e is ObjectDisposedException)
                {
                    Logger.Warn(e, "A client is gone.");
                    Unsubscribe(subscriber);
                }
            }
        }

        private void Unsubscribe(IServiceManagementCallback callback)
        {
            lock (_subscribers)
            {
                _subscribers.Remove(callback);
            }
        }
    }
}
