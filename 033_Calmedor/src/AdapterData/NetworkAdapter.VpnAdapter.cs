using System.Linq;
using System.Net.NetworkInformation;
using AddressLists;
using Calmedor.Common;
using Calmedor.ComLib;
using Logging;
using ProcessRunner;

namespace AdapterData
{
    internal partial class NetworkAdapter
    {
        /// <summary>
        /// The adapter whose interface id or name is the given text.
        /// </summary>
        internal NetworkAdapter(string id)
            : this(LoggingHelper.GetAllNetworkInterfaces(), id)
        {
        }

        public void Refresh()
        {
            RefreshInterface();
        }

        public string GetAdapterGuid()
        {
            return Id;
        }

        public WifiInfo GetWifiInfo()
        {
            return WirelessInfo;
        }

        public NetworkInterfaceType GetInterfaceType()
        {
            return InterfaceType;
        }

        public AddressGroups CreateStatistics()
        {
            return GetAddressSettings();
        }

        public bool HasDefaultGateway()
        {
            return SafeRunner.Catch(() => networkInterface.GetIPProperties().GatewayAddresses.Any(), false);
        }

        /// <summary>
        /// Reads the interface again, so the tunnel's addresses and index are current.
        /// </summary>
        public void ApplySettings()
        {
            RefreshInterface();
        }

        public void SetMtu(int mtu)
        {
            ProcessRunnerHelper.RunProcess(string.Format("netsh interface ipv4 set subinterface \"{0}\" mtu={1} store=active", ToCommandArgument(Name), mtu), log);
        }
    }
}
