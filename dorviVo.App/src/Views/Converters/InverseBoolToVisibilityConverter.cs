/*
 * Shows the element when the bound bool is false and hides it when true, using the same Hidden or
 * Collapsed parameter rule as BoolToVisibilityConverter.
 */
namespace dorviVo.App.Views.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Value converter that translates inverse bool values to <see cref="Visibility"/>
    /// </summary>
    public class InverseBoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return !(bool)value ? Visibility.Visible : BoolToVisibilityHelper.ParameterToInvisibleType(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Visibility is stored as a byte with Visible as 0, so Visible converts back to false
            // and Hidden or Collapsed to true.
            return ((byte)((Visibility)value)) != 0;
        }
    }
}
