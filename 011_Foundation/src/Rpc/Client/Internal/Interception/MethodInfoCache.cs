/*
 * Caches Type.GetMethod lookups by name against one target type, which is fixed at construction.
 */
using System;
using System.Collections.Concurrent;
using System.Reflection;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Foundation.Rpc.Client.Internal.Interception
{
    sealed class MethodInfoCache
    {
        [NotNull]
        private readonly Type _targetType;

        [NotNull]
        private readonly ConcurrentDictionary<string, MethodInfo> _cache;

        public MethodInfoCache([NotNull] Type targetType)
        {
            Check.NotNull(targetType, "targetType");

            _targetType = targetType;
            // Keys ignore case but GetMethod matches case exactly, so the first casing requested
            // decides the cached result, and a null result is cached too.
            _cache = new ConcurrentDictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
        }

        public MethodInfo GetMethod(string name)
        {
            return _cache.GetOrAdd(name, _targetType.GetMethod);
        }
    }
}
