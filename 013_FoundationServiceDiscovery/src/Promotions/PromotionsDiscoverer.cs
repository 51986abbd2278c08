/*
 * Maps the "promotions" section to PromotionsConfig, with the shared PromotionsConfig.Default as
 * the fallback configuration.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.Promotions
{
	[UsedImplicitly]
	internal sealed class PromotionsDiscoverer : ServiceConfigurationDiscoverer<PromotionsConfig>
	{
		public PromotionsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
			IServiceConfigurationNotification notification)
			: base(serviceDiscoverySource, notification) { }

		public override PromotionsConfig DefaultConfiguration => PromotionsConfig.Default;
		protected override string SectionKey => "promotions";
	}
}
