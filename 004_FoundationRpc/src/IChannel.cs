/*
 * WCF service contract for subscribing to and unsubscribing from events, where either call can
 * report a GenericOperationFault.
 */
using System.ServiceModel;

namespace Foundation.Rpc
{
    [ServiceContract]
    public interface IChannel
    {
        [OperationContract(IsInitiating = true)]
        [FaultContract(typeof(GenericOperationFault))]
        void SubscribeToEvents();

        /// <summary>
        /// Being terminating, this call ends the session, so the proxy cannot make further calls on
        /// this channel.
        /// </summary>
        [OperationContract(IsTerminating = true)]
        [FaultContract(typeof(GenericOperationFault))]
        void UnsubscribeFromEvents();
    }
}
