using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
    /// <summary>
    /// Mark as <see cref="KeepNamespaceImportAttribute"/> any type from a namespace imported,
    /// so that Visual Studio does not remove this import as it isn't considered used.
    /// This is a debug-only attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
    [Conditional("DEBUG")]
    internal sealed class KeepNamespaceImportAttribute : Attribute
    {
        /// <summary>
        /// AllowMultiple lets one type keep several imports. Under Conditional("DEBUG"), the marks
        /// are dropped from release metadata.
        /// </summary>
        public KeepNamespaceImportAttribute(Type namespaceType)
        {
            NamespaceType = namespaceType;
        }

        public Type NamespaceType { get; }
    }
}
