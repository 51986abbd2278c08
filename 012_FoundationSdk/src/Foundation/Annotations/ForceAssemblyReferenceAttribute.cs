using System;

namespace Foundation.Annotations
{
    /// <summary>
    /// Assembly will be referenced even if all the types are unused (we have an Action call here to prevent it from being skipped).
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        /// <summary>
        /// The no-op delegate call gives the constructor a real use of the type, so the reference
        /// to its assembly is kept.
        /// </summary>
        public ForceAssemblyReferenceAttribute(Type forcedType)
        {
            ForcedType = forcedType;

            Action<Type> action = (_) => { };
            action(ForcedType);
        }

        public Type ForcedType { get; }
    }
}
