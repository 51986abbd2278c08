/*
 * Marks classes or structs, several times each if needed, with a Type read back through
 * NamespaceType; like the method marker, its usages remain only in DEBUG builds.
 */
using System;
using System.Diagnostics;

namespace Velbelor.Client.Interface.Infrastructure
{
    [Conditional("DEBUG")]
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    internal sealed class NamespaceMarkerAttribute : Attribute
    {
        private readonly Type namespaceType;

        public NamespaceMarkerAttribute(Type namespaceType)
        {
            this.namespaceType = namespaceType;
        }

        public Type NamespaceType
        {
            get { return namespaceType; }
        }
    }
}
