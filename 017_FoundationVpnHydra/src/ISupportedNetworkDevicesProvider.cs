using System.Collections.Generic;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// The service names of the network adapters the engine can drive.
    /// </summary>
    internal interface ISupportedNetworkDevicesProvider
    {
        IEnumerable<string> SupportedNetworkDevices { get; }
    }
}
