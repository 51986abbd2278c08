using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The subscription plans screen.
    /// </summary>
    public sealed partial class SubscriptionView : UserControl
    {
        /// <summary>
        /// Where the way to the plans began, handed on as the "SourcePlacement" navigation
        /// parameter.
        /// </summary>
        public enum PremiumPlacement
        {
            General
        }

        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.SubscriptionPlansViewModel ViewModel
        {
            get
            {
                return (ViewModels.SubscriptionPlansViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public SubscriptionView()
        {
            InitializeComponent();
        }
    }
}
