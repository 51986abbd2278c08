namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// A store of all feature condition resolvers so that consumers can request the required item.
    /// </summary>
    public interface IFeatureConditionResolverCatalog
    {
        /// <summary>
        /// Given an <see cref="IFeatureCondition"/>, finds the corresponding <see cref="IFeatureConditionResolver"/>.
        /// </summary>
        /// <param name="condition">The <see cref="IFeatureCondition"/> to process.</param>
        /// <returns>An <see cref="IFeatureConditionResolver"/> that supports the given condition.</returns>
        IFeatureConditionResolver FindResolverFor(IFeatureCondition condition);
    }
}
