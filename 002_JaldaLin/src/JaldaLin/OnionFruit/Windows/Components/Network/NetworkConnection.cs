using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;

namespace JaldaLin.OnionFruit.Windows.Components.Network
{
    /// <summary>
    /// Follows whether the machine has a usable network connection
    /// </summary>
    public class NetworkConnection : INotifyPropertyChanged
    {
        public NetworkConnection()
        {
            IsAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();
            NetworkChange.NetworkAvailabilityChanged += (sender, e) =>
            {
                IsAvailable = e.IsAvailable;
                AvailabilityChanged?.Invoke(this, new NetworkStatusChangedEventArgs(e.IsAvailable));
            };
        }

        /// <summary>
        /// Gets whether a network connection is available (change notification is woven in)
        /// </summary>
        public bool IsAvailable { get; private set; }

        /// <summary>
        /// Raised when the network connection comes or goes
        /// </summary>
        public event EventHandler<NetworkStatusChangedEventArgs> AvailabilityChanged;

        /// <inheritdoc />
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
