/*
 * Wraps each asynchronous proxy call by awaiting the rest of the interceptor chain and turning WCF
 * exceptions into this library's own types. Service faults become ServiceFaultException, while
 * communication failures, timeouts and disposed objects become ServiceUnavailableException. The
 * two overloads apply the same mapping, one for Task and one for Task<TResult>. Each keeps the
 * original message and passes the original exception as the inner exception.
 */
using System;
using System.ServiceModel;
using System.Threading.Tasks;
using Castle.DynamicProxy;

namespace Foundation.Rpc.Client.Internal.Interception
{
    sealed class ServiceManagementCommunicationErrorAsyncInterceptor : AsyncInterceptorBase
    {
        protected override async Task InterceptAsync(IInvocation invocation,
            Func<IInvocation, Task> proceed)
        {
            try
            {
                await proceed(invocation).ConfigureAwait(false);
            }
            catch (FaultException e)
            {
                // FaultException is itself a CommunicationException, so it is caught first; this
                // keeps a reply that carries a fault separate from an unreachable service.
                throw new ServiceFaultException(e.Message, e);
            }
            catch (CommunicationException e)
            {
                throw new ServiceUnavailableException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ServiceUnavailableException(e.Message, e);
            }
            catch (ObjectDisposedException e)
            {
                // ServiceCommunication.GetChannel throws this after Dispose, so calls made after
                // shutdown are reported as the service being unavailable.
                throw new ServiceUnavailableException(e.Message, e);
            }
        }

        protected override async Task<TResult> InterceptAsync<TResult>(IInvocation invocation,
            Func<IInvocation, Task<TResult>> proceed)
        {
            try
            {
                return await proceed(invocation).ConfigureAwait(false);
            }
            catch (FaultException e)
            {
                throw new ServiceFaultException(e.Message, e);
            }
            catch (CommunicationException e)
            {
                throw new ServiceUnavailableException(e.Message, e);
            }
            catch (TimeoutException e)
            {
                throw new ServiceUnavailableException(e.Message, e);
            }
            catch (ObjectDisposedException e)
            {
                throw new ServiceUnavailableException(e.Message, e);
            }
        }
    }
}
