using Foundation.Annotations;
using System;
using System.Collections.Generic;

namespace Foundation.Sdk.Features.Toggling.Conditions
{
    /// <summary>
    /// `<see cref="MultaryFeatureCondition"/>` base class that represent logical operation that contains several operands.
    /// </summary>
    public abstract class MultaryFeatureCondition : IFeatureCondition
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="MultaryFeatureCondition"/>` class.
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
        protected MultaryFeatureCondition([NotNull] IReadOnlyCollection<IFeatureCondition> operands)
        {
            // Rejects a null or empty operand collection. Individual operands are not checked
            // here.
            Check.NotEmpty(operands, nameof(operands));

            // The collection is kept as passed; a params array given by a caller stays shared with
            // that caller.
            Operands = operands;
        }

        /// <summary>
        /// Gets operands that the feature condition uses.
        /// </summary>
        /// <value>
        /// Operands that the feature condition uses.
        /// </value>
        public IReadOnlyCollection<IFeatureCondition> Operands { get; }
    }
}
