using System.Windows;
using System.Windows.Media;
using JaldaLin.OnionFruit.Windows.Localisation;
using JaldaLin.OnionFruit.Windows.Tor;
using Settings = JaldaLin.OnionFruit.Windows.Views.Common.Settings;

namespace JaldaLin.OnionFruit.Windows.Views.Windows
{
    public partial class Main
    {
        /// <summary>
        /// Shows the status of the current Tor connection
        /// </summary>
        private void InitializeComponentEx()
        {
            StatusText = TorFacade.IsConnected ? Locale.Connected : Locale.Disconnected;
            StatusColour = TorFacade.IsConnected ? Brushes.Green : Brushes.Red;
        }

        /// <summary>
        /// Opens the settings window, or brings the open one to the front
        /// </summary>
        private void OpenSettings(object sender, RoutedEventArgs e)
        {
            if (SettingsWindow == null)
            {
                SettingsWindow = new Settings { Owner = this };
                SettingsWindow.Closed += (s, args) => SettingsWindow = null;
            }

            SettingsWindow.Show();
            SettingsWindow.Activate();
        }
    }
}
