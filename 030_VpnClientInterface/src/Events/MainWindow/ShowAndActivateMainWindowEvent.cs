using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// Shows the main window and brings it to the front.
	/// </summary>
	public sealed class ShowAndActivateMainWindowEvent : PubSubEvent {
	}
}
