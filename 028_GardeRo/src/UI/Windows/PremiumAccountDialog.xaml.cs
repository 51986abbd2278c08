using System.Windows;
using GardeRo.ViewModel;

namespace GardeRo.UI.Windows
{
    /// <summary>
    /// Tells a free user that the server is for premium accounts and offers the upgrade.
    /// </summary>
    public partial class PremiumAccountDialog : Window
    {
        public PremiumAccountDialog()
        {
            InitializeComponent();

            DataContext = MainViewConnectionPageViewModel.Instance;
        }
    }
}
