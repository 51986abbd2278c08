using Foundation.Common;

namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// A feature toggle is an unique identifier with an assigned <see cref="IFeatureCondition"/>.
    /// </summary>
    public interface IFeatureToggle
    {
        /// <summary>
        /// Gets an unique identifier of the feature toggle.
        /// </summary>
        FeatureKey FeatureKey { get; }

        /// <summary>
        /// Gets the condition of the feature toggle.
        /// </summary>
        IFeatureCondition Condition { get; }
    }
}
