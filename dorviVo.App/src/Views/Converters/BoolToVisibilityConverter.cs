/*
 * Maps a bool to Visibility: true shows the element, and false hides it the way the converter
 * parameter picks. That is Hidden when the parameter reads "hide" or "hidden" in any letter case,
 * and Collapsed otherwise. The helper is shared with the inverse converter.
 */
namespace dorviVo.App.Views.Converters
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    internal static class BoolToVisibilityHelper
    {
        /// <summary>
        /// Converts the <see cref="Visibility"/> type entered as converter's parameter to a <see cref="Visibility"/> type.
        /// </summary>
        public static Visibility ParameterToInvisibleType(object parameter)
        {
            if (parameter != null && parameter is string)
            {
                var str = (string)parameter;
                // Upper-casing makes the match case-insensitive, so "Hidden", "hide" and "HIDE"
                // all give Hidden; null, non-string or other text gives Collapsed.
                str = str.ToUpperInvariant();

                if (str == "HIDE" || str == "HIDDEN")
                {
                    return Visibility.Hidden;
                }
            }

            return Visibility.Collapsed;
        }
    }

    /// <summary>
    /// Value converter that expects:
    /// a bool value to be converted to a <see cref="Visibility"/> value and
    /// a <see cref="object"/> value (of type <see cref="Visibility"/>) to be converted back.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a bool; null or any other type makes the cast throw.
            return (bool)value ? Visibility.Visible : BoolToVisibilityHelper.ParameterToInvisibleType(parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((Visibility)value) == Visibility.Visible;
        }
    }
}
