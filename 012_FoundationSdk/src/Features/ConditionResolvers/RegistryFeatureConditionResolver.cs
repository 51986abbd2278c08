/*
 * Resolves registry conditions by opening the condition's registry key through the injected
 * factory and reading one named boolean value. The container is opened fresh on every Resolve, so
 * each call sees the current registry contents.
 */
using Foundation.Annotations;
using Foundation.Common.Data.Persistence;
using Foundation.Common.Data.Persistence.Registry;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class RegistryFeatureConditionResolver : IFeatureConditionResolver
    {
        private readonly IRegistryDataContainerFactory _registryDataContainerFactory;

        public RegistryFeatureConditionResolver(IRegistryDataContainerFactory registryDataContainerFactory)
        {
            Check.NotNull(registryDataContainerFactory, nameof(registryDataContainerFactory));

            _registryDataContainerFactory = registryDataContainerFactory;
        }


        public bool CanProcess(IFeatureCondition condition)
        {
            return condition is RegistryFeatureCondition;
        }

        public bool Resolve(IFeatureCondition condition)
        {
            var qualifiedCondition = Check.OfType<IFeatureCondition, RegistryFeatureCondition>(condition, nameof(condition));

            // The using block disposes the container before returning, including when TryRead
            // throws.
            using (var container = _registryDataContainerFactory.Open(qualifiedCondition.RegistryKey, true))
            {
                // A missing or unreadable value makes TryRead return false, which counts as
                // disabled. The && short-circuit ensures the out value is only used after a
                // successful read.
                return container.TryRead<bool>(qualifiedCondition.Name, out var value) && value;
            }
        }
    }
}
