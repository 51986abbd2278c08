using System;

using Foundation.Common;

namespace Foundation.Sdk.Features
{
    /// <summary>
    /// Represents a FeatureManager that allows you to query the state of feature toggles.
    /// </summary>
    public interface IFeatureManager
    {
        /// <summary>
        /// Event that is triggered when a feature is changed.
        /// </summary>
        event EventHandler<FeatureChangedEventArgs> FeatureChanged;

        /// <summary>
        /// Returns boolean value of whether a feature is enabled or disabled.
        /// </summary>
        /// <param name="featureKey">The key of the feature to check.</param>
        bool IsFeatureEnabled(FeatureKey featureKey);
    }
}
