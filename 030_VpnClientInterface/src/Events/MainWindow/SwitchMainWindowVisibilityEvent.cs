using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// Shows the main window when hidden, hides it when shown (tray icon click).
	/// </summary>
	public sealed class SwitchMainWindowVisibilityEvent : PubSubEvent {
	}
}
