using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Foundation.Common.Data;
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
    public sealed class Product : IProductInstance
    {
        public string PrimaryCanonicalName => "Velbelor";
        public string FullImageName => "velbelor.exe";
        public string DisplayName => "Velbelor";
        public ICollection<string> AlternativeCanonicalNames { get; } = new string[0];
        public string Brand => "Velbelor";
        public Version Version => new Version(2, 3, 4, 5);
        public int Release => 5;
        public string PackageId => "2.3.4-velbelor-5";
        public IValueProvider<string> Channel { get; } = ValueProvider.Create("stable");
        public IValueProvider<string> ServiceDiscoveryChannel { get; } = ValueProvider.Create("sd-stable");
        public IValueProvider<string> Tag { get; } = ValueProvider.Create("tag");
        public IValueProvider<string> DeviceHash { get; } = ValueProvider.Create("hash-1");
    }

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
