/*
 * Opens a URL through the operating system's shell handler and shows a localized error dialog when
 * no handler can be started.
 */
using Foundation.Annotations;
using JetBrains.Annotations;
using NLog;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Services.Properties;

namespace Vpn.Client.Services.Browser
{
    internal sealed class BrowserService : IBrowserService
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();

        public BrowserService([NotNull] IDialogService dialogService)
        {
            DialogService = Check.NotNull(dialogService, nameof(dialogService));
        }

        private IDialogService DialogService { get; }

        /// <summary>
        /// Opens the URL.
        /// </summary>
        /// <param name="url">The URL.</param>
        public void OpenUrl(Uri url)
        {
            Check.NotNull(url, nameof(url));

            Logger.Trace(CultureInfo.InvariantCulture, "Open url: '{0}'", url);

            try
            {
                // Passing the URL text to Process.Start lets the shell choose the registered
                // program. A Win32Exception means none could be launched.
                Process.Start(url.ToString());
            }
            catch (Win32Exception ex)
            {
                // Only Win32Exception is caught here; any other exception from Process.Start
                // reaches the caller.
                Logger.Error(ex, CultureInfo.InvariantCulture, "Could not open url: {0}", url);

                // The localized resource text is a format string, and the URL fills its first
                // placeholder.
                string message = string.Format(CultureInfo.InvariantCulture, Resources.BrowserService_FailedToOpen, url);
                DialogService.ShowError(message);
            }
        }
    }
}
