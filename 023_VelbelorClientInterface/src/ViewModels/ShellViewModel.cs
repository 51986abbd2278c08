/*
 * Acts as the main window's view model. Each of its three window commands publishes a matching
 * main-window event through the event aggregator, so other parts react to activation, loading and
 * closing without referencing the window. It also exposes a dialog-visibility flag through
 * IDialogVisibility.
 */
using Prism.Commands;
using Unity;
using System.Windows.Input;
using Vpn.Client.Dialogs.Service;
using Vpn.Client.Infrastructure;
using Vpn.Client.Interface.Views;
using Vpn.Client.Interface.Events.MainWindow;
using System.Windows;

namespace Velbelor.Client.Interface.ViewModels
{
    public sealed class ShellViewModel : ViewModelBase, IDialogVisibility
    {
        private bool _isDialogVisible;
        private ICommand _windowActivatedCommand;
        private ICommand _windowClosedCommand;
        private ICommand _windowLoadedCommand;

        /// <summary>
        /// Unity fills this by property injection after construction, so it is not yet set inside a
        /// constructor.
        /// </summary>
        [Dependency]
        public NotifyIconViewModel NotifyIconViewModel { get; set; }

        public ICommand WindowActivatedCommand
        {
            // The command is created on first read and cached, so the view always binds to the
            // same instance.
            get { return _windowActivatedCommand ?? (_windowActivatedCommand = new DelegateCommand(Activated)); }
        }

        public ICommand WindowClosedCommand
        {
            get { return _windowClosedCommand ?? (_windowClosedCommand = new DelegateCommand(Closed)); }
        }

        public ICommand WindowLoadedCommand
        {
            get { return _windowLoadedCommand ?? (_windowLoadedCommand = new DelegateCommand(Loaded)); }
        }

        public bool IsDialogVisible
        {
            get { return _isDialogVisible; }
            set { SetProperty(ref _isDialogVisible, value); }
        }

        private void Activated()
        {
            EventAggregator.GetEvent<MainWindowActivatedEvent>().Publish();
        }

        private void Loaded()
        {
            EventAggregator.GetEvent<MainWindowLoadedEvent>().Publish();
        }

        private void Closed()
        {
            EventAggregator.GetEvent<MainWindowClosedEvent>().Publish();
        }
    }
}
