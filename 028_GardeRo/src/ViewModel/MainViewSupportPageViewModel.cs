using System.IO;
using System.Windows;
using System.Windows.Input;
using BraroTor.Client.Common;
using GardeRo.Commands;
using GardeRo.Helpers;
using GardeRo.UI.Windows;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The support tab: the provider's support site and the client's log for the support.
    /// </summary>
    public class MainViewSupportPageViewModel : ViewModelBase
    {
        private static MainViewSupportPageViewModel _instance;
        private ICommand _supportCommand;
        private ICommand _copyLogCommand;

        public static MainViewSupportPageViewModel Instance
        {
            get { return _instance ?? (_instance = new MainViewSupportPageViewModel()); }
        }

        public ICommand SupportCommand
        {
            get
            {
                return _supportCommand ?? (_supportCommand = new DelegateCommand(() =>
                    Utility.OpenUrlWebbrowser(GlobalInfo.ProviderInstance.SupportUrl, "")));
            }
        }

        /// <summary>
        /// Puts the client's log on the clipboard, to be pasted into a message to the support.
        /// </summary>
        public ICommand CopyLogCommand
        {
            get
            {
                return _copyLogCommand ?? (_copyLogCommand = new DelegateCommand(() =>
                {
                    Clipboard.SetText(File.ReadAllText(GlobalInfo.AppDataFolder + "log.txt"));
                    DialogHelper.ShowDialog(new LogCopiedDialog());
                }));
            }
        }
    }
}
