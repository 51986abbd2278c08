/*
 * Memberless marker attribute for methods; because of Conditional("DEBUG"), uses are compiled in
 * only when DEBUG is defined.
 */
using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Method)]
    [Conditional("DEBUG")]
    internal sealed class InstanceInitializerAttribute : Attribute
    {
    }
}
