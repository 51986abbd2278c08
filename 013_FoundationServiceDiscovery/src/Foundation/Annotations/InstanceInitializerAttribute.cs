using System;
using System.Diagnostics;

namespace Foundation.Annotations
{
	/// <summary>
	/// Noop annotation - decorates an instance initializer method.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	[Conditional("DEBUG")]
	internal sealed class InstanceInitializerAttribute : Attribute
	{
	}
}
