using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    /// <summary>
    /// <para>Used to mark methods that are called from object initializer, or object and collection initializer</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("DEBUG")]
    internal sealed class InstanceInitializerAttribute : Attribute
    {
    }
}
