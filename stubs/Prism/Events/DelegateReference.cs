// Stand-in for Prism's weak delegate reference: a subscriber is held weakly, as Prism does by
// default, so a subscription does not keep its target alive; static methods are held strongly.
using System;
using System.Reflection;

namespace Prism.Events
{
    internal sealed class DelegateReference
    {
        private readonly Delegate _strong;
        private readonly WeakReference _weakTarget;
        private readonly MethodInfo _method;
        private readonly Type _delegateType;

        public DelegateReference(Delegate subscriber)
        {
            if (subscriber == null)
            {
                throw new ArgumentNullException(nameof(subscriber));
            }

            if (subscriber.Target == null)
            {
                _strong = subscriber;
                return;
            }

            _weakTarget = new WeakReference(subscriber.Target);
            _method = subscriber.Method;
            _delegateType = subscriber.GetType();
        }

        /// <summary>
        /// The delegate, or null once its target has been collected.
        /// </summary>
        public Delegate Target
        {
            get
            {
                if (_strong != null)
                {
                    return _strong;
                }

                var target = _weakTarget.Target;
                return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
            }
        }
    }
}
