// Stand-in for Prism's EventBase: the subscription list shared by PubSubEvent and PubSubEvent<T>.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Prism.Events
{
    public abstract class EventBase
    {
        private readonly List<Subscription> _subscriptions = new List<Subscription>();

        /// <summary>
        /// The UI context that ThreadOption.UIThread subscribers are called on; set by the
        /// EventAggregator from the context it was created on.
        /// </summary>
        public SynchronizationContext SynchronizationContext { get; set; }

        internal SubscriptionToken InternalSubscribe(Delegate subscriber, ThreadOption threadOption, Action<Delegate, object> invoke)
        {
            SynchronizationContext context = null;
            if (threadOption == ThreadOption.UIThread)
            {
                context = SynchronizationContext
                    ?? throw new InvalidOperationException(
                        "To use the UIThread option, the EventAggregator must be created on the UI thread.");
            }

            var subscription = new Subscription(new DelegateReference(subscriber), context, invoke);
            subscription.Token = new SubscriptionToken(Unsubscribe);

            lock (_subscriptions)
            {
                _subscriptions.Add(subscription);
            }

            return subscription.Token;
        }

        internal void InternalPublish(object argument)
        {
            var calls = new List<Action>();

            lock (_subscriptions)
            {
                // Subscribers whose target was collected are dropped here.
                for (var i = _subscriptions.Count - 1; i >= 0; i--)
                {
                    var call = _subscriptions[i].GetCall(argument);
                    if (call == null)
                    {
                        _subscriptions.RemoveAt(i);
                    }
                    else
                    {
                        calls.Insert(0, call);
                    }
                }
            }

            foreach (var call in calls)
            {
                call();
            }
        }

        internal void InternalUnsubscribe(Delegate subscriber)
        {
            lock (_subscriptions)
            {
                var index = _subscriptions.FindIndex(s => Equals(s.Reference.Target, subscriber));
                if (index >= 0)
                {
                    _subscriptions.RemoveAt(index);
                }
            }
        }

        private void Unsubscribe(SubscriptionToken token)
        {
            lock (_subscriptions)
            {
                _subscriptions.RemoveAll(s => ReferenceEquals(s.Token, token));
            }
        }

        private sealed class Subscription
        {
            private readonly SynchronizationContext _context;
            private readonly Action<Delegate, object> _invoke;

            public Subscription(DelegateReference reference, SynchronizationContext context, Action<Delegate, object> invoke)
            {
                Reference = reference;
                _context = context;
                _invoke = invoke;
            }

            public DelegateReference Reference { get; }

            public SubscriptionToken Token { get; set; }

            public Action GetCall(object argument)
            {
                var subscriber = Reference.Target;
                if (subscriber == null)
                {
                    return null;
                }

                if (_context == null)
                {
                    return () => _invoke(subscriber, argument);
                }

                return () => _context.Post(_ => _invoke(subscriber, argument), null);
            }
        }
    }
}
