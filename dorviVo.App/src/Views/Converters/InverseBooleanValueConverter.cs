/*
 * Negates a bool in both directions, so true shows as false and false converts back to true; a
 * null or non-bool value makes the cast throw. The methods are reachable only through
 * IValueConverter.
 */
namespace dorviVo.App.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public sealed class InverseBooleanValueConverter : IValueConverter
    {
        object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
