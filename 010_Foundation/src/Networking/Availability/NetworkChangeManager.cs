/*
 * Turns network-discovery events into NetworkChanged and NetworkAdapterChanged notifications while
 * the properties provider's IsEnabled is on. Initialize must run first. It builds a factory from
 * the subscribe and unsubscribe methods, then hooks IsEnabledChanged, which creates or disposes
 * the discovery subscription as the flag flips. Handlers for networks appearing, disappearing or
 * changing connectivity hop to the thread pool, then raise events. For appearing networks, the
 * first network whose turn-on rule applies supplies the safety level, found through the bottom
 * interface of its stack and the security service. Dispose unhooks the flag and drains the stored
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Common.Networking;
using Foundation.Common.Threading;
using Foundation.Composition;
using Foundation.Extensions;
using NLog;

namespace Foundation.Networking.Availability
{
    internal sealed class NetworkChangeManager
        : INetworkChangeManager
        , IServiceControls
        , IDisposable
    {
        /// <summary>
        /// ReasonDetail values produced by Map: "other" for NotApplicable, and one value for each
        /// of the two Wi-Fi safety levels.
        /// </summary>
        private const string Other = "other";
        private const string SafeWifi = "safe-wifi";
        private const string UnsafeWifi = "unsafe-wifi";
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly INetworkSecurityService _networkSecurityService;
        private readonly INetworkChangePropertiesProviderInternal _networkChangePropertiesProvider;
        private readonly INetworkDiscoveryManager _networkDiscoveryManager;
        private readonly CancellationTokenSource _cancellation;
        /// <summary>
        /// Non-null only while subscribed to the discovery manager. Every write is an
        /// Interlocked.Exchange, so enable, disable and Dispose running on different threads each
        /// dispose only the value they removed.
        /// </summary>
        private IDisposable _networkDiscoveryManagerUnsubscriber;
        private Func<IDisposable> _networkDiscoveryManagerSubscriptionFactory;

        public NetworkChangeManager(
            [NotNull] INetworkSecurityService networkSecurityService,
            [NotNull] INetworkChangePropertiesProviderInternal networkChangePropertiesProvider,
            [NotNull] INetworkDiscoveryManager networkDiscoveryManager)
        {
            Check.NotNull(networkSecurityService, nameof(networkSecurityService));
            Check.NotNull(networkChangePropertiesProvider, nameof(networkChangePropertiesProvider));
            Check.NotNull(networkDiscoveryManager, nameof(networkDiscoveryManager));

            _networkSecurityService = networkSecurityService;
            _networkChangePropertiesProvider = networkChangePropertiesProvider;
            _networkDiscoveryManager = networkDiscoveryManager;
            _cancellation = new CancellationTokenSource();
        }

        #region INetworkChangeManager implementation

        public event EventHandler<NetworkChangedEventArgs> NetworkChanged;
        public event EventHandler<NetworkAdapterChangedEventArgs> NetworkAdapterChanged;

        #endregion

        /// <summary>
        /// Throws ArgumentOutOfRangeException for any value outside the three defined ones, for
        /// example (WirelessSafetyLevel)3.
        /// </summary>
        private static string Map(WirelessSafetyLevel safetyLevel)
        {
            switch (safetyLevel)
            {
                case WirelessSafetyLevel.NotApplicable:
                    return Other;
                case WirelessSafetyLevel.Safe:
                    return SafeWifi;
                case WirelessSafetyLevel.Unsafe:
                    return UnsafeWifi;
                default:
                    throw new ArgumentOutOfRangeException(nameof(safetyLevel), safetyLevel, "Unexpected safety level value.");
            }
        }

        #region IDisposable implementation

        public void Dispose()
        {
            _cancellation.Cancel();
            // Unhooking the flag first stops a later enable from storing a fresh subscription
            // while the loop below drains the field.
            _networkChangePropertiesProvider.IsEnabledChanged -= HandleNetworkChangePropertiesIsEnabledChanged;

            IDisposable networkDiscoveryManagerUnsubscriber;
            // Swaps in null until the field already reads null. Normally this takes one pass, but
            // if a concurrent enable stored another subscription in between, that one is disposed
            // too, with a spin between passes.
            for (var spinWait = new SpinWait();
                 (networkDiscoveryManagerUnsubscriber = Interlocked.Exchange(ref _networkDiscoveryManagerUnsubscriber, null)) != null;
                 spinWait.SpinOnce())
            {
                networkDiscoveryManagerUnsubscriber.Dispose();
            }

            _cancellation.Dispose();
        }

        #endregion

        #region IServiceControls implementation

        public void Initialize()
        {
            // Created before the IsEnabledChanged hook so the handler always finds a factory. Only
            // IsEnabled changes made after this call lead to a subscription.
            _networkDiscoveryManagerSubscriptionFactory = Disposable.CreateFactory(
                SubscribeNetworkDiscoveryManagerEvents,
                UnsubscribeNetworkDiscoveryManagerEvents);

            _networkChangePropertiesProvider.IsEnabledChanged += HandleNetworkChangePropertiesIsEnabledChanged;
        }

        #endregion

        private void SubscribeNetworkDiscoveryManagerEvents()
        {
            _networkDiscoveryManager.NetworksAppeared += HandleNetworkDiscoveryManagerNetworksAppeared;
            _networkDiscoveryManager.NetworksDisappeared += HandleNetworkDiscoveryManagerNetworksDisappeared;
            _networkDiscoveryManager.NetworkConnectivityChanged += HandleNetworkDiscoveryManagerNetworkConnectivityChanged;
        }

        private void UnsubscribeNetworkDiscoveryManagerEvents()
        {
            _networkDiscoveryManager.NetworksAppeared -= HandleNetworkDiscoveryManagerNetworksAppeared;
            _networkDiscoveryManager.NetworksDisappeared -= HandleNetworkDiscoveryManagerNetworksDisappeared;
            _networkDiscoveryManager.NetworkConnectivityChanged -= HandleNetworkDiscoveryManagerNetworkConnectivityChanged;
        }

        /// <summary>
        /// Returns the provider's turn-on flag for this network's kind and the safety level to
        /// report. Example: Wi-Fi that the security service calls unsafe gives
        /// (TurnOnForUnsafeHotspots, Unsafe), and a wired network gives (TurnOnForOtherNetworks,
        /// NotApplicable).
        /// </summary>
        private (bool isApplicable, WirelessSafetyLevel wirelessSafetyLevel) IsRulesApplicable(ConnectedNetwork network)
        {
            Check.NotNull(network, nameof(network));

            if (!TryGetNetworkMetadata(network, out var metadata))
            {
                // A failed metadata lookup counts as not applicable, whatever the flags say.
                return (false, WirelessSafetyLevel.NotApplicable);
            }

            // Non-wireless interfaces come back from TryGetNetworkMetadata with default metadata,
            // so IsWifi is false for them here.
            if (!metadata.IsWifi)
            {
                return (_networkChangePropertiesProvider.TurnOnForOtherNetworks, WirelessSafetyLevel.NotApplicable);
            }

            switch (metadata.SafetyLevel)
            {
                case WirelessSafetyLevel.Safe:
                    return (_networkChangePropertiesProvider.TurnOnForSafeHotspots, WirelessSafetyLevel.Safe);
                case WirelessSafetyLevel.Unsafe:
                    return (_networkChangePropertiesProvider.TurnOnForUnsafeHotspots, WirelessSafetyLevel.Unsafe);
                default:
                    return (false, WirelessSafetyLevel.NotApplicable);
            }
        }

        private void HandleNetworkChangePropertiesIsEnabledChanged([CanBeNull] object sender, [CanBeNull] ValueEventArgs<bool> args)
        {
            var isEnabled = args.Value;
            if (isEnabled)
            {
                // The subscription from the factory replaces the stored one, and the replaced one
                // is disposed after the swap, so repeated enables don't leave two sets of handlers
                // attached.
                var networkDiscoveryManagerUnsubscriber = _networkDiscoveryManagerSubscriptionFactory?.Invoke();
                Interlocked
                    .Exchange(
                        ref _networkDiscoveryManagerUnsubscriber,
                        networkDiscoveryManagerUnsubscriber)
                    ?.Dispose();
            }
            else
            {
                // Disabling removes and disposes the subscription; a second disable finds null and
                // does nothing.
                Interlocked
                    .Exchange(
                        ref _networkDiscoveryManagerUnsubscriber,
                        value: null)
                    ?.Dispose();
            }
        }

        /// <summary>
        /// Raises NetworkChanged only, with no safety detail and no adapter event.
        /// </summary>
        private async void HandleNetworkDiscoveryManagerNetworkConnectivityChanged([CanBeNull] object sender, [CanBeNull] ValueEventArgs<ConnectedNetwork> args)
        {
            Logger.Trace("{0}: {1}", "NetworkConnectivityChanged", args.Value);

            // Everything after this await runs on the thread pool, so subscribers don't hold the
            // thread that raised the discovery event.
            await ContextEx.SwitchToThreadPool();
            OnNetworkChanged();
        }

        private async void HandleNetworkDiscoveryManagerNetworksDisappeared([CanBeNull] object sender, [CanBeNull] ValueEventArgs<ICollection<ConnectedNetwork>> args)
        {
            var networks = args.Value;
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("{0}: {1}", "NetworksDisappeared", networks.Format());
            }

            // An empty collection raises nothing.
            if (!args.Value.Any())
            {
                return;
            }

            await ContextEx.SwitchToThreadPool();
            // Reports a plain change (not appeared, not applicable, ReasonDetail "other"), then an
            // adapter disconnect.
            OnNetworkChanged();
            OnNetworkAdapterChanged(isConnected: false);
        }

        private async void HandleNetworkDiscoveryManagerNetworksAppeared([CanBeNull] object sender, [CanBeNull] ValueEventArgs<ICollection<ConnectedNetwork>> args)
        {
            var networks = args.Value;
            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("{0}: {1}", "NetworksAppeared", networks.Format());
            }

            if (!args.Value.Any())
            {
                return;
            }

            // Safety is resolved before the thread hop, on the raising thread; this may query the
            // security service for each network checked.
            var safetyApplicable = TryGetSafetyLevel(networks, out var wirelessSafetyLevel);

            await ContextEx.SwitchToThreadPool();
            OnNetworkChanged(isNetworksAppeared: true, safetyApplicable, wirelessSafetyLevel);
            OnNetworkAdapterChanged(isConnected: true);
        }

        /// <summary>
        /// Overload for changes that carry no safety context; Map turns NotApplicable into "other".
        /// </summary>
        private void OnNetworkChanged()
        {
            OnNetworkChanged(isNetworksAppeared: false, safetyApplicable: false, WirelessSafetyLevel.NotApplicable);
        }

        private void OnNetworkChanged(bool isNetworksAppeared, bool safetyApplicable, WirelessSafetyLevel safetyLevel)
        {
            Logger.Trace("{0}: {1}, {2}", nameof(OnNetworkChanged), safetyApplicable, safetyLevel);

            // Checked again here because a disable can land between the discovery event and this
            // call on the thread pool. NetworkAdapterChanged below has no such check.
            if (!_networkChangePropertiesProvider.IsEnabled)
            {
                return;
            }

            var args = new NetworkChangedEventArgs(isNetworksAppeared, safetyApplicable, Map(safetyLevel));
            NetworkChanged.SafeInvoke(this, args);
        }

        private void OnNetworkAdapterChanged(bool isConnected)
        {
            Logger.Trace("{0}: {1}", nameof(OnNetworkAdapterChanged), isConnected);

            var args = new NetworkAdapterChangedEventArgs(isConnected);
            NetworkAdapterChanged.SafeInvoke(this, args);
        }

        /// <summary>
        /// Maps lazily and stops at the first applicable network, so metadata for later networks is
        /// never queried. Example: [wired with TurnOnForOtherNetworks false, unsafe Wi-Fi with
        /// TurnOnForUnsafeHotspots true] yields true and Unsafe.
        /// </summary>
        private bool TryGetSafetyLevel(IEnumerable<ConnectedNetwork> networks, out WirelessSafetyLevel wirelessSafetyLevel)
        {
            wirelessSafetyLevel = WirelessSafetyLevel.NotApplicable;

            var result = networks
                .Select(IsRulesApplicable)
                .FirstOrDefault(x => x.isApplicable);

            // When no network applies, FirstOrDefault returns the default tuple (false,
            // NotApplicable), so the method returns false.
            var (isApplicable, safetyLevel) = result;
            if (isApplicable)
            {
                wirelessSafetyLevel = safetyLevel;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns false for null, an adapter GUID that can't be turned into an index, or a caught
        /// lookup error. Otherwise it returns true, leaving metadata at its default for
        /// non-wireless interfaces.
        /// </summary>
        private bool TryGetNetworkMetadata([CanBeNull] ConnectedNetwork network, out NetworkMetadata metadata)
        {
            metadata = default(NetworkMetadata);
            if (network == null)
            {
                return false;
            }

            // Only ArgumentException, InvalidOperationException and ExternalException, with their
            // subclasses, are logged and turned into false; other exceptions propagate.
            try
            {
                if (!NetworkInterfaceIndexExtensions.TryCreateFromGuid(network.AdapterId, out var interfaceIndex))
                {
                    return false;
                }

                // The type comes from the bottom interface of the stack, so an interface layered
                // above a Wi-Fi adapter counts as Wi-Fi. The security service is asked about that
                // bottom interface's GUID, not network.AdapterId.
                var lowestInterfaceIndex = NetworkInterfaceIndexExtensions.GetTheLowestInterfaceInStack(interfaceIndex);
                if (NetworkInterfaceIndexExtensions.GetNetworkInterfaceType(lowestInterfaceIndex) == NetworkInterfaceType.Wireless80211)
                {
                    var adapterId = NetworkInterfaceIndexExtensions.GetNetworkInterfaceGuid(lowestInterfaceIndex);
                    var isSafe = _networkSecurityService.IsWirelessNetworkSafe(adapterId);
                    metadata = new NetworkMetadata(true, isSafe ? WirelessSafetyLevel.Safe : WirelessSafetyLevel.Unsafe);
                }

                return true;
            }
            catch (ArgumentException e)
            {
                Logger.Error(e, "Failed to get wireless metadata - no adapter found.");
                return false;
            }
            catch (InvalidOperationException e)
            {
                Logger.Error(e, "Failed to get wireless metadata - adapter has required properties missing.");
                return false;
            }
            catch (ExternalException e)
            {
                Logger.Error(e, "Failed to get wireless metadata.");
                return false;
            }
        }
    }
}
