using System;
using Foundation.Common.Networking;

namespace Foundation.Networking
{
    /// <summary>
    /// NotApplicable is the value for networks that are not Wi-Fi and for unknown state.
    /// </summary>
    public enum WirelessSafetyLevel
    {
        NotApplicable = 0,
        Safe = 1,
        Unsafe = 2
    }

    /// <summary>
    /// Provides information about security level of the network components.
    /// </summary>
    public interface INetworkSecurityService
    {
        /// <summary>
        /// Determines whether network identified by <paramref name="adapterId"/> is safe.
        /// </summary>
        /// <param name="adapterId">GUID of the network interface.</param>
        /// <returns><c>true</c> if network is safe, <c>false</c> - otherwise.</returns>
        bool IsWirelessNetworkSafe(Guid adapterId);
    }
}
