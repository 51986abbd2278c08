using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SignOutDialog.xaml
    /// </summary>
    public sealed partial class SignOutDialog : UserControl
    {
        /// <summary>
        /// Creates a new SignOutDialog instance
        /// </summary>
        public SignOutDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model here, and setting it assigns the DataContext that the XAML
        /// bindings read from.
        /// </summary>
        [Unity.Dependency]
        internal SignOutDialogViewModel ViewModel
        {
            // The cast throws if anything else was put in the DataContext.
            get { return (SignOutDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
