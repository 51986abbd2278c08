/*
 * WPF validation rule that accepts a value only if it converts to an integer within the inclusive
 * range Min to Max. Otherwise it returns a formatted error naming ObjectName and both bounds. Min,
 * Max and ObjectName are set before validation, for example from XAML.
 */
using System.Globalization;
using System.Windows.Controls;

namespace Calmedor.Common.GUI.Helpers
{
    public class RangeValidator : ValidationRule
    {
        private int _min;
        private int _max;
        private string _objectName;

        /// <summary>
        /// Defaults to 0 like Max, so an unset range accepts only 0.
        /// </summary>
        public int Min
        {
            get { return _min; }
            set { _min = value; }
        }

        public int Max
        {
            get { return _max; }
            set { _max = value; }
        }

        public string ObjectName
        {
            get { return _objectName; }
            set { _objectName = value; }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Non-numeric text or out-of-range values give an invalid result. Null converts to 0.
            var parsed = true;
            var @int = 0;
            try
            {
                @int = System.Convert.ToInt32(value);
            }
            catch (System.FormatException)
            {
                parsed = false;
            }
            catch (System.OverflowException)
            {
                parsed = false;
            }
            // Both bounds pass: with Min 1 and Max 10, "10" is valid, "11" fails, and "abc" fails
            // through FormatException.
            if (!parsed || @int < Min || @int > Max)
            {
                 var msg = string.Format(HiddenStrings.Get(244), ObjectName, Min, Max);
                return new ValidationResult(false, msg);
            }
            return ValidationResult.ValidResult;
        }
    }
}
