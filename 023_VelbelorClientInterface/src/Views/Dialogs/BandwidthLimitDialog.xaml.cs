using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views.Dialogs
{
    /// <summary>
    /// The daily data allowance notice (50, 80 and 100 percent, or restored).
    /// </summary>
    public sealed partial class BandwidthLimitDialog : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.PlusLimitWarnedViewModel ViewModel
        {
            get
            {
                return (ViewModels.PlusLimitWarnedViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public BandwidthLimitDialog()
        {
            InitializeComponent();
        }
    }
}
