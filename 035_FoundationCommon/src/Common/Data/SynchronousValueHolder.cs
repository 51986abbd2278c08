using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;
using Foundation.Common.Diagnostics;

namespace Foundation.Common.Data
{
    /// <summary>
    /// Holds a value that can be read at once while its source is asked in the background: it
    /// starts with an initial value, takes the loaded one when the load completes, and then each
    /// value its source reports. ValueChanged tells of each new value. A failed load keeps the
    /// current value and is reported.
    /// </summary>
    public sealed class SynchronousValueHolder<T> : IValueProvider<T>, IDisposable, IAsyncDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Action<EventHandler<ValueEventArgs<T>>> _unsubscribe;
        private readonly Task _load;
        private readonly object _lock = new object();
        private T _value;
        private int _isDisposed;

        /// <param name="initialValue">The value until the load completes.</param>
        /// <param name="load">Asks the source for its value.</param>
        /// <param name="subscribe">Subscribes a handler to the source's changes.</param>
        /// <param name="unsubscribe">Removes that handler again.</param>
        public SynchronousValueHolder(T initialValue,
            [NotNull] Func<CancellationToken, Task<T>> load,
            [NotNull] Action<EventHandler<ValueEventArgs<T>>> subscribe,
            [NotNull] Action<EventHandler<ValueEventArgs<T>>> unsubscribe)
        {
            Check.NotNull(load, nameof(load));
            Check.NotNull(subscribe, nameof(subscribe));
            _unsubscribe = Check.NotNull(unsubscribe, nameof(unsubscribe));

            _value = initialValue;
            subscribe(HandleSourceValueChanged);
            _load = Task.Run(() => Load(load));
        }

        public event EventHandler<ValueEventArgs<T>> ValueChanged;

        public T Value
        {
            get
            {
                lock (_lock)
                {
                    return _value;
                }
            }
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) == 0)
            {
                _unsubscribe(HandleSourceValueChanged);
                _cancellation.Cancel();
            }
        }

        /// <summary>
        /// Disposes the holder and waits for the load to end.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Dispose();
            await _load.ConfigureAwait(false);
        }

        private async Task Load(Func<CancellationToken, Task<T>> load)
        {
            try
            {
                SetValue(await load(_cancellation.Token).ConfigureAwait(false));
            }
            catch (OperationCanceledException) when (_cancellation.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                ExceptionPolicy.ReportException(exception);
            }
        }

        private void HandleSourceValueChanged(object sender, ValueEventArgs<T> e)
        {
            SetValue(e.Value);
        }

        private void SetValue(T value)
        {
            if (Volatile.Read(ref _isDisposed) != 0)
            {
                return;
            }

            lock (_lock)
            {
                _value = value;
            }

            ValueChanged?.Invoke(this, new ValueEventArgs<T>(value));
        }
    }
}
