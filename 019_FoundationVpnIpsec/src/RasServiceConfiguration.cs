/*
 * Makes sure a Windows service is running, acting on its current status. Running returns at once;
 * start or continue pending waits; paused or pause pending resumes and waits; stopped or stop
 * pending starts and waits, with each wait limited to ten seconds. ServiceController failures of
 * the three caught types are rethrown as VpnAdapterException with ActionFailed.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.ServiceProcess;
using Foundation.Common.Networking;
using NLog;

namespace Foundation.Vpn.Ipsec;

internal static class RasServiceConfiguration
{
    private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

    public static void EnsureServiceStarted(string serviceName)
    {
        Logger.Trace(CultureInfo.InvariantCulture, "{0}: {1}", nameof(EnsureServiceStarted), serviceName);

        // The controller is disposed when the method leaves, on every path including the early
        // return and the rethrows.
        using var controller = new ServiceController(serviceName);
        try
        {
            var status = controller.Status;
            // A wait that has not seen Running within ten seconds throws
            // System.ServiceProcess.TimeoutException, which is caught below.
            var timeout = TimeSpan.FromSeconds(10);
            switch (status)
            {
                case ServiceControllerStatus.Running:
                    Logger.Info(CultureInfo.InvariantCulture, "Service `{0}` already running", serviceName);
                    return;

                case ServiceControllerStatus.StartPending:
                case ServiceControllerStatus.ContinuePending:
                    Logger.Info(CultureInfo.InvariantCulture, "Service `{0}` status is `{1}`. Waiting...", serviceName, status);
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    break;

                case ServiceControllerStatus.PausePending:
                case ServiceControllerStatus.Paused:
                    Logger.Info(CultureInfo.InvariantCulture, "Service `{0}` status is `{1}`. Trying to resume...", serviceName, status);
                    controller.Continue();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    break;

                case ServiceControllerStatus.Stopped:
                // Stop pending is handled like stopped, and Start is called without waiting for
                // the stop to finish.
                case ServiceControllerStatus.StopPending:
                    Logger.Info(CultureInfo.InvariantCulture, "Service `{0}` status is `{1}`. Starting...", serviceName, status);
                    controller.Start();
                    controller.WaitForStatus(ServiceControllerStatus.Running, timeout);
                    break;
            }
        }
        catch (InvalidOperationException ex)
        {
            // add the inner exception message to help the diagnostics because the inner exception
            // (System.ComponentModel.Win32Exception) is lost when the exception is sent to the client.

            var message = string.Join(". ", new[] { ex.Message, ex.InnerException?.Message }.Where(s => s != null));
            throw new VpnAdapterException(NetworkAdapterStatus.ActionFailed, message, ex);
        }
        catch (Win32Exception ex)
        {
            throw new VpnAdapterException(NetworkAdapterStatus.ActionFailed, ex.Message, ex);
        }
        catch (System.ServiceProcess.TimeoutException ex)
        {
            throw new VpnAdapterException(NetworkAdapterStatus.ActionFailed, ex.Message, ex);
        }

        // Reached only after a wait succeeded; a service that was already running returns earlier
        // without this log.
        Logger.Info(CultureInfo.InvariantCulture, "Service `{0}` started", serviceName);
    }
}
