using Prism.Ioc;
using Prism.Modularity;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Dialogs.Views;

namespace Vpn.Client.Dialogs
{
    /// <summary>
    /// Prism module for the dialogs. It registers the dialog service and the alert views that the
    /// service navigates to in DialogRegion; it does nothing more when initialized.
    /// </summary>
    public sealed class DialogsModule : IModule
    {
        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // One service for the application: it holds the id of the dialog shown last.
            containerRegistry.RegisterSingleton<IDialogService, DialogService>();
            containerRegistry.RegisterForNavigation<ErrorAlert>();
            containerRegistry.RegisterForNavigation<SuccessAlert>();
            containerRegistry.RegisterForNavigation<ActionErrorAlert>();
        }

        public void OnInitialized(IContainerProvider containerProvider)
        {
        }
    }
}
