/*
 * Resolves folders under a "Resources" directory beside the executing assembly. The base path is
 * computed once, on first use, and every other method joins a TAP-Windows subfolder onto it. The
 * x64 segment is added only on a 64-bit OS.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace AppDataPaths
{
    /// <summary>
    /// Paths of the bundled TAP adapter files
    /// </summary>
    internal abstract class PathHelper
    {
        private static readonly Lazy<string> BasePath = new Lazy<string>(
            () => Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), @"Resources"));

        /// <summary>
        /// On a 64-bit OS this yields "TAP-Windows\x64\", otherwise "TAP-Windows\".
        /// </summary>
        private static string TapInstallDir =>
            string.Concat(@"TAP-Windows", Environment.Is64BitOperatingSystem ? @"\x64" : "", @"\");

        public static string GetBasePath()
        {
            return BasePath.Value;
        }

        public static string GetProgramFilesPath()
        {
            return Path.Combine(GetBasePath(), TapInstallDir);
        }

        public static string GetDataPath()
        {
            return Path.Combine(GetBasePath(), @"TAP-Windows");
        }

        public static IEnumerable<string> EnumeratePaths()
        {
            // On a 32-bit OS the last two entries name the same folder, differing only by a
            // trailing backslash.
            var tapInstalls = new[] {@"TAP-Windows\x86", @"TAP-Windows", TapInstallDir};
            foreach (var install in tapInstalls)
                yield return Path.Combine(GetBasePath(), install);
        }
    }
}
