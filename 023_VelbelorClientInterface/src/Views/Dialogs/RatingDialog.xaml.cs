using System.Windows.Controls;
using Velbelor.Client.Interface.ViewModels.Dialogs;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for RatingDialog.xaml
    /// </summary>
    public sealed partial class RatingDialog : UserControl
    {
        /// <summary>
        /// Creates a new RatingDialog instance
        /// </summary>
        public RatingDialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Unity injects the view model here, and setting it assigns the DataContext that the XAML
        /// bindings read from.
        /// </summary>
        [Unity.Dependency]
        internal RatingDialogViewModel ViewModel
        {
            // The cast throws if anything else was put in the DataContext.
            get { return (RatingDialogViewModel)DataContext; }
            set { DataContext = value; }
        }
    }
}
