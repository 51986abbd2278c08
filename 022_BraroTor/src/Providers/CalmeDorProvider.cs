/*
 * Supplies the fixed names for the Vantix brand and a support address, and its constructor hands
 * ProviderName to the shared localization object so localized texts can substitute the application
 * name; the hardcoded username and password are empty.
 */
using BraroTor.Client.Common.API;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    public class CalmeDorProvider : IVPNProvider
    {
        public CalmeDorProvider()
        {
            XamlLocalization.Dynamic.AppNameToReplace = this.ProviderName;
        }

        public string ProviderName
        {
            get { return "vantix"; }
        }

        public string AppTitle
        {
            get { return "Vantix VPN Client"; }
        }

        public string AppName
        {
            get { return "Vantix VPN"; }
        }

        public string SupportUrl
        {
            get { return "https://support.vantix.example/"; }
        }
        public string HardcodedUsername { get { return ""; } }
        public string HardcodedPassword { get { return ""; } }
    }
}
