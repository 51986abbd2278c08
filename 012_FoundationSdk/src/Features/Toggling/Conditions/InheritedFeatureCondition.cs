using Foundation.Annotations;
using Foundation.Common;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="InheritedFeatureCondition"/>` determines `<see cref="Feature"/>` state according to the state of inherited feature 
    /// that is specified by `<see cref="FeatureKey"/>`.
    /// </summary>
    public sealed class InheritedFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="InheritedFeatureCondition"/>` class.
        /// </summary>
        /// <param name="featureKey">
        /// Inherited feature key.
        /// </param>
        public InheritedFeatureCondition(FeatureKey featureKey)
        {
            // Creates a dependency on another feature's state; cycles among these are rejected by
            // the recursion validator.
            FeatureKey = featureKey;
        }
        
        /// <summary>
        /// Gets inherited feature key.
        /// </summary>
        public FeatureKey FeatureKey { get; }
    }
}
