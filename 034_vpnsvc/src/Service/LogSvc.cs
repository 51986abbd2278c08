using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using ComLib;
using vpnlib;

namespace vpnsvc.Service
{
    /// <summary>
    /// Clients write into the service log; the entries the log takes are sent to each session's
    /// callback from the session's own sender thread, all entries logged since the last send as
    /// one batch, so a slow client never holds up the thread that logs.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LogSvc : ILog, IDisposable
    {
        private readonly ILogCallback _callback;
        private readonly ConcurrentQueue<LogEntry> _pending = new ConcurrentQueue<LogEntry>();
        private readonly AutoResetEvent _logged = new AutoResetEvent(false);
        private volatile bool _disposed;

        public LogSvc()
        {
            _callback = OperationContext.Current.GetCallbackChannel<ILogCallback>();
            GlobalLog.MessageLogged += OnMessageLogged;
            new Thread(SendBatches) { IsBackground = true, Name = "LogSvc sender" }.Start();
        }

        public void LogMessage(LogEntry entry)
        {
            GlobalLog.LogMessage(entry);
        }

        public bool Ping()
        {
            return true;
        }

        private void OnMessageLogged(LogEntry entry)
        {
            _pending.Enqueue(entry);
            _logged.Set();
        }

        private void SendBatches()
        {
            while (_logged.WaitOne() && !_disposed)
            {
                var batch = new List<LogEntry>();
                LogEntry entry;
                while (_pending.TryDequeue(out entry))
                    batch.Add(entry);
                if (batch.Count == 0) continue;

                try
                {
                    _callback.MessagesLogged(batch.ToArray());
                }
                catch (Exception)
                {
                    // The client has gone; logging the failure here would come back to this session.
                    Dispose();
                }
            }
        }

        public void Dispose()
        {
            GlobalLog.MessageLogged -= OnMessageLogged;
            _disposed = true;
            _logged.Set();
        }
    }
}
