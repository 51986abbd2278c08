/*
 * View model for the plain alerts. On each navigation, after Check.NotNull and the base call, it
 * takes Message from the "message" parameter that ShowError and ShowSuccess set. A value that is
 * not a string makes the cast throw.
 */
using Foundation.Annotations;
using Prism.Regions;
using Vpn.Client.Infrastructure;

namespace Vpn.Client.Dialogs.ViewModels
{
    public class AlertViewModel : ViewModelBase
    {
        private string _message;

        public string Message
        {
            get => _message;
            set => SetProperty(ref _message, value);
        }

        public override void OnNavigatedTo([NotNull] NavigationContext navigationContext)
        {
            Check.NotNull(navigationContext, nameof(navigationContext));

            base.OnNavigatedTo(navigationContext);

            Message = (string)navigationContext.Parameters["message"];
        }
    }
}
