using System;

namespace Foundation.Vpn
{
    /// <summary>
    /// An established VPN connection. Disposing it disconnects; ConnectionBroken tells that it
    /// ended without being disposed.
    /// </summary>
    public interface IVpnConnection : IDisposable
    {
        IVpnConnectionInfo ConnectionInfo { get; }

        event EventHandler ConnectionBroken;

        /// <summary>
        /// The bytes received and sent on the connection so far.
        /// </summary>
        VpnConnectionCounters GetStatistics();
    }

    /// <summary>
    /// What is known about an established connection.
    /// </summary>
    public interface IVpnConnectionInfo : IDisposable
    {
        Version VersionInfo { get; }

        Guid SessionId { get; }

        Common.Networking.NetworkInterfaceIndex PrimaryNetworkAdapterId { get; }

        Common.Networking.NetworkInterfaceIndex VirtualNetworkAdapterId { get; }

        System.Net.IPEndPoint ServerEndPoint { get; }
    }

    /// <summary>
    /// The sessions of the VPN service: started, restarted after a break, and broken.
    /// </summary>
    public interface IVpnSessionEvents
    {
        event EventHandler<Common.ValueEventArgs<IVpnConnectionInfo>> SessionStarted;

        event EventHandler<Common.ValueEventArgs<IVpnConnectionInfo>> SessionRestarted;

        event EventHandler ConnectionBroken;
    }
}
