using Foundation.Sdk.Features.Toggling;

namespace Foundation.Sdk.Features.Fluent
{
    /// <summary>
    /// Object that can build a feature toggle.
    /// </summary>
    public interface IFeatureToggleBuilder
    {
        /// <summary>
        /// Defines the <paramref name="availability"/> of given feature toggle.
        /// </summary>
        /// <param name="availability">The condition to check when recalculating the availability.</param>
        /// <returns>The new <see cref="IFeatureToggle"/> that is complete.</returns>
        IFeatureToggle When(FeatureAvailability availability);
    }
}
