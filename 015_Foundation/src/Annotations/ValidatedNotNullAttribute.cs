using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// <para>Similar to NotNullAttribute, but it indicates that given input parameter before exiting the container is explicitly checked for not null</para>
    /// <para>Code Inspection ignores warnings such as Possible 'null' assignment to entity marked with 'NotNull' attribute for the marked entity</para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    [UsedImplicitly]
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
