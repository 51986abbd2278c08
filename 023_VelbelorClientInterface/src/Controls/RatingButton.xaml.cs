/*
 * Provides a ButtonBase subclass with no markup of its own that declares three dependency
 * properties: a selected flag, an inactive drawing image and an active drawing image. Each is read
 * and written through the property system, so bindings and triggers see every change.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

namespace Velbelor.Client.Interface.Controls;

/// <summary>
/// Deriving from ButtonBase directly gives click and command handling, but the button shows nothing
/// until a template is supplied.
/// </summary>
public class RatingButton : ButtonBase
{
    public static readonly DependencyProperty InactiveDrawingProperty;

    public static readonly DependencyProperty ActiveDrawingProperty;

    public static readonly DependencyProperty IsSelectedProperty;

    public bool IsSelected
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            // This unboxing cast cannot meet null, because the property is registered with a false
            // default and SetValue rejects values that are not bool.
            return (bool)GetValue(IsSelectedProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(IsSelectedProperty, value);
        }
    }

    public DrawingImage InactiveDrawing
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (DrawingImage)GetValue(InactiveDrawingProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(InactiveDrawingProperty, value);
        }
    }

    public DrawingImage ActiveDrawing
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            return (DrawingImage)GetValue(ActiveDrawingProperty);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            SetValue(ActiveDrawingProperty, value);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public RatingButton()
    {
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    static RatingButton()
    {
        // Both drawings default to null, so the getters return null until a style or a caller
        // assigns them.
        InactiveDrawingProperty = DependencyProperty.Register("InactiveDrawing", typeof(DrawingImage), typeof(RatingButton), new PropertyMetadata(null));
        ActiveDrawingProperty = DependencyProperty.Register("ActiveDrawing", typeof(DrawingImage), typeof(RatingButton), new PropertyMetadata(null));
        IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(RatingButton), new PropertyMetadata(false));
    }
}
