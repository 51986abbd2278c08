using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Update.Tests;
using Prism.Events;
using Prism.Ioc;
using Prism.Regions;
using Unity;
using Velbelor.Client.Interface.Services;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure.Navigation;
using Vpn.Client.Services.Analytics;
using Vpn.Client.Services.Browser;
using Vpn.Client.Services.Linking;
using Vpn.Client.Services.Subscription;
using Vpn.Client.Services.Support;
using Vpn.Client.Services.Tests;

namespace Velbelor.Client.Interface.Tests
{
    /// <summary>
    /// The client's container as the application composes it for the screens: the services' host
    /// (what the SDK would register, the product's classes, the client services) with the .NET
    /// release the framework check reads, the product's default plans and the screens' services and
    /// launch chain (VelbelorInterfaceModule.RegisterServices). Mono has no WPF: no type
    /// implementing the dialog service loads there, so the screens get none; region navigation,
    /// the browser, device linking, support and analytics (which need WPF, the dialog service or
    /// Google Analytics) are recorded.
    /// </summary>
    public sealed class ClientHost : ServicesHost
    {
        public ClientHost()
        {
            Container.RegisterInstance<IBrowserService>(Browser);
            Container.RegisterInstance<ILinkingService>(Linking);
            Container.RegisterInstance<ISupportService>(Support);
            Container.RegisterInstance<IAnalyticsService>(Analytics);
            VelbelorInterfaceModule.RegisterServices(Container);
        }

        public RecordingNavigation Navigation { get; } = new RecordingNavigation();

        public RecordingBrowser Browser { get; } = new RecordingBrowser();

        public RecordingLinking Linking { get; } = new RecordingLinking();

        public RecordingSupport Support { get; } = new RecordingSupport();

        public RecordingAnalytics Analytics { get; } = new RecordingAnalytics();

        public T Resolve<T>(string name) => Container.Resolve<T>(name);

        protected override void Register()
        {
            Container.RegisterInstance<IRegistryDataContainerFactory>(new FakeRegistry { Release = 528040 });
            Container.RegisterSingleton(typeof(IDefaultProductsProvider), typeof(VelbelorDefaultProductsProvider));
            Container.RegisterSingleton(typeof(IEventAggregator), typeof(EventAggregator));
            Container.Instance.RegisterFactory(typeof(IDialogService), c => null);
            Container.RegisterInstance<INavigationService>(Navigation);
        }
    }

    /// <summary>
    /// The registry as the framework check reads it: the .NET release number it holds, if any.
    /// </summary>
    public sealed class FakeRegistry : IRegistryDataContainerFactory
    {
        public int? Release { get; set; }

        public IRegistryDataContainer Open(string name, bool readOnly = false)
        {
            var container = new MemoryContainer();
            if (Release.HasValue)
                container.TryWrite("Release", Release.Value);
            return new Key(container);
        }

        private sealed class Key : IRegistryDataContainer
        {
            private readonly IDataContainer _data;

            public Key(IDataContainer data) => _data = data;

            public bool TryRead<T>(string key, out T value) => _data.TryRead(key, out value);

            public bool TryWrite<T>(string key, T value) => _data.TryWrite(key, value);

            public IDataContainer Open(string name) => _data.Open(name);

            public void Dispose()
            {
            }
        }
    }

    public sealed class RecordingNavigation : INavigationService
    {
        public ConcurrentQueue<(string Region, string View, NavigationParameters Parameters)> Navigations { get; } =
            new ConcurrentQueue<(string, string, NavigationParameters)>();

        public void Navigate(string regionName, string viewName) => Navigate(regionName, viewName, null);

        public void Navigate(string regionName, string viewName, NavigationParameters parameters) =>
            Navigations.Enqueue((regionName, viewName, parameters));

        public bool CanNavigateTo(string regionName) => true;

        public void GoBack(string regionName) => Navigations.Enqueue((regionName, "<back>", null));
    }

    public sealed class RecordingBrowser : IBrowserService
    {
        public ConcurrentQueue<Uri> Opened { get; } = new ConcurrentQueue<Uri>();

        public void OpenUrl(Uri url) => Opened.Enqueue(url);
    }

    public sealed class RecordingLinking : ILinkingService
    {
        public ConcurrentQueue<string> Links { get; } = new ConcurrentQueue<string>();

        public Task<SubscriptionInfo> SignIn(string email, string password) => throw new NotSupportedException();

        public Task LinkDevice(string email, Action<string> trackingAction)
        {
            Links.Enqueue(email);
            return Task.CompletedTask;
        }

        public Task UnlinkDevice() => Task.CompletedTask;
    }

    public sealed class RecordingSupport : ISupportService
    {
        public int Emails;
        public int Contacts;

        public void SendEmail() => Emails++;

        public void ContactSupport() => Contacts++;
    }

    public sealed class RecordingAnalytics : IAnalyticsService
    {
        public ConcurrentQueue<string> Screens { get; } = new ConcurrentQueue<string>();

        public void ScreenView(string screenName) => Screens.Enqueue(screenName);
    }
}
