namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// An object that can determine if an <see cref="IFeatureCondition"/> applies.
    /// </summary>
    public interface IFeatureConditionResolver
    {
        /// <summary>
        /// Given an <see cref="IFeatureCondition"/>, determines if this <see cref="IFeatureConditionResolver"/> can resolve it.
        /// </summary>
        /// <param name="condition">The <see cref="IFeatureCondition"/> to process.</param>
        /// <returns>True, if the given <see cref="IFeatureCondition"/> can be processed by this object. False, otherwise.</returns>
        bool CanProcess(IFeatureCondition condition);

        /// <summary>
        /// Resolves the given condition.
        /// </summary>
        /// <param name="condition">The condition to resolve.</param>
        /// <returns>True, if the condition applies; false otherwise.</returns>
        bool Resolve(IFeatureCondition condition);
    }
}
