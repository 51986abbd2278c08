using Foundation.Annotations;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;

namespace Foundation.Sdk.Features.Fluent
{
    /// <summary>
    /// `<see cref="FeatureAvailability"/>` represents state of feature that is resolved as combination of feature conditions.
    /// </summary>
    public sealed class FeatureAvailability
    {
        /// <summary>
        /// Initializes a new instance of the `<see cref="FeatureAvailability"/>` class.
        /// </summary>
        /// <param name="condition">
        /// `<see cref="IFeatureCondition"/>` object that determines `<see cref="Feature"/>` state.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// `<paramref name="condition"/>` is null reference.
        /// </exception>
        public FeatureAvailability(IFeatureCondition condition)
        {
            Check.NotNull(condition, nameof(condition));

            Condition = condition;
        }


        /// <summary>
        /// Gets `<see cref="IFeatureCondition"/>` object that determines `<see cref="Feature"/>` state.
        /// </summary>
        public IFeatureCondition Condition { get; }


        /// <summary>
        /// Each operator wraps the operands' conditions in a new node. For example, a &amp; b &amp;
        /// c nests as And(And(a, b), c) rather than flattening.
        /// </summary>
        public static FeatureAvailability operator &(FeatureAvailability left, FeatureAvailability right)
        {
            Check.NotNull(left, nameof(left));
            Check.NotNull(right, nameof(right));

            return new FeatureAvailability(new ConjunctionFeatureCondition(left.Condition, right.Condition));
        }

        /// <summary>
        /// Or of two conditions; binary only, like &amp;.
        /// </summary>
        public static FeatureAvailability operator |(FeatureAvailability left, FeatureAvailability right)
        {
            Check.NotNull(left, nameof(left));
            Check.NotNull(right, nameof(right));

            return new FeatureAvailability(new DisjunctionFeatureCondition(left.Condition, right.Condition));
        }

        /// <summary>
        /// Not of one condition.
        /// </summary>
        public static FeatureAvailability operator !(FeatureAvailability availability)
        {
            Check.NotNull(availability, nameof(availability));

            return new FeatureAvailability(new NegationFeatureCondition(availability.Condition));
        }
    }
}
