/*
 * Request-reply callback delivering batches of LogEntry values to ILog session clients.
 */
using System.ServiceModel;

namespace ComLib
{
    [ServiceContract]
    public interface ILogCallback
    {
        [OperationContract]
        void MessagesLogged(LogEntry[] messages);
    }
}
