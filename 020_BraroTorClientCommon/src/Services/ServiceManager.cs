using System.Diagnostics;
using System;
using System.Linq;
using System.ServiceProcess;
using System.IO;

using BraroTor.Common;

namespace BraroTor.Client.Common.Services
{
    /// <summary>
    /// Abstract way to access vpn wpf services
    /// </summary>
    public static class ServiceManager
    {
        /// <summary>
        /// The service program ships in the client's own folder, whatever the working folder is
        /// (the client is also started at logon).
        /// </summary>
        private static string servicebinPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "vpnsvc.exe");

        /// <summary>
        /// Checks if the VPNService is installed
        /// </summary>
        public static bool IsVPNServiceInstalled()
        {
            // Disposing null is allowed by using, so a missing service just yields false here.
            using(var service = GetService()) {
                return service != null;
            }
        }

        private static ServiceController GetService()
        {
            // Returns null when no service with the configured name is registered; callers must
            // check before use.
            return ServiceController.GetServices().FirstOrDefault(sc => sc.ServiceName == CommonNinjectBindings.ProviderServiceInfo.ServiceName);
        }

        /// <summary>
        /// Waits for a service to be running, silent if service could not be started
        /// </summary>
        /// <param name="service">The service which should be running in the end</param>
        /// <returns>Whether service is running or not</returns>
        public static bool WaitForServiceRunning(ServiceController service)
        {
            try
            {
                service.Refresh();
                // A stopped service would never reach Running on its own, so the wait is skipped
                // and the result comes straight from IsRunning.
                if (service.Status != ServiceControllerStatus.Stopped) {
                    //automatically sets into running when stopping or starting a service
                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(5));
                }
            }
            catch (Exception) { }
            // Any timeout or access error from the wait is swallowed; the returned value reflects
            // the state re-read here.
            return service.IsRunning();
        }

        /// <summary>
        /// Checks whether the wpfproviderservice is running, if not tries to run it.
        /// </summary>
        /// <param name="tryRunas">Whether user should be asked for administrative priviliges or not</param>
        /// <returns>Whether the wpfproviderservice could be started or not</returns>
        public static bool CheckStartRequiredServices(bool tryRunas = true)
        {
            using(var service = GetService()) {
                if (service == null)
                    return false;
                //check if it runs already, return accordingly if not
                if (WaitForServiceRunning(service)) return true;

                //check if we could start it and return accordingly
                try
                {
                    // Start throws when the service is already starting or the caller lacks
                    // rights; both fall through to the checks below.
                    service.Start();
                    if (WaitForServiceRunning(service)) return true;
                }
                catch (Exception) { }

                //final check, if YES everyting good if not return false after trying to runas some processes
                if (service.IsRunning()) return true;
                // With tryRunas false the user is never shown an elevation prompt.
                if (!tryRunas) return false;
                try
                {
                    // The runas verb needs UseShellExecute true; declining the prompt throws,
                    // which is caught and ends in the final wait.
                    ProcessStartInfo ProcessInfo = new ProcessStartInfo(servicebinPath, "-start")
                    {
                        Verb = "runas",
                        UseShellExecute = true,
                        WindowStyle =  ProcessWindowStyle.Hidden
                    };
                    Process Process = Process.Start(ProcessInfo);
                    Process.WaitForExit();
                }
                catch (Exception)
                {
                    //Exception Trap here
                }
                // The elevated process has exited by now, but the service may still be starting,
                // hence one more bounded wait.
                return WaitForServiceRunning(service);
            }
        }

        /// <summary>
        /// Waits synchronously until the service is in the state
        /// </summary>
        public static void WaitForServiceState(ServiceControllerStatus state)
        {
            // This controller is never disposed, unlike the ones in the other methods.
            ServiceController sc = GetService();
            try
            {
                if (sc != null)
                {
                    // No timeout is given, so this blocks indefinitely if the service never
                    // reaches the state.
                    sc.WaitForStatus(state);
                }
            }catch (Exception e)
            {
                Console.WriteLine("WaitForServiceState: " + e.Message);
            }
        }

        /// <summary>
        /// Registers the service and starts it through an elevated vpnsvc.exe, blocking until that
        /// process exits; failures, including a declined prompt, are silently ignored.
        /// </summary>
        public static void InstallAndStartService()
        {
            try
            {
                ProcessStartInfo ProcessInfo = new ProcessStartInfo(servicebinPath, "-i -start")
                {
                    Verb = "runas",
                    UseShellExecute = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                Process Process = Process.Start(ProcessInfo);
                Process.WaitForExit();
            }
            catch (Exception)
            {
             
            }
        }
    }
}
