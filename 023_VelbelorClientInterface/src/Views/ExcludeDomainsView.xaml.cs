/*
 * Code-behind for a user control whose data context is supplied by property injection of an
 * ExcludeDomainsViewModel.
 */
using System.Windows.Controls;
using Unity;

namespace Velbelor.Client.Interface.Views
{
    public partial class ExcludeDomainsView : UserControl
    {
        /// <summary>
        /// Assigning through this property replaces DataContext, which rebinds every binding in the
        /// control to the new model.
        /// </summary>
        [Dependency]
        internal ViewModels.ExcludeDomainsViewModel ViewModel
        {
            get
            {
                return (ViewModels.ExcludeDomainsViewModel)DataContext;
            }
            set
            {
                DataContext = value;
            }
        }

        public ExcludeDomainsView()
        {
            InitializeComponent();
        }
    }
}
