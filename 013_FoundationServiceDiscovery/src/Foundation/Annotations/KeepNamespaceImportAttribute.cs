using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
	/// <summary>
	/// Noop annotation - keeps a namespace import referenced for unused references checks.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = true)]
	[Conditional("DEBUG")]
	internal sealed class KeepNamespaceImportAttribute : Attribute
	{
		/// <summary>
		/// With Conditional("DEBUG"), uses of this attribute are kept in metadata only when DEBUG
		/// is defined where it is applied.
		/// </summary>
		public KeepNamespaceImportAttribute(Type namespaceType)
		{
			NamespaceType = namespaceType;
		}

		public Type NamespaceType { get; }
	}
}
