using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using JaldaLin.OnionFruit.Windows.Components.Network.Enums;
using JaldaLin.OnionFruit.Windows.Components.Storage;
using JaldaLin.OnionFruit.Windows.Components.Storage.Settings.Extensions;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Views.Pages
{
    /// <summary>
    /// Interaction logic for DnsConfigPage.xaml
    /// </summary>
    [NotifyPropertyChanged]
    public partial class DnsConfigPage
    {
        /// <summary>
        /// Gets all possible options
        /// </summary>
        [SafeForDependencyAnalysis]
        public IEnumerable<DnsPriority> Priorities { get; } = ((DnsPriority[])System.Enum.GetValues(typeof(DnsPriority))).Where(v => v != DnsPriority.None);

        /// <summary>
        /// Gets or sets IPv4 resolvers
        /// </summary>
        [SafeForDependencyAnalysis]
        public string FallbackResolvers { get; set; }

        /// <summary>
        /// Gets or sets IPv6 resolvers
        /// </summary>
        [SafeForDependencyAnalysis]
        public string FallbackResolversV6 { get; set; }
    }
}
