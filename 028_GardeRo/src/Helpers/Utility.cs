using System.Diagnostics;
using BraroTor.Client.Common;

namespace GardeRo.Helpers
{
    public static class Utility
    {
        /// <summary>
        /// Opens the page in the user's web browser; arguments are appended to the address as they
        /// are.
        /// </summary>
        public static void OpenUrlWebbrowser(string url, string arguments)
        {
            Process.Start(new ProcessStartInfo(url + arguments) { UseShellExecute = true });
        }

        /// <summary>
        /// Forgets the user's session and login (for a user who does not want them remembered).
        /// </summary>
        public static void ClearUserSettings()
        {
            GlobalInfo.Settings.Token = null;
            GlobalInfo.Settings.Username = null;
            GlobalInfo.Settings.PrivateData = null;
            Settings.SaveSettings();
        }
    }
}
