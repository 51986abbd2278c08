/*
 * Provides a user control with two string dependency properties, Placement and Notes. Their CLR
 * wrappers read and write through the WPF property system, so XAML, styles and bindings can set
 * the values.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace Velbelor.Client.Interface.Controls;

/// <summary>
/// Interaction logic for LinkingButton.xaml
/// </summary>
public partial class LinkingButton : UserControl
{
    public static readonly DependencyProperty PlacementProperty;

    public static readonly DependencyProperty NotesProperty;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public LinkingButton()
    {
        // Loads the control's markup. The static constructor has already registered both
        // properties before any instance reaches this call.
        InitializeComponent();
    }

    public string Notes
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)GetValue(NotesProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(NotesProperty, value);
        }
    }

    public string Placement
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (string)GetValue(PlacementProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(PlacementProperty, value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static LinkingButton()
    {
        // Registered without metadata, so both properties start as null until they are set or
        // bound. The getters' string casts accept that null.
        PlacementProperty = DependencyProperty.Register("Placement", typeof(string), typeof(LinkingButton));
        NotesProperty = DependencyProperty.Register("Notes", typeof(string), typeof(LinkingButton));
    }
}
