using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using System.Windows.Media;

namespace Calmedor.Common.GUI.Controls
{
    /// <summary>
    /// Interaction logic for WatermarkTextBox.xaml
    /// </summary>
    public partial class WatermarkTextBox : UserControl
    {
        // Using a DependencyProperty as the backing store for Watermark.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata(new PropertyChangedCallback(delegate (DependencyObject o, DependencyPropertyChangedEventArgs args)
            {
                // The automation name is copied only when the watermark changes, and only if the
                // flag is on at that moment. A name already set stays as it was.
                if (((WatermarkTextBox)o).UseWatermarkAsAutomationPropertiesName)
                    AutomationProperties.SetName(o, (string)args.NewValue);
            })));

        public static readonly DependencyProperty Watermark2Property =
            DependencyProperty.Register("Watermark2", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata());

        // Using a DependencyProperty as the backing store for Watermark.VerticalAlignment.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkVerticalAlignmentProperty =
            DependencyProperty.Register("WatermarkVerticalAlignment", typeof(VerticalAlignment), typeof(WatermarkTextBox), new PropertyMetadata());

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(WatermarkTextBox), new PropertyMetadata());

        // Using a DependencyProperty as the backing store for TextWrapping.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.Register("TextWrapping", typeof(TextWrapping), typeof(WatermarkTextBox), new PropertyMetadata());

        // Using a DependencyProperty as the backing store for AcceptsReturn.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty AcceptsReturnProperty =
            DependencyProperty.Register("AcceptsReturn", typeof(bool), typeof(WatermarkTextBox), new PropertyMetadata(new PropertyChangedCallback(delegate (DependencyObject o, DependencyPropertyChangedEventArgs args)
            {
                // The scroll bars follow AcceptsReturn: Auto when multi-line, Disabled otherwise.
                // Because the registered default is false, this callback only runs once the value
                // actually changes, so an input that is never made multi-line keeps the inner
                // TextBox's own scroll bar settings.
                bool newValue = (bool)args.NewValue;
                ((WatermarkTextBox)o).txtText.HorizontalScrollBarVisibility = newValue ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
                ((WatermarkTextBox)o).txtText.VerticalScrollBarVisibility = newValue ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
            })));

        // Using a DependencyProperty as the backing store for InputBoxVerticalContentAlignment.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputBoxVerticalContentAlignmentProperty =
            DependencyProperty.Register("InputBoxVerticalContentAlignment", typeof(VerticalAlignment), typeof(WatermarkTextBox), new PropertyMetadata());

        // Using a DependencyProperty as the backing store for Watermark.Foreground.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkForegroundProperty =
            DependencyProperty.Register("WatermarkForeground", typeof(Brush), typeof(WatermarkTextBox), new PropertyMetadata(Brushes.LightSteelBlue));

        // Using a DependencyProperty as the backing store for InputBoxPadding.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty InputBoxPaddingProperty =
            DependencyProperty.Register("InputBoxPadding", typeof(Thickness), typeof(WatermarkTextBox), new PropertyMetadata(new Thickness(0)));

        // Using a DependencyProperty as the backing store for WatermarkPadding.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkPaddingProperty =
            DependencyProperty.Register("WatermarkPadding", typeof(Thickness), typeof(WatermarkTextBox), new PropertyMetadata(new Thickness(0)));

        /// <summary>
        /// On by default, so the watermark becomes the accessibility name unless this is turned off
        /// before the watermark is set.
        /// </summary>
        bool useWatermarkAsAutomationPropertiesName = true;

        public WatermarkTextBox()
        {
            // Must run before anything touches txtText. The AcceptsReturn callback reaches into
            // it, so values applied from markup are only safe after this call.
            InitializeComponent();
        }

        #region Public Interface
        public void Focus()
        {
            // Moves focus to the inner TextBox, so the caret lands in the editable box rather than
            // on the surrounding control.
            txtText.Focus();
        }

        public bool UseWatermarkAsAutomationPropertiesName
        {
            get { return useWatermarkAsAutomationPropertiesName; }
            set
            {
                // Only affects later watermark changes. Turning it off does not clear a name
                // already copied, and turning it on does not copy the current watermark.
                useWatermarkAsAutomationPropertiesName = value;
            }
        }

        /// <summary>
        /// The text shown when the cue banner is visible
        /// </summary>
        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set
            {
                // Goes through SetValue so the change callback runs and the automation name can
                // follow. Bindings and styles that set the watermark take the same path.
                SetValue(WatermarkProperty, value);
            }
        }

        public string Watermark2
        {
            get { return (string)GetValue(Watermark2Property); }
            set
            {
                SetValue(Watermark2Property, value);
            }
        }

        /// <summary>
        /// The vertical alignment of the cue banner
        /// </summary>
        public VerticalAlignment WatermarkVerticalAlignment
        {
            get { return (VerticalAlignment)GetValue(WatermarkVerticalAlignmentProperty); }
            set { SetValue(WatermarkVerticalAlignmentProperty, value); }
        }

        /// <summary>
        /// The TextBox text
        /// </summary>
        public string Text
        {
            // Two-way with the inner TextBox, updated on every keystroke because the binding uses
            // UpdateSourceTrigger=PropertyChanged.
            get { return (string)GetValue(TextProperty); }
            // The hint shows only while the inner text equals the empty string. Any other value,
            // including whitespace, hides it.
            set { SetValue(TextProperty, value); }
        }

        public TextWrapping TextWrapping
        {
            get { return (TextWrapping)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }

        public bool AcceptsReturn
        {
            // Also switches the scroll bar visibility of the inner box through the property's
            // change callback.
            get { return (bool)GetValue(AcceptsReturnProperty); }
            set { SetValue(AcceptsReturnProperty, value); }
        }

        /// <summary>
        /// The vertical content alignment all the text in the actual text box
        /// </summary>
        public VerticalAlignment InputBoxVerticalContentAlignment
        {
            get { return (VerticalAlignment)GetValue(InputBoxVerticalContentAlignmentProperty); }
            set { SetValue(InputBoxVerticalContentAlignmentProperty, value); }
        }

        /// <summary>
        /// The foreground of the cue banner
        /// </summary>
        public Brush WatermarkForeground
        {
            // Defaults to LightSteelBlue. The brush is bound to the hint only, never to the typed
            // text.
            get { return (Brush)GetValue(WatermarkForegroundProperty); }
            set { SetValue(WatermarkForegroundProperty, value); }
        }

        /// <summary>
        /// The padding for the actual text box
        /// </summary>
        public Thickness InputBoxPadding
        {
            // Applied to the inner TextBox only. Match it with WatermarkPadding so the hint lines
            // up with where typed text begins.
            get { return (Thickness)GetValue(InputBoxPaddingProperty); }
            set { SetValue(InputBoxPaddingProperty, value); }
        }

        /// <summary>
        /// The padding for the cue banner
        /// </summary>
        public Thickness WatermarkPadding
        {
            // Defaults to zero on every side, the same as InputBoxPadding.
            get { return (Thickness)GetValue(WatermarkPaddingProperty); }
            set { SetValue(WatermarkPaddingProperty, value); }
        } 
        #endregion
    }
}
