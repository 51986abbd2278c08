using System;

namespace Foundation.Annotations
{
    /// <summary>Enables triggering initialization check if the type is used through assembly reference.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    [System.Diagnostics.Conditional("DEBUG")]
    internal sealed class InstanceInitializerAttribute : Attribute
    {
    }
}
