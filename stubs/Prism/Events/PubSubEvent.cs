// Stand-in for Prism's PubSubEvent and PubSubEvent<TPayload>: events published through the
// EventAggregator to every live subscriber, on the publisher's thread or posted to the UI thread.
using System;

namespace Prism.Events
{
    public class PubSubEvent : EventBase
    {
        public SubscriptionToken Subscribe(Action action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action action, ThreadOption threadOption)
        {
            return InternalSubscribe(action, threadOption, (subscriber, _) => ((Action)subscriber)());
        }

        public virtual void Publish()
        {
            InternalPublish(null);
        }

        public virtual void Unsubscribe(Action subscriber)
        {
            InternalUnsubscribe(subscriber);
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public SubscriptionToken Subscribe(Action<TPayload> action)
        {
            return Subscribe(action, ThreadOption.PublisherThread);
        }

        public SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption)
        {
            return InternalSubscribe(action, threadOption, (subscriber, payload) => ((Action<TPayload>)subscriber)((TPayload)payload));
        }

        public virtual void Publish(TPayload payload)
        {
            InternalPublish(payload);
        }
    }
}
