using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// <para>Forces a reference to the assembly containing the specified <see cref="ForcedType"/></para>
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    [UsedImplicitly]
    [MeansImplicitUse(ImplicitUseTargetFlags.WithMembers)]
    internal sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        /// <param name="forcedType"></param>
        public ForceAssemblyReferenceAttribute([NotNull] Type forcedType)
        {
            ForcedType = forcedType;
            // Passes the type through an empty delegate so the stored argument counts as used; the
            // call has no other effect.
            new Action<Type>(_ => { }).Invoke(ForcedType);
        }

        /// <summary>
        /// <para>The type that should never be optimized away</para>
        /// </summary>
        [UsedImplicitly]
        [NotNull]
        public Type ForcedType { get; }
    }
}
