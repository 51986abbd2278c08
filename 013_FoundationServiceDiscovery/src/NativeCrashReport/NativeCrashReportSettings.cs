/*
 * Holds the "crash_rpt" section: a report URI, a refresh interval and per-module settings keyed by
 * module name, ignoring case. Modules is the public view. ModulesInternal is the serialized
 * member, and its setter copies any incoming map into an immutable case-insensitive dictionary.
 * OnDeserialized replaces a null map with an empty one. GetDefault builds the in-code defaults
 * with a single "hydra.exe" entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Runtime.Serialization;
using Foundation.Annotations;

namespace Foundation.ServiceDiscovery.NativeCrashReport
{
	[DataContract(Name = "crash_rpt", Namespace = "urn:sd")]
	public sealed class NativeCrashReportSettings
	{
		[IgnoreDataMember] private static readonly Uri DefaultReportUri =
			new Uri("https://crashreports.example/crashrpt.php");

		/// <summary>
		/// 6 * 60 * 60 = 21600 seconds, which is six hours.
		/// </summary>
		[IgnoreDataMember] private const int DefaultSettingsRefreshSeconds = 6 * 60 * 60;

		public NativeCrashReportSettings()
		{
			Modules = ImmutableDictionary<string, NativeCrashReportModuleSettings>.Empty
				.WithComparers(StringComparer.OrdinalIgnoreCase);
		}

		[DataMember(Name = "report_uri", IsRequired = false)]
		public Uri ReportUri { get; internal set; }

		[IgnoreDataMember]
		public IDictionary<string, NativeCrashReportModuleSettings> Modules { get; private set; }

		[DataMember(Name = "modules", IsRequired = false)]
		internal IDictionary<string, NativeCrashReportModuleSettings> ModulesInternal
		{
			set
			{
				// Assigning null leaves Modules null; TryGetModuleSettings and OnDeserialized both
				// allow for this.
				Modules = value == null ? null : ImmutableDictionary.CreateRange<string, NativeCrashReportModuleSettings>(
					StringComparer.OrdinalIgnoreCase, value);
			}
			// The getter returns Modules, so serialization writes out the same immutable map.
			get { return Modules; }
		}

		[DataMember(Name = "refresh_seconds", IsRequired = false)]
		internal int SettingsRefreshSecondsInternal { get; set; }

		[IgnoreDataMember]
		public int SettingsRefreshSeconds
		{
			get
			{
				// Zero or negative values fall back to 21600, so an absent refresh_seconds still
				// yields six hours.
				if (SettingsRefreshSecondsInternal > 0)
					return SettingsRefreshSecondsInternal;
				return DefaultSettingsRefreshSeconds;
			}
		}

		public static NativeCrashReportSettings GetDefault()
		{
			// The module entry is assigned through ModulesInternal, so it ends up in an immutable,
			// case-insensitive map.
			return new NativeCrashReportSettings
			{
				ReportUri = DefaultReportUri,
				SettingsRefreshSecondsInternal = DefaultSettingsRefreshSeconds,
				ModulesInternal = new Dictionary<string, NativeCrashReportModuleSettings>(StringComparer.OrdinalIgnoreCase)
				{
					{"hydra.exe", NativeCrashReportModuleSettings.Default}
				}
			};
		}

		public bool TryGetModuleSettings(string moduleName, out NativeCrashReportModuleSettings settings)
		{
			Check.NotEmpty(moduleName, nameof(moduleName));

			// Modules is read once into a local; when it is null the method returns false with
			// null settings, and "HYDRA.EXE" matches the default "hydra.exe" entry.
			var modules = Modules;
			settings = null;
			return modules != null && modules.TryGetValue(moduleName, out settings);
		}

		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			// Ensures a non-null, empty, case-insensitive map after deserialization when modules
			// was null.
			if (Modules == null)
			{
				Modules = ImmutableDictionary<string, NativeCrashReportModuleSettings>.Empty
					.WithComparers(StringComparer.OrdinalIgnoreCase);
			}
		}
	}
}
