using System.Windows.Input;
using Prism.Commands;
using Prism.Regions;
using Unity;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Interface.ViewModels;
using Vpn.Client.Services.Support;

namespace Velbelor.Client.Interface.ViewModels
{
    /// <summary>
    /// Support screen that keeps the previous-page note while the user chooses e-mail or contact.
    /// </summary>
    internal sealed class ContactUsViewModel : ClientViewModelBase
    {
        public ICommand EmailCommand { get { return new DelegateCommand<UIEventDescription>(Email); } }
        public ICommand SupportCommand { get { return new DelegateCommand<UIEventDescription>(ContactSupport); } }

        /// <summary>
        /// Filled in by Unity property injection after construction; it is null in the constructor.
        /// </summary>
        [Dependency]
        internal ISupportService SupportService { get; set; }

        public override void OnNavigatedTo(NavigationContext navigationContext)
        {
            Requires.NotNull(navigationContext, nameof(navigationContext));
            base.OnNavigatedTo(navigationContext);
            Notes = (string)navigationContext.Parameters[Constants.RateViewModelPreviousPageParameterName];
            TrackUIViewEvent("ViewShown", Notes);
        }

        public override void OnNavigatedFrom(NavigationContext navigationContext)
        {
            Requires.NotNull(navigationContext, nameof(navigationContext));
            base.OnNavigatedFrom(navigationContext);
            // Hands the note it received on arrival to the next view, so the chain of screens
            // keeps the original source page.
            navigationContext.Parameters.Add(Constants.RateViewModelPreviousPageParameterName, Notes);
        }

        /// <summary>
        /// The event description is not used; only a screen view is sent before the e-mail is
        /// started.
        /// </summary>
        private void Email(UIEventDescription description)
        {
            AnalyticsService.ScreenView("EmailUsDialogShown");
            SupportService.SendEmail();
        }

        private void ContactSupport(UIEventDescription obj)
        {
            AnalyticsService.ScreenView("ContactSupportShown");
            SupportService.ContactSupport();
        }
    }
}
