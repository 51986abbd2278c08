/*
 * Dialog window whose button returns true to the caller; when first rendered it brings itself to
 * the front.
 */
using System;
using System.Windows;

namespace GardeRo.UI
{
    public partial class NetworkBlocked : Window
    {
        public NetworkBlocked()
        {
            InitializeComponent();
        }

        private void btnReenableInternet_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Toggling Topmost raises the window above others once without keeping it always on
            // top.
            Activate();
            Topmost = true;
            this.Focus();
            Topmost = false;
        }
    }
}
