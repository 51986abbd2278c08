/*
 * Reports toggles that share a feature key. Keys are collected in a HashSet, so equality follows
 * FeatureKey's Equals and GetHashCode.
 */
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Sdk.Features.Toggling;
using System.Collections.Generic;
using System.Text;

namespace Foundation.Sdk.Features.Validation
{
    internal sealed class DuplicateFeatureToggleValidator : IFeatureToggleValidator
    {
        /// <inheritdoc cref="IFeatureToggleValidator.Validate"/>
        public bool Validate([NotNull] IEnumerable<IFeatureToggle> toggles, out string details)
        {
            Check.NotNull(toggles, nameof(toggles));

            var stringBuilder = new StringBuilder();
            var existingFeatureKeys = new HashSet<FeatureKey>();

            foreach (var toggle in toggles)
            {
                // Add returns false on every repeat, so a key listed three times adds two lines.
                // An empty sequence leaves details empty and returns true.
                if (!existingFeatureKeys.Add(toggle.FeatureKey))
                {
                    stringBuilder.AppendLine($"Duplicated feature `{toggle.FeatureKey}`");
                }
            }

            details = stringBuilder.ToString();

            return details.Length == 0;
        }
    }
}
