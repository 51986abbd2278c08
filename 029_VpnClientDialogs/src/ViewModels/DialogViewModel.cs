/*
 * View model whose command closes a dialog in one of two ways. The "dismiss" navigation parameter
 * decides: true, missing or not a bool hides the dialog, while false goes back to the previous
 * dialog in DialogRegion. Example: parameters {dismiss = false} lead to PreviousDialog. Unity
 * fills DialogService through property injection, and the command is created once on first access.
 */
using System.Windows.Input;
using Foundation.Annotations;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure;

namespace Vpn.Client.Dialogs.ViewModels
{
    public class DialogViewModel : ViewModelBase
    {
        private bool _dismiss;
        private ICommand _dismissDialogCommand;

        [Dependency]
        internal IDialogService DialogService { get; set; }

        public ICommand DismissDialogCommand =>
            _dismissDialogCommand ??
            (_dismissDialogCommand = new DelegateCommand(DismissDialog));

        public override void OnNavigatedTo([NotNull] NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedTo(navigationContext);

            _dismiss = navigationContext.Parameters["dismiss"] as bool? ?? true;
        }

        private void DismissDialog()
        {
            if (_dismiss)
            {
                DialogService.DismissDialog();
                return;
            }

            DialogService.PreviousDialog();
        }
    }
}
