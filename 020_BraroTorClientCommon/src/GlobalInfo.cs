using System;
using System.IO;
using BraroTor.Client.Common.API;

namespace BraroTor.Client.Common
{
    /// <summary>
    /// What the whole client shares: its settings, the provider and login API the program chose
    /// at start, and the run's flags.
    /// </summary>
    public static class GlobalInfo
    {
        private static Version _version;

        public static SettingsData Settings { get; set; }

        public static IVPNProvider ProviderInstance { get; set; }

        public static LoginAPI APIInstance { get; set; }

        /// <summary>
        /// Set by the -debug switch; debug entries reach the log only then.
        /// </summary>
        public static bool IsDebugMode { get; set; }

        /// <summary>
        /// False until the program allows connecting (after its update check); autoconnect waits
        /// for it.
        /// </summary>
        public static bool AllowedToConnect { get; set; }

        /// <summary>
        /// The user's roaming app-data folder of the provider's app, ending with a separator
        /// (callers append file names to it).
        /// </summary>
        public static string AppDataFolder
        {
            get
            {
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProviderInstance.AppName) +
                       Path.DirectorySeparatorChar;
            }
        }

        public static Version Version
        {
            get { return _version ?? (_version = Tools.GetOwnAssemblyVersion()); }
        }
    }
}
