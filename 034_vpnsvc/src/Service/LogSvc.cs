using System;
using System.ServiceModel;
using ComLib;
using vpnlib;

namespace vpnsvc.Service
{
    /// <summary>
    /// Clients write into the service log; every entry the log takes is sent to each session's
    /// callback.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Multiple)]
    public class LogSvc : ILog, IDisposable
    {
        private readonly ILogCallback _callback;

        public LogSvc()
        {
            _callback = OperationContext.Current.GetCallbackChannel<ILogCallback>();
            GlobalLog.MessageLogged += OnMessageLogged;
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
            try
            {
                _callback.MessagesLogged(new[] { entry });
            }
            catch (Exception)
            {
                // The client has gone; logging the failure here would come back to this handler.
                Dispose();
            }
        }

        public void Dispose()
        {
            GlobalLog.MessageLogged -= OnMessageLogged;
        }
    }
}
