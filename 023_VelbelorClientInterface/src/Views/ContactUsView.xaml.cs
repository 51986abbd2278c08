/*
 * Code-behind for a user control that binds to an injected ContactUsViewModel through its data
 * context.
 */
using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public sealed partial class ContactUsView : UserControl
    {
        /// <summary>
        /// The view model is not held in a field; DataContext is the only storage, and XAML
        /// bindings read from it.
        /// </summary>
        [Dependency]
        internal Velbelor.Client.Interface.ViewModels.ContactUsViewModel ViewModel
        {
            get
            {
                return (ViewModels.ContactUsViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public ContactUsView()
        {
            InitializeComponent();
        }
    }
}
