using Foundation.Tracking;
using Foundation.Tracking.Declarative;
using JetBrains.Annotations;

namespace Vpn.Client.Interface.Tracking {
	/// <summary>
	/// Event names and dimension keys are the strings the analytics backend receives, so renaming
	/// them breaks reporting.
	/// </summary>
	[EventMetadata("gdpr_pptos")]
	public interface IGdprPPTosEvent: IMetaEvent<IGdprPPTosEvent> {
		[CustomDimension("notes")]
		string Notes { get; set; }
	}

	[EventMetadata("purchase_successful")]
	public interface IPurchaseSuccessfulEvent: IMetaEvent<IPurchaseSuccessfulEvent> {
		/// <summary>
		/// The true argument marks these dimensions differently from those declared with only a
		/// key.
		/// </summary>
		[CustomDimension("Placement", true), UsedImplicitly]
		string Placement { get; set; }
		
		// Source is in effect Upgrade Screen Type, e.g. full screen/modal, first screen, second screen, postconnection screen, advertisment
		[CustomDimension("Source", true), UsedImplicitly]
		string Source { get; set; }
		
		[CustomDimension("TransactionID", true), UsedImplicitly]
		string TransactionId { get; set; }

		[CustomDimension("ProductSKU", true), UsedImplicitly]
		string Sku { get; set; }
	}

	[EventMetadata("ui_click")]
	public interface IUIClickEvent : IMetaEvent<IUIClickEvent> {
		[CustomDimension("notes")]
		string Notes { get; set; }

		// not all click events have product (e.g. login) thus not readonly
		[CustomDimension("ProductSKU", true)]
		string ProductSku { get; set; }

		/// <summary>
		/// Placement is declared without the true flag here, unlike on the purchase event.
		/// </summary>
		[CustomDimension("Placement")]
		string Placement { get; set; }

		// must be the same as handler part onClick event in UI components on web site
		[CustomDimension(Enrichers.UIActionKey, true)]
		string Action { get; set; }
	}

	/// <summary>
	/// The switch and error variants reuse the ui_click name and add one dimension each on top of
	/// IUIClickEvent.
	/// </summary>
	[EventMetadata("ui_click")]
	public interface IUISwitchClickEvent : IMetaEvent<IUISwitchClickEvent>, IUIClickEvent {
		/// <summary>
		/// The flag is sent under the key SwitchState, not Enabled.
		/// </summary>
		[CustomDimension("SwitchState")] bool Enabled { get; set; }
	}

	[EventMetadata("ui_click")]
	public interface IUIClickWithErrorEvent : IMetaEvent<IUIClickWithErrorEvent>, IUIClickEvent {
		// Here we need to put error message if there was error when click happened.
		// E.g. we usually need to track PopupMessageErrorBox and we can put error message as error.
		[CustomDimension("error")]
		string Error { get; set; }
	}

	[EventMetadata("ui_view")]
	public interface IUIViewEvent : IMetaEvent<IUIViewEvent> {
		[CustomDimension("notes")]
		string Notes { get; set; }

		[CustomDimension("Placement")]
		string Placement { get; set; }
	}
}
