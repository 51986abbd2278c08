using System;

namespace Foundation.Sdk.Features.Toggling
{
    /// <summary>
    /// Indicates that a condition has changed and the change should be propagated.
    /// </summary>
    public interface INotifyFeatureConditionsChanged
    {
        /// <summary>
        /// Raised whenever there is a change (positive or negative) in an <see cref="IFeatureCondition"/>.
        /// </summary>
        event EventHandler ConditionsChanged;
    }
}
