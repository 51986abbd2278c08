using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Foundation.Annotations;

/// <summary>
/// Force the compiler to keep the module namespace import statement in the target framework.  Previously
/// unconditionally imported statements, but UWP removes unreferenced import statments.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
[Conditional("DEBUG")]
[UsedImplicitly]
internal sealed class KeepNamespaceImportAttribute : Attribute
{
    /// <summary>
    /// Because the class is marked Conditional("DEBUG"), uses of this attribute are only kept in
    /// builds that define DEBUG.
    /// </summary>
    public KeepNamespaceImportAttribute(Type namespaceType)
    {
        NamespaceType = namespaceType;
    }

    public Type NamespaceType { get; }
}
