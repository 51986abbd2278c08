/*
 * Last interceptor in RpcClientModule's chain; it throws NotImplementedException for any
 * invocation that reaches it.
 */
using System;
using Castle.DynamicProxy;

namespace Foundation.Rpc.Client.Internal.Interception
{
    sealed class NullInterceptor : IInterceptor
    {
        public void Intercept(IInvocation invocation)
        {
            throw new NotImplementedException();
        }
    }
}
