/*
 * Starts a Windows service through the Service Control Manager and checks that it is ready by
 * means of named kernel events. The constructor fixes two random event names, one for readiness
 * and one for stopping, and reads the current user's SID. Launch hands these to the service as
 * start arguments, starts the service unless it is already running, then waits up to ten seconds
 * for the ready event to be signalled. Stop asks the Service Control Manager to stop the service.
 * A second path runs the service executable directly as a process, with its own stop-event signal,
 * and returns the same LaunchResult values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Threading;
using JetBrains.Annotations;
using NLog;

namespace Vpn.Client.Sdk.Management
{
    internal sealed class ServiceLauncher : IServiceLauncher
    {
        private readonly IServiceNameInfo _serviceNameInfo;

        /// <summary>
        /// Fixed for the life of this launcher, so every Launch call passes the service the same
        /// ready and stop names.
        /// </summary>
        private readonly string _readyEventName;

        private readonly string _stopEventName;

        private readonly string _userSid;

        /// <inheritdoc />
        public ServiceLauncher([NotNull] IServiceNameInfo serviceNameInfo)
        {
            serviceNameInfo.NotNull(nameof(serviceNameInfo));
            _serviceNameInfo = serviceNameInfo;
            // The Global\ prefix puts each event in the machine-wide namespace, so a service
            // running in another session opens the same kernel object under the same name.
            _readyEventName = string.Format(CultureInfo.InvariantCulture, "Global\\{0}", CreateRandomEventName());
            _stopEventName = string.Format(CultureInfo.InvariantCulture, "Global\\{0}", CreateRandomEventName());
            // User can be null, and then BuildServiceParameters leaves out the --sid pair.
            _userSid = WindowsIdentity.GetCurrent().User?.Value;
        }

        /// <inheritdoc />
        public async Task<bool> Launch()
        {
            Logger.Trace(nameof(Launch));

            var parameters = BuildServiceParameters();

            var result = LaunchService(parameters);
            if (result == LaunchResult.Failed)
            {
                return false;
            }

            // A service that is already running returns true without any wait on the ready event.
            if (result == LaunchResult.AlreadyLaunched)
            {
                return true;
            }

            var timeout = TimeSpan.FromSeconds(10);

            // A timeout and an exception both come back as false, so Launch reports the service as
            // not ready in either case.
            var readyResult = await WaitForReadyEvent(timeout).ConfigureAwait(false);
            if (!readyResult)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An 8-byte buffer (the size of a long) is filled by the random generator, which
        /// overwrites the tick bytes, so they only set its length. The result is 16 uppercase hex
        /// characters, for example bytes 0A FF … become "0AFF…". If the generator throws, a
        /// 32-character GUID in "N" format is used instead.
        /// </summary>
        private static string CreateRandomEventName()
        {
            var random = BitConverter.GetBytes(DateTime.Now.Ticks);
            try
            {
                using (var instance = new RNGCryptoServiceProvider())
                {
                    instance.GetBytes(random);
                }
            }
            catch
            {
                var guid = Guid.NewGuid();
                return guid.ToString("N", CultureInfo.InvariantCulture).ToUpperInvariant();
            }

            // BitConverter.ToString gives "0A-FF-…", and removing the dashes gives "0AFF…".
            return BitConverter.ToString(random).Replace("-", string.Empty).ToUpperInvariant();
        }

        /// <inheritdoc />
        public bool Stop()
        {
            return StopService();
        }

        private bool StopExecutable()
        {
            Logger.Trace(nameof(StopExecutable));

            // Opens the named event if it exists and creates it if not. Because it is
            // manual-reset, Set leaves it signalled, so a waiter that checks later still sees the
            // stop request.
            using (var ewh = new EventWaitHandle(false, EventResetMode.ManualReset, _stopEventName))
            {
                if (!ewh.Set())
                {
                    Logger.Error("{0}: Failed to signal stop event to the service.", nameof(Stop));
                    return false;
                }
            }

            return true;
        }

        private bool StopService()
        {
            Logger.Trace(nameof(StopService));

            try
            {
                using (var controller = new ServiceController(_serviceNameInfo.ServiceName))
                {
                    // Any status other than Running, such as Stopped or StartPending, returns
                    // false without sending a stop. A sent stop is not waited on.
                    if (controller.Status != ServiceControllerStatus.Running)
                    {
                        return false;
                    }

                    controller.Stop();
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to stop the service due to unexpected exception.", nameof(Launch));
                return false;
            }

            return true;
        }

        private LaunchResult LaunchExecutable(IEnumerable<string> parameters)
        {
            var executingAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var serviceExecutableName = _serviceNameInfo.ServiceExecutableName + ".exe";
            // The executable is expected next to the executing assembly. If that directory is
            // unknown, only the bare file name is used.
            var serviceExecutablePath = executingAssemblyPath != null ? Path.Combine(executingAssemblyPath, serviceExecutableName) : serviceExecutableName;

            var arguments = string.Join(" ", parameters);

            try
            {
                // Compares full paths ignoring case, so a process with the same name started from
                // another folder is not counted. Reading MainModule can throw for processes it may
                // not inspect, and the catch below turns that into Failed.
                bool IsTheSameFilePath(Process process) => string.Equals(
                    process.MainModule?.FileName,
                    serviceExecutablePath,
                    StringComparison.OrdinalIgnoreCase);
                var processName = _serviceNameInfo.ServiceExecutableName;

                if (Process.GetProcessesByName(processName).Any(IsTheSameFilePath))
                {
                    return LaunchResult.AlreadyLaunched;
                }

                // Disposing the Process object only releases its handle; the started process keeps
                // running.
                using (var process = Process.Start(serviceExecutablePath, arguments))
                {
                    if (process == null)
                    {
                        Logger.Error("{0}: Failed to start the process, result is null.", nameof(LaunchExecutable));
                        return LaunchResult.Failed;
                    }
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to start the process due to unexpected exception.", nameof(LaunchExecutable));
                return LaunchResult.Failed;
            }

            return LaunchResult.Success;
        }

        private LaunchResult LaunchService(IEnumerable<string> parameters)
        {
            var timeout = TimeSpan.FromSeconds(10);
            try
            {
                using (var controller = new ServiceController(_serviceNameInfo.ServiceName))
                {
                    if (controller.Status == ServiceControllerStatus.Running)
                    {
                        return LaunchResult.AlreadyLaunched;
                    }

                    var parametersArray = parameters.ToArray();
                    Logger.Trace("Starting service `{0}` with parameters: {1}", _serviceNameInfo.ServiceName, string.Join(" ", parametersArray));
                    // The parameter array becomes the service's start arguments.
                    controller.Start(parametersArray);

                    // Throws System.ServiceProcess.TimeoutException if Running is not reached
                    // within ten seconds, which the catch turns into Failed.
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to start the service due to unexpected exception.", nameof(Launch));
                return LaunchResult.Failed;
            }

            return LaunchResult.Success;
        }

        private enum LaunchResult
        {
            Success,

            AlreadyLaunched,

            Failed
        }

        private async Task<bool> WaitForReadyEvent(TimeSpan timeout)
        {
            try
            {
                var identity = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
                // Grants the World (Everyone) SID full control, so processes running under other
                // accounts are not denied access to the event by its ACL.
                var eventPermission = new EventWaitHandleAccessRule(identity, EventWaitHandleRights.FullControl, AccessControlType.Allow);
                var security = new EventWaitHandleSecurity();
                security.AddAccessRule(eventPermission);

                // Creates or opens the manual-reset event, not signalled at first, with that ACL.
                // The createdNew flag is discarded.
                using (var readyEwh = new EventWaitHandle(false, EventResetMode.ManualReset, _readyEventName, out _, security))
                {
                    if (!await readyEwh.WaitOneAsync(timeout).ConfigureAwait(false))
                    {
                        Logger.Error("{0}: Timeout while waiting until the service is ready.", nameof(Launch));
                        return false;
                    }

                    return true;
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception, "{0}: Failed to wait until the service is ready due to unexpected exception.", nameof(Launch));
                return false;
            }
        }

        /// <summary>
        /// The iterator is lazy and runs when LaunchService calls ToArray. It yields "--ready
        /// &lt;name&gt; --stop &lt;name&gt;", then "--sid &lt;sid&gt;" only when a SID was read.
        /// </summary>
        private IEnumerable<string> BuildServiceParameters()
        {
            yield return "--ready";
            yield return _readyEventName;
            yield return "--stop";
            yield return _stopEventName;
            if (_userSid != null)
            {
                yield return "--sid";
                yield return _userSid;
            }
        }

        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
    }
}
