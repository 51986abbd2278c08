/*
 * Each call returns whatever DataContract.Create yields for IServiceDiscoveryReport; the factory
 * keeps no state.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.Internal.Providers.Web
{
	internal sealed class ServiceDiscoveryReportFactory : IServiceDiscoveryReportFactory
	{
		public IServiceDiscoveryReport Create() => Foundation.Common.Data.DataContract.Create<IServiceDiscoveryReport>();
	}
}
