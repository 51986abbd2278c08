/*
 * Window telling the user the network is blocked. Its header, description and button text are
 * filled from localization keys after InitializeComponent creates the named controls. The click
 * handler closes it with a true dialog result.
 */
using BraroTor.Localization;
using System;
using System.Windows;
using System.Windows.Controls;

namespace BraroTor.Client.Controls.WPF
{
    /// <summary>
    /// Interaction logic for NetworkBlockedDlg.xaml
    /// </summary>
    public partial class NetworkBlockedDlg : Window
    {
        public NetworkBlockedDlg()
        {
            this.InitializeComponent();
            
            this.lblHeader.Text = XamlLocalization.Dynamic["UI_NetworkBlocked_Header"];
            this.lblDesc.Text = XamlLocalization.Dynamic["UI_NetworkBlocked_Text"];
            this.btnClose.Content = XamlLocalization.Dynamic["UI_NetworkBlocked_ButtonText"];
        }

        private void btnReenable_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult only works when the window was opened with ShowDialog.
            this.DialogResult = true;
            this.Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);
            // Toggling Topmost brings the window to the front once without keeping it above other
            // windows.
            Activate();
            Topmost = true;
            this.Focus();
            Topmost = false;
        }
    }
}
