using Foundation.Annotations;
using Foundation.Common;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;

namespace Foundation.Sdk.Features.Fluent
{
    /// <summary>
    /// `<see cref="FeatureToggle"/>` represents rule for feature state resolution.
    /// </summary>
    public sealed class FeatureToggle : IFeatureToggle
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="FeatureToggle"/>` class.
        /// </summary>
        /// <param name="featureKey">
        /// Unique identifier of associated feature.
        /// </param>
        /// <param name="condition">
        /// `<see cref="IFeatureCondition"/>` object that determines `<see cref="Feature"/>` state.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="condition"/>` is null reference.
        /// </exception>
        private FeatureToggle(FeatureKey featureKey, [NotNull] IFeatureCondition condition)
        {
            // featureKey is not validated here.
            Check.NotNull(condition, nameof(condition));

            FeatureKey = featureKey;
            Condition = condition;
        }

        /// <summary>
        /// Gets unique identifier of associated feature.
        /// </summary>
        /// <value>
        /// Unique identifier of associated feature.
        /// </value>
        public FeatureKey FeatureKey { get; }

        /// <summary>
        /// Gets `<see cref="IFeatureCondition"/>` object that determines `<see cref="Feature"/>` state.
        /// </summary>
        public IFeatureCondition Condition { get; }

        /// <summary>
        /// Creates new instance of `<see cref="FeatureToggleBuilder"/>` that uses given `<paramref name="featureKey"/>` to construct instance of `<see cref="FeatureToggle"/>` class.
        /// </summary>
        /// <param name="featureKey">
        /// Unique identifier of associated feature.
        /// </param>
        /// <returns>
        /// New instance of `<see cref="FeatureToggleBuilder"/>` that uses given `<paramref name="featureKey"/>` to construct instance of `<see cref="FeatureToggle"/>` class.
        /// </returns>
        public static IFeatureToggleBuilder Enable(FeatureKey featureKey)
        {
            return new FeatureToggleBuilder(featureKey);
        }

        private sealed class FeatureToggleBuilder : IFeatureToggleBuilder
        {
            private readonly FeatureKey _featureKey;

            public FeatureToggleBuilder(FeatureKey featureKey)
            {
                _featureKey = featureKey;
            }

            /// <summary>
            /// Only this builder can construct a FeatureToggle, because the constructor is private.
            /// </summary>
            public IFeatureToggle When(FeatureAvailability availability)
            {
                Check.NotNull(availability, nameof(availability));

                return new FeatureToggle(_featureKey, availability.Condition);
            }
        }
    }
}
