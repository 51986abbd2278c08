/*
 * Provides a header user control with seven dependency properties: four boolean flags (logo, menu,
 * back and minimize), a horizontal alignment for the logo, and the Placement and Header strings.
 * The static constructor registers all seven with defaults before any instance is built. Each CLR
 * wrapper only forwards to GetValue or SetValue, so values from XAML, styles, bindings and code
 * share one store and follow WPF's precedence rules.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Velbelor.Client.Interface.Controls;

/// <summary>
/// Interaction logic for WindowHeader.xaml
/// </summary>
public partial class WindowHeader : UserControl
{
    public static readonly DependencyProperty IsMenuVisibleProperty;

    public static readonly DependencyProperty IsBackVisibleProperty;

    public static readonly DependencyProperty IsMinimizeVisibleProperty;

    public static readonly DependencyProperty PlacementProperty;

    public static readonly DependencyProperty HeaderProperty;

    public static readonly DependencyProperty IsLogoVisibleProperty;

    public static readonly DependencyProperty LogoAlignmentProperty;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public WindowHeader()
    {
        // Builds the header markup after all seven properties are registered, so bindings in it
        // resolve against real properties.
        InitializeComponent();
    }

    public HorizontalAlignment LogoAlignment
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // The cast unboxes the stored enum. It cannot see null, because the registration
            // supplies Center as the default and SetValue rejects values of any other type.
            return (HorizontalAlignment)GetValue(LogoAlignmentProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(LogoAlignmentProperty, value);
        }
    }

    public bool IsLogoVisible
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // Defaults to false. A header created with no properties set reads back
            // IsMinimizeVisible as true and the other three flags as false.
            return (bool)GetValue(IsLogoVisibleProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(IsLogoVisibleProperty, value);
        }
    }

    public bool IsMenuVisible
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (bool)GetValue(IsMenuVisibleProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(IsMenuVisibleProperty, value);
        }
    }

    public bool IsBackVisible
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (bool)GetValue(IsBackVisibleProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(IsBackVisibleProperty, value);
        }
    }

    public bool IsMinimizeVisible
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (bool)GetValue(IsMinimizeVisibleProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(IsMinimizeVisibleProperty, value);
        }
    }

    public string Placement
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // This Placement is a separate registration from the one on LinkingButton. The owner
            // types differ, so setting one never affects the other.
            return (string)GetValue(PlacementProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(PlacementProperty, value);
        }
    }

    public string Header
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)GetValue(HeaderProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(HeaderProperty, value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static WindowHeader()
    {
        IsMenuVisibleProperty = DependencyProperty.Register("IsMenuVisible", typeof(bool), typeof(WindowHeader), new PropertyMetadata(false));
        IsBackVisibleProperty = DependencyProperty.Register("IsBackVisible", typeof(bool), typeof(WindowHeader), new PropertyMetadata(false));
        // This is the only flag that defaults to true. Changing the default here changes every
        // header that never sets the property.
        IsMinimizeVisibleProperty = DependencyProperty.Register("IsMinimizeVisible", typeof(bool), typeof(WindowHeader), new PropertyMetadata(true));
        PlacementProperty = DependencyProperty.Register("Placement", typeof(string), typeof(WindowHeader), new PropertyMetadata(null));
        HeaderProperty = DependencyProperty.Register("Header", typeof(string), typeof(WindowHeader), new PropertyMetadata(null));
        IsLogoVisibleProperty = DependencyProperty.Register("IsLogoVisible", typeof(bool), typeof(WindowHeader), new PropertyMetadata(false));
        // When LogoAlignment is never set, the getter returns HorizontalAlignment.Center, not the
        // enum's first value, Left.
        LogoAlignmentProperty = DependencyProperty.Register("LogoAlignment", typeof(HorizontalAlignment), typeof(WindowHeader), new PropertyMetadata(HorizontalAlignment.Center));
    }
}
