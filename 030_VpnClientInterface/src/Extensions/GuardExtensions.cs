using System;

namespace Vpn.Client.Interface.Extensions {
	/// <summary>
	/// Argument guards that return the checked value.
	/// </summary>
	public static class GuardExtensions {
		public static T ArgumentNotNull<T>(this T value, string name) where T : class {
			if (value == null) {
				throw new ArgumentNullException(name);
			}

			return value;
		}

		public static T CheckNull<T>(this T value, string name) where T : class {
			return value.ArgumentNotNull(name);
		}
	}
}
