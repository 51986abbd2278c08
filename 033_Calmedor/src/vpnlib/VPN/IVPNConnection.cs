using System;
using System.Net;
using ComLib;

namespace vpnlib.VPN
{
    /// <summary>
    /// One VPN session as Connection drives it: dial, hang up, and the states in between.
    /// </summary>
    public interface IVPNConnection : IDisposable
    {
        event EventHandler<ConnectionStateChangedEventArgs> StateChanged;

        void Connect(NetworkCredential credential);

        void Disconnect(VPNConnectionDisconnectReason reason);
    }
}
