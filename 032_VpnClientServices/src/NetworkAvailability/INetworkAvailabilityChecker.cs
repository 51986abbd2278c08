using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Services.NetworkAvailability
{
    /// <summary>
    /// Provides an interface to query network interface state.
    /// </summary>
    public interface INetworkAvailabilityChecker
    {
        /// <summary>
        /// Gets a value indicating whether an Internet connection is available.
        /// </summary>
        bool IsNetworkAvailable { get; }

        /// <summary>
        /// Waits until primary network interface is up or returns false if the wait timeouts.
        /// </summary>
        Task<bool> WaitForPrimaryNetworkInterface(TimeSpan timeout, CancellationToken cancellationToken = default(CancellationToken));
    }
}
