/*
 * A service fault exception class that is mapped to the GenericOperationFault detail type through
 * its attribute. It has only the standard exception constructors, so the mapping builds it from
 * the fault's message and the original fault as the inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Foundation.Rpc.Client.Faults
{
    [Serializable]
    [FaultException( typeof( GenericOperationFault ) )]
    public class GenericOperationFaultException : ServiceFaultException
    {
        public GenericOperationFaultException()
        {
        }

        public GenericOperationFaultException( string message )
            : base( message )
        {
        }

        public GenericOperationFaultException( string message, Exception innerException )
            : base( message, innerException )
        {
        }

        protected GenericOperationFaultException( SerializationInfo info, StreamingContext context )
            : base( info, context )
        {
        }
    }
}
