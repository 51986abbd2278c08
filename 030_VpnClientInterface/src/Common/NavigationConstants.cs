namespace Vpn.Client.Interface.Common {
	/// <summary>
	/// Navigation parameter keys.
	/// </summary>
	public static class NavigationConstants {
		/// <summary>
		/// The text (tracking notes) handed to the screen navigated to.
		/// </summary>
		public const string Text = "Text";
	}

	/// <summary>
	/// Navigation parameter keys of the screens opened from settings.
	/// </summary>
	public static class BrowserNavigationConstants {
		public const string NavigationNotes = "Notes";
	}

	/// <summary>
	/// Labels of locations.
	/// </summary>
	public static class DescriptionHelper {
		/// <summary>
		/// The code of the automatic (optimal) location that every user may select; the location
		/// list puts it first.
		/// </summary>
		public const string AutoLabel = "OP";
	}
}
