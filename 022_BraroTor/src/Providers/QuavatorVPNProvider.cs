/*
 * Fixed branding, support link and account strings for the client, exposed as virtual properties
 * so a subclass can rebrand by overriding only some of them. The constructor passes the provider
 * name to the localization layer for use in app-name text.
 */
using BraroTor.Client.Common.API;
using BraroTor.Client.Common;

using CD = ComLib.VPNConnectionDisconnectReason;
using BraroTor.Client.Controls.WPF;
using System.Windows.Controls;
using BraroTor.Localization;

namespace BraroTor.Providers
{
    public class QuavatorVPNProvider : IVPNProvider
    {
        public QuavatorVPNProvider()
        {
            // ProviderName is virtual, so a subclass override is already in effect when this runs,
            // and localized text gets the subclass name.
            XamlLocalization.Dynamic.AppNameToReplace = this.ProviderName;
        }
        public virtual string ProviderName
        {
            get { return "Quavator"; }
        }

        public virtual string AppTitle
        {
            get { return "Quavator VPN Client Demo"; }
        }

        public virtual string AppName
        {
            get { return "Quavator VPN Client"; }
        }

       
        public virtual string SupportUrl
        {
            get { return "http://www.vpnsupport.example"; }
        }
       
       
        public virtual string HardcodedUsername
        {
            get { return "testaccount"; }
        }

        public virtual string HardcodedPassword
        {
            get { return "YOUR_PASSWORD"; }
        }
        
           
    }
}
