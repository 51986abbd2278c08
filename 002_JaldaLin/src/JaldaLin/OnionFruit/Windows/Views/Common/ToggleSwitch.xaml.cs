/*
 * PostSharp turns each [DependencyProperty] auto-property into a registered WPF dependency
 * property, so Text, ToolTipText and Checked can be binding targets.
 */
using System.Windows;
using System.Windows.Controls;
using PostSharp.Patterns.Xaml;

namespace JaldaLin.OnionFruit.Windows.Views.Common
{
    /// <summary>
    /// Interaction logic for ToggleSwitch.xaml
    /// </summary>
    [DependencyObject]
    public partial class ToggleSwitch
    {
        [DependencyProperty]
        public string Text { get; set; }
         
        [DependencyProperty]
        public string ToolTipText { get; set; }
        
        [DependencyProperty]
        public bool Checked { get; set; }
    }
}
