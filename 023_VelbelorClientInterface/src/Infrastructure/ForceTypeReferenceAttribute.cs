/*
 * Assembly-level attribute that may be applied many times; each application stores one Type and
 * returns it through ForcedType.
 */
using System;

namespace Velbelor.Client.Interface.Infrastructure
{
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class ForceTypeReferenceAttribute : Attribute
    {
        private readonly Type forcedType;

        public ForceTypeReferenceAttribute(Type forcedType)
        {
            this.forcedType = forcedType;
            // The delegate body is empty, so calling it only reads ForcedType.
            Action<Type> touch = type => { };
            touch(ForcedType);
        }

        public Type ForcedType
        {
            get { return forcedType; }
        }
    }
}
