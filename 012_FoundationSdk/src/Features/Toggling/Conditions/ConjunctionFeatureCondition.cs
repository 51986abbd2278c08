using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="ConjunctionFeatureCondition"/>` represents logical conjunction.
    /// </summary>
    public sealed class ConjunctionFeatureCondition : MultaryFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="ConjunctionFeatureCondition"/>` class.
        /// </summary>
        /// <param name="operands">
        /// Operands that the feature condition should use.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="operands"/>` is null reference.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// `<paramref name="operands"/>` does not contain any operand.
        /// </exception>
        public ConjunctionFeatureCondition(params IFeatureCondition[] operands) : base(operands)
        {
        }
    }
}
