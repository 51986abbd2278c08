using System.Collections.Generic;

namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// A store of all feature toggles.
    /// </summary>
    public interface IFeatureToggleCatalog
    {
        /// <summary>
        /// Gets the list of all registered feature toggles.
        /// </summary>
        /// <returns>The list of all registered feature toggles</returns>
        IEnumerable<IFeatureToggle> GetFeatureToggles();
    }
}
