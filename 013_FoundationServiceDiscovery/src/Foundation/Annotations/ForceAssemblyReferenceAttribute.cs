/*
 * Assembly-level attribute, usable many times, that stores a type; the constructor also hands that
 * type to a delegate whose body does nothing.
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
			Action<Type> discard = _ => { };
			discard(ForcedType);
		}

		/// <summary>
		/// Gets the forced reference type.
		/// </summary>
		public Type ForcedType { get; }
	}
}
