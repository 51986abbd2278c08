/*
 * Tracks in-flight RPC tasks, each with a text description, so that shutdown can wait for them.
 * Watch adds a task and attaches a continuation that removes it once it finishes. WaitAll takes a
 * snapshot of the tasks still present and blocks for up to a timeout, logging the descriptions if
 * they do not all finish in time.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using JetBrains.Annotations;
using NLog;

namespace Foundation.Rpc.Client.Internal
{
    sealed class RpcInvocations
    {
        [NotNull]
        private static readonly NLog.ILogger Logger = LogManager.GetCurrentClassLogger();

        [NotNull]
        private readonly ConcurrentDictionary<Task, string> _watchedTasks;

        public RpcInvocations()
        {
            _watchedTasks = new ConcurrentDictionary<Task, string>();
        }

        public void Watch([NotNull] Task task, [NotNull] string description)
        {
            Check.NotNull(task, "task");
            Check.NotNull(description, "description");

            // Watching a task that is already present does nothing, so each task gets only one
            // removal continuation.
            if (_watchedTasks.TryAdd(task, description))
            {
                // With TaskContinuationOptions.None the continuation runs whether the task
                // succeeded, faulted or was cancelled, so every watched task is eventually
                // removed.
                task.ContinueWith(OnWatchedTaskCompleted,
                    CancellationToken.None,
                    TaskContinuationOptions.None,
                    TaskScheduler.Default);
            }
        }

        /// <summary>
        /// Waits for all underlying tasks to complete for at most the specified timeout. 
        /// </summary>
        /// <param name="timeout">The timeout.</param>
        public void WaitAll(TimeSpan timeout)
        {
            // Keys and Values are taken as separate snapshots, so a task that finishes between the
            // two reads can leave them out of step. The warning lists every description captured,
            // not only the ones still running.
            var localTasks = _watchedTasks.Keys.ToArray();
            var localDescriptions = _watchedTasks.Values;

            try
            {
                // An empty snapshot returns true at once; a faulted or cancelled task ends in the
                // AggregateException handler below.
                if (!Task.WaitAll(localTasks, timeout))
                {
                    Logger.Warn(CultureInfo.InvariantCulture,
                        "One of the following RPC invocations did not complete within timeout [{0}] on dispose: {1}",
                        timeout, string.Join(";", localDescriptions));
                }
            }
            catch (AggregateException)
            {
                // The base tasks somehow faulted. Nothing to do here, continue with shutdown.
            }
        }

        private void OnWatchedTaskCompleted(Task watchedTask)
        {
            string taskDescription;
            // The removed description is not needed, and TryRemove just returns false if the entry
            // is already gone.
            _watchedTasks.TryRemove(watchedTask, out taskDescription);
        }
    }
}
