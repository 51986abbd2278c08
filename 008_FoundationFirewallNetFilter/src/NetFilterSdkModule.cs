/*
 * Registers the NetFilter SDK integration with the composition container. It provides the default
 * driver parameters, the loader and state, the SDK service, the two rule converters, the filtering
 * and binding rule consumers, and the feature toggle catalog and condition resolver.
 */
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Firewall.NetFilter.Features;
using Foundation.Firewall.Rules;
using Foundation.NetFilterSdk.Interop;
using Foundation.Sdk.Features;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Firewall.NetFilter
{
    public sealed class NetFilterSdkModule : ICompositionModule
    {
        public void Register(ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            // The loader takes the driver settings.
            registrar.RegisterInstance(NetFilterSdkParameters.Default);

            // A single NetFilterLoader registration serves both INetFilterState and
            // INetFilterLoader.
            registrar.RegisterSingleton(
                new[] { typeof(INetFilterState), typeof(INetFilterLoader) },
                typeof(NetFilterLoader));

            registrar.RegisterSingleton<INetFilterSdkService, NetFilterSdkService>();
            // NetFilterSdkService is also added to the IModuleScopeService collection, in addition
            // to the registration above.
            registrar.AppendToSingletonCollection<IModuleScopeService>(typeof(NetFilterSdkService));

            registrar.RegisterSingleton<IFilteringRuleConverter<NF_RULE_EX>, NetFilterSdkFilteringRuleConverter>();
            registrar.RegisterSingleton<IBindingRuleConverter<NF_BINDING_RULE>, NetFilterSdkBindingRuleConverter>();

            // These consumers are appended to collections, so they run alongside any other
            // registered rule consumers rather than replacing them.
            registrar.AppendToSingletonCollection<IFilteringRuleConsumer, NetFilterSdkFilteringRuleConsumer>();
            registrar.AppendToSingletonCollection<IBindingRuleConsumer, NetFilterSdkBindingRuleConsumer>();

            registrar.AppendToSingletonCollection<IFeatureToggleCatalog, NetFilterFeatureToggleCatalog>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, NetFilterFeatureConditionResolver>();
        }
    }
}
