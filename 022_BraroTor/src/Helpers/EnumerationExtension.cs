/*
 * A XAML markup extension that turns an enum type into an array of value and description pairs.
 * The constructor rejects null, and the setter rejects any type that is not an enum, checking the
 * underlying type when a nullable is given. ProvideValue lists every value of the type and takes
 * each description from GetDescription.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace BraroTor.Helpers
{
    class EnumerationExtension : MarkupExtension
    {
        private Type _enumType;
        public EnumerationExtension(Type enumType)
        {
            if (enumType == null)
                throw new ArgumentNullException("enumType");

            EnumType = enumType;
        }

        public Type EnumType
        {
            get { return _enumType; }
            private set
            {
                if (_enumType == value)
                    return;

                var enumType = Nullable.GetUnderlyingType(value) ?? value;

                if (!enumType.IsEnum)
                    throw new ArgumentException("Type must be an Enum.");

                _enumType = value;
            }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var enumValues = Enum.GetValues(EnumType);

            return (from Enum enumValue in enumValues select new EnumerationMember { Value = enumValue, Description = enumValue.GetDescription() }).ToArray();
        }
    }

    class EnumerationMember
    {
        public string Description { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            // Shows the description, or the value's own name when the description is null.
            return Description ?? Value.ToString();
        }
    }
}
