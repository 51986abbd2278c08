using System.Linq;
using System.Net.NetworkInformation;

namespace BraroTor.Common
{
    public static class NetworkHelper
    {
        /// <summary>
        /// True when an interface other than loopback and tunnels is up and has a gateway, i.e.
        /// this machine can reach a network beyond itself.
        /// </summary>
        public static bool HasInternetConnection()
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;
            return NetworkInterface.GetAllNetworkInterfaces().Any(n =>
                n.OperationalStatus == OperationalStatus.Up &&
                n.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                n.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                n.GetIPProperties().GatewayAddresses.Any(g => g.Address != null && !g.Address.Equals(System.Net.IPAddress.Any)));
        }
    }
}
