using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The virtual location list.
    /// </summary>
    public sealed partial class SelectVirtualLocationView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.VpnLocationViewModel ViewModel
        {
            get
            {
                return (ViewModels.VpnLocationViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public SelectVirtualLocationView()
        {
            InitializeComponent();
        }
    }
}
