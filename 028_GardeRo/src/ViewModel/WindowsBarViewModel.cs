using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The main window's own title bar: minimize, and close (which hides the window to the tray).
    /// </summary>
    public class WindowsBarViewModel : ViewModelBase
    {
        private ICommand _minimizeCommand;
        private ICommand _closeCommand;

        public ICommand MinimizeCommand
        {
            get { return _minimizeCommand ?? (_minimizeCommand = new DelegateCommand(() => Global.MainWindow.MinimizeToTaskbar())); }
        }

        public ICommand CloseCommand
        {
            get { return _closeCommand ?? (_closeCommand = new DelegateCommand(() => Global.MainWindow.HideWindow())); }
        }
    }
}
