/*
 * Forwards each proxy call to the live service channel. It finds the method of the same name on
 * the channel type, gets the current channel from the provider and invokes the method there, and
 * the result becomes the proxy call's return value. Calls with no method of that name on the
 * channel type continue down the chain.
 */
using System.Reflection;
using System.Runtime.ExceptionServices;
using Castle.DynamicProxy;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client.Internal.Interception
{
    /// <summary>
    /// Resolves the actual Service interface, through which the actual method at the server is invoked.
    /// </summary>
    sealed class ServiceManagementInterceptor : IInterceptor
    {
        [NotNull]
        private readonly IEstablishedChannelProvider _channelProvider;

        [NotNull]
        private readonly MethodInfoCache _methodInfoCache;

        public ServiceManagementInterceptor([NotNull] IEstablishedChannelProvider channelProvider,
            [NotNull] IChannelFactory channelFactory)
        {
            Check.NotNull(channelProvider, "channelProvider");

            _channelProvider = channelProvider;
            // The channel type is read once. Matching is by name only, so each proxy interface
            // method needs a channel method with the same name.
            _methodInfoCache = new MethodInfoCache(channelFactory.GetChannelType());
        }

        public void Intercept(IInvocation invocation)
        {
            var method = _methodInfoCache.GetMethod(invocation.Method.Name);
            if (method != null)
            {
                // GetChannel opens a new channel if none is established and throws
                // ObjectDisposedException after disposal; it is reached only when a matching
                // method exists.
                var channel = _channelProvider.GetChannel();

                try
                {
                    invocation.ReturnValue = method.Invoke(channel, invocation.Arguments);
                }
                catch (TargetInvocationException e)
                {
                    // Surfaces the channel method's own exception, so interceptors earlier in the
                    // chain see the real exception type and can translate it.
                    ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
                }
            }
            else
            {
                invocation.Proceed();
            }
        }
    }
}
