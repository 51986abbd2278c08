using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Foundation.Common.Vpn;
using Vpn.Client.Interface.Tracking;

namespace Velbelor.Client.Interface.Converters
{
    /// <summary>
    /// Makes a location the parameter of the location command; the converter parameter is the
    /// click's placement.
    /// </summary>
    [ValueConversion(typeof(VpnLocation), typeof(UIEventDescription))]
    public sealed class LocationToEventDescriptionConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var location = value as VpnLocation;
            if (location == null)
                return null;

            return new UIEventDescription { Action = "SelectLocation", Placement = parameter as string, Parameter = location };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
