using System;
using System.Collections.ObjectModel;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using Foundation.Rpc;
using NLog;

namespace Vpn.Service
{
    /// <summary>
    /// Sends an operation's unexpected exception as the <see cref="GenericOperationFault"/> every
    /// operation of the contract declares (the operation's name and the exception's message), so the
    /// client's session stays up. Faults the operation sends itself pass unchanged.
    /// </summary>
    internal sealed class GenericOperationFaultBehavior : IServiceBehavior, IErrorHandler
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase,
            Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            foreach (ChannelDispatcher dispatcher in serviceHostBase.ChannelDispatchers)
            {
                dispatcher.ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error)
        {
            Logger.Error(error, "An operation failed.");

            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            if (error is FaultException)
            {
                return;
            }

            var action = OperationContext.Current?.IncomingMessageHeaders?.Action ?? string.Empty;
            var detail = new GenericOperationFault { Operation = action.Substring(action.LastIndexOf('/') + 1), Problem = error.Message };
            var exception = new FaultException<GenericOperationFault>(detail, error.Message);
            fault = Message.CreateMessage(version, exception.CreateMessageFault(), exception.Action);
        }
    }
}
