/*
 * Adds a bindable Visible flag to a grid column that hides it by coercion rather than by
 * overwriting its sizes. Setting Visible re-runs the Width and MinWidth coerce callbacks, which
 * return zero while hidden and the untouched base value once visible again.
 */
using System.Windows;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Controls;

public class ColumnDefinitionExtended : ColumnDefinition
{
    public static readonly DependencyProperty VisibleProperty;

    static ColumnDefinitionExtended()
    {
        VisibleProperty = DependencyProperty.Register(nameof(Visible), typeof(bool), typeof(ColumnDefinitionExtended), new PropertyMetadata(true, OnVisibleChanged));
        // Width defaults to one star here; MinWidth also needs coercing, since a nonzero minimum
        // would keep a hidden column open.
        WidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(new GridLength(1, GridUnitType.Star), null, CoerceWidth));
        MinWidthProperty.OverrideMetadata(typeof(ColumnDefinitionExtended), new FrameworkPropertyMetadata(0.0, null, CoerceMinWidth));
    }

    public bool Visible
    {
        get => (bool)GetValue(VisibleProperty);
        set => SetValue(VisibleProperty, value);
    }

    private static void OnVisibleChanged(
        object d,
        DependencyPropertyChangedEventArgs args
    ) {
        // Revalidate both Width and MinWidth.
        // We don't need to set them to 0, they're overriden by the coerce callbacks
        ((DependencyObject)d).CoerceValue(WidthProperty);
        ((DependencyObject)d).CoerceValue(MinWidthProperty);
    }

    /// <summary>
    /// Example: Width set to 2* and Visible false gives an effective 0, then Visible true returns
    /// the stored 2*.
    /// </summary>
    private static object? CoerceWidth(object d, object baseValue) {
        if (((ColumnDefinitionExtended)d).Visible) {
            return baseValue;
        }
        return new GridLength(0);
    }

    private static object? CoerceMinWidth(object d, object baseValue) {
        if (((ColumnDefinitionExtended)d).Visible) {
            return baseValue;
        }
        return 0.0;
    }
}
