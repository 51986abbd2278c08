/*
 * Crash dialog bound to a view model that receives this window. It can be dragged with the left
 * mouse button, and its hyperlinks open through the app's browser helper.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.ViewModel;
using GardeRo.Helpers;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for CrashDialog.xaml
    /// </summary>
    public partial class CrashDialog : Window
    {
        public CrashDialog ()
        {
            InitializeComponent ();

            DataContext = new CrashDialogViewModel (this);

            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown (object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button to be held, so this check keeps it from throwing.
            if (e.ChangedButton == MouseButton.Left)
                DragMove ();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Utility.OpenUrlWebbrowser(e.Uri.AbsoluteUri, "");
            e.Handled = true;
        }
    }
}
