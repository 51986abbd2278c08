/*
 * Holds the client's user settings as one object that Newtonsoft.Json writes and reads under fixed
 * key names, and that UI bindings can watch. The constructor sets defaults, so keys absent from
 * stored JSON keep those values after deserializing. Only AutosStart, ConnectAfterStart, VpnType,
 * Username and SelectedServer raise PropertyChanged, each only when its value changes; the rest
 * are plain auto-properties that raise nothing. Clone returns a shallow copy.
 */
using System.Collections.Generic;
using ComLib;
using BraroTor.Common;
using BraroTor.Client.Common.API;
using Newtonsoft.Json;

namespace BraroTor.Client.Common
{
    //serialized with json
    public class SettingsData : NotifyPropertyChangedBase
    {
        /// <summary>
        /// The constructor reads these statics each time it runs, so changing them affects only
        /// instances built afterwards; while they stay null, Dns and Dns2 start as null.
        /// </summary>
        public static string DNS_DEFAULT = null;
        public static string DNS2_DEFAULT = null;
		
        /// <summary>
        /// Username, AdditionalJson, UserActionCounter and PrivateData are not set here, so they
        /// start as null or 0.
        /// </summary>
        public SettingsData()
        {
			SaveDataWhenChanges = false;
			Token = "";
			UUID = "";
            RememberLocation = true;
            AutosStart = true;
            // _connectAfterStart is already false at this point, so the setter returns before
            // raising an event.
            ConnectAfterStart = false;
            BindVpn = true;
            LimitConnectionToVpn = false;
            AvoidDnsLeaks = false;
            VpnType = VPNProtocol.IKEV2;
            Dns = DNS_DEFAULT;
            Dns2 = DNS2_DEFAULT;
            StartMinimized = false;
            StaticServer = string.Empty;
            IsTrayTextRunningBackgroundShown = false;
            ReconnectIfConnectionDrops = true;
            ShowWelcomeScreenStartup = true;
            LanguageCodeTwoLetter = null;
            SelectedServer = null;
            MTU = 1400;
            UseCustomMTU = false;
            UseFallback = true;
            IAP = false;
            NotificationsShown = new Dictionary<string, string>();
            KillSwitch = false;
        }

        //serialized with json
        [JsonProperty("Token")]
        public string Token { get; set; }

        [JsonProperty("RememberLocation")]
        public bool RememberLocation { get; set; }

        //serialized with json
        private bool _autoStart;

        /// <summary>
        /// The JSON key and the event name both use the spelling "AutosStart", so renaming either
        /// one breaks stored settings or bindings.
        /// </summary>
        [JsonProperty("AutosStart")]
        public bool AutosStart
        {
            get { return _autoStart; }
            set
            {
                // Equal values return early, so assigning the same value again raises no
                // PropertyChanged and bindings are not refreshed.
                if (_autoStart == value) return;
                _autoStart = value;
                OnPropertyChanged("AutosStart");
            }
        }

        //serialized with json
        private bool _connectAfterStart;

        [JsonProperty("ConnectAfterStart")]
        public bool ConnectAfterStart
        {
            get { return _connectAfterStart; }
            set
            {
                if (_connectAfterStart == value) return;
                _connectAfterStart = value;
                OnPropertyChanged("ConnectAfterStart");
            }
        }

        [JsonProperty("BindVpn")]
        public bool BindVpn { get; set; }

        [JsonProperty("LimitConnectionToVpn")]
        public bool LimitConnectionToVpn { get; set; }

        [JsonProperty("AvoidDnsLeaks")]
        public bool AvoidDnsLeaks { get; set; }

        //serialized with json
        private VPNProtocol _vpnType;

        [JsonProperty("VpnType")]
        public VPNProtocol VpnType
        {
            get { return _vpnType; }
            set
            {
                if (_vpnType == value) return;
                _vpnType = value;
                OnPropertyChanged("VpnType");
            }
        }

        //serialized with json
        private string _username;

        [JsonProperty("Username")]
        public string Username
        {
            get { return _username; }
            set
            {
                // Strings compare by value, so an equal string held in another instance raises no
                // event.
                if (_username == value) return;
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        /// <summary>
        /// Stored under "DnsPref", and Dns2 under "DnsAlt", so stored JSON uses those keys rather
        /// than the property names.
        /// </summary>
        [JsonProperty("DnsPref")]
        public string Dns { get; set; }

        [JsonProperty("DnsAlt")]
        public string Dns2 { get; set; }

        [JsonProperty("StartMinimized")]
        public bool StartMinimized { get; set; }

        [JsonProperty("AdditionalJson")]
        public string AdditionalJson { get; set; }

        [JsonProperty("StaticServer")]
        public string StaticServer { get; set; }

        [JsonProperty("UserActionCounter")]
        public int UserActionCounter { get; set; }

        [JsonProperty("UUID")]
        public string UUID { get; set; }

        [JsonProperty("IsTrayTextRunningBackgroundShown")]
        public bool IsTrayTextRunningBackgroundShown { get; set; }

        [JsonProperty("LanguageCodeTwoLetter")]
        public string LanguageCodeTwoLetter { get; set; }

        [JsonProperty("ReconnectIfConnectionDrops")]
        public bool ReconnectIfConnectionDrops { get; set; }

        [JsonProperty("ShowWelcomeScreenStartup")]
        public bool ShowWelcomeScreenStartup { get; set; }

        //serialized with json
        private VPNServerInfo _selectedServer;

        [JsonProperty("SelectedServer")]
        public VPNServerInfo SelectedServer
        {
            get { return _selectedServer; }
            set
            {
                // The comparison is by reference, not by content, so assigning a different
                // VPNServerInfo instance with identical data still raises SelectedServer.
                if (ReferenceEquals(_selectedServer, value)) return;
                _selectedServer = value;
                OnPropertyChanged("SelectedServer");
            }
        }

        [JsonProperty("MTU")]
        public int MTU { get; set; }

        [JsonProperty("UseCustomMTU")]
        public bool UseCustomMTU { get; set; }

        [JsonProperty("UseFallback")]
        public bool UseFallback { get; set; }

        [JsonProperty("KillSwitch")]
        public bool KillSwitch { get; set; }

        [JsonProperty("IAP")]
        public bool IAP { get; set; }

        [JsonProperty("PrivateData")]
        public string PrivateData { get; set; }

        [JsonProperty("SaveDataWhenChanges")]
        public bool SaveDataWhenChanges { get; set; }

        [JsonProperty("NotificationsShown")]
        public Dictionary<string, string> NotificationsShown { get; set; }

        /// <summary>
        /// This is a shallow copy. The clone shares the NotificationsShown dictionary and the
        /// SelectedServer object with the original, so changing the dictionary through either
        /// object shows in both. It also gets the PropertyChanged subscribers present at clone
        /// time.
        /// </summary>
        public SettingsData Clone()
        {
            var clone = (SettingsData) MemberwiseClone();
            return clone;
        }
    }
}
