using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SignInDialog.xaml
    /// </summary>
    public sealed partial class SignInDialog : UserControl
    {
        /// <summary>
        /// Creates a new SignInDialog instance
        /// </summary>
        public SignInDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model here, and setting it assigns the DataContext that the XAML
        /// bindings read from.
        /// </summary>
        [Unity.Dependency]
        internal SignInDialogViewModel ViewModel
        {
            // The cast throws if anything else was put in the DataContext.
            get { return (SignInDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
