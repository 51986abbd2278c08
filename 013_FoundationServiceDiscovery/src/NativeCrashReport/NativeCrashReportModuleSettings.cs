/*
 * Holds per-module crash-report options. Property initializers supply the defaults: enabled, logs
 * included, dump type 0, 3 dumps, 10 reports and 3 tries. GetHashCode combines all six values by
 * repeatedly multiplying by 397 and applying XOR.
 */
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.NativeCrashReport
{
	[DataContract]
	public sealed class NativeCrashReportModuleSettings
	{
		[DataMember(Name = "enabled")]
		public bool Enabled { get; private set; } = true;

		[DataMember(Name = "include_logs")]
		public bool IncludeLogs { get; private set; } = true;

		[DataMember(Name = "dump_type")]
		public int DumpType { get; private set; }

		[DataMember(Name = "dump_count")]
		public int DumpCount { get; private set; } = 3;

		[DataMember(Name = "report_count")]
		public int ReportCount { get; private set; } = 10;

		[DataMember(Name = "report_tries")]
		public int ReportTries { get; private set; } = 3;

		public override int GetHashCode()
		{
			// The first step, for example, with both flags true: (1 * 397) ^ 1 = 396, which is
			// then multiplied by 397 before DumpType is mixed in.
			return ((((((Enabled.GetHashCode() * 397) ^ IncludeLogs.GetHashCode()) * 397) ^ DumpType.GetHashCode()) * 397
			         ^ DumpCount.GetHashCode()) * 397
			        ^ ReportCount.GetHashCode()) * 397 ^ ReportTries.GetHashCode();
		}

		/// <summary>
		/// Returns a new instance on each access, carrying the initializer defaults.
		/// </summary>
		internal static NativeCrashReportModuleSettings Default
		{
			get { return new NativeCrashReportModuleSettings(); }
		}
	}
}
