using System;
using System.Management;

namespace ProcessWatch
{
    internal partial class WmiProcessWatcher
    {
        /// <summary>
        /// Watches the IP interface of the adapter given at construction for changes of its
        /// connection state (WMI, root\StandardCimv2).
        /// </summary>
        public void Start()
        {
            lock (syncRoot)
            {
                if (watcher != null)
                {
                    return;
                }
                var query = new WqlEventQuery(string.Format(
                    "SELECT * FROM __InstanceModificationEvent WITHIN 2 WHERE TargetInstance ISA 'MSFT_NetIPInterface' AND TargetInstance.InterfaceIndex = {0}",
                    criterion.GetInterfaceIndex()));
                currentSource = query.QueryString;
                logger.Debug("Watching " + currentSource);
                watcher = new ManagementEventWatcher(new ManagementScope(@"root\StandardCimv2"), query);
                watcher.EventArrived += OnEventArrived;
                watcher.Start();
            }
        }

        public void Stop()
        {
            lock (syncRoot)
            {
                if (watcher == null)
                {
                    return;
                }
                DisposeWatcher();
                watcher = null;
            }
        }
    }
}
