/*
 * Keeps the client settings as JSON in the app data folder. Loading fills the shared
 * GlobalInfo.Settings object, and each save writes that whole object back. InitSettings must run
 * first: it loads the file or recreates it, picks a supported language, and then pushes the
 * settings to the VPN service through ServiceInterface. The other methods read or change the same
 * shared object. The auto-start helpers write a value under the current user's Run registry key.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using ComLib;
using BraroTor.Client.Common.Services;
using BraroTor.Localization;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace BraroTor.Client.Common
{
    public static partial class Settings
    {
        /// <summary>
        /// Windows starts each value under this current-user key at logon.
        /// </summary>
        private const string RUN_LOCATION = @"Software\Microsoft\Windows\CurrentVersion\Run";
        private static string _settingFile;
        /// <summary>
        /// Sets the location of the settings file
        /// </summary>
        static Settings()
        {
            // The parts are joined with no separator, so AppDataFolder must end with one for the
            // file to sit inside that folder.
            _settingFile = GlobalInfo.AppDataFolder + "vpn.settings";
        }
        /// <summary>
        /// True when InitSettings had to create default settings because the file was missing,
        /// failed to load or held null; otherwise it stays false.
        /// </summary>
        public static bool IsNewCreated
        {
            get;
            private set;
        }

        /// <summary>
        /// Raised after the counter has been saved, with typeof(Settings) as the sender because the
        /// class is static.
        /// </summary>
        public static event EventHandler UserActionCounterChanged;

        /// <summary>
        /// Reads the shared object, so InitSettings must already have run; null and empty both
        /// count as absent.
        /// </summary>
        public static bool HasToken()
        {
            return !String.IsNullOrEmpty(GlobalInfo.Settings.Token);
        }

        public static bool HasPrivateData()
        {
            return !String.IsNullOrEmpty(GlobalInfo.Settings.PrivateData);
        }

        public static void SaveSettings()
        {
            // Serialises the whole shared object; WriteAllText replaces the old file and throws if
            // the folder is missing, which is why each recovery path creates the directory first.
            string serData = JsonConvert.SerializeObject(GlobalInfo.Settings);

            File.WriteAllText(_settingFile, serData);
        }

        public static void LoadSettings()
        {
            // Throws if the file is unreadable; a file that holds JSON null leaves Settings null
            // instead of throwing.
            string serData = File.ReadAllText(_settingFile);
            GlobalInfo.Settings = JsonConvert.DeserializeObject<SettingsData>(serData);
        }



        /// <summary>
        /// Sets the setting file and also checks system language
        /// </summary>
        public static void InitSettings()
        {
            // A failure while reading or parsing falls to the catch, which replaces the file with
            // defaults, so a corrupt file does not stop startup.
            try
            {
                if (File.Exists(_settingFile))
                {
                    LoadSettings();
                    // Deserialising null content returns null without an exception, so this branch
                    // covers that case separately.
                    if (GlobalInfo.Settings == null)
                    {
                        GlobalLog.Instance.WriteToLog("No valid settings file found. Recreating...", LogLevel.Warning);
                        IsNewCreated = true;
                        GlobalInfo.Settings = new SettingsData();
                        Directory.CreateDirectory(GlobalInfo.AppDataFolder);
                        SaveSettings();
                    }
                }
                else
                {
                    IsNewCreated = true;
                    GlobalInfo.Settings = new SettingsData();
                    Directory.CreateDirectory(GlobalInfo.AppDataFolder);
                    SaveSettings();
                }
            }
            catch (Exception)
            {
                IsNewCreated = true;
                GlobalInfo.Settings = new SettingsData();
                Directory.CreateDirectory(GlobalInfo.AppDataFolder);
                SaveSettings();
            }

            //System language setting or init if not saved
            String lang = GlobalInfo.Settings.LanguageCodeTwoLetter ??
                CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;

            //if system language was not valid use default = en
            if (XamlLocalization.Languages.All(e => e.TwoLetterISOLanguageName != lang))
            {
                // Example: with no saved code and a UI culture code that is not in
                // XamlLocalization.Languages, the language becomes "en".
                lang = "en";
            }
            // Stored back into the shared object, so a later save keeps this choice; this method
            // does not save it itself.
            GlobalInfo.Settings.LanguageCodeTwoLetter = lang;
            ConfigureLanguage(GlobalInfo.Settings.LanguageCodeTwoLetter);
            // Runs last, once settings exist, so the service gets the loaded or default values.
            ConfigureService();
        }

        /// <summary>
        /// Sets the language for the components
        /// </summary>
        /// <param name="lang">Country code in two letter format</param>
        public static void ConfigureLanguage(String lang)
        {
            if (lang == null)
                throw new ArgumentNullException();
            XamlLocalization.Set(lang);
        }
        /// <summary>
        /// Configures the underlying VPN Service to the current settingsdata
        /// </summary>
        public static void ConfigureService()
        {
            var sd = GlobalInfo.Settings;
            var si = ServiceInterface.Instance;
            si.Configuration.AvoidDNSLeak(sd.AvoidDnsLeaks);
            si.Configuration.BindVPN(sd.BindVpn);
            si.Configuration.KillSwitch(sd.KillSwitch);
            si.Configuration.ReconnectIfConnectionDrops(sd.ReconnectIfConnectionDrops);
            // When UseCustomMTU is false, null is passed and the stored MTU is ignored.
            si.Configuration.VPNAdapaterMTU(sd.UseCustomMTU ? (int?)sd.MTU : null);
        }
        /// <summary>
        /// Matches ConfigureService but leaves out the MTU call, so the adapter MTU keeps its
        /// current value.
        /// </summary>
        public static void ConfigureServiceSettingsOnly()
        {
            var sd = GlobalInfo.Settings;
            var si = ServiceInterface.Instance;
            si.Configuration.AvoidDNSLeak(sd.AvoidDnsLeaks);
            si.Configuration.BindVPN(sd.BindVpn);
            si.Configuration.KillSwitch(sd.KillSwitch);
            si.Configuration.ReconnectIfConnectionDrops(sd.ReconnectIfConnectionDrops);
        }

        public static String GetAdditionalJsonDataURLFormatWithUUID()
        {
            // Example: extra data "a=1" with UUID "u" gives "?a=1&ironsrc=u"; no extra data and
            // UUID "u" gives "?ironsrc=u"; both empty gives "".
            var res = GetAdditionalJsonDataURLFormat();
            if (res.Length > 0)
                return String.Format("?{0}&ironsrc={1}",res, GlobalInfo.Settings.UUID);
            if(GlobalInfo.Settings.UUID.Length > 0)
                return String.Format("?ironsrc={0}", GlobalInfo.Settings.UUID);
            return "";
        }
        /// <summary>
        /// Increases the User action counter and saves settings.
        /// </summary>
        public static void IncreaseUserActionCounter()
        {
            GlobalInfo.Settings.UserActionCounter += 1;
            // Saved before the event is raised, so handlers see a count that is already on disk.
            SaveSettings();
            // The local copy keeps a handler that unsubscribes after the null check from causing a
            // null call.
            var ev = UserActionCounterChanged;
            if(ev != null)
            {
                ev(typeof(Settings), EventArgs.Empty);
            }
        }


        /// <summary>
        /// Set the application to auto start
        /// </summary>
        /// <param name="keyName">Windows Startup key name</param>
        /// <param name="assemblyLocation">Path of the main assembly</param>
        public static void SetAutoStart(string keyName, string assemblyLocation)
        {
            // CreateSubKey opens the key for writing and creates it if needed; SetValue replaces
            // any existing entry with the same name.
            var key = Registry.CurrentUser.CreateSubKey(RUN_LOCATION);
            if (key != null) key.SetValue(keyName, assemblyLocation);
        }

        /// <summary>
        /// Checks whether auto start is enabled for the given path
        /// </summary>
        /// <param name="keyName">Windows Startup key name</param>
        public static bool IsAutoStartEnabled(string keyName, string assemblyLocation)
        {
            const string runLocation = @"Software\Microsoft\Windows\CurrentVersion\Run";
            var key = Registry.CurrentUser.OpenSubKey(runLocation);
            // If the Run key is missing, auto start counts as off.
            if (key == null) return false;
            var value = (string)key.GetValue(keyName);
        	if (value == null) return false;
            // Exact, case-sensitive comparison, so a stored path that differs in case or quoting
            // reports false.
            return value == assemblyLocation;
        }

        /// <summary>
        /// Remove auto start
        /// </summary>
        /// <param name="keyName">Windows Startup key name</param>
        public static void UnSetAutoStart(string keyName)
        {
            var key = Registry.CurrentUser.CreateSubKey(RUN_LOCATION);
            try
            {
                // DeleteValue throws when the name is absent; the empty catch turns removing an
                // entry that is not set into a no-op.
                if (key != null) key.DeleteValue(keyName);
            }
            catch { }
        }
    }
}
