using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;
using Vpn.Client.Interface.Tracking;
using Vpn.Client.Services.Subscription;

namespace Velbelor.Client.Interface.Converters
{
    /// <summary>
    /// Makes a plan the parameter of the subscription command: the click's SKU is the plan's id and
    /// its parameter the plan's purchase page; the converter parameter is the click's placement.
    /// </summary>
    [ValueConversion(typeof(ProductInfo), typeof(UIEventDescription))]
    public sealed class PlanToEventDescriptionConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var product = value as ProductInfo;
            if (product == null)
                return null;

            return new UIEventDescription { Action = "Subscribe", Placement = parameter as string, ProductSku = product.Id, Parameter = product.LinkToWeb };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
