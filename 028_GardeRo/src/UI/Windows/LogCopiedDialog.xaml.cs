/*
 * Notice dialog bound to a new view model that receives this window, and draggable by holding the
 * left mouse button anywhere on it.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.ViewModel;


namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for LogCopiedDialog.xaml
    /// </summary>
    public partial class LogCopiedDialog : Window
    {
        public LogCopiedDialog()
        {
            InitializeComponent();

            DataContext = new LogCopiedDialogViewModel (this);

            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown (object sender, MouseButtonEventArgs e)
        {
            // DragMove throws unless the left button is down.
            if (e.ChangedButton == MouseButton.Left)
                DragMove ();
        }
    }
}
