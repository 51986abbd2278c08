/*
 * Assembly-level attribute, allowed more than once, that stores a Type; its constructor also
 * passes that type to an empty delegate, which ignores it.
 */
using System;

namespace Foundation.Annotations
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    sealed class ForceAssemblyReferenceAttribute : Attribute
    {
        public ForceAssemblyReferenceAttribute(Type forcedType)
        {
            ForcedType = forcedType;

            Action<Type> touch = _ => { };
            touch(ForcedType);
        }

        public Type ForcedType { get; }
    }
}
