/*
 * Serializable base exception for RPC client failures, with the usual constructors including the
 * serialization one. ServiceFaultException and ServiceUnavailableException derive from it, so
 * callers can catch both with one handler.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Rpc.Client
{
    [Serializable]
    public class ServiceCommunicationException : Exception
    {
        public ServiceCommunicationException()
        {
        }

        public ServiceCommunicationException(string message) : base(message)
        {
        }

        public ServiceCommunicationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ServiceCommunicationException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
