/*
 * Code-behind for a user control whose data context is an injected BadRatingViewModel.
 */
using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class BadRatingView : UserControl
    {
        /// <summary>
        /// The getter casts DataContext back, so it returns whatever model Unity assigned through
        /// the setter.
        /// </summary>
        [Dependency]
        internal ViewModels.BadRatingViewModel ViewModel
        {
            get
            {
                return (ViewModels.BadRatingViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public BadRatingView()
        {
            InitializeComponent();
        }
    }
}
