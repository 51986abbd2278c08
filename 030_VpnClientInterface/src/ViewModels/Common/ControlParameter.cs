namespace Vpn.Client.Interface.ViewModels.Common {
	/// <summary>
	/// Navigation parameter keys of the control (dialog) view models.
	/// </summary>
	public static class ControlParameter {
		/// <summary>
		/// The Func&lt;UIEventDescription, Task&gt; a dialog calls when the user confirms.
		/// </summary>
		public const string Callback = "Callback";
	}
}
