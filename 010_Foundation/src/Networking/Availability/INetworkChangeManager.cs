/*
 * Exposes two notifications: one for network changes and one for an adapter connecting or
 * disconnecting.
 */
using System;

namespace Foundation.Networking.Availability
{
    public interface INetworkChangeManager
    {
        event EventHandler<NetworkChangedEventArgs> NetworkChanged;

        event EventHandler<NetworkAdapterChangedEventArgs> NetworkAdapterChanged;
    }
}
