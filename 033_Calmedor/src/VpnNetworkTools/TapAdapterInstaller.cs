/*
 * Runs an installer executable found beside the running assembly, once for each name selected by a
 * flags value, and logs runs that do not end in an accepted way. The constructor fixes the
 * executable path and logger once. RunInstallerAndLog maps the category to a command word and the
 * flags to names, then starts one process per name, passing the command, target and name joined by
 * a separator string. Failed runs are logged as warnings rather than thrown, so callers see an
 * error only for an unmapped category.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

using Calmedor.Common;
using Calmedor.Common.Logging;

using StringTable;

namespace VpnNetworkTools
{
    internal class TapAdapterInstaller
    {
        private readonly ILogger logger;
        private readonly string installerPath;

        public TapAdapterInstaller(string driverFolder = "OpenVPN")
        {
            var baseDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The subfolder follows the operating system's bitness, not the process's, so a 32-bit
            // process on a 64-bit system still picks the 64-bit folder.
            var architecture = System.Environment.Is64BitOperatingSystem ? ResourceStrings.GetString(9322) : ResourceStrings.GetString(9312);
            installerPath = Path.Combine(baseDirectory, driverFolder, architecture, ResourceStrings.GetString(9332));
            logger = LoggerFactory.Get(ResourceStrings.GetString(9278));
        }

        public void RunInstallerAndLog(
            string target,
            EventCategory category,
            LogLevel level)
        {
            // An unmapped category throws here, before any process starts.
            var command = FormatProtocolValue(category);
            var names = GetProtocolNames(level);
            foreach (var name in names)
            {
                var output = ProcessHelper.Start(
                    installerPath,
                    string.Concat(command, ResourceStrings.GetString(9360), target, ResourceStrings.GetString(9360), name),
                    null);
                // A run is accepted only when no exception was captured and the exit code is one
                // of these four values; anything else falls through to the warning.
                if (output.Exception == null
                    && (output.ExitCode == 0
                        || output.ExitCode == 11
                        || output.ExitCode == 10
                        || output.ExitCode == 13))
                {
                    continue;
                }

                logger.Warn(
                    string.Concat(
                        ResourceStrings.GetString(9366),
                        output.ExitCode.ToString(),
                        output.Exception == null
                            ? null
                            : ResourceStrings.GetString(9424) + output.Exception,
                        string.IsNullOrEmpty(output.Output)
                            ? null
                            : ResourceStrings.GetString(9454) + output.Output));
            }
        }

        private static string FormatProtocolValue(EventCategory category)
        {
            switch (category)
            {
                case EventCategory.General:
                    return ResourceStrings.GetString(9478);
                case EventCategory.Network:
                    return ResourceStrings.GetString(9486);
            }

            throw new ArgumentOutOfRangeException(ResourceStrings.GetString(9494), category, null);
        }

        /// <summary>
        /// Names are yielded lazily in a fixed order, one per matching flag, so a combined level
        /// runs the installer several times, and a level matching no flag starts no process.
        /// </summary>
        private static IEnumerable<string> GetProtocolNames(LogLevel level)
        {
            if (level.HasFlag(LogLevel.None))
            {
                yield return ResourceStrings.GetString(27902);
            }

            if (level.HasFlag(LogLevel.Trace))
            {
                yield return ResourceStrings.GetString(27924);
            }

            if (level.HasFlag(LogLevel.Debug))
            {
                yield return ResourceStrings.GetString(27950);
            }

            if (level.HasFlag(LogLevel.Info))
            {
                yield return ResourceStrings.GetString(27972);
            }

            if (level.HasFlag(LogLevel.Warn))
            {
                yield return ResourceStrings.GetString(27994);
            }

            if (level.HasFlag(LogLevel.Error))
            {
                yield return ResourceStrings.GetString(28012);
            }
        }
    }
}
