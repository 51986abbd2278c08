using System;
using System.Collections.Generic;
using Calmedor.ComLib;
using Calmedor.Common.Rpc;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// The service's WCF hosts: one per Calmedor.ComLib contract, at the base address plus the
    /// contract's name without its "I". The service classes put the exception's detail in their
    /// faults, which the clients' ServiceMethod.Run reads.
    /// </summary>
    internal class InterfaceManager : ServiceInterfacesManager
    {
        public const string Name = "CalmedorVpnService";

        public const string BaseAddress = "net.pipe://localhost/" + Name;

        public InterfaceManager()
            : base(BaseAddress)
        {
            CreateHosts();
        }

        protected override IEnumerable<ServiceDesc> GetServices()
        {
            yield return Describe(typeof(ConnectionSvc), typeof(IConnection));
            yield return Describe(typeof(ConfigurationSvc), typeof(IConfiguration));
            yield return Describe(typeof(NetworkSvc), typeof(INetwork));
            yield return Describe(typeof(LogSvc), typeof(ILog));
        }

        private static ServiceDesc Describe(Type service, Type contract)
        {
            return new ServiceDesc(service, contract, contract.Name.Substring(1));
        }
    }
}
