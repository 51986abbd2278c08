/*
 * View model for the alert with an action. On navigation the base first reads the message, then
 * ActionTitle and ActionCommand come from the "actionTitle" and "actionCommand" parameters that
 * ShowErrorWithAction sets. Their setters are private, so navigation is the only way they change.
 * A parameter of another type makes its cast throw.
 */
using System.Windows.Input;
using Foundation.Annotations;
using Prism.Regions;
using Vpn.Client.Dialogs.Service;

namespace Vpn.Client.Dialogs.ViewModels
{
    public class ActionAlertViewModel : AlertViewModel
    {
        private string _actionTitle;
        private ICommand _actionCommand;

        public string ActionTitle
        {
            get => _actionTitle;
            private set => SetProperty(ref _actionTitle, value);
        }

        public ICommand ActionCommand
        {
            get => _actionCommand;
            private set => SetProperty(ref _actionCommand, value);
        }

        public override void OnNavigatedTo([NotNull] NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedTo(navigationContext);

            ActionTitle = (string)navigationContext.Parameters["actionTitle"];
            ActionCommand = (ICommand)navigationContext.Parameters["actionCommand"];
        }
    }
}
