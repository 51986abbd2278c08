using Foundation.Tracking;
using Foundation.Tracking.Declarative;

namespace Vpn.Client.Interface.Tracking.VL {
	/// <summary>
	///     User clicks to select virtual location. This event is sent if user has access to virtual location.
	///     Otherwise nothing happens and user is navigated to upgrade
	///     Note that this event also tracks location clicked by user from search results
	/// </summary>
	public interface ISelectVirtualLocation : IMetaEvent<ISelectVirtualLocation> {
		/// <summary>
		/// Both location events send their value under the same dimension9 key, so Notes and
		/// Location end up in one field.
		/// </summary>
		[CustomDimension("dimension9")]
		string Notes { get; set; }
	}

	/// <summary>
	///     This event is sent via Status app when user finishing connecting to virtual location.
	/// </summary>
	public interface IVirtualLocationSelected : IMetaEvent<IVirtualLocationSelected> {
		/// <summary>
		/// Location is sent only after the connection finishes, while the selection event is sent
		/// on the click itself.
		/// </summary>
		[CustomDimension("dimension9")]
		string Location { get; set; }
	}
}
