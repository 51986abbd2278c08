/*
 * Defines the attributes that carry C# nullable reference metadata under the names and namespaces
 * the language recognizes. NullableAttribute holds one flag per type position,
 * NullableContextAttribute a default flag for a scope, and EmbeddedAttribute marks a type as local
 * to the assembly.
 */
using System;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.GenericParameter, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableAttribute : Attribute
    {
        public readonly byte[] NullableFlags;

        public NullableAttribute(byte flags)
        {
            // A single byte is wrapped in a one-element array, so readers always get NullableFlags
            // as an array.
            NullableFlags = new[] {flags};
        }

        public NullableAttribute(byte[] flags)
        {
            // The array is stored as passed, not copied.
            NullableFlags = flags;
        }
    }

    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Method | AttributeTargets.Interface | AttributeTargets.Delegate, AllowMultiple = false, Inherited = false)]
    internal sealed class NullableContextAttribute : Attribute
    {
        public readonly byte Flag;

        public NullableContextAttribute(byte flag)
        {
            Flag = flag;
        }
    }
}

namespace Microsoft.CodeAnalysis
{
    /// <summary>
    /// An empty marker type with no data.
    /// </summary>
    internal sealed class EmbeddedAttribute : Attribute
    {
    }
}
