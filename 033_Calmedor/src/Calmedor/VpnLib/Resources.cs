namespace Calmedor.VpnLib
{
    /// <summary>
    /// The log texts of the firewall's binding and DNS rules.
    /// </summary>
    internal static class Resources
    {
        /// <summary>Format: {0} is the address family the listed processes are bound to.</summary>
        internal static string ANY_isroaming_CFG => "Binding the listed processes to the {0} address";

        /// <summary>Format: {0} is the address family every other process is bound to.</summary>
        internal static string ANY_notroaming_CFG => "Binding every process but the listed ones to the {0} address";

        internal static string ANY_allowDns_CFG => "Allowing DNS to the adapter's servers";
    }
}
