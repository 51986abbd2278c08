using System.Collections.Generic;

namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// The object to validate a <see cref="IFeatureToggle"/>.
    /// </summary>
    public interface IFeatureToggleValidator
    {
        /// <summary>
        /// Validates a <see cref="IFeatureToggle"/>.
        /// </summary>
        /// <param name="toggles">Collection of <see cref="IFeatureToggle"/> to validate.</param>
        /// <param name="details">In case of failure, details about what went wrong.</param>
        /// <returns>True, if the given toggles are valid. False, otherwise.</returns>
        bool Validate(IEnumerable<IFeatureToggle> toggles, out string details);
    }
}
