/*
 * Contract for tracking connected networks. It has events for networks appearing or disappearing,
 * a single network's connectivity changing, and flips of local and internet connectivity. It also
 * has current flags, awaitable waits for internet access and a query for the networks now
 * connected.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common;

namespace Foundation.Networking
{
    public interface INetworkDiscoveryManager
    {
        event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksAppeared;

        event ValueEventHandler<ICollection<ConnectedNetwork>> NetworksDisappeared;

        event ValueEventHandler<ConnectedNetwork> NetworkConnectivityChanged;

        event ValueEventHandler<bool> IsConnectedToInternetChanged;

        event ValueEventHandler<bool> IsConnectedChanged;

        bool IsConnected { get; }

        bool IsConnectedToInternet { get; }

        Task<bool> WaitForInternetConnection(CancellationToken token);

        Task<bool> WaitForInternetConnection(TimeSpan timeout, CancellationToken token);

        Task<ICollection<ConnectedNetwork>> QueryConnectedNetworks();
    }
}
