using Foundation.Sdk;
using Vpn.Client.Sdk.Management;

namespace Velbelor.Client.Interface.Product
{
    /// <summary>
    /// The VPN service (047) as the launcher finds it: registered as "&lt;name&gt;Svc_&lt;major.minor.build&gt;",
    /// run from Vpn.Service.exe next to the client.
    /// </summary>
    internal sealed class ServiceNameInfo : IServiceNameInfo
    {
        public ServiceNameInfo(IProductInstance product)
        {
            ServiceName = ServiceNameHelper.FormatServiceName(product.PrimaryCanonicalName, product.Version);
        }

        public string ServiceName { get; }

        public string ServiceExecutableName => "Vpn.Service";
    }
}
