/*
 * Internal class whose static constructor, Initialize method and instance constructor have empty
 * bodies, each marked NoInlining so it is never inlined.
 */
using System.Runtime.CompilerServices;

namespace AdBlockDefense
{
	internal class IntegrityGuard
	{
		private static bool isOriginalDefinition;

		[MethodImpl(MethodImplOptions.NoInlining)]
		static IntegrityGuard()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IntegrityGuard()
		{
		}
	}
}
