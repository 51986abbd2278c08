/*
 * Empty parameter marker, kept in every build because it lacks Conditional.
 */
using System;

namespace Velbelor.Client.Interface.Infrastructure
{
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ParameterMarkerAttribute : Attribute
    {
    }
}
