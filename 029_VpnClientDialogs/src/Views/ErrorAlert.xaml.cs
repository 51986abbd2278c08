/*
 * Code-behind for the error alert. Unity's property injection sets ViewModel as DataContext for
 * the XAML bindings. The getter casts DataContext back to AlertViewModel, so any other type there
 * makes it throw.
 */
using System.Windows.Controls;
using Unity;
using Vpn.Client.Dialogs.ViewModels;

namespace Vpn.Client.Dialogs.Views
{
    public sealed partial class ErrorAlert : UserControl
    {
        public ErrorAlert() => InitializeComponent();

        [Dependency]
        internal AlertViewModel ViewModel
        {
            get => (AlertViewModel)DataContext;
            set => DataContext = value;
        }
    }
}
