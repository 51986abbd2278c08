/*
 * Supplies the fixed names for the BelranixVPN brand, and its constructor pushes ProviderName into
 * the shared localization object so localized texts can substitute it; the support URL and the
 * hardcoded credentials are empty strings.
 */
using BraroTor.Client.Common.API;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    public class BelranixVPNProvider : IVPNProvider
    {
        public BelranixVPNProvider()
        {
            XamlLocalization.Dynamic.AppNameToReplace = this.ProviderName;
        }

        public string ProviderName
        {
            get { return "BelranixVPN"; }
        }

        public string AppTitle
        {
            get { return "BelranixVPN Client Demo"; }
        }

        public string AppName
        {
            get { return "BelranixVPN Client"; }
        }

        public string SupportUrl
        {
            get { return "";}
        }

        public string HardcodedUsername { get { return ""; } }
        public string HardcodedPassword { get { return ""; } }
    }
}
