using System.ServiceModel;
using ComLib;

namespace BraroTor.Client.Common.Services
{
    /// <summary>
    /// Takes the entries the service's log sends and writes them to the client's log. The service
    /// waits for this call, so it does not wait for the UI thread.
    /// </summary>
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal class LogCallback : ILogCallback
    {
        public void MessagesLogged(LogEntry[] messages)
        {
            GlobalLog.Instance.Write(messages);
        }
    }
}
