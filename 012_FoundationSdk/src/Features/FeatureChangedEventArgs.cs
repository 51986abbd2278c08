/*
 * Immutable event data pairing a feature key with its new enabled state, both set once in the
 * constructor and exposed through getter-only properties.
 */
using System;

using JetBrains.Annotations;
using Foundation.Common;

namespace Foundation.Sdk.Features
{
    public class FeatureChangedEventArgs : EventArgs
    {
        public FeatureChangedEventArgs([NotNull] FeatureKey featureKey, bool isFeatureEnabled)
        {
            FeatureKey = featureKey;
            IsFeatureEnabled = isFeatureEnabled;
        }

        [NotNull]
        public FeatureKey FeatureKey { get; }
        public bool IsFeatureEnabled { get; }
    }
}
