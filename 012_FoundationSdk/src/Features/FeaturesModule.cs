/*
 * Registers the feature-toggling services with the composition container as singletons and appends
 * the built-in condition resolvers, toggle catalog and toggle validators to their collections.
 */
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Composition;
using Foundation.Sdk.Features.ConditionResolvers;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using Foundation.Sdk.Features.Validation;

namespace Foundation.Sdk.Features
{
    public sealed class FeaturesModule : ICompositionModule
    {
        public void Register([NotNull] ICompositionRegistrar registrar)
        {
            Check.NotNull(registrar, nameof(registrar));

            registrar.RegisterSingleton<IFeatureManager, FeatureManager>();
            registrar.RegisterSingleton<IFeatureConditionResolverCatalog, FeatureConditionResolverCatalog>();
            // FeatureStateResolver and MutableFeaturesStateTracker are registered by concrete type
            // because FeatureManager's constructor asks for those types directly.
            registrar.RegisterSingleton<FeatureStateResolver>();
            registrar.RegisterSingleton<MutableFeaturesStateTracker>();
            registrar.RegisterSingleton<FeatureConditionsWatcher>();
            registrar.RegisterSingleton<FeatureDependencies>();

            registrar.AppendToSingletonCollection<IModuleScopeService, FeatureTogglesCatalogValidator>();

            // FeatureConditionResolverCatalog uses the first resolver in the collection's
            // enumeration order whose CanProcess accepts a condition, so where several resolvers
            // could handle a condition type, their order in the collection decides which one is
            // used.
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, ConstantFeatureConditionResolver>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, OperatorsFeatureConditionResolver>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, QuirkFeatureConditionResolver>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, RegistryFeatureConditionResolver>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, InheritedFeatureConditionResolver>();
            registrar.AppendToSingletonCollection<IFeatureConditionResolver, ProductInstanceFeatureConditionResolver>();

            // This catalog yields no toggles, so it adds no feature of its own while still taking
            // part wherever the catalogs are enumerated.
            registrar.AppendToSingletonCollection<IFeatureToggleCatalog, DummyFeatureToggleCatalog>();

            registrar.AppendToSingletonCollection<IFeatureToggleValidator, RecursionFeatureToggleValidator>();
            registrar.AppendToSingletonCollection<IFeatureToggleValidator, DuplicateFeatureToggleValidator>();
        }

        private sealed class DummyFeatureToggleCatalog : IFeatureToggleCatalog
        {
            public IEnumerable<IFeatureToggle> GetFeatureToggles() => Enumerable.Empty<IFeatureToggle>();
        }
    }
}
