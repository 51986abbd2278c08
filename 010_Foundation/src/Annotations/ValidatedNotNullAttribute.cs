using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// An attribute that mutes the CanBeNullObject warning for an expression
    /// that has been previously validated to be not null (for example with a na assert statement).
    /// We use this to avoid having an additional code path when it's no needed
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
