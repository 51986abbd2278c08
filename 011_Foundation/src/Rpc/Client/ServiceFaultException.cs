/*
 * Thrown by the communication-error interceptor in place of a WCF FaultException, meaning the
 * service replied with a fault; the original is kept as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Rpc.Client
{
    [Serializable]
    public class ServiceFaultException : ServiceCommunicationException
    {
        public ServiceFaultException()
        {
        }

        public ServiceFaultException(string message) : base(message)
        {
        }

        public ServiceFaultException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ServiceFaultException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
