/*
 * Layers a watermark over a PasswordBox: the watermark hides while the box has focus or holds
 * characters, and reappears when the box is empty. Each edit copies the password as a plain string
 * into the Text dependency property. Clicking the grid moves focus into the box. A static class
 * adds an attached SecureString property with plain accessors.
 */
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GardeRo.UI.Controls
{
    /// <summary>
    /// Interaction logic for WatermarkPasswordbox.xaml
    /// </summary>
    public partial class WatermarkPasswordbox : UserControl
    {
        /// <summary>
        /// All four properties default to null and register no change callbacks.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkPasswordbox), new PropertyMetadata(null));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof (string), typeof (WatermarkPasswordbox), new PropertyMetadata(null));
        public static readonly DependencyProperty WatermarkImageProperty = DependencyProperty.Register("WatermarkImage", typeof(ImageSource), typeof(WatermarkPasswordbox), new PropertyMetadata(null));
        public static readonly DependencyProperty TextboxBackgroundProperty = DependencyProperty.Register("TextboxBackground", typeof(Brush), typeof(WatermarkPasswordbox), new PropertyMetadata(null));

        public WatermarkPasswordbox()
        {
            InitializeComponent();
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public ImageSource WatermarkImage
        {
            get { return (ImageSource)GetValue(WatermarkImageProperty); }
            set { SetValue(WatermarkImageProperty, value); }
        }

        /// <summary>
        /// Set from the PasswordBox on each edit; assigning it does not write back into the box.
        /// </summary>
        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Brush TextboxBackground
        {
            get { return (Brush) GetValue(TextboxBackgroundProperty); }
            set { SetValue(TextboxBackgroundProperty, value); }
        }

        #region Event Registrations

        /// <summary>
        /// Length 0 shows the watermark and anything longer hides it, so deleting the last
        /// character brings it back even while the box has focus.
        /// </summary>
        private void TxtStaticServer_OnPasswordChanged(object sender, RoutedEventArgs e)
        {
            if (txtStaticServer.Password.Length > 0)
            {
                txtUserEntry.Visibility = Visibility.Hidden;
            }
            else
            {
                txtUserEntry.Visibility = Visibility.Visible;
            }

            // sender is the PasswordBox that raised the event.
            var s = sender as PasswordBox;

            Text = s.Password;
        }

        /// <summary>
        /// Sends clicks on the watermark or the background into the PasswordBox.
        /// </summary>
        private void MainGrid_OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            txtStaticServer.Focus();
        }

        private void TxtStaticServer_OnGotFocus(object sender, RoutedEventArgs e)
        {
            txtUserEntry.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// On leaving, the watermark returns only if nothing was typed; GotFocus hides it even when
        /// the box is empty.
        /// </summary>
        private void TxtStaticServer_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if(txtStaticServer.Password.Length == 0)
            {
                txtUserEntry.Visibility = Visibility.Visible;
            }
        }

        #endregion
    }

    /// <summary>
    /// Values are kept per DependencyObject with no default metadata, so one that was never set
    /// reads as null.
    /// </summary>
    public static class WatermarkPasswordboxViewModel
    {
        public static readonly DependencyProperty EncryptedPasswordProperty =
            DependencyProperty.RegisterAttached("EncryptedPassword", typeof (SecureString),
                typeof (WatermarkPasswordboxViewModel));

        public static SecureString GetEncryptedPassword(DependencyObject obj)
        {
            return (SecureString) obj.GetValue(EncryptedPasswordProperty);
        }

        public static void SetEncryptedPassword(DependencyObject obj, SecureString value)
        {
            obj.SetValue(EncryptedPasswordProperty, value);
        }
    }
}
