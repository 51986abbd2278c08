using System;
using System.Collections.Generic;
using Foundation.Common;
using Foundation.Common.Data;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Composition;
using Foundation.Composition.SimpleInjector;
using Foundation.Sdk;
using Foundation.Sdk.Composition;
using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Toggling;

// Composes FeaturesModule the way the SDK bootstrapper does, with a product instance, the registry
// container factory, a toggle catalog and one resolver that reports condition changes.
public static class FeatureSystem
{
    public static IServiceRegistry Compose(ProductInstance product, params IFeatureToggle[] toggles)
    {
        return Compositor.Create("root")
            .AddModule(ServiceModule.Create(r =>
            {
                r.RegisterInstance<IProductInstance>(product);
                r.RegisterInstance<IRegistryDataContainerFactory>(new RegistryDataContainerFactory());
            }))
            .AddModule(new FeaturesModule())
            .AddModule(ServiceModule.Create(r =>
            {
                r.RegisterInstance(new Toggles(toggles));
                r.AppendToSingletonCollection<IFeatureToggleCatalog, Catalog>();
                r.RegisterSingleton<SwitchResolver>();
                r.AppendToSingletonCollection<IFeatureConditionResolver, SwitchResolver>();
            }))
            .Build();
    }

    public static IServiceRegistry Compose(params IFeatureToggle[] toggles) => Compose(new ProductInstance(), toggles);

    public sealed class Toggles : List<IFeatureToggle>
    {
        public Toggles(IEnumerable<IFeatureToggle> toggles) : base(toggles)
        {
        }
    }

    public sealed class Catalog : IFeatureToggleCatalog
    {
        private readonly Toggles _toggles;

        public Catalog(Toggles toggles) => _toggles = toggles;

        public IEnumerable<IFeatureToggle> GetFeatureToggles() => _toggles;
    }

    public sealed class SwitchCondition : IFeatureCondition
    {
        public bool IsOn { get; set; }
    }

    public sealed class SwitchResolver : IFeatureConditionResolver, INotifyFeatureConditionsChanged
    {
        public event EventHandler ConditionsChanged;

        public bool CanProcess(IFeatureCondition condition) => condition is SwitchCondition;

        public bool Resolve(IFeatureCondition condition) => ((SwitchCondition)condition).IsOn;

        public void RaiseConditionsChanged() => ConditionsChanged?.Invoke(this, EventArgs.Empty);
    }

    public sealed class ProductInstance : IProductInstance
    {
        public string PrimaryCanonicalName => "Product";
        public string FullImageName => "product.exe";
        public string DisplayName => "Product";
        public ICollection<string> AlternativeCanonicalNames { get; } = new List<string>();
        public string Brand => "acme";
        public Version Version { get; } = new Version(1, 0);
        public int Release => 0;
        public string PackageId => "1.0-acme-beta";
        public IValueProvider<string> Channel { get; } = Valuable.Create("beta");
        public IValueProvider<string> ServiceDiscoveryChannel { get; } = Valuable.Create("beta");
        public IValueProvider<string> Tag { get; } = Valuable.Create(string.Empty);
        public IValueProvider<string> DeviceHash { get; } = Valuable.Create(string.Empty);
    }
}
