using BraroTor.Common.Providers;

namespace BraroTor.Common
{
    /// <summary>
    /// The bindings shared by the service and the clients. The starting program sets them before
    /// anything reads them.
    /// </summary>
    public static class CommonNinjectBindings
    {
        public static IVPNProviderServiceInfo ProviderServiceInfo { get; set; }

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
