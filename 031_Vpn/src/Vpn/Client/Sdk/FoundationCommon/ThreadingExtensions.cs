using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Common.Threading;

namespace Vpn.Client.Sdk
{
    /// <summary>
    /// The members of Foundation.Common's threading types that only this assembly calls.
    /// </summary>
    internal static class ThreadingExtensions
    {
        /// <summary>
        /// True when the handle is signalled within the timeout; the wait runs on the thread pool.
        /// </summary>
        public static Task<bool> WaitOneAsync(this WaitHandle handle, TimeSpan timeout)
        {
            var completion = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var registration = ThreadPool.RegisterWaitForSingleObject(handle,
                (state, timedOut) => completion.TrySetResult(!timedOut), null, timeout, true);
            completion.Task.ContinueWith(_ => registration.Unregister(null), TaskScheduler.Default);
            return completion.Task;
        }

        extension(TaskQueue queue)
        {
            /// <summary>
            /// Queues <paramref name="work"/>; its token is cancelled when the queue is disposed or
            /// <paramref name="token"/> is cancelled.
            /// </summary>
            public Task Enqueue(Func<CancellationToken, Task> work, CancellationToken token)
            {
                return queue.Enqueue(async queueToken =>
                {
                    using (var linked = CancellationTokenSource.CreateLinkedTokenSource(queueToken, token))
                    {
                        await work(linked.Token).ConfigureAwait(false);
                    }
                });
            }

            /// <summary>
            /// Cancels the running and the waiting items and completes when they have ended: an item
            /// queued after the cancel runs only after every item before it.
            /// </summary>
            public ValueTask DisposeAsync()
            {
                queue.Dispose();
                return new ValueTask(queue.Enqueue(() => { }));
            }
        }
    }
}
