using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The trial opt-in screen.
    /// </summary>
    public sealed partial class OptInView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.SecondWelcomeViewModel ViewModel
        {
            get
            {
                return (ViewModels.SecondWelcomeViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public OptInView()
        {
            InitializeComponent();
        }
    }
}
