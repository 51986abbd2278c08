using System;
using Foundation.Common;

namespace Foundation.Vpn.Networking
{
    /// <summary>
    /// Tells when traffic starts or stops going through the VPN tunnel.
    /// </summary>
    public interface INetworkStateAwareness
    {
        event EventHandler<ValueEventArgs<bool>> IsTrafficDivertedChanged;
    }
}
