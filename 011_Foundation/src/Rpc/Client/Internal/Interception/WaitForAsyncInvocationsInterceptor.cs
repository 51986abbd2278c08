/*
 * Records every task returned by a proxied call under its method name, so that disposal can wait
 * for calls still in flight. Disposal runs when the service communication raises Disposing, or
 * when Dispose is called directly.
 */
using System;
using Castle.DynamicProxy;

namespace Foundation.Rpc.Client.Internal.Interception
{
    internal sealed class WaitForAsyncInvocationsInterceptor : IInterceptor, IDisposable
    {
        private readonly IServiceCommunicationInternal _serviceCommunicationInternal;
        private readonly RpcInvocations _invocations;
        private static readonly TimeSpan WaitTimeout = TimeSpan.FromSeconds( 5 );

        public WaitForAsyncInvocationsInterceptor( IServiceCommunicationInternal serviceCommunicationInternal )
        {
            _serviceCommunicationInternal = serviceCommunicationInternal;
            _invocations = new RpcInvocations();

            _serviceCommunicationInternal.Disposing += ServiceCommunicationInternalOnDisposing;
        }

        public void Dispose()
        {
            // The handler is removed before waiting, so a later Disposing event does not start
            // another wait.
            _serviceCommunicationInternal.Disposing -= ServiceCommunicationInternalOnDisposing;

            // The wait is bounded by the five-second WaitTimeout.
            _invocations.WaitAll( WaitTimeout );
        }

        public void Intercept( IInvocation invocation )
        {
            // The call runs synchronously first, so ReturnValue holds the returned task, if any,
            // by the time it is checked.
            invocation.Proceed();

            if( invocation.ReturnValue is System.Threading.Tasks.Task task )
            {
                _invocations.Watch( task, invocation.Method.Name );
            }
        }

        private void ServiceCommunicationInternalOnDisposing( object sender, EventArgs e )
        {
            // Disposal of the communication runs the same unsubscribe-and-wait steps.
            Dispose();
        }
    }
}
