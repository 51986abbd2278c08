using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ReconnectDialog.xaml
    /// </summary>
    public sealed partial class ReconnectDialog : UserControl
    {
        /// <summary>
        /// Creates a new ReconnectDialog instance
        /// </summary>
        public ReconnectDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model here, and setting it assigns the DataContext that the XAML
        /// bindings read from.
        /// </summary>
        [Unity.Dependency]
        internal ReconnectDialogViewModel ViewModel
        {
            // The cast throws if anything else was put in the DataContext.
            get { return (ReconnectDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
