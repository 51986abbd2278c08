/*
 * Shows the parent page over the shared view-model singleton, so every instance of this page binds
 * to the same state object.
 */
using System.Windows;
using System.Windows.Controls;
using GardeRo.ViewModel;


namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for MainViewParentPage.xaml
    /// </summary>
    public partial class MainViewParentPage : UserControl
    {
        public MainViewParentPage()
        {
            InitializeComponent();

            DataContext = MainViewParentViewModel.Instance;
        }
    }
}
