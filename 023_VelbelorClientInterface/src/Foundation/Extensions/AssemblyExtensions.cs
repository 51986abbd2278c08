using System;
using System.Reflection;

namespace Foundation.Extensions
{
    internal static class AssemblyExtensions
    {
        /// <summary>
        /// The assembly's version without its last part, e.g. 4.2.1 for 4.2.1.7.
        /// </summary>
        public static Version GetProductVersionShort(Assembly assembly)
        {
            Version version = assembly.GetName().Version;
            return new Version(version.Major, version.Minor, Math.Max(version.Build, 0));
        }

        /// <summary>
        /// The last part of the assembly's version, e.g. 7 for 4.2.1.7.
        /// </summary>
        public static int GetProductRelease(Assembly assembly)
        {
            return Math.Max(assembly.GetName().Version.Revision, 0);
        }
    }
}
