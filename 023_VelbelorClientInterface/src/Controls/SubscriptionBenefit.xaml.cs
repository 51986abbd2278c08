/*
 * Provides a user control that holds a title string and an image source as dependency properties,
 * so its markup and any parent can bind a caption and a picture into each instance.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Velbelor.Client.Interface.Controls;

/// <summary>
/// Interaction logic for SubscriptionBenefit.xaml
/// </summary>
public partial class SubscriptionBenefit : UserControl
{
    public static readonly DependencyProperty TitleProperty;

    public static readonly DependencyProperty ImageProperty;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public SubscriptionBenefit()
    {
        // Builds the control's markup. Registration in the static constructor has already run, so
        // the markup can bind to Title and Image.
        InitializeComponent();
    }

    public string Title
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)GetValue(TitleProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(TitleProperty, value);
        }
    }

    public ImageSource Image
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Returns null when no image has been assigned, which matches the registered default,
            // so callers and bindings must handle that case.
            return (ImageSource)GetValue(ImageProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(ImageProperty, value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static SubscriptionBenefit()
    {
        // Each registration names SubscriptionBenefit as its owner, so the same property names can
        // exist on other controls without clashing.
        TitleProperty = DependencyProperty.Register("Title", typeof(string), typeof(SubscriptionBenefit), new PropertyMetadata(null));
        ImageProperty = DependencyProperty.Register("Image", typeof(ImageSource), typeof(SubscriptionBenefit), new PropertyMetadata(null));
    }
}
