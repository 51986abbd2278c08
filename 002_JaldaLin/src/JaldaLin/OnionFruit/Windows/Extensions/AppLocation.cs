using System;
using System.IO;

namespace JaldaLin.OnionFruit.Windows.Extensions
{
    public static class AppLocation
    {
        /// <summary>
        /// Expands a path relative to the app's folder in the user's local app data
        /// </summary>
        public static string ExpandLocalAppPath(string path)
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "JaldaLin", path);
        }
    }
}
