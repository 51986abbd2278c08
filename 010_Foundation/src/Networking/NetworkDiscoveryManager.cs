using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using Foundation.Networking.Internet;
using NETWORKLIST;

namespace Foundation.Networking
{
    /// <summary>
    /// Finds the connected networks from the interfaces that are up (loopback and tunnels aside),
    /// one network per adapter, and compares each new look with the last one when the system
    /// reports an address or availability change. Internet access comes from the checking strategy.
    /// </summary>
    internal sealed class NetworkDiscoveryManager : INetworkDiscoveryManager, IServiceControls, IDisposable
    {
        private readonly IInternetConnectionCheckingStrategy _internetConnectionCheckingStrategy;
        private readonly object _lock = new object();
        private Dictionary<Guid, ConnectedNetwork> _networks = new Dictionary<Guid, ConnectedNetwork>();
        private bool _isConnected;
        private bool _isConnectedToInternet;

        public NetworkDiscoveryManager([NotNull] IInternetConnectionCheckingStrategy internetConnectionCheckingStrategy)
        {
            _internetConnectionCheckingStrategy = Check.NotNull(internetConnectionCheckingStrategy, nameof(internetConnectionCheckingStrategy));
        }

        public event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksAppeared;

        public event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksDisappeared;

        public event ValueEventHandler<ConnectedNetwork> NetworkConnectivityChanged;

        public event ValueEventHandler<bool> IsConnectedToInternetChanged;

        public event ValueEventHandler<bool> IsConnectedChanged;

        public bool IsConnected
        {
            get { lock (_lock) { return _isConnected; } }
        }

        public bool IsConnectedToInternet
        {
            get { lock (_lock) { return _isConnectedToInternet; } }
        }

        public void Initialize()
        {
            Refresh();
            NetworkChange.NetworkAddressChanged += HandleNetworkChange;
            NetworkChange.NetworkAvailabilityChanged += HandleNetworkChange;
        }

        public void Dispose()
        {
            NetworkChange.NetworkAddressChanged -= HandleNetworkChange;
            NetworkChange.NetworkAvailabilityChanged -= HandleNetworkChange;
        }

        public Task<bool> WaitForInternetConnection(CancellationToken token)
        {
            return WaitForInternetConnection(Timeout.InfiniteTimeSpan, token);
        }

        /// <summary>
        /// True once internet access is seen, false when the timeout passes first; cancelling the
        /// token cancels the task.
        /// </summary>
        public async Task<bool> WaitForInternetConnection(TimeSpan timeout, CancellationToken token)
        {
            var connected = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ValueEventHandler<bool> handler = (sender, args) =>
            {
                if (args.Value)
                {
                    connected.TrySetResult(true);
                }
            };

            IsConnectedToInternetChanged += handler;
            try
            {
                if (IsConnectedToInternet)
                {
                    return true;
                }

                var delay = Task.Delay(timeout, token);
                var finished = await Task.WhenAny(connected.Task, delay).ConfigureAwait(false);
                token.ThrowIfCancellationRequested();
                return finished == connected.Task;
            }
            finally
            {
                IsConnectedToInternetChanged -= handler;
            }
        }

        public Task<ICollection<ConnectedNetwork>> QueryConnectedNetworks()
        {
            lock (_lock)
            {
                return Task.FromResult<ICollection<ConnectedNetwork>>(_networks.Values.ToList());
            }
        }

        private void HandleNetworkChange(object sender, EventArgs e)
        {
            Refresh();
        }

        private void Refresh()
        {
            var isConnectedToInternet = _internetConnectionCheckingStrategy.IsConnectedToInternet;
            var current = QueryNetworks(isConnectedToInternet);

            List<ConnectedNetwork> appeared, disappeared, changed;
            bool isConnectedChanged, isConnectedToInternetChanged, isConnected;
            lock (_lock)
            {
                appeared = current.Values.Where(x => !_networks.ContainsKey(x.Id)).ToList();
                disappeared = _networks.Values.Where(x => !current.ContainsKey(x.Id)).ToList();
                changed = current.Values
                    .Where(x => _networks.TryGetValue(x.Id, out var previous) && previous.Connectivity != x.Connectivity)
                    .ToList();

                _networks = current;
                isConnected = current.Values.Any(x => x.IsConnected);
                isConnectedChanged = isConnected != _isConnected;
                isConnectedToInternetChanged = isConnectedToInternet != _isConnectedToInternet;
                _isConnected = isConnected;
                _isConnectedToInternet = isConnectedToInternet;
            }

            if (disappeared.Count > 0)
            {
                NetworksDisappeared.SafeEmit(this, disappeared);
            }

            if (appeared.Count > 0)
            {
                NetworksAppeared.SafeEmit(this, appeared);
            }

            foreach (var network in changed)
            {
                NetworkConnectivityChanged.SafeEmit(this, network);
            }

            if (isConnectedChanged)
            {
                IsConnectedChanged.SafeEmit(this, isConnected);
            }

            if (isConnectedToInternetChanged)
            {
                IsConnectedToInternetChanged.SafeEmit(this, isConnectedToInternet);
            }
        }

        private static Dictionary<Guid, ConnectedNetwork> QueryNetworks(bool isConnectedToInternet)
        {
            var networks = new Dictionary<Guid, ConnectedNetwork>();
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up
                    || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                var id = GetAdapterId(networkInterface);
                var hasIPv4 = networkInterface.GetIPProperties().UnicastAddresses
                    .Any(x => x.Address.AddressFamily == AddressFamily.InterNetwork);

                var connectivity = hasIPv4 ? NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_SUBNET : NLM_CONNECTIVITY.NLM_CONNECTIVITY_DISCONNECTED;
                if (hasIPv4 && isConnectedToInternet)
                {
                    connectivity |= NLM_CONNECTIVITY.NLM_CONNECTIVITY_IPV4_INTERNET;
                }

                var network = new ConnectedNetwork(id, id)
                {
                    AdapterId = id,
                    Connectivity = connectivity
                };
                network.UpdateConnectivity();
                networks[id] = network;
            }

            return networks;
        }

        /// <summary>
        /// On Windows the interface id is the adapter GUID; elsewhere it is a name, which is turned
        /// into a stable GUID.
        /// </summary>
        private static Guid GetAdapterId(NetworkInterface networkInterface)
        {
            if (Guid.TryParse(networkInterface.Id, out var id))
            {
                return id;
            }

            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(networkInterface.Id)));
            }
        }
    }
}
