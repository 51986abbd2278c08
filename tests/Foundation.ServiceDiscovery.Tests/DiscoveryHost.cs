using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Foundation.Common.Events;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Networking;
using Foundation.Premium;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.ServiceDiscovery.Internal.Embedded;
using Foundation.Tracking;

namespace Foundation.ServiceDiscovery.Tests
{
    public sealed class NetworkEvents : INetworkEvents
    {
        public event EventHandler ConnectivityChanged;
    }

    public sealed class FreeUser : IUserStatus
    {
        public bool IsPremium => false;
    }

    /// <summary>
    /// Keeps the tracked events.
    /// </summary>
    public sealed class EventRecorder : IMetaEventTracker
    {
        public ConcurrentQueue<object> Events { get; } = new ConcurrentQueue<object>();

        public void Track<TEvent>(TEvent instance)
            where TEvent : class, IMetaEvent<TEvent>
        {
            Events.Enqueue(instance);
        }
    }

    public static class DiscoveryHost
    {
        /// <summary>
        /// Points the embedded service discovery addresses at <paramref name="endpoint"/> and
        /// composes the registry with ServiceDiscoveryModule and what it needs from its host.
        /// </summary>
        public static IServiceRegistry Start(Uri endpoint, params ICompositionModule[] modules)
        {
            var addresses = ServiceDiscoveryResource.ServiceDiscoveryEndpoints;
            for (var i = 0; i < addresses.Length; i++)
            {
                addresses[i] = new Uri(endpoint, "v1/sdapi");
            }

            var compositor = Compositor.Create("root")
                .AddModule(ServiceModule.Create(x =>
                {
                    x.RegisterInstance<IProductInstance>(new Product());
                    x.RegisterInstance<INetworkEvents>(new NetworkEvents());
                    x.RegisterInstance<IMetaEventTracker>(new EventRecorder());
                    x.RegisterInstance<IUserStatus>(new FreeUser());
                    x.RegisterSingleton<IEventBus, EventBus>();
                }))
                .AddModule(new ServiceDiscoveryModule());

            foreach (var module in modules)
            {
                compositor.AddModule(module);
            }

            return compositor.Build();
        }

        /// <summary>
        /// A discovery document with one section per (key, value JSON) pair.
        /// </summary>
        public static string Document(params (string Key, string Value)[] sections)
        {
            var parts = new List<string>();
            foreach (var (key, value) in sections)
            {
                parts.Add($"\"{key}\":{{\"meta\":{{\"id\":\"{key}-1\",\"timestamp\":1600000000}},\"value\":{value}}}");
            }

            return "{\"sections\":{" + string.Join(",", parts) + "}}";
        }
    }
}
