/*
 * Declares the Tab dependency property of FrameController and the TabModel type it holds, which
 * pairs a title with a Page factory and its own Guid.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using JaldaLin.OnionFruit.Windows.Components.Interface;
using PostSharp.Patterns.Xaml;

namespace JaldaLin.OnionFruit.Windows.Views.Common
{
    /// <summary>
    /// Interaction logic for FrameController.xaml
    /// </summary>
    [DependencyObject]
    public partial class FrameController
    {
        /// <summary>
        /// Static, so this one dictionary is shared by every FrameController instance.
        /// </summary>
        private static readonly IDictionary<Guid, Page> Windows = new Dictionary<Guid, Page>();
        
        [DependencyProperty]
        public TabModel Tab { get; set; }
    }

    /// <summary>
    /// A simple model for a tab
    /// </summary>
    [SuppressMessage("ReSharper", "UnusedAutoPropertyAccessor.Global")]
    public class TabModel
    {
        public string Title { get; set; }
        /// <summary>
        /// A factory delegate rather than a Page, so no page is built until it is invoked.
        /// </summary>
        public Func<Page> Window { get; set; }
        /// <summary>
        /// Set once when the object is created, so two tabs with the same title still get different
        /// ids.
        /// </summary>
        public Guid Id { get; } = Guid.NewGuid();
    }
}
