namespace Velbelor.Client.Interface.ViewModels.Dialogs
{
	using System;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using System.Windows.Input;

	using Prism.Commands;
	using Prism.Regions;

	using Unity;

	using Vpn.Client.Interface.Tracking;
	using Vpn.Client.Interface.ViewModels.Common;
	using Vpn.Client.Services.Linking;

	internal sealed partial class ReconnectDialogViewModel : ControlViewModel
	{
		private Func<UIEventDescription, Task> _reconnectHandler;

		private bool _isWaiting;

		public ICommand ReconnectCommand =>
			new DelegateCommand<UIEventDescription>(Reconnect);

		public bool IsWaiting
		{
			get => _isWaiting;
			set => SetProperty(ref _isWaiting, value);
		}

		[Unity.Dependency]
		internal ILinkingService LinkingService { get; set; }

		public override void OnNavigatedTo(NavigationContext navigationContext)
		{
			base.OnNavigatedTo(navigationContext);

			Notes = (string)navigationContext.Parameters[nameof(Notes)];

			TrackUIViewEvent(EventActions.ConnectionReconnect, Notes);

			_reconnectHandler = navigationContext.Parameters[ControlParameter.Callback] as Func<UIEventDescription, Task>;

			IsWaiting = false;
		}

		/// <summary>
		/// Reconnect is async void because it is a command handler; the handler from navigation
		/// must be set or the await throws.
		/// </summary>
		private async void Reconnect(UIEventDescription description)
		{
			// Waiting stays set until the reconnect task completes, then the panel is dismissed.
			IsWaiting = true;

			await _reconnectHandler(description);

			DismissReconnect(description);
		}
	}
}
