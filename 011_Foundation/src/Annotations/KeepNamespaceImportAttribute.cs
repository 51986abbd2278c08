/*
 * Class or struct attribute, allowed more than once, that stores a Type; because it is conditional
 * on DEBUG, it is recorded only in DEBUG builds.
 */
using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    sealed class KeepNamespaceImportAttribute : Attribute
    {
        public KeepNamespaceImportAttribute(Type namespaceType)
        {
            NamespaceType = namespaceType;
        }

        public Type NamespaceType { get; }
    }
}
