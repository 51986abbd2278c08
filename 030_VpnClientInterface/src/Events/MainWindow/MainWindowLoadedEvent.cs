using Prism.Events;

namespace Vpn.Client.Interface.Events.MainWindow {
	/// <summary>
	/// The main window was loaded.
	/// </summary>
	public sealed class MainWindowLoadedEvent : PubSubEvent {
	}
}
