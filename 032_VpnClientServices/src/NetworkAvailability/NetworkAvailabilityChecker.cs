/*
 * Decides whether the machine has a usable primary network. It asks the routing table which
 * interface would carry traffic to a fixed public IPv4 address, then checks that this interface is
 * up and not loopback. WaitForPrimaryNetworkInterface polls that check every three seconds until
 * it passes and then waits one more interval. It returns false on timeout or cancellation instead
 * of throwing.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Networking;

namespace Vpn.Client.Services.NetworkAvailability
{
    internal sealed class NetworkAvailabilityChecker : INetworkAvailabilityChecker
    {
        private static readonly NLog.ILogger Logger = NLog.LogManager.GetCurrentClassLogger();
        private static readonly TimeSpan NetworkAdapterDiscoveryDelay = TimeSpan.FromSeconds(3);
        private static readonly IPAddress TestAddress = IPAddress.Parse("8.8.8.8");

        /// <summary>
        /// Recomputed from the routing table and interface list on every read.
        /// </summary>
        public bool IsNetworkAvailable => IsPrimaryNetworkInterfaceAvailable();

        public async Task<bool> WaitForPrimaryNetworkInterface(TimeSpan timeout,
            CancellationToken cancellationToken = default(CancellationToken))
        {
            try
            {
                using (var timeoutSource = new CancellationTokenSource(timeout))
                using (var linkedSource =
                    CancellationTokenSource.CreateLinkedTokenSource(timeoutSource.Token, cancellationToken))
                {
                    // The loop delays before the first check, so even with the network already up
                    // the method takes about six seconds (3 s here plus 3 s to settle) before it
                    // returns true.
                    do
                    {
                        await Task.Delay(NetworkAdapterDiscoveryDelay, linkedSource.Token).ConfigureAwait(true);
                        linkedSource.Token.ThrowIfCancellationRequested();
                    }
                    while (!IsNetworkAvailable);

                    // when we discover the network, delay a few more seconds just to let things settle down.
                    await Task.Delay(NetworkAdapterDiscoveryDelay, linkedSource.Token).ConfigureAwait(true);

                    return true;
                }
            }
            catch (OperationCanceledException)
            {
            }

            // Reached only after an OperationCanceledException, from either the timeout or the
            // caller's token.
            return false;
        }

        private static bool IsPrimaryNetworkInterfaceAvailable()
        {
            try
            {
                NetworkInterfaceIndex bestInterface = RoutingTable.GetBestInterfaceForAddress(TestAddress);
                foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // The interface is matched by the IPv4 index of the best route. An interface
                    // without IPv4 support is skipped before its IPv4 properties are read.
                    if (ni.OperationalStatus != OperationalStatus.Up
                        || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback
                        || !ni.Supports(NetworkInterfaceComponent.IPv4)
                        || (NetworkInterfaceIndex)ni.GetIPProperties().GetIPv4Properties().Index != bestInterface)
                    {
                        continue;
                    }

                    return true;
                }

                return false;
            }
            catch (Exception e)
            {
                // Any failure in the route lookup or the interface enumeration is treated as no
                // network.
                Logger.Error(e, "Unable to determine primary network interface");
                return false;
            }
        }
    }
}
