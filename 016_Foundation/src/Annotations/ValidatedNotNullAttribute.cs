/*
 * A marker attribute for parameters that has no members or data; it only tags the parameter it
 * decorates.
 */
using System;
using JetBrains.Annotations;

namespace Foundation.Annotations
{
    [MeansImplicitUse]
    [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
    [AttributeUsage(AttributeTargets.Parameter)]
    // ReSharper disable once IdentifierTypo
    internal sealed class ValidatedNotNullAttribute : Attribute
    {
    }
}
