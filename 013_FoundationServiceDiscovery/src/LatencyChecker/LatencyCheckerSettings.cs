/*
 * Holds the "latency" section settings: an enabled flag, ping counts and a check interval. On the
 * wire the interval is milliseconds, and it is converted to a TimeSpan after deserialization.
 * Default gives 3 pings, 1 warmup ping and 30 minutes.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery.LatencyChecker
{
	[DataContract(Name = "latency", Namespace = "urn:sd")]
	public sealed class LatencyCheckerSettings
	{
		public static readonly LatencyCheckerSettings Default = new LatencyCheckerSettings
		{
			IsEnabled = true,
			Pings = 3,
			WarmupPings = 1,
			CheckInterval = TimeSpan.FromMinutes(30)
		};

		[DataMember(Name = "enabled", IsRequired = true)]
		public bool IsEnabled { get; private set; }

		[DataMember(Name = "pings", IsRequired = true)]
		public int Pings { get; private set; }

		[DataMember(Name = "warmup_pings", IsRequired = true)]
		public int WarmupPings { get; private set; }

		[IgnoreDataMember]
		public TimeSpan CheckInterval { get; private set; }

		/// <summary>
		/// Milliseconds on the wire; for example, 60000 becomes a one-minute CheckInterval.
		/// </summary>
		[DataMember(Name = "check_interval", IsRequired = true)]
		private long CheckIntervalInternal { get; set; }

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// Zero or negative falls back to the 30-minute default; Default itself is built in
			// code, so its interval is set directly.
			CheckInterval = CheckIntervalInternal > 0
				? TimeSpan.FromMilliseconds(CheckIntervalInternal)
				: Default.CheckInterval;
		}
	}
}
