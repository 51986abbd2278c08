/*
 * Fixes T as object, so XAML can declare the converter with any values.
 */
using System.Windows;

namespace Calmedor.Common.GUI.Converters
{
    public class BooleanToObjectConverter : BooleanToGenericTypeConverter<object>
    {
        public BooleanToObjectConverter()
        {
        }
    }
}
