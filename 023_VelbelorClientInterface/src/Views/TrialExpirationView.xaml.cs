using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The onboarding carousel that ends in the trial offer.
    /// </summary>
    public sealed partial class TrialExpirationView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal TrialExpirationViewModel ViewModel
        {
            get
            {
                return (TrialExpirationViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public TrialExpirationView()
        {
            InitializeComponent();
        }
    }
}
