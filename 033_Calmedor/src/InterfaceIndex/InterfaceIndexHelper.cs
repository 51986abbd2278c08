using System.Net.NetworkInformation;

namespace InterfaceIndex
{
    internal static class InterfaceIndexHelper
    {
        /// <summary>
        /// The interface's IPv4 index, else its IPv6 index, else 0.
        /// </summary>
        public static uint GetInterfaceIndex(NetworkInterface networkInterface)
        {
            IPInterfaceProperties properties = networkInterface.GetIPProperties();
            if (networkInterface.Supports(NetworkInterfaceComponent.IPv4))
                return (uint)properties.GetIPv4Properties().Index;
            if (networkInterface.Supports(NetworkInterfaceComponent.IPv6))
                return (uint)properties.GetIPv6Properties().Index;
            return 0;
        }
    }
}
