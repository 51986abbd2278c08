/*
 * Event data telling whether a network adapter event was a connect or a disconnect.
 */
using System;

namespace Foundation.Networking.Availability
{
    public class NetworkAdapterChangedEventArgs : EventArgs
    {
        public NetworkAdapterChangedEventArgs(bool isConnected)
        {
            IsConnected = isConnected;
        }

        public bool IsConnected { get; set; }
    }
}
