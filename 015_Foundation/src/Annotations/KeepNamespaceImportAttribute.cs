using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    /// <summary>
    /// <para>An indicator that a specified <see cref="Type"/> is an imported, but currently unreferenced namespace.
    /// The attribute allows keeping these namespaces from getting cleaned.</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    internal sealed class KeepNamespaceImportAttribute : Attribute
    {
        /// <param name="namespaceType">The <see cref="Type"/> of the namespace to keep</param>
        public KeepNamespaceImportAttribute([NotNull] Type namespaceType)
        {
            // The class is Conditional("DEBUG"), so this attribute is kept on types only when
            // DEBUG is defined, and NamespaceType is never read at runtime.
            NamespaceType = namespaceType;
        }

        /// <summary>
        /// <para>The type that should never be optimized away</para>
        /// </summary>
        [UsedImplicitly]
        [NotNull]
        public Type NamespaceType { get; }
    }
}
