using BraroTor.Common.Providers;
using GardeRo.Providers;

namespace BraroTor.Common
{
    /// <summary>
    /// The bindings shared by the service and the clients.
    /// </summary>
    public static class CommonNinjectBindings
    {
        /// <summary>
        /// The provider the service is named after and the clients look the service up by: both
        /// read it here, so their names agree. It is the Valvidex brand's (the clients'
        /// LorlaVikProvider).
        /// </summary>
        public static IVPNProviderServiceInfo ProviderServiceInfo { get; set; } = new OblelioProviderServiceInfo();

        /// <summary>
        /// Address of the endpoint serving a contract, relative to ProviderServiceInfo.ServiceBasePath:
        /// the contract's name without its leading "I" (IConnection is served at ".../Connection").
        /// </summary>
        public static string GetServiceAddress(System.Type contract)
        {
            return contract.Name.Substring(1);
        }
    }
}
