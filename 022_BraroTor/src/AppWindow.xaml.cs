/*
 * Hosts the main window. It takes its title from the provider instance and registers itself as the
 * default owner for message dialogs. Once loaded, it hands the settings view and settings button
 * to an AnimatedLayout, and closing it shuts the whole application down.
 */
using System;
using System.Windows;

using BraroTor.Client.Common;
using BraroTor.Client.Common.Helpers;
using BraroTor.Client.Common.Services;
using BraroTor.Client.Controls.WPF;
using BraroTor.Helpers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BraroTor.Layouts;

namespace BraroTor
{
    /// <summary>
    /// Interaction logic for AppWindow.xaml
    /// </summary>
    public partial class AppWindow : Window
    {
        private readonly AnimatedLayout _layoutManager = new AnimatedLayout();

        public AppWindow()
        {
            InitializeComponent();
            Title = GlobalInfo.ProviderInstance.AppTitle;

            MessageDlg.DefaultMainWindow = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _layoutManager.SetMainView(viewSettings);
            _layoutManager.SetControlButton(btnSettings);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Closing this window ends the application even if other windows are still open.
            Application.Current.Shutdown();
        }
    }
}
