/*
 * Assembly-level attribute, allowed more than once, that records a type in ForcedType and passes
 * it to an empty inline delegate when constructed.
 */
using System;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        public ForceAssemblyReferenceAttribute(Type forcedType)
        {
            ForcedType = forcedType;
            ((Action<Type>)delegate
            {
            })(ForcedType);
        }

        public Type ForcedType { get; }
    }
}
