using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Interop;
using Foundation.ExtProc.Hydra;
using NLog;

namespace Foundation.Vpn.Hydra
{
    /// <summary>
    /// Starts hydra.exe from the tools folder with a fresh ready event; the engine signals that
    /// event once it is up. An engine that cannot be started (e.g. missing) gives ExtProcException.
    /// </summary>
    internal sealed class DefaultHydraLauncher : HydraLauncherBase
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        private readonly HydraExecutablePathProvider _pathProvider;

        public DefaultHydraLauncher([NotNull] HydraExecutablePathProvider pathProvider)
        {
            _pathProvider = Check.NotNull(pathProvider, nameof(pathProvider));
        }

        public override Task<MelraDorConnectParameters> Launch()
        {
            var executable = _pathProvider.GetExecutablePath();
            var eventName = CreateRandomEventName();
            // The engine writes no log of its own unless the quirks name a file; the storage folder
            // stands for its logs folder.
            var arguments = string.Join(" ", BuildDefaultArgumentsList(eventName, GetIsolatedStoragePath()));
            var readyEvent = new EventWaitHandle(false, EventResetMode.ManualReset, eventName);
            try
            {
                Logger.Info("Starting {0} {1}", executable, arguments);
                var process = Process.Start(new ProcessStartInfo(executable, arguments)
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WorkingDirectory = Path.GetDirectoryName(executable) ?? string.Empty,
                });

                return Task.FromResult(new MelraDorConnectParameters(eventName, readyEvent, process, executable, process.Handle));
            }
            catch (Exception e)
            {
                readyEvent.Dispose();
                throw new ExtProcException($"VPN host '{executable}' could not be started: {e.Message}", e);
            }
        }

        public override string GetIsolatedStoragePath()
        {
            return _pathProvider.BuildIsolatedStoragePath();
        }
    }
}
