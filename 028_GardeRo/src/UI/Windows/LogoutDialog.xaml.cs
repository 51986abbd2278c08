/*
 * Logout dialog bound to a view model that receives this window, and draggable with the left mouse
 * button.
 */
using System.Windows;
using GardeRo.ViewModel;
using System.Windows.Input;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for LogoutDialog.xaml
    /// </summary>
    public partial class LogoutDialog : Window
    {
        public LogoutDialog()
        {
            // This runs before InitializeComponent, so the view model receives this window before
            // its XAML elements exist.
            DataContext = new LogoutDialogViewModel(this);

            InitializeComponent();

            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown (object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove ();
        }
    }
}
