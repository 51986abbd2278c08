using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BraroTor.Client.Common;
using BraroTor.Client.Common.Services;
using ComLib;
using GardeRo.Helpers;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The settings tab. Each change is saved and handed to the service at once.
    /// </summary>
    public class MainViewSettingsPageViewModel : ViewModelBase
    {
        private static MainViewSettingsPageViewModel _instance;
        private List<EnumerationMember> _protocols;

        public static MainViewSettingsPageViewModel Instance
        {
            get { return _instance ?? (_instance = new MainViewSettingsPageViewModel()); }
        }

        /// <summary>
        /// Reads the settings and the protocols the service offers anew, after a login or a change
        /// of the account's package.
        /// </summary>
        public static void ReinitSettings()
        {
            Instance._protocols = null;
            Instance.OnPropertyChanged(null);
        }

        /// <summary>
        /// The protocols the service supports, for the protocol list (EnumerationMember items).
        /// </summary>
        public IList Protocols
        {
            get
            {
                return _protocols ?? (_protocols = ServiceInterface.Instance.Configuration.GetSupportedProtocols()
                           .Select(p => new EnumerationMember { Description = p.ToString(), Value = p }).ToList());
            }
        }

        public VPNProtocol VpnType
        {
            get { return GlobalInfo.Settings.VpnType; }
            set
            {
                GlobalInfo.Settings.VpnType = value;
                Apply("VpnType");
            }
        }

        public bool ConnectAfterStart
        {
            get { return GlobalInfo.Settings.ConnectAfterStart; }
            set
            {
                GlobalInfo.Settings.ConnectAfterStart = value;
                Apply("ConnectAfterStart");
            }
        }

        public bool KillSwitch
        {
            get { return GlobalInfo.Settings.KillSwitch; }
            set
            {
                GlobalInfo.Settings.KillSwitch = value;
                Apply("KillSwitch");
            }
        }

        public bool AvoidDnsLeaks
        {
            get { return GlobalInfo.Settings.AvoidDnsLeaks; }
            set
            {
                GlobalInfo.Settings.AvoidDnsLeaks = value;
                Apply("AvoidDnsLeaks");
            }
        }

        public bool ReconnectIfConnectionDrops
        {
            get { return GlobalInfo.Settings.ReconnectIfConnectionDrops; }
            set
            {
                GlobalInfo.Settings.ReconnectIfConnectionDrops = value;
                Apply("ReconnectIfConnectionDrops");
            }
        }

        private void Apply(string propertyName)
        {
            Settings.SaveSettings();
            Settings.ConfigureServiceSettingsOnly();
            OnPropertyChanged(propertyName);
        }
    }
}
