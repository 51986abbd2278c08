namespace Configuration
{
    /// <summary>
    /// Keys of the RAS phonebook settings in GlobalConfig.json.
    /// </summary>
    internal static class VpnPaths
    {
        /// <summary>The folder of the RAS phonebook; its value ends with a path separator.</summary>
        public const string CfgCertificatesPath = "CertificatesPath";

        /// <summary>The phonebook file name inside that folder.</summary>
        public const string CfgPathVpnCertPub = "PathVpnCertPub";

        /// <summary>The name of the service's RAS entry.</summary>
        public const string CfgVpnServiceName = "VpnServiceName";
    }
}
