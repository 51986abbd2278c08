using System;
using Calmedor.ComLib;

namespace VpnClients
{
    /// <summary>
    /// One tunnel client (RAS, OpenVPN, SoftEther or WireGuard) as the connection drives it.
    /// </summary>
    internal interface IVpnClient : IDisposable
    {
        VpnProtocol Protocol { get; }

        /// <summary>
        /// False ends the tunnel; true is the adapter watcher's call to take the tunnel back up.
        /// </summary>
        void SetActive(bool active);

        void AddStateChangedHandler(EventHandler<ConnectionStateChanged> handler);

        void RemoveStateChangedHandler(EventHandler<ConnectionStateChanged> handler);
    }
}
