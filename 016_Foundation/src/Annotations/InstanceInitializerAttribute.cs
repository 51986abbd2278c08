/*
 * A memberless attribute for methods; Conditional("DEBUG") keeps its applications in metadata only
 * in builds that define DEBUG.
 */
using System;
using System.Diagnostics;
using JetBrains.Annotations;

namespace Foundation.Annotations
{
    [MeansImplicitUse]
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("DEBUG")]
    // ReSharper disable once IdentifierTypo
    internal sealed class InstanceInitializerAttribute : Attribute
    {
    }
}
