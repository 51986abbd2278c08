using System;
using System.Threading;
using ComLib;

namespace vpnlib.Network
{
    public delegate void TrafficMonitorUpdate(object sender, TrafficInfoEventArgs info);

    public class TrafficInfoEventArgs : EventArgs
    {
        public TrafficInfoEventArgs(TrafficInfo trafficInfo)
        {
            TrafficInfo = trafficInfo;
        }

        public TrafficInfo TrafficInfo { get; private set; }
    }

    /// <summary>
    /// Counts the traffic of the VPN adapter since Start, plus Configuration.MonitorOffset, and
    /// reports it every Configuration.TrafficMonitorEventInterval seconds.
    /// </summary>
    public class TrafficMonitor : IDisposable
    {
        private readonly NetworkAdapter _adapter;
        private readonly object _sync = new object();
        private Timer _timer;
        private ulong _startIn, _startOut, _lastIn, _lastOut;

        public event TrafficMonitorUpdate TrafficUpdated;

        public TrafficMonitor(NetworkAdapter adapter)
        {
            _adapter = adapter;
        }

        public void Start()
        {
            lock (_sync)
            {
                ulong received, sent;
                _adapter.GetTraffic(out received, out sent);
                Reset(received, sent);
                if (_timer != null) _timer.Dispose();
                int interval = Configuration.TrafficMonitorEventInterval * 1000;
                _timer = new Timer(Tick, null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                if (_timer != null) _timer.Dispose();
                _timer = null;
            }
        }

        internal void Reset(ulong received, ulong sent)
        {
            _startIn = _lastIn = received;
            _startOut = _lastOut = sent;
        }

        /// <summary>
        /// Reports the counters read now against those read at Start and at the last update.
        /// </summary>
        internal TrafficInfo Update(ulong received, ulong sent)
        {
            TrafficInfo offset = Configuration.MonitorOffset ?? new TrafficInfo();
            var info = new TrafficInfo
            {
                CurrentTrafficIn = offset.CurrentTrafficIn + (received - _startIn),
                CurrentTrafficOut = offset.CurrentTrafficOut + (sent - _startOut),
                AddedTrafficSinceLastUpdateIn = received - _lastIn,
                AddedTrafficSinceLastUpdateOut = sent - _lastOut
            };
            _lastIn = received;
            _lastOut = sent;
            var handler = TrafficUpdated;
            if (handler != null) handler(this, new TrafficInfoEventArgs(info));
            return info;
        }

        private void Tick(object state)
        {
            try
            {
                ulong received, sent;
                _adapter.GetTraffic(out received, out sent);
                lock (_sync)
                {
                    if (_timer == null) return;
                    Update(received, sent);
                }
            }
            catch (Exception ex)
            {
                GlobalLog.LogMessage("Traffic monitor: " + ex.Message, LogLevel.Warning, false);
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
