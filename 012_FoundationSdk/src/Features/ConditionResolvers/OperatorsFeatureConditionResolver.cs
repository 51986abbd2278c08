/*
 * Resolves negation, conjunction and disjunction conditions by sending each operand back through
 * the resolver catalog. Nested operators and leaf conditions therefore each go to whichever
 * resolver the catalog picks for them. The catalog is held for the resolver's lifetime and used on
 * every call, so operand trees of any depth are walked recursively.
 */
using Foundation.Annotations;
using Foundation.Sdk.Features.Toggling;
using Foundation.Sdk.Features.Toggling.Conditions;
using System;
using System.Linq;

namespace Foundation.Sdk.Features.ConditionResolvers
{
    internal sealed class OperatorsFeatureConditionResolver : IFeatureConditionResolver
    {
        private readonly IFeatureConditionResolverCatalog _conditionResolverCatalog;


        public OperatorsFeatureConditionResolver(IFeatureConditionResolverCatalog conditionResolverCatalog)
        {
            Check.NotNull(conditionResolverCatalog, nameof(conditionResolverCatalog));

            _conditionResolverCatalog = conditionResolverCatalog;
        }


        /// <summary>
        /// A null condition throws here rather than returning false.
        /// </summary>
        public bool CanProcess([NotNull] IFeatureCondition condition)
        {
            Check.NotNull(condition, nameof(condition));

            switch (condition)
            {
                case NegationFeatureCondition _:
                case ConjunctionFeatureCondition _:
                case DisjunctionFeatureCondition _:
                    return true;

                default:
                    return false;
            }
        }

        public bool Resolve([NotNull] IFeatureCondition condition)
        {
            Check.NotNull(condition, nameof(condition));

            // Each case variable has the concrete type, so these calls bind to the private
            // overloads below, not back to this public method.
            switch (condition)
            {
                case NegationFeatureCondition negationCondition:
                    return Resolve(negationCondition);

                case ConjunctionFeatureCondition conjunctionCondition:
                    return Resolve(conjunctionCondition);

                case DisjunctionFeatureCondition disjunctionCondition:
                    return Resolve(disjunctionCondition);

                default:
                    throw new InvalidOperationException("Can not process condition " + condition.GetType());
            }
        }


        private bool Resolve(ConjunctionFeatureCondition condition)
        {
            // Select is lazy and All stops at the first false, so operands after it are never
            // resolved. For example, with (false, registry check), the registry is not read.
            return condition.Operands.Select(operand => _conditionResolverCatalog.FindResolverFor(operand).Resolve(operand)).All(b => b);
        }

        private bool Resolve(DisjunctionFeatureCondition condition)
        {
            // Any stops at the first true, so the remaining operands are skipped.
            // MultaryFeatureCondition rejects empty operand lists, so the empty-list results of
            // All and Any never occur.
            return condition.Operands.Select(operand => _conditionResolverCatalog.FindResolverFor(operand).Resolve(operand)).Any(b => b);
        }

        private bool Resolve(NegationFeatureCondition condition)
        {
            // The single operand is resolved through the catalog and inverted. A nested negation
            // therefore round-trips back into this resolver.
            return !_conditionResolverCatalog.FindResolverFor(condition.Operand).Resolve(condition.Operand);
        }
    }
}
