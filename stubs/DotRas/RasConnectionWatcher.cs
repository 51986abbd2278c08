// Stand-in for DotRas: reports RAS connections that went away, from RasConnectionNotification.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DotRas
{
    public partial class RasConnectionEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Watches every connection of the machine.
    /// </summary>
    public class RasConnectionWatcher : IDisposable
    {
        private readonly object _sync = new object();
        private AutoResetEvent _signal;
        private RegisteredWaitHandle _wait;
        private List<RasConnection> _known = new List<RasConnection>();

        public event EventHandler<RasConnectionEventArgs> Disconnected;

        public bool EnableRaisingEvents
        {
            get { lock (_sync) return _wait != null; }
            set
            {
                lock (_sync)
                {
                    if (value == (_wait != null)) return;
                    if (value) Start();
                    else Stop();
                }
            }
        }

        private void Start()
        {
            _known = RasConnection.GetActiveConnections().ToList();
            _signal = new AutoResetEvent(false);
            NativeMethods.Check(NativeMethods.RasConnectionNotification(new IntPtr(-1), _signal.SafeWaitHandle.DangerousGetHandle(),
                NativeMethods.RASCN_Connection | NativeMethods.RASCN_Disconnection));
            _wait = ThreadPool.RegisterWaitForSingleObject(_signal, OnSignal, null, -1, false);
        }

        private void Stop()
        {
            _wait.Unregister(null);
            _wait = null;
            _signal.Dispose();
            _signal = null;
        }

        private void OnSignal(object state, bool timedOut)
        {
            List<RasConnection> gone;
            lock (_sync)
            {
                if (_wait == null) return;
                var now = RasConnection.GetActiveConnections().ToList();
                gone = _known.Where(k => !now.Any(n => n.Handle == k.Handle)).ToList();
                _known = now;
            }
            var handler = Disconnected;
            if (handler != null)
                foreach (var connection in gone)
                    handler(this, new RasConnectionEventArgs { Connection = connection });
        }

        public void Dispose()
        {
            EnableRaisingEvents = false;
        }
    }
}
