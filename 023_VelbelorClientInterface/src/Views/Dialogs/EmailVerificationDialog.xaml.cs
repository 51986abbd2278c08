/*
 * Code-behind for the email verification dialog, which loads its XAML layout and keeps its view
 * model in the control's DataContext.
 */
using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EmailVerificationDialog.xaml
    /// </summary>
    public sealed partial class EmailVerificationDialog : UserControl
    {
        /// <summary>
        /// Creates a new EmailVerificationDialog instance
        /// </summary>
        public EmailVerificationDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity sets this property after construction, so bindings resolve against the injected
        /// view model.
        /// </summary>
        [Unity.Dependency]
        internal EmailVerificationDialogViewModel ViewModel
        {
            // Returns null before injection; any other DataContext type makes the cast throw.
            get { return (EmailVerificationDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
