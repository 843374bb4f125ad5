/*
 * Maps null to Visibility.Collapsed and every other value, an empty string included, to Visible;
 * ConvertBack always returns null.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ZalriLio.SQLQueryKeeper.UI.ValueConverters
{
    class NullToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value == null ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
