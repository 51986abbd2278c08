using System;
using Foundation.Annotations;
using Foundation.Common;

namespace Foundation.Networking
{
    /// <summary>
    /// Raises ConnectivityChanged whenever discovery reports a change: networks appearing or
    /// disappearing, a network's connectivity, or internet access.
    /// </summary>
    internal sealed class NetworkEvents : INetworkEvents, IDisposable
    {
        private readonly INetworkDiscoveryManager _networkDiscoveryManager;

        public NetworkEvents([NotNull] INetworkDiscoveryManager networkDiscoveryManager)
        {
            _networkDiscoveryManager = Check.NotNull(networkDiscoveryManager, nameof(networkDiscoveryManager));
            _networkDiscoveryManager.IsConnectedChanged += HandleChanged;
            _networkDiscoveryManager.IsConnectedToInternetChanged += HandleChanged;
            _networkDiscoveryManager.NetworkConnectivityChanged += HandleChanged;
        }

        public event EventHandler ConnectivityChanged;

        public void Dispose()
        {
            _networkDiscoveryManager.IsConnectedChanged -= HandleChanged;
            _networkDiscoveryManager.IsConnectedToInternetChanged -= HandleChanged;
            _networkDiscoveryManager.NetworkConnectivityChanged -= HandleChanged;
        }

        private void HandleChanged<T>(object sender, ValueEventArgs<T> args)
        {
            ConnectivityChanged.SafeInvoke(this, EventArgs.Empty);
        }
    }
}
