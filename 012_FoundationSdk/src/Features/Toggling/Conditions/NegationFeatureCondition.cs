using System;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="NegationFeatureCondition"/>` represents logical negation.
    /// </summary>
    public sealed class NegationFeatureCondition : UnaryFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="NegationFeatureCondition"/>` class.
        /// </summary>
        /// <param name="operand">
        /// Operand that the feature condition should use.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="operand"/>` is null reference.
        /// </exception>
        public NegationFeatureCondition(IFeatureCondition operand) : base(operand)
        {
        }
    }
}
