namespace Vpn.Client.Interface.ViewModels {
	/// <summary>
	/// Navigation parameter keys read by the view models.
	/// </summary>
	public static class ViewModelParameters {
		/// <summary>
		/// The tracking notes of the screen navigated to (where the user came from);
		/// <see cref="ClientViewModelBase.NavigateTo{TView}(string)"/> passes them under this key.
		/// </summary>
		public const string Notes = "Notes";
	}
}
