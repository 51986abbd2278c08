/*
 * Drives the login page: it keeps the entered credentials, the remember-login choice and the error
 * state, and its login command runs the whole sign-in on a background task. That task switches to
 * a loading page, calls the login API, and stores the returned token in the settings. It then
 * refreshes data and either moves to the main view or goes back to the login page with an error. A
 * single shared instance is created on first access, and failure details go to the view model of
 * the navigated login page on the UI thread.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GardeRo.Commands;
using BraroTor.Client.Common;
using BraroTor.Common;
using GardeRo.UI;
using GardeRo.UI.Pages;
using GardeRo.Providers;
using System.Threading.Tasks;
using GardeRo.Helpers;
using GardeRo.UI.Windows;

namespace GardeRo.ViewModel
{
    public class LoginPageViewModel : ViewModelBase
    {
        static LoginPageViewModel _instance;
        /// <summary>
        /// Created lazily on first read; because the constructor is private, this is the only way
        /// to get an instance.
        /// </summary>
        public static LoginPageViewModel Instance
        {
            get
            {
                if (_instance == null) _instance = new LoginPageViewModel();
                return _instance;
            }
        }

        ICommand _loginCommand;
        ICommand _becomeValvidexCommand;

        String _username;
        String _password;

        Visibility _errorUsernamePasswordVisible = Visibility.Hidden;
        String loginErrorMessage;

        bool _rememberLogin;

        private LoginPageViewModel()
        {
            bool b;
            // The remember-login flag is kept as text in AdditionalJson; any text bool.TryParse
            // rejects, such as null, makes it default to true. Assigning through the property
            // writes the value back and saves, so "False" stays false while an unparseable value
            // is stored as "True".
            if (!bool.TryParse(GlobalInfo.Settings.AdditionalJson, out b))
                b = true;
            RememberLogin = b;
        }

        public ICommand LoginCommand
        {
            get
            {
                if (_loginCommand == null)
                    _loginCommand = new DelegateCommand(() =>
                    {
                        // Runs the sign-in on a separate task so the UI thread stays free while
                        // the loading page is shown and the API is called.
                        Task.Factory.StartNew(() =>
                        {
                            String username = GlobalInfo.Settings.Username; // save used username (when not saving passwords, fields will be empty on fail)
                            // Takes copies before the page changes: the username can be put back
                            // in the field after a failure, and the password is still available
                            // for the call after the Password property is cleared below.
                            String username_ = Username; String password_ = Password;

                            // Wait blocks this worker until the page change finishes, so the later
                            // steps run with the loading page in place.
                            PageManager.Instance.ChangePage(PageManager.Page.LoginLoading).Wait();
                            Thread.Sleep(300);
                            Password = "";

                            ///////////////// LOGIN

                            try
                            {
                                if (GlobalInfo.APIInstance.Login(Username, password_))
                                {
                                    // Success login
                                    GlobalInfo.Settings.Token = GlobalInfo.APIInstance.Token;
                                    Settings.SaveSettings();

                                    // Clear username?
                                    if (!RememberLogin)
                                    {
                                        this.Username = null;
                                    }

                                    if (!LoginHelper.AfterLoginDataRefresh())
                                    {
                                        PageManager.Instance.ChangePage(PageManager.Page.Login).Wait();
                                        // Page and DataContext are WPF objects, so they are read
                                        // on the UI thread through the dispatcher; the view model
                                        // comes from the page just navigated to, and nothing is
                                        // shown if it is not a LoginPageViewModel.
                                        Global.MainWindow.Dispatcher.Invoke(() =>
                                        {
                                            var page = PageManager.Instance.NavigatedPage.Content as LoginPage;
                                            LoginPageViewModel vm = page.DataContext as LoginPageViewModel;
                                            if (vm == null) return;

                                            vm.ErrorUsernamePasswordVisible = Visibility.Visible;
                                            vm.Username = username_;
                                        });
                                        // The stored username is cleared and saved on every
                                        // failure path, including this one, which follows a
                                        // successful API login.
                                        GlobalInfo.Settings.Username = null;
                                        Settings.SaveSettings();
                                        return;
                                    }

                                    MainViewSettingsPageViewModel.ReinitSettings();
                                    // Reached only when the data refresh succeeded; the error
                                    // banner on the shared instance is hidden after the main view
                                    // is in place.
                                    PageManager.Instance.ChangePage(PageManager.Page.MainView).Wait();
                                    LoginErrorMessage = "Invalid Token set after login";
                                    Instance.ErrorUsernamePasswordVisible = Visibility.Hidden;
                                }
                                else
                                {
                                    // Login fail
                                    PageManager.Instance.ChangePage(PageManager.Page.Login).Wait();
                                    Global.MainWindow.Dispatcher.Invoke(() =>
                                    {
                                        var page = PageManager.Instance.NavigatedPage.Content as LoginPage;
                                        LoginPageViewModel vm = page.DataContext as LoginPageViewModel;
                                        if (vm == null) return;

                                        // The failure text is the last login message of the API
                                        // object, which is cast to LorlaVikPLoginAPI to read it.
                                        vm.LoginErrorMessage = (GlobalInfo.APIInstance as LorlaVikPLoginAPI).LastLoginMessage;
                                        vm.ErrorUsernamePasswordVisible = Visibility.Visible;
                                        vm.Username = username_;
                                    });
                                    GlobalInfo.Settings.Username = null;
                                    Settings.SaveSettings();
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any exception from the login or refresh calls is handled as a
                                // connection problem: a dialog is shown on the UI thread, then the
                                // login page comes back.
                                Global.MainWindow.Dispatcher.Invoke(() =>
                                {
                                    DialogHelper.ShowDialog(new NoInternetConnectionLoginDialog());
                                });
                                PageManager.Instance.ChangePage(PageManager.Page.Login).Wait();
                                GlobalInfo.Settings.Username = null;
                                Settings.SaveSettings();
                            }
                        });
                    });
                return _loginCommand;
            }
        }

        public ICommand BecomeValvidexCommand
        {
            get
            {
                if (_becomeValvidexCommand == null)
                    _becomeValvidexCommand = new DelegateCommand(() =>
                    {
                        Utility.OpenUrlWebbrowser("https://vpn-provider.example/register","");
                    });
                return _becomeValvidexCommand;
            }
        }

        public String Username
        {
            get { return _username; }
            set
            {
                _username = value;
                OnPropertyChanged("Username");
            }
        }

        public String Password
        {
            get { return _password; }
            set
            {
                _password = value;
                OnPropertyChanged("Password");
            }
        }

        public Visibility ErrorUsernamePasswordVisible
        {
            get { return _errorUsernamePasswordVisible; }
            set
            {
                _errorUsernamePasswordVisible = value;
                OnPropertyChanged("ErrorUsernamePasswordVisible");
            }
        }

        public bool RememberLogin
        {
            get { return _rememberLogin; }
            set
            {
                _rememberLogin = value;
                // Each change is written to AdditionalJson and saved at once; this is the value
                // the constructor parses.
                GlobalInfo.Settings.AdditionalJson = value.ToString();
                Settings.SaveSettings();
            }
        }

        public String LoginErrorMessage
        {
            get { return loginErrorMessage; }
            set
            {
                loginErrorMessage = value;
                OnPropertyChanged("LoginErrorMessage");
            }
        }
    }
}
