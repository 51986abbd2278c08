using System;
using System.Threading;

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
            if (subscribe == null) throw new ArgumentNullException(nameof(subscribe));
            if (unsubscribe == null) throw new ArgumentNullException(nameof(unsubscribe));

            return () =>
            {
                subscribe();
                return new ActionDisposable(unsubscribe);
            };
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
