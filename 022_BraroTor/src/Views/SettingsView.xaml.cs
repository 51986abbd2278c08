using System.Windows;
using System.Windows.Controls;
using BraroTor.Client.Controls.WPF;

namespace BraroTor.Views
{
    /// <summary>
    /// Interaction logic for SettingsView.xaml
    /// </summary>
    public partial class SettingsView : UserControl
    {
        private readonly SettingsViewModel _viewModel = new SettingsViewModel();

        public SettingsView()
        {
            InitializeComponent();
            DataContext = _viewModel;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            _viewModel.Load();
        }

        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Login(txtUsername.Text, txtPassword.Password);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Apply();
        }

        private void btnConnect_Click(object sender, RoutedEventArgs e)
        {
            if (!_viewModel.Connect())
                MessageDlg.Error("The service did not take the connection.", "Connect to VPN");
        }

        private void btnDisconnect_Click(object sender, RoutedEventArgs e)
        {
            _viewModel.Disconnect();
        }
    }
}
