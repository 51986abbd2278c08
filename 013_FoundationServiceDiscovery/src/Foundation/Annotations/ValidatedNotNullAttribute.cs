/*
 * Marker attribute for parameters; it carries no data and no logic.
 */
using System;

namespace Foundation.Annotations
{
	[AttributeUsage(AttributeTargets.Parameter)]
	internal sealed class ValidatedNotNullAttribute : Attribute
	{
	}
}
