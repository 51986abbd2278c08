/*
 * A repeatable class or struct attribute that stores the Type passed to its constructor in
 * NamespaceType; Conditional("DEBUG") makes compilers drop its applications unless DEBUG is
 * defined.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Foundation.Annotations
{
    // ReSharper disable once IdentifierTypo
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    internal sealed class KeepNamespaceImportAttribute : Attribute
    {
        public KeepNamespaceImportAttribute(Type namespaceType)
        {
            NamespaceType = namespaceType;
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public Type NamespaceType { get; }
    }
}
