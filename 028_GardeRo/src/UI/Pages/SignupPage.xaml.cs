/*
 * Sign-up view whose only logic hands the absolute address of each clicked hyperlink to the app's
 * browser helper.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using GardeRo.ViewModel;
using GardeRo.Helpers;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for SignupPage.xaml
    /// </summary>
    public partial class SignupPage : UserControl
    {
        public SignupPage()
        {
            InitializeComponent();
        }

        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Utility.OpenUrlWebbrowser(e.Uri.AbsoluteUri, "");
            // Marking the event handled stops it from routing further once the helper has taken
            // the link.
            e.Handled = true;
        }
    }
}
