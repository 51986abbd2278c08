using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    /// <summary>
    /// The new privacy policy notice.
    /// </summary>
    public sealed partial class SplashView : UserControl
    {
        /// <summary>
        /// Injected by Unity after construction and stored only as the DataContext, which bindings
        /// use.
        /// </summary>
        [Dependency]
        internal ViewModels.SplashViewModel ViewModel
        {
            get
            {
                return (ViewModels.SplashViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public SplashView()
        {
            InitializeComponent();
        }
    }
}
