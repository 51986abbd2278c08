using RasVpnEntries;

namespace OptionModel
{
    /// <summary>
    /// The authentication options of a RAS phonebook entry; all off by default.
    /// </summary>
    internal class DialOptions
    {
        public bool RequireChap { get; private set; }

        public bool RequireMSEncryptedPassword { get; private set; }

        public bool RequireMSChap { get; private set; }

        public bool RequireMSChap2 { get; private set; }

        public AuthenticationType AuthenticationType { get; private set; }

        /// <summary>The pre-shared key, when AuthenticationType uses one.</summary>
        public string Password { get; private set; }

        /// <summary>Whether CHAP is required.</summary>
        public void SetRequireChap(bool requireChap)
        {
            RequireChap = requireChap;
        }

        /// <summary>Whether MS-CHAP v2 is required.</summary>
        public void SetRequireMSChap2(bool requireMSChap2)
        {
            RequireMSChap2 = requireMSChap2;
        }
    }
}
