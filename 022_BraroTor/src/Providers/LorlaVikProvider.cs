using BraroTor.Localization;
using BraroTor.Client.Common.API;
using BraroTor.Client.Common;
using BraroTor.Client.Controls.WPF;
using BraroTor.Client.Common.Helpers;

using ComLib;
using System.Windows;
using BraroTor.Client.Common.Services;
using BraroTor.Helpers;


namespace BraroTor.Providers
{
    /// <summary>
    /// Concrete sample provider implementation.
    /// </summary>
    public class LorlaVikProvider : IVPNProvider
    {
        /// <summary>
        /// Every member is virtual so a derived provider can replace the names, support link and
        /// account values returned here.
        /// </summary>
        public LorlaVikProvider() { }
        /// <summary>
        /// Name of the provider.
        /// </summary>
        public virtual string ProviderName
        {
           get { return "Valvidex"; }
        }

        /// <summary>
        /// Title of the app.
        /// </summary>
        public virtual string AppTitle
        {
            // AppTitle and AppName return the same text here; they are separate members so a
            // derived provider can make them differ.
            get {  return "Valvidex VPN Client"; }
        }

        /// <summary>
        /// Name of the application.
        /// </summary>
        public virtual string AppName
        {
            get { return "Valvidex VPN Client"; }
        }

        /// <summary>
        /// Url to go to when clicked on the "Support" item.
        /// </summary>
        public virtual string SupportUrl
        {
           get { return "http://www.Valvidex.me"; }
        }

        public virtual string HardcodedUsername
        {
            get { return "testaccount"; }
        }

        public virtual string HardcodedPassword
        {
            get { return "passw0rd"; }
        }

    }
}
