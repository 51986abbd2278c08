using System;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;

namespace Foundation.Rpc.Client.Internal.Interception
{
    /// <summary>
    /// This interceptor has the sole purpose to unwrap the potentially wrapped exceptions from asynchronous
    /// invocations. All other interceptors must catch the relevant exception types before this interceptor.
    /// </summary>
    sealed class AggregateExceptionUnwrapInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            try
            {
                invocation.Proceed();
            }
            catch (AggregateException ae)
            {
                // Rethrows only the first inner exception, keeping its original stack trace. An
                // AggregateException without an inner exception is rethrown as is.
                ExceptionDispatchInfo.Capture(ae.InnerException ?? ae).Throw();
            }
        }
    }
}
