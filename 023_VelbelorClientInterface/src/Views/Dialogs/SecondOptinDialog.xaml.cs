using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for SecondOptinDialog.xaml
    /// </summary>
    public sealed partial class SecondOptinDialog : UserControl
    {
        /// <summary>
        /// Creates a new SecondOptinDialog instance
        /// </summary>
        public SecondOptinDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model through this property, so the DataContext stays empty until
        /// the container resolves this view.
        /// </summary>
        [Unity.Dependency]
        internal SecondOptinDialogViewModel ViewModel
        {
            // The cast throws if anything else was put in the DataContext.
            get { return (SecondOptinDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
