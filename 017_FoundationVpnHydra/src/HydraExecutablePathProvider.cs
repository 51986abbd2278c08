/*
 * Locates the tool executable and prepares a per-user storage folder, both from the ext-proc
 * configuration.
 */
using System;
using System.Globalization;
using System.IO;
using Foundation.Annotations;
using Foundation.FileSystemSecurity;
using NLog;

namespace Foundation.Vpn.Hydra
{
	internal sealed class HydraExecutablePathProvider
	{
		private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
		private const string VpnToolName = "hydra.exe";
		private const string IsolatedStorageKey = "melrador";
		private readonly IExtProcConfiguration _configuration;

		public HydraExecutablePathProvider([NotNull] IExtProcConfiguration extProcConfiguration)
		{
			Annotations.Check.NotNull(extProcConfiguration, nameof(extProcConfiguration));
			_configuration = extProcConfiguration;
		}

		public string GetExecutablePath()
		{
			// On a 64-bit OS with Tools64Directory set, the 64-bit copy is used only if both the
			// directory and the file in it exist; each failure is logged as a warning and falls
			// through.
			if (Environment.Is64BitOperatingSystem && _configuration.Tools64Directory != null)
			{
				if (Directory.Exists(_configuration.Tools64Directory))
				{
					var path = Path.Combine(_configuration.Tools64Directory, VpnToolName);
					if (File.Exists(path))
					{
						return path;
					}
					Logger.Warn(CultureInfo.InvariantCulture, "Tools64Directory ('{0}') is missing required file '{1}'.", _configuration.Tools64Directory, VpnToolName);
				}
				else
				{
					Logger.Warn(CultureInfo.InvariantCulture, "Tools64Directory ('{0}') doesn't point to a valid location.", _configuration.Tools64Directory);
				}
			}
			// The 32-bit path is returned without checking that the directory or file exists.
			return Path.Combine(_configuration.Tools32Directory, VpnToolName);
		}

		public string BuildIsolatedStoragePath()
		{
			Logger.Trace("{0} {1}: {2}.", nameof(BuildIsolatedStoragePath), nameof(IsolatedStorageKey), IsolatedStorageKey);
			// The path comes from the configuration under the fixed key. An existing folder has
			// full access rights ensured for the current user, while a missing one is created and
			// returned without that step.
			var hydraPath = _configuration.GetOrCreateIsolatedStorageDirectory(IsolatedStorageKey);
			var dir = new DirectoryInfo(hydraPath);
			if (dir.Exists)
			{
				dir.EnsureCurrentUserFullAccessRights();
				return hydraPath;
			}
			dir.Create();
			return hydraPath;
		}
	}
}
