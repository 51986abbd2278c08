// Stand-in for Blend's DataTrigger: invokes its actions when its Binding, compared with Value by
// Comparison, holds; evaluated whenever the binding, the value or the comparison changes while
// the trigger is attached.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows;

namespace Microsoft.Expression.Interactivity.Core
{
    public class DataTrigger : PropertyChangedTrigger
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(object), typeof(DataTrigger), new PropertyMetadata(OnConditionChanged));

        public static readonly DependencyProperty ComparisonProperty = DependencyProperty.Register(
            "Comparison", typeof(ComparisonConditionType), typeof(DataTrigger),
            new PropertyMetadata(ComparisonConditionType.Equal, OnConditionChanged));

        public object Value
        {
            get => GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public ComparisonConditionType Comparison
        {
            get => (ComparisonConditionType)GetValue(ComparisonProperty);
            set => SetValue(ComparisonProperty, value);
        }

        protected override void EvaluateBindingChange(object args)
        {
            if (AssociatedObject != null && Compare(Binding, Comparison, Value))
            {
                InvokeActions(args);
            }
        }

        private static void OnConditionChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
        {
            ((DataTrigger)sender).EvaluateBindingChange(args);
        }

        /// <summary>
        /// The value (a string when written in XAML) is first converted to the binding's type.
        /// Ordering comparisons need a comparable binding value and are false otherwise.
        /// </summary>
        private static bool Compare(object left, ComparisonConditionType comparison, object right)
        {
            if (left != null && right != null && !left.GetType().IsInstanceOfType(right))
            {
                var converter = TypeDescriptor.GetConverter(left.GetType());
                if (converter.CanConvertFrom(right.GetType()))
                {
                    try
                    {
                        right = converter.ConvertFrom(null, CultureInfo.InvariantCulture, right);
                    }
                    catch (Exception e) when (e is FormatException || e is NotSupportedException || e.InnerException is FormatException)
                    {
                        // Left as it is: the values then compare as unequal.
                    }
                }
            }

            switch (comparison)
            {
                case ComparisonConditionType.Equal:
                    return Equals(left, right);
                case ComparisonConditionType.NotEqual:
                    return !Equals(left, right);
            }

            if (!(left is IComparable comparable) || right == null || !left.GetType().IsInstanceOfType(right))
            {
                return false;
            }

            var order = comparable.CompareTo(right);
            switch (comparison)
            {
                case ComparisonConditionType.LessThan:
                    return order < 0;
                case ComparisonConditionType.LessThanOrEqual:
                    return order <= 0;
                case ComparisonConditionType.GreaterThan:
                    return order > 0;
                default:
                    return order >= 0;
            }
        }
    }
}
