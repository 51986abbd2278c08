using System;
using Foundation.Annotations;
using Foundation.Common;

namespace Foundation.Networking
{
    /// <summary>
    /// Raises ConnectivityChanged when discovery reports that the machine's connected state, its
    /// internet access or a network's connectivity changed.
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
