/*
 * Binds the connection page to the shared view-model singleton and gives that singleton a
 * reference back to this page, so the view model holds whichever page was constructed last.
 */
using System.AddIn.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using GardeRo.UI.Pages;
using GardeRo.ViewModel;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for MainViewConnectionPage.xaml
    /// </summary>
    public partial class MainViewConnectionPage : UserControl
    {
        public MainViewConnectionPage()
        {
            InitializeComponent();

            DataContext = MainViewConnectionPageViewModel.Instance;
            MainViewConnectionPageViewModel.Instance.ConnectionPage = this;
        }

        private void ScrollBar_OnScroll(object sender, ScrollEventArgs e)
        {

        }

        private void CbxServerList_OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Handling the preview event keeps a closed box from acting on the wheel, while an
            // open list still scrolls.
            if(!cbxServerList.IsDropDownOpen)
                e.Handled = true;
        }
    }
}
