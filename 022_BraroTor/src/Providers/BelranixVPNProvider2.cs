using BraroTor.Client.Common.API;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    /// <summary>
    /// Only the names are overridden here. All other provider behaviour comes from
    /// QuavatorVPNProvider.
    /// </summary>
    public class BelranixVPNProvider2 : QuavatorVPNProvider
    {

        public BelranixVPNProvider2()
        {
            // Sets the shared localization app name from this type's ProviderName.
            XamlLocalization.Dynamic.AppNameToReplace = this.ProviderName;
        }

        public override string ProviderName
        {
            get { return "BelranixVPN"; }
        }

        public override string AppTitle
        {
            get { return "BelranixVPN Client Demo"; }
        }

        public override string AppName
        {
            get { return "BelranixVPN Client"; }
        }
    }
}
