using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Common.Threading
{
    /// <summary>
    /// Work that the queue runs.
    /// </summary>
    public interface IAsyncExecutable
    {
        Task Execute();
    }

    /// <summary>
    /// Runs scheduled work on the thread pool, at most maxDegreeOfParallelism at a time (-1: no
    /// limit), and refuses new work while boundedCapacity items are pending (-1: no limit) or after
    /// Complete. A failing item is reported and does not stop the others.
    /// </summary>
    public sealed class AsyncExecutionQueue
    {
        private readonly int _boundedCapacity;
        private readonly SemaphoreSlim _parallelism;
        private readonly TaskCompletionSource<object> _completion = new TaskCompletionSource<object>(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly object _lock = new object();
        private int _pending;
        private bool _isCompleting;

        public AsyncExecutionQueue(int maxDegreeOfParallelism, int boundedCapacity)
        {
            _boundedCapacity = boundedCapacity;
            _parallelism = maxDegreeOfParallelism == -1 ? null : new SemaphoreSlim(maxDegreeOfParallelism, maxDegreeOfParallelism);
        }

        public bool Schedule(IAsyncExecutable executable)
        {
            Check.NotNull(executable, nameof(executable));

            lock (_lock)
            {
                if (_isCompleting || (_boundedCapacity != -1 && _pending >= _boundedCapacity))
                {
                    return false;
                }

                _pending++;
            }

            Task.Run(() => Run(executable));
            return true;
        }

        /// <summary>
        /// Refuses new work and completes when the pending work has run.
        /// </summary>
        public Task Complete()
        {
            lock (_lock)
            {
                _isCompleting = true;
                if (_pending == 0)
                {
                    _completion.TrySetResult(null);
                }
            }

            return _completion.Task;
        }

        private async Task Run(IAsyncExecutable executable)
        {
            try
            {
                if (_parallelism != null)
                {
                    await _parallelism.WaitAsync().ConfigureAwait(false);
                }

                try
                {
                    await executable.Execute().ConfigureAwait(false);
                }
                finally
                {
                    _parallelism?.Release();
                }
            }
            catch (Exception exception)
            {
                Diagnostics.ExceptionPolicy.ReportException(exception);
            }
            finally
            {
                lock (_lock)
                {
                    if (--_pending == 0 && _isCompleting)
                    {
                        _completion.TrySetResult(null);
                    }
                }
            }
        }
    }
}
