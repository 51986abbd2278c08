using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GardeRo.UI.Controls;
using GardeRo.ViewModel;
using GardeRo.Helpers;

namespace GardeRo.UI.Pages
{
    /// <summary>
    /// Interaction logic for LoginPage.xaml
    /// </summary>
    public partial class LoginPage : Page
    {
        public LoginPage()
        {
            InitializeComponent();

            DataContext = LoginPageViewModel.Instance;
        }

        /// <summary>
        /// Opens the hyperlink in the web browser
        /// </summary>
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Utility.OpenUrlWebbrowser(e.Uri.AbsoluteUri, "");
            e.Handled = true;
        }

        /// <summary>
        /// Disables the ding from return pressed
        /// </summary>
        private void tbxPassword_OnKeyDown(object sender, KeyEventArgs e)
        {
            // Marking Return handled stops it from reaching other handlers. Login then runs with a
            // null command parameter.
            if (e.Key == Key.Return) {
                e.Handled = true;
                ((LoginPageViewModel)DataContext).LoginCommand.Execute(null);
            }
        }
    }
}
