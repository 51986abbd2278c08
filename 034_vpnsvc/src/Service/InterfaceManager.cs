using System.Collections.Generic;
using BraroTor.Common;
using Calmedor.Common.Rpc;
using ComLib;

namespace vpnsvc.Service
{
    /// <summary>
    /// The service's WCF hosts: one per ComLib contract, under the provider's base address.
    /// </summary>
    internal class InterfaceManager : ServiceInterfacesManager
    {
        public InterfaceManager()
            : base(CommonNinjectBindings.ProviderServiceInfo.ServiceBasePath)
        {
            CreateHosts();
        }

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            yield return Describe(typeof(ConnectionSvc), typeof(IConnection));
            yield return Describe(typeof(ConfigurationSvc), typeof(IConfiguration));
            yield return Describe(typeof(NetworkSvc), typeof(INetwork));
            yield return Describe(typeof(LogSvc), typeof(ILog));
            yield return Describe(typeof(PhonebookSvc), typeof(IPhonebook));
        }

        private static ServiceDesc Describe(System.Type service, System.Type contract)
        {
            return new ServiceDesc(service, contract, CommonNinjectBindings.GetServiceAddress(contract));
        }
    }
}
