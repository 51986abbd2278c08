using Foundation.Annotations;
using Foundation.Common;
using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="QuirkFeatureCondition"/>` determines `<see cref="Feature"/>` state as a quirk value.
    /// </summary>
    public sealed class QuirkFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="QuirkFeatureCondition"/>` class.
        /// </summary>
        /// <param name="sectionName">
        /// Gets the name of the quirk's section that contains given key.
        /// </param>
        /// <param name="key">
        /// Gets the name of the quirk.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="key"/>` is null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// `<paramref name="key"/>` is <see cref="string.Empty"/>.
        /// </exception>
        public QuirkFeatureCondition(string sectionName, [NotNull] string key)
        {
            // SectionName may be null or empty; the resolver then reads the key from the top-level
            // quirk container.
            Check.NotEmpty(key, nameof(key));

            SectionName = sectionName;
            Key = key;
        }


        /// <summary>
        /// Gets the name of the quirk's section that contains given key.
        /// </summary>
        public string SectionName { get; }

        /// <summary>
        /// Gets the name of the quirk.
        /// </summary>
        public string Key { get; }
    }
}
