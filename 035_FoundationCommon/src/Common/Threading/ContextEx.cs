using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Foundation.Common.Threading
{
    /// <summary>
    /// Awaiting <see cref="SwitchToThreadPool"/> continues the method on a thread-pool thread with
    /// no synchronization context.
    /// </summary>
    public static class ContextEx
    {
        public static SwitchToThreadPool SwitchToThreadPool()
        {
            return new SwitchToThreadPool();
        }
    }

    /// <summary>
    /// An awaitable that completes at once when already on a thread-pool thread with no
    /// synchronization context, and otherwise queues the continuation to the thread pool.
    /// </summary>
    public readonly struct SwitchToThreadPool : INotifyCompletion
    {
        public SwitchToThreadPool GetAwaiter()
        {
            return this;
        }

        public bool IsCompleted => Thread.CurrentThread.IsThreadPoolThread && SynchronizationContext.Current == null;

        public void OnCompleted(Action continuation)
        {
            ThreadPool.QueueUserWorkItem(state => ((Action) state)(), continuation);
        }

        public void GetResult()
        {
        }
    }
}
