/*
 * Maps the "latency" section to LatencyCheckerSettings, with LatencyCheckerSettings.Default as the
 * fallback configuration.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.LatencyChecker
{
	[UsedImplicitly]
	internal sealed class LatencyCheckerSettingsDiscoverer :
		ServiceConfigurationDiscoverer<LatencyCheckerSettings>
	{
		public LatencyCheckerSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
			IServiceConfigurationNotification notification)
			: base(serviceDiscoverySource, notification) { }

		/// <summary>
		/// Default is one shared static instance, so every access returns the same object.
		/// </summary>
		public override LatencyCheckerSettings DefaultConfiguration => LatencyCheckerSettings.Default;
		protected override string SectionKey => "latency";
	}
}
