using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Bia.Countries.Iso3166;
using Bia.Countries.Iso3166.Extensions;
using JaldaLin.OnionFruit.Windows.Components;
using JaldaLin.OnionFruit.Windows.Components.Events;
using JaldaLin.OnionFruit.Windows.Components.Events.EventArgs;
using JaldaLin.OnionFruit.Windows.Components.Storage;
using JaldaLin.OnionFruit.Windows.Views.Common;
using PostSharp.Patterns.Model;
using Serilog;

namespace JaldaLin.OnionFruit.Windows.Views.Pages
{
    /// <summary>
    /// Interaction logic for TorConfigPage.xaml
    /// </summary>
    [NotifyPropertyChanged]
    public partial class TorConfigPage
    {
        /// <summary>
        /// Gets all the entry countries to allow the use to choose from
        /// </summary>
        public IEnumerable<KeyValuePair<string, CountryCode>> EntryCountries { get; set; }

        /// <summary>
        /// Gets all the countries the user can select from
        /// </summary>
        public IEnumerable<KeyValuePair<string, CountryCode>> ExitCountries { get; set; }

        /// <summary>
        /// Gets the Tor Location
        /// </summary>
        public string TorLocation { get; set; }

        /// <summary>
        /// Gets the time the Tor cached expires
        /// </summary>
        public string TorInfoExpiry { get; set; }
    }
}
