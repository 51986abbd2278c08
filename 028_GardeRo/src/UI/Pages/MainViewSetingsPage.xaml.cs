/*
 * Builds the settings page and binds it to the shared settings view-model singleton, so the
 * settings shown on any instance come from one object.
 */
using System.AddIn.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using GardeRo.ViewModel;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for MainViewSettingsPage.xaml
    /// </summary>
    public partial class MainViewSetingsPage : UserControl
    {
        public MainViewSetingsPage()
        {
            InitializeComponent();

            DataContext = MainViewSettingsPageViewModel.Instance;
        }
    }
}
