using System;
using System.Threading;
using Foundation.Annotations;

namespace Foundation.Common
{
    /// <summary>
    /// Disposables made from actions.
    /// </summary>
    public static class Disposable
    {
        /// <summary>
        /// Each call of the returned factory runs <paramref name="subscribe"/> and returns a
        /// disposable that runs <paramref name="unsubscribe"/> once, on its first Dispose.
        /// </summary>
        public static Func<IDisposable> CreateFactory(Action subscribe, Action unsubscribe)
        {
            Check.NotNull(subscribe, nameof(subscribe));
            Check.NotNull(unsubscribe, nameof(unsubscribe));

            return () =>
            {
                subscribe();
                return new ActionDisposable(unsubscribe);
            };
        }

        /// <summary>
        /// A disposable that runs <paramref name="dispose"/> once, on its first Dispose.
        /// </summary>
        public static IDisposable Create(Action dispose)
        {
            Check.NotNull(dispose, nameof(dispose));

            return new ActionDisposable(dispose);
        }

        /// <summary>
        /// A disposable that disposes each item in order (null items are skipped), once.
        /// </summary>
        public static IDisposable Create(params IDisposable[] disposables)
        {
            return new ActionDisposable(() =>
            {
                foreach (var disposable in disposables)
                {
                    disposable?.Dispose();
                }
            });
        }

        private sealed class ActionDisposable : IDisposable
        {
            private Action _action;

            public ActionDisposable(Action action)
            {
                _action = action;
            }

            public void Dispose()
            {
                Interlocked.Exchange(ref _action, null)?.Invoke();
            }
        }
    }
}
