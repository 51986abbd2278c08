/*
 * Wraps Windows service and driver operations so that failures come back as false or null instead
 * of exceptions. Status checks call Refresh before reading Status, so each answer reflects the
 * current state rather than a cached one. Lookups search the installed services or devices by
 * name, ignoring case. The wait helpers finish with a fresh status check after a timed wait.
 * GetImagePath queries WMI for the executable path and chooses the service or driver class from
 * the service type.
 */
using System;
using System.Linq;
using System.Management;
using System.ServiceProcess;

namespace Calmedor.Common
{
    public static class ServiceControllerExtensions
    {
        public static bool IsRunning(this ServiceController sc)
        {
            return sc.HasStatus(ServiceControllerStatus.Running);
        }

        public static bool IsStoppedOrStopPending(this ServiceController sc)
        {
            try
            {
                sc.Refresh();
                var status = sc.Status;
                // StopPending also counts, so a service that has begun shutting down reports true.
                var isStopped = (status == ServiceControllerStatus.Stopped || status == ServiceControllerStatus.StopPending);
                return isStopped;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static bool HasStatus(this ServiceController sc, ServiceControllerStatus status)
        {

            try
            {
                sc.Refresh();
                return sc.Status == status;
            }
            catch (Exception)
            {
                return false;
            }
        }
        public static ServiceController GetService(string name)
        {
            try
            {
                // Returns null both when no name matches and when enumeration throws.
                return ServiceController.GetServices().FirstOrDefault(sc => string.Equals(sc.ServiceName, name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static ServiceController GetDevice(string name)
        {
            try
            {
                return ServiceController.GetDevices().FirstOrDefault(sc => string.Equals(sc.ServiceName, name, StringComparison.OrdinalIgnoreCase));
            }
            catch (Exception)
            {
                return null;
            }
        }
        public static bool WaitForRunning(this ServiceController sc, int milliseconds = 10000)
        {
            return sc.WaitForStatusEx(ServiceControllerStatus.Running, milliseconds);
        }


        public static bool WaitForStatusEx(this ServiceController sc, ServiceControllerStatus status, int milliseconds = 10000)
        {
            try
            {
                // A timeout or any other failure is swallowed, and the result comes only from the
                // status check below.
                sc.WaitForStatus(status, TimeSpan.FromMilliseconds(milliseconds));
            }
            catch (Exception)
            {
            }
            return sc.HasStatus(status);
        }
        public static bool IsServiceInstalled(string service)
        {
            ServiceController sc = null;
            do
            {
                try
                {
                    sc = GetService(service);
                    return sc != null;
                }
                finally
                {
                    // The found controller is disposed, and only whether it exists is reported.
                    if (sc != null)
                    {
                        sc.Dispose();
                    }
                }
            }
            while (false);
        }
        
        public static string GetImagePath(this ServiceController sc)
        {
            try
            {
                var svcType = sc.ServiceType;
                // Own-process, shared-process or interactive types map to Win32_Service. Anything
                // else, such as kernel drivers, is looked up in Win32_DriverService.
                using (var mc = new ManagementClass( svcType.HasFlag(ServiceType.Win32OwnProcess) || svcType.HasFlag(ServiceType.Win32ShareProcess) || svcType.HasFlag(ServiceType.InteractiveProcess) ? @"Win32_Service" : @"Win32_DriverService"))
                {
                    // First throws when no instance name matches, and the catch turns that into a
                    // null result.
                    using (var mo = mc.GetInstances().Cast<ManagementObject>().First(o => string.Equals(Convert.ToString(o.GetPropertyValue(@"Name")), sc.ServiceName, StringComparison.OrdinalIgnoreCase)))
                    {
                        return Convert.ToString(mo.GetPropertyValue(@"PathName"));
                    }
                }
            }
            catch (Exception)
            {
                //ignored
            }
            return null;
        }
    }
}
