using System;

namespace Foundation.Firewall.Rules
{
    /// <summary>
    /// What a rule does with the traffic it matches. The values are the driver's flag bits, so a
    /// consumer hands them on unchanged; None permits.
    /// </summary>
    [Flags]
    public enum FilteringFlags : uint
    {
        None = 0,

        /// <summary>
        /// Blocks the traffic.
        /// </summary>
        Drop = 1,

        /// <summary>
        /// Passes the traffic through the filtering callbacks.
        /// </summary>
        Callout = 2,

        /// <summary>
        /// On binding rules: outbound binds are moved to the rule's new local address (the same bit
        /// as Callout on filtering rules).
        /// </summary>
        Outbound = 2,
    }
}
