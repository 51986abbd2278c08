/*
 * Maps the "crash_rpt" section to NativeCrashReportSettings, with GetDefault supplying the
 * fallback configuration.
 */
using JetBrains.Annotations;

namespace Foundation.ServiceDiscovery.NativeCrashReport
{
	[UsedImplicitly]
	internal sealed class NativeCrashReportSettingsDiscoverer : ServiceConfigurationDiscoverer<NativeCrashReportSettings>
	{
		public NativeCrashReportSettingsDiscoverer(IServiceDiscoverySource serviceDiscoverySource,
			IServiceConfigurationNotification notification)
			: base(serviceDiscoverySource, notification) { }

		/// <summary>
		/// GetDefault runs on every access, so each read returns a new default instance.
		/// </summary>
		public override NativeCrashReportSettings DefaultConfiguration => NativeCrashReportSettings.GetDefault();
		protected override string SectionKey => "crash_rpt";
	}
}
