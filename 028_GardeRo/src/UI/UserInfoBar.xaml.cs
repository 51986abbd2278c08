/*
 * Shows the user info bar bound to the shared view-model singleton, so every bar reflects the same
 * user state.
 */
using System.Windows;
using System.Windows.Controls;
using GardeRo.ViewModel;

namespace GardeRo.UI
{
    /// <summary>
    /// Interaction logic for UserInfoBar.xaml
    /// </summary>
    public partial class UserInfoBar : UserControl
    {
        public UserInfoBar()
        {
            InitializeComponent();

            DataContext = UserInfoBarViewModel.Instance;
        }
    }
}
