using System.Collections.Generic;
using System.Net.NetworkInformation;
using AddressLists;
using Calmedor.ComLib;
using Calmedor.VpnLib;

namespace AdapterData
{
    /// <summary>
    /// A network adapter as the engine sees it: the real one (NetworkAdapter) or
    /// the placeholder used while none is detected (PublicNetworkAdapter).
    /// </summary>
    internal interface VpnAdapter : IPublicNetworkAdapter
    {
        string Name { get; }

        uint GetInterfaceIndex();

        /// <summary>Reads the adapter's state again from the system.</summary>
        void Refresh();

        string GetAdapterGuid();

        WifiInfo GetWifiInfo();

        ICollection<UnicastIPAddressInformation> GetUnicastAddresses();

        NetworkInterfaceType GetInterfaceType();

        /// <summary>The adapter's DNS servers, grouped by family.</summary>
        AddressGroups CreateStatistics();

        bool HasDefaultGateway();

        /// <summary>Applies the settings the adapter needs once the tunnel is up.</summary>
        void ApplySettings();

        void SetMtu(int mtu);
    }
}
