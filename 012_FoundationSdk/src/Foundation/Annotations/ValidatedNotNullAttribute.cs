using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// A parameter annotated with this attribute will be treated as checked for null-ness and won't cause a compiler
    /// warning by ReSharper if a member that previously issued a "Possible null" warning when called
    /// with such parameter now won't issue one due to this attribute.
    ///
    /// Place this attribute immediately before a parameter declaration.
    /// E.g.: ([ValidatedNotNull] object parameter)
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
