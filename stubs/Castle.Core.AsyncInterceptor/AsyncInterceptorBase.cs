// Stand-in for the v1 API of the Castle.Core.AsyncInterceptor package (the served 2.x has another API):
// AsyncInterceptorBase, which 011 Foundation.Rpc.Client's asynchronous interceptors derive from.
using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Castle.DynamicProxy
{
    /// <summary>
    /// Base of the interceptors that handle a call as a task: a method returning Task or Task&lt;T&gt;
    /// gets the task of InterceptAsync as its return value, and a synchronous method waits for it.
    /// It is an <see cref="IInterceptor"/>, so it stands in the same chain as the plain interceptors.
    /// </summary>
    public abstract class AsyncInterceptorBase : IInterceptor
    {
        private static readonly MethodInfo InterceptGenericMethod =
            typeof(AsyncInterceptorBase).GetMethod(nameof(InterceptGeneric), BindingFlags.Instance | BindingFlags.NonPublic);

        public void Intercept(IInvocation invocation)
        {
            var returnType = invocation.Method.ReturnType;
            if (returnType == typeof(Task))
            {
                var proceedInfo = invocation.CaptureProceedInfo();
                invocation.ReturnValue = InterceptAsync(invocation, i =>
                {
                    proceedInfo.Invoke();
                    return (Task) i.ReturnValue;
                });
            }
            else if (returnType.IsGenericType && returnType.GetGenericTypeDefinition() == typeof(Task<>))
            {
                InterceptGenericMethod.MakeGenericMethod(returnType.GetGenericArguments()[0])
                    .Invoke(this, new object[] { invocation });
            }
            else
            {
                // A synchronous method runs through the same handling and waits for it; the
                // exception, if any, is rethrown unwrapped.
                var proceedInfo = invocation.CaptureProceedInfo();
                var result = InterceptAsync<object>(invocation, i =>
                {
                    proceedInfo.Invoke();
                    return Task.FromResult(i.ReturnValue);
                }).GetAwaiter().GetResult();

                if (returnType != typeof(void))
                {
                    invocation.ReturnValue = result;
                }
            }
        }

        protected abstract Task InterceptAsync(IInvocation invocation, Func<IInvocation, Task> proceed);

        protected abstract Task<TResult> InterceptAsync<TResult>(IInvocation invocation, Func<IInvocation, Task<TResult>> proceed);

        private void InterceptGeneric<TResult>(IInvocation invocation)
        {
            var proceedInfo = invocation.CaptureProceedInfo();
            invocation.ReturnValue = InterceptAsync<TResult>(invocation, i =>
            {
                proceedInfo.Invoke();
                return (Task<TResult>) i.ReturnValue;
            });
        }
    }
}
