/*
 * Reports whether the current Windows identity holds the built-in Administrators role; a missing
 * identity yields false.
 */
using System.Security.Principal;

namespace vpnlib
{
	public static class UacTools
	{
		public static bool IsElevated
		{
			get
			{
				WindowsIdentity current = WindowsIdentity.GetCurrent();
				if (current == null)
				{
					return false;
				}
				WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
				return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
			}
		}
	}
}
