/*
 * Code-behind for a user control that takes an injected AboutViewModel as its data context.
 */
using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public sealed partial class AboutView : UserControl
    {
        /// <summary>
        /// Unity sets this property when the control is resolved through the container, so the
        /// model becomes the XAML bindings' source.
        /// </summary>
        [Dependency]
        internal ViewModels.AboutViewModel ViewModel
        {
            get
            {
                return (ViewModels.AboutViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public AboutView()
        {
            InitializeComponent();
        }
    }
}
