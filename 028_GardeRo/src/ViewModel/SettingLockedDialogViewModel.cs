/*
 * Backs a modal dialog whose only action, OK, ends it with a true result.
 */
using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    internal class SettingLockedDialogViewModel : ViewModelBase
    {
        private System.Windows.Window _dialogWindow;
        private ICommand              _okCommand;

        public SettingLockedDialogViewModel(System.Windows.Window dialogWindow)
        {
            _dialogWindow = dialogWindow;
        }

        public ICommand OkCommand
        {
            get
            {
                // Created on first read and cached in _okCommand, so every binding gets the same
                // command instance.
                return _okCommand ?? (_okCommand = new DelegateCommand(() =>
                                                          {
                                                              // A true DialogResult makes the caller's ShowDialog
                                                              // return true; WPF throws here if the window was not
                                                              // opened with ShowDialog.
                                                              _dialogWindow.DialogResult = true;
                                                              _dialogWindow.Close();
                                                          }));
            }
        }
    }
}
