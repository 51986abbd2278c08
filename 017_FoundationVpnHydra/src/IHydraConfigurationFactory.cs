/*
 * Contract for building a HydraConfiguration for a VPN location asynchronously with cancellation;
 * its result is annotated as never null.
 */
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Vpn;
using JetBrains.Annotations;

namespace Foundation.Vpn.Hydra
{
	internal interface IHydraConfigurationFactory
	{
		[ItemNotNull]
		[NotNull]
		Task<HydraConfiguration> Create([NotNull] VpnLocation location, CancellationToken cancellationToken);
	}
}
