using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The VPN protocol choice.
    /// </summary>
    public sealed partial class ProtocolsView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal Settings.ProtocolViewModel ViewModel
        {
            get
            {
                return (Settings.ProtocolViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public ProtocolsView()
        {
            InitializeComponent();
        }
    }
}
