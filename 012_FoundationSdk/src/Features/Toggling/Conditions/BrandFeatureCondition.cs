using Foundation.Annotations;
using Foundation.Common;
using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="BrandFeatureCondition"/>` determines `<see cref="Feature"/>` state by brand.
    /// </summary>
    public sealed class BrandFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="BrandFeatureCondition"/>` class.
        /// </summary>
        /// <param name="brand">
        /// The brand that determines `<see cref="Feature"/>` state.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="brand"/>` is null reference.
        /// </exception>
        public BrandFeatureCondition([NotNull] string brand)
        {
            // Rejects both null and an empty string, not only null.
            Check.NotEmpty(brand, nameof(brand));

            Brand = brand;
        }


        /// <summary>
        /// Gets the brand that determines `<see cref="Feature"/>` state.
        /// </summary>
        public string Brand { get; }
    }
}
