namespace GardeRo.ViewModel
{
    /// <summary>
    /// The tray icon and the enabled state of the tray's Connect and Disconnect items.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
    {
        private static MainWindowViewModel _instance;
        private string _currentTrayIcon;
        private bool _trayConnectEnabled;
        private bool _trayDisconnectEnabled;

        public static MainWindowViewModel Instance
        {
            get { return _instance ?? (_instance = new MainWindowViewModel()); }
        }

        public string CurrentTrayIcon
        {
            get { return _currentTrayIcon; }
            set
            {
                _currentTrayIcon = value;
                OnPropertyChanged("CurrentTrayIcon");
            }
        }

        public bool TrayConnectEnabled
        {
            get { return _trayConnectEnabled; }
            set
            {
                _trayConnectEnabled = value;
                OnPropertyChanged("TrayConnectEnabled");
            }
        }

        public bool TrayDisconnectEnabled
        {
            get { return _trayDisconnectEnabled; }
            set
            {
                _trayDisconnectEnabled = value;
                OnPropertyChanged("TrayDisconnectEnabled");
            }
        }
    }
}
