/*
 * User control that binds to the shared AccountExpiredOverlayViewModel instance, set as its data
 * context after the XAML loads.
 */
using System.Windows.Controls;
using GardeRo.ViewModel;

namespace GardeRo.UI.Controls
{
    public partial class AccountExpiredOverlay : UserControl
    {
        public AccountExpiredOverlay()
        {
            InitializeComponent();

            DataContext = AccountExpiredOverlayViewModel.Instance;
        }
    }
}
