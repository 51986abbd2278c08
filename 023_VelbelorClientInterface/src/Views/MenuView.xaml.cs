using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The menu screen: plan, linked devices and the way to settings, about, contact and upgrade.
    /// </summary>
    public sealed partial class MenuView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.MenuViewModel ViewModel
        {
            get
            {
                return (ViewModels.MenuViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public MenuView()
        {
            InitializeComponent();
        }
    }
}
