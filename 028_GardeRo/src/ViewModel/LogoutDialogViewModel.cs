/*
 * Drives a two-button modal window passed in at construction: AbortCommand closes it with
 * DialogResult true and CloseCommand closes it with false. Whoever opened it with ShowDialog
 * learns which command ended the dialog from the returned value.
 */
using System.Windows;
using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    internal class LogoutDialogViewModel : ViewModelBase
    {
        private Window _dialogWindow;

        public LogoutDialogViewModel(Window dialogWindow)
        {
            this._dialogWindow = dialogWindow;
        }

        private ICommand _abortCommand;

        public ICommand AbortCommand
        {
            get
            {
                // Built on first read and cached, so every binding gets the same command instance.
                if (this._abortCommand == null)
                {
                    this._abortCommand = new DelegateCommand(() =>
                    {
                        this._dialogWindow.DialogResult = true;
                        _dialogWindow.Close();
                    });
                }
                return this._abortCommand;
            }
        }

        private ICommand _closeCommand;

        public ICommand CloseCommand
        {
            get
            {
                if (this._closeCommand == null)
                {
                    this._closeCommand = new DelegateCommand(() =>
                    {
                        // False gives the caller the opposite result from AbortCommand, which is
                        // how the two buttons are told apart after the window closes.
                        this._dialogWindow.DialogResult = false;
                        _dialogWindow.Close();
                    });
                }
                return this._closeCommand;
            }
        }
    }
}
