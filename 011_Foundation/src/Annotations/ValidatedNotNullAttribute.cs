/*
 * Empty marker attribute that can be placed only on parameters.
 */
using System;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Parameter)]
    sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
