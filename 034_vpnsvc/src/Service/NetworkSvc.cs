using System.Linq;
using System.Net.NetworkInformation;
using ComLib;
using vpnlib;
using vpnlib.Network;

namespace vpnsvc.Service
{
    /// <summary>
    /// Blocking and unblocking the internet through vpnlib's routing table.
    /// </summary>
    public class NetworkSvc : INetwork
    {
        /// <summary>
        /// Puts back the DNS servers that a previous run changed and saved in the app-data folder.
        /// </summary>
        internal static void RestoreSavedDNS()
        {
            AdapterList.RestoreSavedDNS();
        }

        public void EnableNetwork()
        {
            RoutingTable.UnblockInternet();
        }

        public bool HasInternetConnection()
        {
            return BraroTor.Common.NetworkHelper.HasInternetConnection();
        }

        public void DisableNetwork()
        {
            RoutingTable.BlockInternet();
        }

        /// <summary>
        /// Adds a host route to the address through the gateway of the adapter that reaches it.
        /// </summary>
        public void RouteIpTroughBlockedNetwork(string ipAddress)
        {
            string resolved;
            var adapter = RoutingTable.GetAdapterForTarget(ipAddress, out resolved);
            var gateway = NetworkInterface.GetAllNetworkInterfaces().First(n => n.Id == adapter.ID)
                .GetIPProperties().GatewayAddresses.First(g => g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            RoutingTable.AddRouteBypass(resolved ?? ipAddress, gateway.Address.ToString(), (int)adapter.GetInterfaceIndex());
        }
    }
}
