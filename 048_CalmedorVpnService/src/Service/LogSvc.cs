using System;
using System.ServiceModel;
using System.Threading;
using Calmedor.ComLib;
using Calmedor.Common.Logging;

namespace Calmedor.VpnService.Service
{
    /// <summary>
    /// Clients write into the service log, and what the log writes goes back to each session's
    /// callback. The log is the caller's, made when its app-data folder is set.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple,
        IncludeExceptionDetailInFaults = true)]
    public class LogSvc : ILog, IDisposable
    {
        private readonly ILogCallback callback;
        private LoggerWorker worker;

        public LogSvc()
        {
            callback = OperationContext.Current.GetCallbackChannel<ILogCallback>();
            Worker();
        }

        public void LogMessage(LogEntry entry)
        {
            Worker()?.LogMessage(entry);
        }

        public bool Ping()
        {
            return true;
        }

        /// <summary>
        /// The caller's log; the session follows it from the first time it is there.
        /// </summary>
        private LoggerWorker Worker()
        {
            var current = LoggerWorkers.Get();
            if (current != null && Interlocked.CompareExchange(ref worker, current, null) == null)
                current.MessagesLogged += OnMessagesLogged;
            return current;
        }

        private void OnMessagesLogged(object sender, LogEntry[] entries)
        {
            try
            {
                callback.MessagesLogged(entries);
            }
            catch (Exception)
            {
                // The client has gone; logging the failure here would come back to this session.
                Dispose();
            }
        }

        public void Dispose()
        {
            var current = worker;
            if (current != null)
                current.MessagesLogged -= OnMessagesLogged;
        }
    }
}
