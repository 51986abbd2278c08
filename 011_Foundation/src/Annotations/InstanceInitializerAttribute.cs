/*
 * Empty method marker attribute, recorded only where DEBUG is defined.
 */
using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("DEBUG")]
    sealed class InstanceInitializerAttribute : Attribute
    {
    }
}
