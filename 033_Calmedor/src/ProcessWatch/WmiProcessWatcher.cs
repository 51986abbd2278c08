/*
 * Listens for WMI events and raises ProcessStarted for each arriving event whose target instance
 * has a ConnectionState other than 2. The constructor creates the logger and lock object and
 * rejects a null criterion. Dispose delegates to Stop, and DisposeWatcher detaches the handler
 * before stopping and releasing the ManagementEventWatcher. If reading an event fails, the error
 * is logged and swallowed, so no notification is raised for that event.
 */
using System;
using System.Management;
using Calmedor.Common;
using Calmedor.Common.Logging;

namespace ProcessWatch
{
    internal partial class WmiProcessWatcher : IDisposable
    {
        private readonly ILogger logger;

        private ManagementEventWatcher watcher;

        private object currentSource;

        private readonly AdapterData.VpnAdapter criterion;

        private readonly object syncRoot;

        public event EventHandler ProcessStarted;

        public WmiProcessWatcher(AdapterData.VpnAdapter criterion)
        {
            logger = Calmedor.Common.Logging.LoggerFactory.Get("WmiWatcher");
            syncRoot = new object();
            this.criterion = criterion ?? throw new System.ArgumentNullException("criterion");
        }

        public void Dispose()
        {
            Stop();
        }

        private void OnEventArrived(object sender, System.Management.EventArrivedEventArgs e)
        {
            try
            {
                // For example, a ConnectionState of 2 returns early without notifying, while 1 or
                // 3 falls through and raises the event.
                ushort num = System.Convert.ToUInt16(((System.Management.ManagementBaseObject)e.NewEvent.Properties["TargetInstance"].Value)["ConnectionState"]);
                if (num == 2)
                {
                    return;
                }
            }
            catch (System.Exception ex)
            {
                Calmedor.Common.Logging.LoggerExtensions.ErrorWithSentry(logger, "Event arrived", ex, null, null);
                return;
            }
            // Copying the delegate first stops a concurrent unsubscribe from nulling it between
            // the check and the call.
            EventHandler processStarted = ProcessStarted;
            if (processStarted != null)
            {
                processStarted(this, EventArgs.Empty);
            }
        }

        private void DisposeWatcher()
        {
            // The handler is removed before Stop and Dispose.
            watcher.EventArrived -= OnEventArrived;
            watcher.Stop();
            watcher.Dispose();
        }
    }
}
