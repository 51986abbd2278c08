using System.Windows.Controls;
using System.Windows.Input;
using Prism.Regions;

namespace Vpn.Client.Dialogs.Service
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows an action alert with message
        /// </summary>
        void ShowErrorWithAction(string message, string actionTitle, ICommand actionCommand);

        /// <summary>
        /// Shows a dialog by view type. With autohide set, it closes after the service delay unless
        /// a newer dialog has been shown since.
        /// </summary>
        void Show<TDialog>(NavigationParameters parameters = null, bool autohide = false)
            where TDialog : UserControl;

        /// <summary>
        /// Shows a dialog alert with error message.
        /// </summary>
        void ShowError(string message);

        /// <summary>
        /// Shows a dialog alert with success message.
        /// </summary>
        void ShowSuccess(string message);

        /// <summary>
        /// Hides the current dialog.
        /// </summary>
        void DismissDialog();

        /// <summary>
        /// Returns to the previous dialog.
        /// </summary>
        void PreviousDialog();
    }
}
