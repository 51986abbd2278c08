using Foundation.Annotations;
using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="UnaryFeatureCondition"/>` class that represents logical operation that contains one operand.
    /// </summary>
    public abstract class UnaryFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="UnaryFeatureCondition"/>` class.
        /// </summary>
        /// <param name="operand">
        /// Operand that the feature condition should use.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="operand"/>` is null reference.
        /// </exception>
        protected UnaryFeatureCondition([NotNull] IFeatureCondition operand)
        {
            // Rejects a null operand at construction, so resolvers can rely on it being present.
            Check.NotNull(operand, nameof(operand));

            Operand = operand;
        }


        /// <summary>
        /// Gets operand that the feature condition uses.
        /// </summary>
        /// <value>
        /// Operand that the feature condition uses.
        /// </value>
        public IFeatureCondition Operand { get; }
    }
}
