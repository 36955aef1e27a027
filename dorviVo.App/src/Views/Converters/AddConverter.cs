/*
 * Adds the converter parameter to the bound value, both read as doubles in the invariant culture,
 * and subtracts it again on the way back; for example, value 10 with parameter "2.5" shows 12.5
 * and converts back to 10.
 */
namespace dorviVo.App.Views.Converters
{
    using System;
    using System.Globalization;
    using System.Windows.Data;

    public class AddConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var baseValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var change = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return baseValue + change;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var baseValue = System.Convert.ToDouble(value, CultureInfo.InvariantCulture);
            var change = System.Convert.ToDouble(parameter, CultureInfo.InvariantCulture);
            return baseValue - change;
        }
    }
}
