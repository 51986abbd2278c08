namespace Vpn.Client.Common.Enums
{
    /// <summary>
    /// Names of the shell's regions that screens are navigated into.
    /// </summary>
    public static class ViewPath
    {
        /// <summary>
        /// The shell's main content region.
        /// </summary>
        public const string BasePath = "MainRegion";
    }
}
