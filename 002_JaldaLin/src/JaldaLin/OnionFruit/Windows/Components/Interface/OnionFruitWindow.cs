using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Bia.Countries.Iso3166;
using JaldaLin.OnionFruit.Windows.Components.Events;
using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;
using GarraBex_Updater;
using PostSharp.Patterns.Model;
using Serilog;

namespace JaldaLin.OnionFruit.Windows.Components.Interface
{
    /// <summary>
    /// The Base class that all Onion Fruit Windows should derive from
    /// </summary>
    public abstract partial class OnionFruitWindow : Telerik.Windows.Controls.RadWindow
    {
        /// <summary>
        /// Fixed per instance, so one window keeps the same key for its whole lifetime.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();

        /// <summary>
        /// Static list shared by every window, so entries stay referenced until removed and are not
        /// thread-bound by themselves.
        /// </summary>
        private static readonly List<OnionFruitWindow> AppWindows = new List<OnionFruitWindow>();
        /// <summary>
        /// Set only inside this class through the private setter; derived windows can read it but
        /// may find it null.
        /// </summary>
        private Window _parentWindow;

        /// <summary>
        /// When true, this window will be registered in the AppWindows list.
        /// This allows the application to close all windows, when necessary.
        /// </summary>
        protected virtual bool RegisterInGlobalList => false;

        /// <summary>
        /// Gets the parent window if any.
        /// This is the <see cref="Window" /> that viewcontrol finds in
        /// the Parent property
        /// </summary>
        protected Window ParentWindow { get => _parentWindow; private set => _parentWindow = value; }

        /// <summary>
        /// Gets an ID that identifies this window in the AppWindows list
        /// </summary>
        private Guid Id => _id;
    }
}
