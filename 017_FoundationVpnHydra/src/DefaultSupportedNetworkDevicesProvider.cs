using System.Collections.Generic;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// The engine asks for a TUN/TAP device: the TAP-Windows adapter (service "tap0901").
    /// </summary>
    internal sealed class DefaultSupportedNetworkDevicesProvider : ISupportedNetworkDevicesProvider
    {
        public IEnumerable<string> SupportedNetworkDevices { get; } = new[] { "tap0901" };
    }
}
