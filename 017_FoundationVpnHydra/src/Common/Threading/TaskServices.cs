using System;
using System.Threading;
using System.Threading.Tasks;

namespace Foundation.Common.Threading
{
    public static class TaskServices
    {
        /// <summary>
        /// Completes with the first event whose arguments pass the predicate; the handler is
        /// removed when the event has come or the token is cancelled (the task is then cancelled).
        /// </summary>
        public static Task<TArgs> WaitForEventAsync<TArgs>(
            Action<EventHandler<TArgs>> subscribe,
            Action<EventHandler<TArgs>> unsubscribe,
            Func<TArgs, bool> predicate,
            CancellationToken cancellationToken)
        {
            var completion = new TaskCompletionSource<TArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<TArgs> handler = null;
            CancellationTokenRegistration registration = default;

            void Finish()
            {
                unsubscribe(handler);
                registration.Dispose();
            }

            handler = (sender, args) =>
            {
                if (predicate(args) && completion.TrySetResult(args))
                {
                    Finish();
                }
            };

            subscribe(handler);
            registration = cancellationToken.Register(() =>
            {
                if (completion.TrySetCanceled(cancellationToken))
                {
                    Finish();
                }
            });

            return completion.Task;
        }

        public static Task<TArgs> WaitForEventAsync<TArgs>(
            Action<EventHandler<TArgs>> subscribe,
            Action<EventHandler<TArgs>> unsubscribe,
            CancellationToken cancellationToken)
        {
            return WaitForEventAsync(subscribe, unsubscribe, args => true, cancellationToken);
        }
    }
}
