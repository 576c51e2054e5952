/*
 * Converts a bool into a WPF Visibility. True gives Visible and false gives Hidden, which keeps
 * the element's layout space, unlike Collapsed. A null value, or any target type other than
 * Visibility, gives null.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows;

namespace TeView.Converter.Framework
{
    public class BoolToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            if (targetType == typeof(Visibility))
                return ((bool)value) ? Visibility.Visible : Visibility.Hidden;

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return null;

            // ConvertBack maps the same way as Convert, so it also returns a Visibility when one
            // is asked for.
            if (targetType == typeof(Visibility))
                return ((bool)value) ? Visibility.Visible : Visibility.Hidden;

            return null;
        }
    }
}
