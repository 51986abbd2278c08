using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using JaldaLin.OnionFruit.Windows.Views.Common;
using PostSharp.Patterns.Model;

namespace JaldaLin.OnionFruit.Windows.Views.Pages
{
    /// <summary>
    /// Interaction logic for FeatureConfigPage.xaml
    /// </summary>
    [NotifyPropertyChanged]
    public partial class FeatureConfigPage
    {
        /// <summary>
        /// Gets or sets whether the app should start with Windows
        /// </summary>
        public bool AutostartEnabled { get; set; }

        /// <summary>
        /// Gets or sets whether startup options should be checked / set
        /// </summary>
        public bool AllowStartupChanges { get; set; }

        /// <inheritdoc />
        public FeatureConfigPage(FrameController frame)
        {
            // Builds the XAML tree; the frame argument is not stored by this constructor.
            InitializeComponent();
        }
    }
}
