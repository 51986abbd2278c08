using System.ServiceModel;
using Calmedor.ComLib;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// Works on the hub's external adapter.
    /// </summary>
    [ServiceBehavior(IncludeExceptionDetailInFaults = true)]
    public class NetworkSvc : INetwork
    {
        public void FlushArpCache()
        {
            Program.Context.Configuration.PublicExternAdapter.FlushArpCache();
        }

        public string GetMacAddress()
        {
            return Program.Context.Configuration.PublicExternAdapter.MacAddress;
        }
    }
}
