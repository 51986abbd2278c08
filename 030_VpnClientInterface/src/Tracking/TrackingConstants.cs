namespace Vpn.Client.Interface.Tracking {
	/// <summary>
	/// Values of the switch state in tracked screen titles.
	/// </summary>
	public static class TrackingConstants {
		public const string State_On = "On";

		public const string State_Off = "Off";
	}

	/// <summary>
	/// Actions of ui_click events.
	/// </summary>
	public static class UIEventActions {
		public const string Click = "click";
	}

	/// <summary>
	/// Placements (page names) of ui events.
	/// </summary>
	public static class UIEventNames {
		public const string SelectLocationPage = "SelectLocation";
	}

	/// <summary>
	/// Notes of tracked events.
	/// </summary>
	public static class TrackingHelper {
		/// <summary>
		/// A free user picked a premium location.
		/// </summary>
		public const string PremiumCountryNotes = "PremiumCountry";
	}

	/// <summary>
	/// Actions and view names of the connection rating and reconnect screens.
	/// </summary>
	public static class EventActions {
		public const string ConnectionBadRating = "ConnectionBadRating";

		public const string ConnectionRatingThanks = "ConnectionRatingThanks";

		public const string ConnectionReconnect = "ConnectionReconnect";

		public const string Dismiss = "Dismiss";

		public const string Hide = "Hide";

		public const string Rate = "Rate";
	}

	/// <summary>
	/// Placements of the connection rating screens.
	/// </summary>
	public static class EventPlacements {
		public const string ConnectionBadRating = "ConnectionBadRating";

		public const string ConnectionRatingThanks = "ConnectionRatingThanks";
	}
}
