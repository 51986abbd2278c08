/*
 * Shows a watermark over a TextBox while the box is empty and unfocused, and hides it during focus
 * or once text is present. Clicking the grid focuses the box. The Text dependency property also
 * raises INotifyPropertyChanged when it is set through its CLR setter.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GardeRo.UI.Controls
{
    /// <summary>
    /// Interaction logic for WatermarkTextbox.xaml
    /// </summary>
    public partial class WatermarkTextbox : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// All four properties default to null and register no change callbacks.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextbox), new PropertyMetadata(null));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(WatermarkTextbox), new PropertyMetadata(null));
        public static readonly DependencyProperty WatermarkImageProperty = DependencyProperty.Register("WatermarkImage", typeof(ImageSource), typeof(WatermarkTextbox), new PropertyMetadata(null));
        public static readonly DependencyProperty TextboxBackgroundProperty = DependencyProperty.Register("TextboxBackground", typeof(Brush), typeof(WatermarkTextbox), new PropertyMetadata(null));

        public event PropertyChangedEventHandler PropertyChanged;

        public WatermarkTextbox()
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
        /// Bindings and styles call SetValue directly and skip this setter, so PropertyChanged
        /// fires only when code assigns Text through the property.
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set
            {
                SetValue(TextProperty, value);

                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("Text"));
                }
            }
        }

        public Brush TextboxBackground
        {
            get { return (Brush)GetValue(TextboxBackgroundProperty); }
            set { SetValue(TextboxBackgroundProperty, value); }
        }

        #region Event Registrations

        /// <summary>
        /// Sends a click anywhere on the grid, including on the watermark, into the TextBox.
        /// </summary>
        private void MainGrid_MouseDown(object sender, MouseButtonEventArgs e)
        {
            txtStaticServer.Focus();
        }

        /// <summary>
        /// Focus hides the watermark whatever the content; LostFocus restores it only if the box is
        /// still empty.
        /// </summary>
        private void TxtStaticServer_OnGotFocus(object sender, RoutedEventArgs e)
        {
            txtUserEntry.Visibility = Visibility.Hidden;
        }

        private void TxtStaticServer_OnLostFocus(object sender, RoutedEventArgs e)
        {
            if (txtStaticServer.Text.Length == 0)
            {
                txtUserEntry.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Keeps the watermark correct when text changes without a focus change, such as text set
        /// from code: length 0 shows it and anything longer hides it. Clearing the box therefore
        /// shows it again even while focused.
        /// </summary>
        private void TxtStaticServer_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            if (txtStaticServer.Text.Length == 0)
            {
                txtUserEntry.Visibility = Visibility.Visible;
            }
            else
            {
                txtUserEntry.Visibility = Visibility.Hidden;
            }
        }

        #endregion
    }
}
