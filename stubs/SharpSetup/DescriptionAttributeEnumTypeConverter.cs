// Stand-in for the installer framework's enum converter, not that framework: shows each enum value as
// its [Description] text and takes that text back.

using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace SharpSetup
{
    public class DescriptionAttributeEnumTypeConverter<T> : EnumConverter
    {
        public DescriptionAttributeEnumTypeConverter()
            : base(typeof(T))
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is T)
            {
                DescriptionAttribute description = Description(typeof(T).GetField(value.ToString()));
                if (description != null)
                    return description.Description;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            foreach (FieldInfo field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                DescriptionAttribute description = Description(field);
                if (description != null && description.Description.Equals(value))
                    return field.GetValue(null);
            }
            return base.ConvertFrom(context, culture, value);
        }

        private static DescriptionAttribute Description(FieldInfo field)
        {
            return field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
        }
    }
}
