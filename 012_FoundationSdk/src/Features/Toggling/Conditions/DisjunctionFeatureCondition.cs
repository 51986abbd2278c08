using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="DisjunctionFeatureCondition"/>` represents logical disjunction.
    /// </summary>
    public sealed class DisjunctionFeatureCondition : MultaryFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="DisjunctionFeatureCondition"/>` class.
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
        public DisjunctionFeatureCondition(params IFeatureCondition[] operands) : base(operands)
        {
        }
    }
}
