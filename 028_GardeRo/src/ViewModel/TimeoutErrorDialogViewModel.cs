/*
 * Supplies the OK command for a modal dialog, closing it with a true result.
 */
using System.Windows.Input;
using GardeRo.Commands;

namespace GardeRo.ViewModel
{
    internal class TimeoutErrorDialogViewModel : ViewModelBase
    {
        private System.Windows.Window _dialogWindow;
        private ICommand              _okCommand;

        public TimeoutErrorDialogViewModel(System.Windows.Window dialogWindow)
        {
            _dialogWindow = dialogWindow;
        }

        public ICommand OkCommand
        {
            get
            {
                // Lazily built once, then reused on later reads of OkCommand.
                return _okCommand ?? (_okCommand = new DelegateCommand(() =>
                                                          {
                                                              // Only valid when the window was shown with
                                                              // ShowDialog; the caller then receives true from
                                                              // that call.
                                                              _dialogWindow.DialogResult = true;
                                                              _dialogWindow.Close();
                                                          }));
            }
        }
    }
}
