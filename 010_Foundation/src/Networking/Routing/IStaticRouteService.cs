/*
 * Contract for adding and deleting static IP routes by destination prefix, gateway and interface
 * index, each returning a bool.
 */
using System.Net;
using Foundation.Common.Networking;

namespace Foundation.Networking.Routing
{
    public interface IStaticRouteService
    {
        bool AddRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex, int metric);

        bool DeleteRoute(IPNetworkPrefix destinationNetwork, IPAddress gateway, NetworkInterfaceIndex interfaceIndex);
    }
}
