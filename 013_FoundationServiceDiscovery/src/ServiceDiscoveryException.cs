/*
 * Signals a failure to fetch, find or deserialize a discovery section; discoverers catch it to
 * fall back to embedded or default configuration.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.ServiceDiscovery
{
    [Serializable]
    public class ServiceDiscoveryException : Exception
    {
        public ServiceDiscoveryException()
        {
        }

        public ServiceDiscoveryException(string message)
            : base(message)
        {
        }

        public ServiceDiscoveryException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// Lets serialization formatters rebuild the exception from stored data.
        /// </summary>
        protected ServiceDiscoveryException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
