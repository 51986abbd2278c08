/*
 * Empty method marker; Conditional("DEBUG") keeps its usages only in DEBUG builds.
 */
using System;
using System.Diagnostics;

namespace Velbelor.Client.Interface.Infrastructure
{
    [Conditional("DEBUG")]
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class MethodMarkerAttribute : Attribute
    {
    }
}
