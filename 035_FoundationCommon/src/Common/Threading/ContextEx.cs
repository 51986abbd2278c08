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

        /// <param name="alwaysYield">When true, the continuation is queued even if the method already
        /// runs on a thread-pool thread.</param>
        public static SwitchToThreadPool SwitchToThreadPool(bool alwaysYield)
        {
            return new SwitchToThreadPool(alwaysYield);
        }
    }

    /// <summary>
    /// An awaitable that completes at once when already on a thread-pool thread with no
    /// synchronization context, and otherwise queues the continuation to the thread pool.
    /// </summary>
    public readonly struct SwitchToThreadPool : INotifyCompletion
    {
        private readonly bool _alwaysYield;

        public SwitchToThreadPool(bool alwaysYield)
        {
            _alwaysYield = alwaysYield;
        }

        public SwitchToThreadPool GetAwaiter()
        {
            return this;
        }

        public bool IsCompleted => !_alwaysYield && Thread.CurrentThread.IsThreadPoolThread && SynchronizationContext.Current == null;

        public void OnCompleted(Action continuation)
        {
            ThreadPool.QueueUserWorkItem(state => ((Action) state)(), continuation);
        }

        public void GetResult()
        {
        }
    }
}
