/*
 * Dialog bound to a new view model that receives this window, which can be dragged by pressing the
 * left mouse button anywhere on it.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.ViewModel;


namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for ConnectionBlockedDialog.xaml
    /// </summary>
    public partial class ConnectionBlockedDialog : Window
    {
        public ConnectionBlockedDialog ()
        {
            InitializeComponent ();

            DataContext = new ConnectionBlockedDialogViewModel (this);

            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown (object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down, so presses of other buttons are
            // ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove ();
        }
    }
}
