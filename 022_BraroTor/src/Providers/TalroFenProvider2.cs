/*
 * Rebrands the base provider by overriding only its name, title and app name, and registers the
 * new name with the localization layer.
 */
using BraroTor.Client.Common.API;
using BraroTor.Client.Common;

using CD = ComLib.VPNConnectionDisconnectReason;
using BraroTor.Client.Controls.WPF;
using System.Windows.Controls;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    public class TalroFenProvider2 : QuavatorVPNProvider
    {
        public TalroFenProvider2()
        {
            // The base constructor has already set this value through the virtual override, so
            // this assigns the same name a second time.
            XamlLocalization.Dynamic.AppNameToReplace = this.ProviderName;
        }
               
        /// <summary>
        /// SupportUrl and the demo credentials are inherited unchanged from QuavatorVPNProvider.
        /// </summary>
        public override string ProviderName
        {
            get { return "TalroFen"; }
        }
       
        public override string AppTitle
        {
            get { return "TalroFen Client Demo"; }
        }
       
        public override string AppName
        {
            get { return "TalroFen Client"; }
        }
           
    }
}
