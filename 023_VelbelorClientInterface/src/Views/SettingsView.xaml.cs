using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The settings screen: the privacy and security switches, excluded domains and the protocol.
    /// </summary>
    public sealed partial class SettingsView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.PrivacySecurityViewModel ViewModel
        {
            get
            {
                return (ViewModels.PrivacySecurityViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public SettingsView()
        {
            InitializeComponent();
        }
    }
}
