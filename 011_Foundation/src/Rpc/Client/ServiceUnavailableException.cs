/*
 * Thrown by the communication-error interceptor when the channel fails, times out or has been
 * disposed. It wraps the CommunicationException, TimeoutException or ObjectDisposedException that
 * caused it.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Rpc.Client
{
    [Serializable]
    public class ServiceUnavailableException : ServiceCommunicationException
    {
        public ServiceUnavailableException()
        {
        }

        public ServiceUnavailableException(string message) : base(message)
        {
        }

        public ServiceUnavailableException(string message, Exception innerException) : base(message, innerException)
        {
        }

        protected ServiceUnavailableException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
