/*
 * Base composition module for an RPC client. A subclass names the service interface, channel
 * factory and callback channel types, and Register adds them to the container as singletons. The
 * service interface is served by a Castle DynamicProxy with no target. Its calls run through the
 * subclass's extra interceptors and then the built-in chain, and every interceptor is resolved
 * from the container as a singleton.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Castle.DynamicProxy;
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Rpc.Client.Internal;
using Foundation.Rpc.Client.Internal.Interception;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client
{
    public abstract class RpcClientModule : ICompositionModule
    {
        [NotNull]
        protected abstract Type ServiceManagementType { get; }

        [NotNull]
        protected abstract Type ChannelFactoryType { get; }

        [NotNull]
        protected abstract Type CallbackChannelType { get; }

        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, "registrar");

            registrar.RegisterSingleton(typeof (IChannelFactory), ChannelFactoryType);
            // One callback channel instance is both the channel's callback target and the event
            // source used by ServiceManagementEventSubscriptionInterceptor.
            registrar.RegisterSingleton(new[] {typeof (ICallbackChannel), typeof (ICallbackEvents)}, CallbackChannelType);
            // A single ServiceCommunication instance backs all three interfaces, so every consumer
            // shares the same channel and its Establish, Drop and Disposing events.
            registrar.RegisterSingleton(new[]
                {
                    typeof (IServiceCommunication),
                    typeof (IServiceCommunicationInternal),
                    typeof (IEstablishedChannelProvider)
                },
                typeof (ServiceCommunication));

            // Subclass interceptors come first. Castle runs interceptors in array order, and each
            // Proceed hands the call to the next one.
            var interceptorTypes = ProvideInterceptorTypes()
                .Concat(GetKnownInterceptorTypes())
                .ToArray();

            foreach (var interceptorType in interceptorTypes)
            {
                registrar.RegisterSingleton(interceptorType, interceptorType);
            }

            var proxyGenerator = new ProxyGenerator();
            // The factory builds the proxy from the captured generator each time the registry
            // calls it, resolving the interceptors from that registry.
            registrar.RegisterSingleton(ServiceManagementType,
                registry => proxyGenerator.CreateInterfaceProxyWithoutTarget(ServiceManagementType,
                    CreateInterceptors(registry).ToArray()));

            // The local iterator resolves interceptors lazily, and the ToArray in the factory
            // forces all of them before the proxy is built.
            IEnumerable<IInterceptor> CreateInterceptors(IServiceRegistry context)
            {
                foreach (var interceptor in interceptorTypes.Select(type => context.GetInstance(type)))
                {
                    yield return (IInterceptor) interceptor;
                }
            }
        }

        [NotNull, ItemNotNull]
        protected virtual IEnumerable<Type> ProvideInterceptorTypes()
        {
            return Enumerable.Empty<Type>();
        }

        [NotNull, ItemNotNull]
        internal static IEnumerable<Type> GetKnownInterceptorTypes()
        {
            // Order matters. The exception-unwrapping and error-mapping interceptors wrap the ones
            // that touch the channel. ServiceManagementInterceptor handles names found on the
            // channel type, the event interceptor handles add_ and remove_ accessors, and
            // NullInterceptor ends the chain by throwing.
            yield return typeof (WaitForAsyncInvocationsInterceptor);
            yield return typeof (AggregateExceptionUnwrapInterceptor);
            yield return typeof (ServiceManagementDeadlockAsyncInterceptor);
            yield return typeof (UnpackFaultExceptionAsyncInterceptor);
            yield return typeof (ServiceManagementCommunicationErrorAsyncInterceptor);
            yield return typeof (ServiceManagementInterceptor);
            yield return typeof (ServiceManagementEventSubscriptionInterceptor);
            yield return typeof (NullInterceptor);
        }
    }
}
