/*
 * Turns a bound value into display text: null becomes an empty string and strings pass through. An
 * enum value shows its Description attribute text or, lacking one, its name, and anything else
 * falls back to ToString.
 */
namespace dorviVo.App.Views.Converters
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Windows.Data;

    public class EnumDescriptionConverter : IValueConverter
    {
        private static string GetEnumDescription(Enum enumObj)
        {
            // GetField finds no field when ToString does not give a single member name, such as a
            // combined flags value; the resulting exception is caught in Convert, which then
            // returns ToString.
            var attributes = enumObj.GetType().GetField(enumObj.ToString())
                .GetCustomAttributes(false);

            foreach (var item in attributes)
            {
                if (item is DescriptionAttribute)
                    return ((DescriptionAttribute)item).Description;

            }
            return enumObj.ToString();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            if (value is string)
            {
                return value;
            }

            try
            {
                return GetEnumDescription((Enum)value);
            }
            catch (Exception)
            {
                // Reached for non-enum values, whose cast above throws, and for enum values with
                // no matching field.
                return value?.ToString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Empty;
        }
    }
}
