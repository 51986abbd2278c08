/*
 * Duplex WCF contract: the client sends log entries one-way and can ping the service with a
 * request-reply call, while the service pushes batches of logged entries back through
 * ILogCallback.
 */
namespace Calmedor.ComLib;

using System.ServiceModel;

[ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILogCallback))]
public interface ILog
{
    [OperationContract(IsOneWay = true)]
    void LogMessage(LogEntry entry);

    [OperationContract]
    bool Ping();
}

[ServiceContract]
public interface ILogCallback
{
    [OperationContract(IsOneWay = true)]
    void MessagesLogged(LogEntry[] messages);
}
