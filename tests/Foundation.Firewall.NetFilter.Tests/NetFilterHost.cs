using System;
using System.Collections.Generic;
using System.Linq;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Firewall;
using Foundation.Firewall.Modules;
using Foundation.Firewall.NetFilter;
using Foundation.Firewall.Rules;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.Sdk.Features;
using nfapinet;
using Xunit;

// The NetFilter stand-in keeps the driver's state in static fields, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Composes NetFilterSdkModule, the firewall (FirewallModule) and the feature system the way the
// service does, with one firewall module whose rules the tests set. nfapi.dll and its driver
// service are Windows-only, so NetFilterLoader finds no library; with driverLoaded the loader is
// decorated to hand the handlers to the nfapinet stand-in and report the SDK available.
public sealed class NetFilterHost : IDisposable
{
    public NetFilterHost(bool driverLoaded)
    {
        NFAPI.nf_free();
        Registry = Compositor.Create("service")
            .AddModule(ServiceModule.Create(r =>
            {
                r.RegisterInstance<IProductInstance>(new Product());
                r.RegisterInstance<IRegistryDataContainerFactory>(new RegistryDataContainerFactory());
                r.AppendToSingletonCollection<IFirewallModule, RulesModule>();
            }))
            .AddModule(new Foundation.Sdk.Features.FeaturesModule())
            .AddModule(new NetFilterSdkModule())
            .AddModule(ServiceModule.Create(r =>
            {
                if (driverLoaded)
                {
                    r.RegisterSingletonDecorator<INetFilterState, StandInState>();
                    r.RegisterSingletonDecorator<INetFilterLoader, StandInLoader>();
                }
            }))
            .AddModule(new FirewallModule())
            .Build();
    }

    public IServiceRegistry Registry { get; }

    public IFeatureManager Features => Registry.GetInstance<IFeatureManager>();

    public T Get<T>() where T : class => Registry.GetInstance<T>();

    public void Publish(IReadOnlyCollection<FilteringRule> filteringRules, IReadOnlyCollection<BindingRule> bindingRules) =>
        ((RulesModule)Registry.GetAllInstances(typeof(IFirewallModule)).Single()).Publish(filteringRules, bindingRules);

    public void Dispose() => Registry.Dispose();

    public sealed class RulesModule : FirewallModuleBase
    {
        public override FirewallModulePriority Priority => FirewallModulePriority.Normal;

        public void Publish(IReadOnlyCollection<FilteringRule> filteringRules, IReadOnlyCollection<BindingRule> bindingRules)
        {
            FilteringRules = filteringRules;
            BindingRules = bindingRules;
            Context.UpdateRules();
        }
    }

    internal sealed class StandInState : INetFilterState
    {
        public StandInState(INetFilterState loader)
        {
        }

        public bool IsAvailable => NFAPI.IsInitialized;
    }

    // Does what NetFilterLoader does once nfapi.dll is loaded and the driver runs.
    internal sealed class StandInLoader : INetFilterLoader
    {
        public StandInLoader(INetFilterLoader loader)
        {
        }

        public void Load(NF_EventHandler eventHandler, NF_IPEventHandler ipEventHandler)
        {
            NFAPI.nf_setOptions(NetFilterSdkParameters.Default.HandlerThreads, 4);
            NFAPI.nf_init(NetFilterSdkParameters.Default.DriverName, eventHandler);
            NFAPI.nf_setIPEventHandler(ipEventHandler);
        }
    }

    private sealed class Product : IProductInstance
    {
        public string PrimaryCanonicalName => "Product";
        public string FullImageName => "product.exe";
        public string DisplayName => "Product";
        public ICollection<string> AlternativeCanonicalNames { get; } = new List<string>();
        public string Brand => "acme";
        public Version Version { get; } = new Version(1, 0);
        public int Release => 0;
        public string PackageId => "1.0-acme";
        public IValueProvider<string> Channel { get; } = Valuable.Create("stable");
        public IValueProvider<string> ServiceDiscoveryChannel { get; } = Valuable.Create("stable");
        public IValueProvider<string> Tag { get; } = Valuable.Create(string.Empty);
        public IValueProvider<string> DeviceHash { get; } = Valuable.Create(string.Empty);
    }
}
