/*
 * Builds the support page and binds it to the shared support view-model singleton, so all
 * instances share one state object.
 */
using System.Windows;
using System.Windows.Controls;
using GardeRo.ViewModel;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for MainViewSupportPage.xaml
    /// </summary>
    public partial class MainViewSupportPage : UserControl
    {
        public MainViewSupportPage()
        {
            InitializeComponent();

            DataContext = MainViewSupportPageViewModel.Instance;
        }
    }
}
