using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    /// <summary>
    /// Prevents removal of of unused namespace imports in annotated type's source file.
    /// Single class level import can be applied several times.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    internal sealed class KeepNamespaceImportAttribute : Attribute
    {
        /// <summary>
        /// Only the type's namespace matters, and because of Conditional("DEBUG") the attribute is
        /// left out of builds without DEBUG.
        /// </summary>
        public KeepNamespaceImportAttribute(Type namespaceType)
        {
            NamespaceType = namespaceType;
        }

        public Type NamespaceType { get; }
    }
}
