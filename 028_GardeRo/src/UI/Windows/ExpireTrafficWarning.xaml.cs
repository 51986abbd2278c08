/*
 * Warning window that keeps its view model in a field so callers can push values through
 * SetDaysPercentage after construction. It can be dragged by pressing the left button.
 */
using System.Windows.Forms;
using System.Windows;
using System.Windows.Input;
using GardeRo.ViewModel;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Interaction logic for ExpireTrafficWarning.xaml
    /// </summary>
    public partial class ExpireTrafficWarning : Window
    {
        private ExpireTrafficWarningViewModel vm;

        public ExpireTrafficWarning()
        {
            InitializeComponent();

            vm = new ExpireTrafficWarningViewModel();
            DataContext = vm;
            MouseDown += Window_MouseDown;
        }

        private void Window_MouseDown (object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                DragMove ();
        }

        /// <summary>
        /// Forwards all three values to the view model as given, without checking them here.
        /// </summary>
        public void SetDaysPercentage(int percentage, int days, bool isPremium)
        {
            vm.SetPercentage(percentage, days, isPremium);
        }
    }
}
