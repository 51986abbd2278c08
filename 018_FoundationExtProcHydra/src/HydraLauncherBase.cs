/*
 * Shared base for launchers that start the helper process and hand back the parameters needed to
 * connect to it. Derived classes implement Launch and GetIsolatedStoragePath and use the static
 * helpers to build the command line. That command line holds a random event name passed with
 * --rdy, an optional --dbg flag, and --log/--sev options read from the ext-proc/hydra quirk
 * settings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Debugging;
using JetBrains.Annotations;

namespace Foundation.ExtProc.Hydra
{
    public abstract class HydraLauncherBase : IHydraLauncher
    {
        protected static QuirkContainer QuirkContainer { get; } = Quirks.Instance["ext-proc"]["hydra"];

        public abstract Task<MelraDorConnectParameters> Launch();

        public abstract string GetIsolatedStoragePath();

        protected static bool DisableSwitchToMTA => MelraDor.DisableSwitchToMTA;

        protected static bool DebugBreakOnStart => MelraDor.DebugBreakOnStart;

        protected static IReadOnlyCollection<string> BuildDefaultArgumentsList(string eventName, [PathReference] string logsDirectory)
        {
            Check.NotEmpty(eventName, nameof(eventName));
            Check.NotEmpty(logsDirectory, nameof(logsDirectory));

            // The event name shares one argument string with its switch, such as "--rdy 1A2B...",
            // while each log option and its value are added as separate items.
            var arguments = new List<string> { @"--rdy " + eventName };
            if (DebugBreakOnStart)
            {
                arguments.Add(@"--dbg");
            }

            var logFile = GetLogFile(logsDirectory);
            var logSeverity = GetLogSeverity();

            // The log options are added only as a pair. If either the file setting or the severity
            // setting is blank, neither --log nor --sev is passed.
            if (!string.IsNullOrWhiteSpace(logFile) && !string.IsNullOrWhiteSpace(logSeverity))
            {
                arguments.Add(@"--log");
                arguments.Add(logFile);
                arguments.Add(@"--sev");
                arguments.Add(logSeverity);
            }

            return arguments.AsReadOnly();
        }

        protected static string CreateRandomEventName()
        {
            // The buffer starts as the 8 bytes of the current tick count and is then overwritten
            // with 8 random bytes, giving a 16-character uppercase hex name.
            var buffer = BitConverter.GetBytes(DateTime.Now.Ticks);
            try
            {
                using (var rngProvider = new RNGCryptoServiceProvider())
                {
                    rngProvider.GetBytes(buffer);
                }
            }
            catch
            {
                // If creating or using the random generator throws, a GUID in "N" format is used
                // instead, giving 32 uppercase hex characters.
                var guid = Guid.NewGuid();

                return guid.ToString("N", CultureInfo.InvariantCulture).ToUpperInvariant();
            }

            return BitConverter.ToString(buffer).Replace("-", string.Empty).ToUpperInvariant();
        }

        protected static string GetLogFile([PathReference] string logsDirectory)
        {
            var logFile = QuirkContainer["log"].Get<string>("file").Value;

            // The configured path is wrapped in double quotes so that a path with spaces stays one
            // argument. A blank setting yields an empty string, which suppresses the log options.
            return string.IsNullOrWhiteSpace(logFile) ? string.Empty : "\"" + logFile + "\"";
        }

        protected static string GetLogSeverity()
        {
            return QuirkContainer["log"].Get<string>("severity").Value;
        }
    }
}
