using System;
using System.Threading.Tasks;
using System.Windows.Input;
using BraroTor.Client.Common;
using ComLib;
using GardeRo.Commands;
using GardeRo.Helpers;
using GardeRo.UI;
using GardeRo.UI.Windows;

namespace GardeRo.ViewModel
{
    /// <summary>
    /// The bar above the main view: who is logged in, and the logout.
    /// </summary>
    public class UserInfoBarViewModel : ViewModelBase
    {
        private static UserInfoBarViewModel _instance;
        private string _loggedInUsername;
        private ICommand _logoutCommand;

        public static UserInfoBarViewModel Instance
        {
            get { return _instance ?? (_instance = new UserInfoBarViewModel()); }
        }

        public string LoggedInUsername
        {
            get { return _loggedInUsername; }
            set
            {
                _loggedInUsername = value;
                OnPropertyChanged("LoggedInUsername");
            }
        }

        /// <summary>
        /// A user's logout is asked for first; a session whose token the server refused (already
        /// dropped from the settings) is ended without asking. The connection is dropped, the
        /// session ended at the server and the login page shown.
        /// </summary>
        public ICommand LogoutCommand
        {
            get
            {
                return _logoutCommand ?? (_logoutCommand = new DelegateCommand(() =>
                {
                    if (!String.IsNullOrEmpty(GlobalInfo.Settings.Token) && DialogHelper.ShowDialog(new LogoutDialog()) != true)
                        return;

                    Task.Factory.StartNew(() =>
                    {
                        ConnectionHelper.Instance.Disconnect(VPNConnectionDisconnectReason.Normal).Wait();
                        GlobalInfo.APIInstance.Logout();
                        LoggedInUsername = null;
                        MainViewConnectionPageViewModel.Reinit();
                        PageManager.Instance.ChangePage(PageManager.Page.Login);
                    });
                }));
            }
        }
    }
}
