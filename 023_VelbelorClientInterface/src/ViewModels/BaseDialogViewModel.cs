/*
 * Gives dialog view models a shared way to close: DismissDialogCommand passes a UIEventDescription
 * to DismissDialog, which records the click through TrackUIClickEvent before closing the current
 * dialog through DialogService. Each read of the property builds a new command instance.
 */
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Prism.Commands;
using Vpn.Client.Interface.Tracking;

namespace Velbelor.Client.Interface.ViewModels
{
    internal class BaseDialogViewModel : Vpn.Client.Interface.ViewModels.ClientViewModelBase
    {
        /// <summary>
        /// Dismiss command
        /// </summary>
        public ICommand DismissDialogCommand => new DelegateCommand<UIEventDescription>(DismissDialog);

        /// <summary>
        /// Dismiss the dialog
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected void DismissDialog(UIEventDescription description)
        {
            TrackUIClickEvent(description);

            DialogService.DismissDialog();
        }
    }
}
