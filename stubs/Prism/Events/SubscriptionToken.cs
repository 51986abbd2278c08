// Stand-in for Prism's SubscriptionToken: identifies one subscription; disposing it unsubscribes.
using System;

namespace Prism.Events
{
    public sealed class SubscriptionToken : IDisposable
    {
        private Action<SubscriptionToken> _unsubscribeAction;

        internal SubscriptionToken(Action<SubscriptionToken> unsubscribeAction)
        {
            _unsubscribeAction = unsubscribeAction;
        }

        public void Dispose()
        {
            _unsubscribeAction?.Invoke(this);
            _unsubscribeAction = null;
        }
    }
}
