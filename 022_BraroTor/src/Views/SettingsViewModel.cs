using System.Collections.Generic;
using System.Linq;
using BraroTor.Client.Common;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common.Helpers;
using BraroTor.Helpers;

namespace BraroTor.Views
{
    /// <summary>
    /// What the settings view shows and does: the login, the server and protocol to connect with,
    /// the options the service applies, and connect/disconnect.
    /// </summary>
    public class SettingsViewModel : NotifyPropertyChangedBase
    {
        public SettingsViewModel()
        {
            GlobalInfo.APIInstance.VPNServersUpdated += () => OnPropertyChanged("Servers");
            GeneralHelpers.LoginCallback = success =>
            {
                if (success) GlobalInfo.APIInstance.RefreshServerList();
            };
        }

        public SettingsData Settings
        {
            get { return GlobalInfo.Settings; }
        }

        public List<VPNServerInfo> Servers
        {
            get { return GlobalInfo.APIInstance.VPNServers.Values.ToList(); }
        }

        /// <summary>
        /// The provider's servers, and the phonebook the service dials from.
        /// </summary>
        public void Load()
        {
            GlobalInfo.APIInstance.RefreshServerList();
            RasHelper.Instance.InitializePhonebook();
        }

        /// <summary>
        /// Starts the login; false while one is running.
        /// </summary>
        public bool Login(string user, string password)
        {
            return GlobalInfo.APIInstance.Login(user, password);
        }

        /// <summary>
        /// Saves the settings and hands the service its options.
        /// </summary>
        public void Apply()
        {
            Client.Common.Settings.SaveSettings();
            Client.Common.Settings.ConfigureService();
        }

        /// <summary>
        /// Dials the selected server with the chosen protocol; the other protocols are the fallbacks.
        /// </summary>
        public bool Connect()
        {
            RasHelper.Instance.UpdateServer(Settings.SelectedServer.Host);
            return RasHelper.Instance.Connect(Settings.VpnType);
        }

        public void Disconnect()
        {
            RasHelper.Instance.Disconnect();
        }
    }
}
