using System.Diagnostics;
using System.IO;
using System.Reflection;
using IWshRuntimeLibrary;

namespace BraroTor.Client.Common
{
    /// <summary>
    /// All members are static.
    /// </summary>
    public class Tools
    {
        /// <summary>
        /// Creates a shortcut in a folder
        /// </summary>
        /// <param name="targetFileLocation"></param>
        /// <param name="shortcutPath"></param>
        public static void CreateShortcut(string shortcutName, string shortcutPath, string targetFileLocation)
        {
            // Saving over an existing .lnk with the same name replaces it.
            string shortcutLocation = Path.Combine(shortcutPath, shortcutName + ".lnk");
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutLocation);

            // Every shortcut made here gets this fixed description, whatever its target.
            shortcut.Description = "gVPN Logfile";
            shortcut.TargetPath = targetFileLocation;
            shortcut.Save();
        }

        /// <summary>
        /// Gets a version of the own assembly, as System.Version type.
        /// </summary>
        /// <returns>The assemblys version as System.Version type</returns>
        public static System.Version GetOwnAssemblyVersion()
        {
            var assemblyLocation = Assembly.GetExecutingAssembly().Location;
            var fileInfo = FileVersionInfo.GetVersionInfo(assemblyLocation);
            // Throws if FileVersion is null or not in dotted numeric form.
            return new System.Version(fileInfo.FileVersion);
        }
    }
}
