using System.Collections.Generic;
using System.Net.NetworkInformation;

namespace Foundation.Networking
{
    /// <summary>
    /// Lists network interfaces.
    /// </summary>
    public interface INetworkInterfaceCatalog
    {
        IEnumerable<NetworkInterface> GetAllNetworkInterfaces();
    }
}
