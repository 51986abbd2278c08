using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// Marks a parameter that must be neither null nor empty.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class NotEmptyAttribute : Attribute
    {
    }
}
