/*
 * Sends event subscriptions made on the service proxy to the callback object. Calls to the
 * special-name add_ and remove_ accessors are matched by name against the runtime type of the
 * ICallbackEvents instance and invoked on it, so handlers attach to that object's events. Every
 * other call is passed down the interceptor chain.
 */
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client.Internal.Interception
{
    sealed class ServiceManagementEventSubscriptionInterceptor : IInterceptor
    {
        [NotNull]
        private readonly ICallbackEvents _callbackEvents;

        [NotNull]
        private readonly MethodInfoCache _methodInfoCache;

        public ServiceManagementEventSubscriptionInterceptor([NotNull] ICallbackEvents callbackEvents)
        {
            Check.NotNull(callbackEvents, "callbackEvents");

            _callbackEvents = callbackEvents;
            // Lookups go against the callback object's runtime type, read once here.
            _methodInfoCache = new MethodInfoCache(_callbackEvents.GetType());
        }

        private static bool IsEventAddRemoveMethod([NotNull] MethodInfo methodInfo)
        {
            // IsSpecialName excludes ordinary methods whose names merely begin with add_ or
            // remove_.
            return methodInfo.IsSpecialName && (methodInfo.Name.StartsWith("add_", StringComparison.Ordinal) ||
                                                methodInfo.Name.StartsWith("remove_", StringComparison.Ordinal));
        }

        public void Intercept(IInvocation invocation)
        {
            if (IsEventAddRemoveMethod(invocation.Method))
            {
                var method = _methodInfoCache.GetMethod(invocation.Method.Name);
                // If the callback type has no accessor of that name, the subscription is silently
                // ignored and the call does not proceed.
                if (method != null)
                {
                    try
                    {
                        method.Invoke(_callbackEvents, invocation.Arguments);
                    }
                    catch (TargetInvocationException e)
                    {
                        // Rethrows the accessor's own exception with its original stack trace,
                        // instead of the reflection wrapper.
                        ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                    }
                }
            }
            else
            {
                invocation.Proceed();
            }
        }
    }
}
