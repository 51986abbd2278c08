using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Foundation.Annotations;

namespace Foundation.Common.Events
{
    /// <summary>
    /// Delivers each published event to the subscribers of its type, one after the other in the
    /// order they subscribed, on the publishing thread. A handler's exception ends the delivery and
    /// reaches the publisher. After Dispose, publishing throws ObjectDisposedException.
    /// </summary>
    public sealed class EventBus : IEventBus, IDisposable
    {
        private readonly object _lock = new object();
        private List<Subscription> _subscriptions = new List<Subscription>();

        public ISubscription Subscribe<T>([NotNull] Action<T> handler)
        {
            Check.NotNull(handler, nameof(handler));

            var subscription = new Subscription(this, typeof(T), evt => handler((T) evt));
            lock (_lock)
            {
                GetSubscriptions().Add(subscription);
            }

            return subscription;
        }

        public Task PublishAsync<T>([NotNull] T evt, CancellationToken cancellationToken = default)
        {
            Check.NotNull(evt, nameof(evt));
            cancellationToken.ThrowIfCancellationRequested();

            Subscription[] receivers;
            lock (_lock)
            {
                receivers = GetSubscriptions().Where(x => x.EventType.IsInstanceOfType(evt)).ToArray();
            }

            foreach (var receiver in receivers)
            {
                receiver.Handler(evt);
            }

            return Task.CompletedTask;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _subscriptions = null;
            }
        }

        private List<Subscription> GetSubscriptions()
        {
            return _subscriptions ?? throw new ObjectDisposedException(nameof(EventBus));
        }

        private void Remove(Subscription subscription)
        {
            lock (_lock)
            {
                _subscriptions?.Remove(subscription);
            }
        }

        private sealed class Subscription : ISubscription
        {
            private EventBus _bus;

            public Subscription(EventBus bus, Type eventType, Action<object> handler)
            {
                _bus = bus;
                EventType = eventType;
                Handler = handler;
            }

            public Type EventType { get; }

            public Action<object> Handler { get; }

            public void Dispose()
            {
                Interlocked.Exchange(ref _bus, null)?.Remove(this);
            }
        }
    }
}
