/*
 * Supported VPN protocols; each Description attribute holds the display name for its member.
 */
using System.ComponentModel;

namespace ComLib
{
    public enum VPNProtocol
    {
        [Description("IKEv2")]
        IKEV2,

        [Description("PPTP")]
        PPTP,

        [Description("L2TP/IPsec")]
        L2TP,

        [Description("SSTP")]
        SSTP
    }
}
