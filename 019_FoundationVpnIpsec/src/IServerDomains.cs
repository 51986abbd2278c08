using System.Collections.Concurrent;
using Foundation.Common.Data;

namespace Foundation.Vpn.Ipsec
{
    /// <summary>
    /// Interface for dealing with server domains.
    /// </summary>
    internal interface IServerDomains
    {
        /// <summary>
        /// Gets the next domain from the servers domains.
        /// </summary>
        /// <returns>Next domain from the server domains.</returns>
        string GetNextDomain();

        /// <summary>
        /// Get the object capable of storing dynamic configuration data.
        /// </summary>
        DynamicBag ConfigData { get; }
    }
}
