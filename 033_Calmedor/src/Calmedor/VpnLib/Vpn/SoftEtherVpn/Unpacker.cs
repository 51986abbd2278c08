namespace Calmedor.VpnLib.Vpn.SoftEtherVpn
{
    using System;
    using System.IO;
    using Calmedor.Common;

    internal static class Unpacker
    {
        /// <summary>
        /// Extracts every file of a cabinet into a folder with Windows' expand.exe; true when it
        /// succeeded.
        /// </summary>
        public static bool Unpack(string cabFile, string folder)
        {
            ProcessStartOutput output = ProcessHelper.Start(
                Path.Combine(Environment.SystemDirectory, "expand.exe"),
                string.Format("\"{0}\" -F:* \"{1}\"", cabFile, folder));
            return output.Exception == null && output.ExitCode == 0;
        }
    }
}
