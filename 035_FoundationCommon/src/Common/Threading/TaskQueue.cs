using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Common.Threading
{
    /// <summary>
    /// Work queued to run one item after another.
    /// </summary>
    public interface ITaskQueue
    {
        /// <summary>
        /// Queues <paramref name="work"/>; it gets a token that is cancelled when the queue (or the
        /// item) is cancelled. The task completes when the item has run.
        /// </summary>
        Task Enqueue(Func<CancellationToken, Task> work);

        Task Enqueue(Action work);
    }

    /// <summary>
    /// Runs queued work items in order on the thread pool, one at a time. Disposing cancels the
    /// running and the waiting items.
    /// </summary>
    public sealed class TaskQueue : ITaskQueue, IDisposable
    {
        private readonly object _lock = new object();
        private readonly CancellationTokenSource _disposed = new CancellationTokenSource();
        private Task _tail = Task.CompletedTask;

        public Task Enqueue(Func<CancellationToken, Task> work)
        {
            return Enqueue(work, CancellationToken.None);
        }

        public Task Enqueue(Action work)
        {
            return Enqueue(token =>
            {
                work();
                return Task.CompletedTask;
            });
        }

        /// <summary>
        /// A view of this queue in which each new item cancels the item queued before it through the
        /// same view, whether it is still waiting or already running.
        /// </summary>
        public ITaskQueue CreateCancelPrevious()
        {
            return new CancelPreviousTaskQueue(this);
        }

        public void Dispose()
        {
            _disposed.Cancel();
        }

        private Task Enqueue(Func<CancellationToken, Task> work, CancellationToken itemToken)
        {
            lock (_lock)
            {
                var linked = CancellationTokenSource.CreateLinkedTokenSource(_disposed.Token, itemToken);
                var task = _tail
                    .ContinueWith(_ => linked.IsCancellationRequested ? Task.CompletedTask : work(linked.Token),
                        CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default)
                    .Unwrap();
                _tail = task.ContinueWith(_ => linked.Dispose(), CancellationToken.None,
                    TaskContinuationOptions.None, TaskScheduler.Default);
                return task;
            }
        }

        private sealed class CancelPreviousTaskQueue : ITaskQueue
        {
            private readonly TaskQueue _queue;
            private readonly object _lock = new object();
            private CancellationTokenSource _previous;

            public CancelPreviousTaskQueue(TaskQueue queue)
            {
                _queue = queue;
            }

            public Task Enqueue(Func<CancellationToken, Task> work)
            {
                var current = new CancellationTokenSource();
                lock (_lock)
                {
                    _previous?.Cancel();
                    _previous = current;
                }

                return _queue.Enqueue(work, current.Token);
            }

            public Task Enqueue(Action work)
            {
                return Enqueue(token =>
                {
                    work();
                    return Task.CompletedTask;
                });
            }
        }
    }
}
