/*
 * Sessionful WCF logging contract: clients send entries one-way, Ping returns a result, and logged
 * batches come back through ILogCallback.
 */
using System;
using System.ServiceModel;

namespace ComLib
{
    public enum LogLevel
    {
        Debug,
        Info,
        Warning,
        Error
    }

    [ServiceContract(SessionMode = SessionMode.Required, CallbackContract = typeof(ILogCallback))]
    public interface ILog
    {
        [OperationContract(IsOneWay = true)]
        void LogMessage(LogEntry entry);

        [OperationContract]
        Boolean Ping();
    }
}
