/*
 * View model for a modal exit dialog: each of its two commands sets the window's DialogResult and
 * then closes it, so the caller of ShowDialog gets true for abort and false for close.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    class ExitDialogViewModel : ViewModelBase
    {
        private Window _dialogWindow;

        public ExitDialogViewModel(Window dialogWindow)
        {
            _dialogWindow = dialogWindow;
        }

        // AbortCommand
        ICommand _abortCommand;
        /// <summary>
        /// DialogResult true becomes the return value of ShowDialog; WPF only allows setting
        /// DialogResult on a window that was opened with ShowDialog.
        /// </summary>
        public ICommand AbortCommand
        {
            get
            {
                if (_abortCommand == null)
                    _abortCommand = new DelegateCommand(() =>
                    {
                        _dialogWindow.DialogResult = true;
                        _dialogWindow.Close();
                    });
                return _abortCommand;
            }
        }

        ICommand _closeCommand;
        public ICommand CloseCommand
        {
            get
            {
                if (_closeCommand == null)
                    _closeCommand = new DelegateCommand(() =>
                    {
                        _dialogWindow.DialogResult = false;
                        _dialogWindow.Close();
                    });
                return _closeCommand;
            }
        }
    }
}
