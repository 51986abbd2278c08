/*
 * Exit dialog whose only code binds it to a new view model that receives this window.
 */
using System.Windows;
using GardeRo.ViewModel;


namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for ExitDialog.xaml
    /// </summary>
    public partial class ExitDialog : Window
    {
        public ExitDialog()
        {
            InitializeComponent();

            DataContext = new ExitDialogViewModel (this);
        }
    }
}
