/*
 * Code-behind for the alert with an action. Unity's property injection sets ViewModel, which is
 * stored as DataContext so the XAML bindings see ActionAlertViewModel. The getter casts
 * DataContext, so any other type there makes it throw.
 */
using System.Windows.Controls;
using Unity;
using Vpn.Client.Dialogs.ViewModels;

namespace Vpn.Client.Dialogs.Views
{
    public partial class ActionErrorAlert : UserControl
    {
        public ActionErrorAlert() => InitializeComponent();

        [Dependency]
        internal ActionAlertViewModel ViewModel
        {
            get => (ActionAlertViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
