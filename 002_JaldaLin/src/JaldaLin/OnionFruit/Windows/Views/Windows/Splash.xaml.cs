using System;
using JaldaLin.OnionFruit.Windows.Components.Interface;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Views.Windows
{
    /// <summary>
    /// Interaction logic for Splash.xaml
    /// </summary>
    [NotifyPropertyChanged]
    public partial class Splash : OnionFruitWindow
    {
        /// <summary>
        /// Gets or sets the current status indicator
        /// </summary>
        public string Status { get; set; }

        /// <summary>
        /// Gets the app version
        /// </summary>
        public string Version { get; }
    }
}
