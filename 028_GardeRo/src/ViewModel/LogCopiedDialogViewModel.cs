/*
 * Backs a modal window that only needs acknowledging: the window comes in through the constructor,
 * and the OK command sets its DialogResult to true and closes it.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    internal class LogCopiedDialogViewModel : ViewModelBase
    {
        private Window _dialogWindow;

        public LogCopiedDialogViewModel(Window dialogWindow)
        {
            this._dialogWindow = dialogWindow;
        }

        private ICommand _okCommand;

        public ICommand OkCommand
        {
            get
            {
                if (this._okCommand == null)
                {
                    this._okCommand = new DelegateCommand(() =>
                    {
                        // WPF only accepts DialogResult on a window opened with ShowDialog, so
                        // this throws if the window was shown any other way.
                        this._dialogWindow.DialogResult = true;
                        _dialogWindow.Close();
                    });
                }
                return this._okCommand;
            }
        }
    }
}
