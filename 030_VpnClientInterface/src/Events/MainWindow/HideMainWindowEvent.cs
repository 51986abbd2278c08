using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// Hides the main window.
	/// </summary>
	public sealed class HideMainWindowEvent : PubSubEvent {
	}
}
