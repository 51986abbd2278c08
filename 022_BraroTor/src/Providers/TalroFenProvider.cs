/*
 * Supplies fixed name, title and login strings through IVPNProvider, each property returning a
 * constant value.
 */
using BraroTor.Client.Common.API;
using BraroTor.Localization;

namespace BraroTor.Providers {
    public class TalroFenProvider : IVPNProvider {
        public TalroFenProvider() {
            // The localization replacement name is assigned here, so it holds ProviderName only
            // after an instance has been created.
            XamlLocalization.Dynamic.AppNameToReplace = ProviderName;
        }

        public string ProviderName { get { return "TalroFen"; } }
        public string AppTitle { get { return "TalroFen Client Demo"; } }
        public string AppName { get { return "TalroFen Client"; } }
        public string SupportUrl { get { return ""; } }
        public string HardcodedUsername { get { return "host"; } }
        public string HardcodedPassword { get { return "pass"; } }
    }
}
