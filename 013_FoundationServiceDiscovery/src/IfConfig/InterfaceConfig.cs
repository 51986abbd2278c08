/*
 * Describes how the tunnel interface is set up, sent as a text "method" and exposed as
 * TunTapSetupMethod, with DHCP as the default.
 */
#region

using System;
using System.Runtime.Serialization;

#endregion

namespace Foundation.ServiceDiscovery.IfConfig
{
    [DataContract(Name = "if_config", Namespace = "urn:sd")]
    public class InterfaceConfig
    {
        /// <summary>
        /// Builds a new instance on each access.
        /// </summary>
        public static InterfaceConfig Default => new InterfaceConfig
        {
            SetupMethod = TunTapSetupMethod.DHCP,
        };

        [DataMember(Name = "method", IsRequired = false)]
        internal string Method
        {
            get { return SetupMethod.ToString(); }
            set
            {
                TunTapSetupMethod val;
                // Parsing ignores case, so "static" gives Static, while "manual" or null fall back
                // to DHCP.
                SetupMethod = Enum.TryParse(value, ignoreCase: true, result: out val)
                    ? val
                    : TunTapSetupMethod.DHCP;
            }
        }

        [IgnoreDataMember]
        public TunTapSetupMethod SetupMethod { get; private set; } = TunTapSetupMethod.DHCP;
    }

    public enum TunTapSetupMethod
    {
        Unknown = 0,
        DHCP = 1,
        Static = 2
    }
}
