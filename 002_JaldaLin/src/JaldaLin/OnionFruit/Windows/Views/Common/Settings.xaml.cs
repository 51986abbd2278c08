using System.Collections.Generic;
using JaldaLin.OnionFruit.Windows.Components.Interface;
using JaldaLin.OnionFruit.Windows.Localisation;
using JaldaLin.OnionFruit.Windows.Views.Pages;

namespace JaldaLin.OnionFruit.Windows.Views.Common
{
    /// <summary>
    /// The settings window: a list of tabs, each page shown in one frame
    /// </summary>
    public partial class Settings : OnionFruitWindow
    {
        public Settings()
        {
            InitializeComponent();

            TabList.ItemsSource = new List<TabModel>
            {
                new TabModel { Title = Locale.TorConfig, Window = () => new TorConfigPage() },
                new TabModel { Title = Locale.DNS, Window = () => new DnsConfigPage() },
                new TabModel { Title = Locale.Features, Window = () => new FeatureConfigPage(TabFrame) }
            };
            TabList.SelectedIndex = 0;
        }
    }
}
