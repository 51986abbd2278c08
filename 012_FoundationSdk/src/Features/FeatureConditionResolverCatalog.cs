/*
 * Maps a feature condition to the resolver that will evaluate it, trying the injected resolvers in
 * their enumeration order and falling back to a resolver that reports every condition as false.
 * The choice is cached per runtime type of the condition, so later conditions of the same type
 * reuse it without asking the resolvers again.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

using JetBrains.Annotations;
using Foundation.Annotations;
using Foundation.Common;
using Foundation.Composition;
using Foundation.Sdk.Features.Toggling;

namespace Foundation.Sdk.Features
{
    internal sealed class FeatureConditionResolverCatalog : IFeatureConditionResolverCatalog
    {
        private readonly DefaultResolver _defaultResolver;
        private readonly IEnumerable<IFeatureConditionResolver> _resolvers;
        private readonly ConcurrentDictionary<System.Type, IFeatureConditionResolver> _conditionTypeToResolverMap;

        public FeatureConditionResolverCatalog([NotNull] IEnumerable<IFeatureConditionResolver> resolvers)
        {
            Check.NotNull(resolvers, nameof(resolvers));

            _resolvers = resolvers;
            _defaultResolver = new DefaultResolver();
            _conditionTypeToResolverMap = new ConcurrentDictionary<System.Type, IFeatureConditionResolver>();
        }

        [NotNull]
        public IFeatureConditionResolver FindResolverFor([NotNull] IFeatureCondition condition)
        {
            Check.NotNull(condition, nameof(condition));

            // The first condition seen of a given type decides for all later instances of that
            // type, even if CanProcess would answer differently for them.
            return _conditionTypeToResolverMap.GetOrAdd(condition.GetType(), (type) => FindResolverForCore(condition));
        }

        [NotNull]
        private IFeatureConditionResolver FindResolverForCore(IFeatureCondition condition)
        {
            return _resolvers.FirstOrDefault(resolver => resolver.CanProcess(condition))
                   ?? _defaultResolver;
        }

        /// <summary>
        /// Accepts anything and resolves to false, so a condition no registered resolver handles
        /// leaves its feature disabled.
        /// </summary>
        private sealed class DefaultResolver : IFeatureConditionResolver
        {
            public bool CanProcess(IFeatureCondition condition)
            {
                return true;
            }

            public bool Resolve(IFeatureCondition condition)
            {
                return false;
            }
        }
    }
}
