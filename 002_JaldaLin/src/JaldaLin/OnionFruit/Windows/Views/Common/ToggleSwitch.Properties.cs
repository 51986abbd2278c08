using System.Windows;
using System.Windows.Controls;

namespace JaldaLin.OnionFruit.Windows.Views.Common
{
    /// <summary>
    /// The dependency properties behind Text, ToolTipText and Checked (what PostSharp's [DependencyProperty] weaves)
    /// </summary>
    public partial class ToggleSwitch : UserControl
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(ToggleSwitch),
            new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).Text = (string)e.NewValue));

        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register(nameof(ToolTipText), typeof(string), typeof(ToggleSwitch),
            new PropertyMetadata(null, (d, e) => ((ToggleSwitch)d).ToolTipText = (string)e.NewValue));

        public static readonly DependencyProperty CheckedProperty = DependencyProperty.Register(nameof(Checked), typeof(bool), typeof(ToggleSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((ToggleSwitch)d).Checked = (bool)e.NewValue));

        public ToggleSwitch()
        {
            InitializeComponent();
        }
    }
}
