using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Web.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Bia.Countries.Iso3166;
using Bia.Countries.Iso3166.Extensions;
using JaldaLin.Common.Data.Extensions;
using JaldaLin.OnionFruit.Windows.Components;
using JaldaLin.OnionFruit.Windows.Components.Events;
using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;
using JaldaLin.OnionFruit.Windows.Components.Interface;
using JaldaLin.OnionFruit.Windows.Components.Network.Enums;
using JaldaLin.OnionFruit.Windows.Components.Storage;
using JaldaLin.OnionFruit.Windows.Components.Storage.Settings;
using JaldaLin.OnionFruit.Windows.Tor;
using GarraBex_Updater;
using BelteVex;
using PostSharp.Patterns.Model;
using Serilog;
using Settings = JaldaLin.OnionFruit.Windows.Views.Common.Settings;
using ToggleSwitch = JaldaLin.OnionFruit.Windows.Views.Common.ToggleSwitch;

namespace JaldaLin.OnionFruit.Windows.Views.Windows
{
    /// <summary>
    /// The main window for the onion fruit application
    /// </summary>
    [NotifyPropertyChanged]
    public partial class Main : OnionFruitWindow, IUpdaterUI
    {
        #region Binding Properties

        /// <summary>
        /// Stores all enum values for a country into the country selector
        /// </summary>
        public IEnumerable<KeyValuePair<string, CountryCode>> Countries { get; set; }

        /// <summary>
        /// Gets or sets the colour of the status
        /// </summary>
        public SolidColorBrush StatusColour { get; set; }

        /// <summary>
        /// Gets or sets the status text
        /// </summary>
        public string StatusText { get; set; }

        /// <summary>
        /// Gets or sets whether connections can be toggled
        /// </summary>
        public bool AllowConnectionStateChanges { get; set; } = true;

        /// <summary>
        /// Determines whether country changes / configuration changes are allowed
        /// </summary>
        [SafeForDependencyAnalysis]
        public bool AllowCountryChanges => !TorFacade.IsConnected && AllowConnectionStateChanges;

        /// <summary>
        /// Gets or sets whether settings should be allowed to change
        /// </summary>
        public bool AllowAppChanges { get; set; } = true;

        /// <summary>
        /// The settings window
        /// </summary>
        public Settings SettingsWindow { get; set; }

        /// <summary>
        /// Determines whether the tor connection state has been toggled since the app launched
        /// </summary>
        public bool TorConnectionToggled { get; set; }

        #endregion

        /// <inheritdoc />
        protected override bool RegisterInGlobalList => true;

        /// <summary>
        /// Creates a new Main UI
        /// </summary>
        public Main()
        {
            // Named XAML elements such as CountrySelector only exist after this call, so it must
            // come before the bindings below.
            InitializeComponent();
            
            // Registers this window as the updater's UI so update progress and prompts are shown
            // here.
            Updater.Panel = this;
            // Handlers attached here are detached in OnClosing, so each subscription must keep a
            // matching removal there.
            Core.NetworkConnection.AvailabilityChanged += EventHandlers.NetworkConnectionStatusChanged;
            TorFacade.ConnectionChange += EventHandlers.TorStateChange;

            // Materialised once so the country list bound in XAML is not re-enumerated on every
            // refresh.
            Countries = Bootstrapper.Instance.Countries.ToList();

            // Bind connection properties
            bind(() => TorFacade.IsConnected).To(() => AllowConnectionStateChanges);
            // AllowConnectionStateChanges is refreshed whenever Tor connection state or network
            // availability changes.
            bind(() => Core.NetworkConnection.IsAvailable).To(() => AllowConnectionStateChanges);
            bind(() => TorFacade.IsConnected).To(() => AllowCountryChanges);
            bind(() => Core.NetworkConnection.IsAvailable).To(() => AllowCountryChanges);
            // Backwards binding pushes AllowCountryChanges into the selector, so countries cannot
            // be changed while connected or while toggling is blocked.
            bind(() => AllowCountryChanges, BindingDirection.Backwards).To(() => CountrySelector.IsEnabled);

            // Runs after the bindings so the extra setup sees their initial values.
            InitializeComponentEx();
        }

        #region Event Handlers

        /// <inheritdoc />
        protected override void OnClosing(CancelEventArgs e)
        {
            // Detaching before close stops the static facades from keeping this window alive or
            // calling into it after it closes.
            TorFacade.ConnectionChange -= EventHandlers.TorStateChange;
            Core.NetworkConnection.AvailabilityChanged -= EventHandlers.NetworkConnectionStatusChanged;

            base.OnClosing(e);
        }

        /// <inheritdoc />
        protected override void OnClosed(EventArgs e)
        {
            // Only prompts when the connection was toggled during this run; otherwise the window
            // closes without a dialog.
            if (TorConnectionToggled)
            {
                // Prompts the user with the restart dialog if the app was closed
                // by the user or windows after the connection state had changed
                Main_Shutdown restart = new Main_Shutdown();
                // ShowDialog blocks, so the parent window is closed only after the user dismisses
                // the restart prompt.
                restart.ShowDialog();
                ParentWindow?.Close();
            }

            base.OnClosed(e);
        }

        #endregion
    }
}
