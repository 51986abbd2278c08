using System;
using System.Threading;
using System.Threading.Tasks;
using Castle.DynamicProxy;

namespace Foundation.Rpc.Client.Internal.Interception
{
    /// <summary>
    /// The finally blocks below yield on success and on failure alike.
    /// </summary>
    sealed class ServiceManagementDeadlockAsyncInterceptor : AsyncInterceptorBase
    {
        protected override async Task InterceptAsync(IInvocation invocation,
            Func<IInvocation, Task> proceed)
        {
            try
            {
                await proceed(invocation).ConfigureAwait(false);
            }
            finally
            {
                // ConfigureAwait(false) may (but does not always) cause continuation on the same thread.
                // If the original current sync context was null then the continuation may have changed that,
                // so invocation might not have been the last to check it. 
                // Yielding explicitly here ensures the original value is restored.
                if (SynchronizationContext.Current == null)
                {
                    // With no synchronization context, Task.Yield queues the rest of the method to
                    // the thread pool.
                    await Task.Yield();
                }
            }
        }

        /// <summary>
        /// Same handling for methods that return a Task with a result.
        /// </summary>
        protected override async Task<TResult> InterceptAsync<TResult>(IInvocation invocation,
            Func<IInvocation, Task<TResult>> proceed)
        {
            try
            {
                return await proceed(invocation).ConfigureAwait(false);
            }
            finally
            {
                // ConfigureAwait(false) may (but does not always) cause continuation on the same thread.
                // If the original current sync context was null then the continuation may have changed that,
                // so invocation might not have been the last to check it. 
                // Yielding explicitly here ensures the original value is restored.
                if (SynchronizationContext.Current == null)
                {
                    await Task.Yield();
                }
            }
        }
    }
}
