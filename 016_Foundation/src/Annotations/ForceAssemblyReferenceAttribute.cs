/*
 * Defines an attribute, usable only on assemblies and repeatable, that holds one Type in
 * ForcedType; the constructor stores the type and then passes it to an empty local function.
 */
using System;
using JetBrains.Annotations;

namespace Foundation.Annotations
{
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    // ReSharper disable once IdentifierTypo
    internal sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        public ForceAssemblyReferenceAttribute(Type forcedType)
        {
            ForcedType = forcedType;

            // ReSharper disable once UnusedVariable
            void Unused(Type _)
            {
            }

            Unused(ForcedType);
        }

        [UsedImplicitly(ImplicitUseTargetFlags.WithMembers)]
        public Type ForcedType { get; }
    }
}
