using System;
using Foundation.Annotations;
using JetBrains.Annotations;

namespace Vpn.Client.Services.Browser
{
    /// <summary>
    /// Opens web content outside the application.
    /// </summary>
    public interface IBrowserService
    {
        /// <summary>
        /// Opens the default web browser application and navigates to the specified URL.
        /// </summary>
        /// <param name="url">The URL to open.</param>
        void OpenUrl([NotNull]Uri url);
    }
}
