using Foundation.Common.Data;

namespace Vpn.Client.Interface.Tracking {
	/// <summary>
	/// What a UI control reports when it is clicked: it is the command parameter of the client's
	/// commands and becomes a ui_click event.
	/// </summary>
	public sealed class UIEventDescription {
		public string Action { get; set; }

		public string Placement { get; set; }

		public string Notes { get; set; }

		public string ProductSku { get; set; }

		/// <summary>
		/// A value the control hands to the command (a location, a URL); it is not tracked.
		/// </summary>
		public object Parameter { get; set; }

		/// <summary>
		/// An error seen when the click happened; tracked as the error dimension when set.
		/// </summary>
		public string Error { get; set; }

		/// <summary>
		/// The ui_click event this description stands for.
		/// </summary>
		public IUIClickWithErrorEvent CreateUIClickEvent() {
			var clickEvent = DataContract.Create<IUIClickWithErrorEvent>();
			clickEvent.Action = Action;
			clickEvent.Placement = Placement;
			clickEvent.Notes = Notes;
			clickEvent.ProductSku = ProductSku;
			clickEvent.Error = Error;
			return clickEvent;
		}
	}
}
