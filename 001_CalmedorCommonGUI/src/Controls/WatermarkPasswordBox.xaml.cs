/*
 * Code-behind for a password box that shows watermark text while empty. The Watermark string also
 * becomes the control's automation name. PasswordChanged toggles the watermark element by whether
 * the inner box holds any password. The PasswordBox property exposes that inner box so callers can
 * read or set Password.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Controls
{
    public partial class WatermarkPasswordBox
    {
        /// <summary>
        /// Each change copies the new value into AutomationProperties.Name on this control, null
        /// included.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty
            = DependencyProperty.Register(
                name: "Watermark",
                propertyType: typeof(string),
                ownerType: typeof(WatermarkPasswordBox),
                typeMetadata: new PropertyMetadata(defaultValue: null, propertyChangedCallback: (o, args) => AutomationProperties.SetName(o, (string)args.NewValue)));

        public static readonly DependencyProperty WatermarkVerticalAlignmentProperty
            = DependencyProperty.Register(
                name: nameof(WatermarkVerticalAlignment),
                propertyType: typeof(VerticalAlignment),
                ownerType: typeof(WatermarkPasswordBox),
                typeMetadata: new PropertyMetadata(defaultValue: VerticalAlignment.Center));

        public WatermarkPasswordBox()
        {
            InitializeComponent();
        }

        public PasswordBox PasswordBox
        {
            get { return txtText; }
        }

        public string Watermark
        {
            get => (string)GetValue(WatermarkProperty);
            set => SetValue(WatermarkProperty, value);
        }

        public VerticalAlignment WatermarkVerticalAlignment
        {
            get => (VerticalAlignment)GetValue(WatermarkVerticalAlignmentProperty);
            set => SetValue(WatermarkVerticalAlignmentProperty, value);
        }

        private void PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps the watermark's space in layout while text is
            // entered.
            txtWatermark.Visibility = string.IsNullOrEmpty(txtText.Password) ? Visibility.Visible : Visibility.Hidden;
        }
    }
}
