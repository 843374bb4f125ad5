/*
 * Gives a group header its text by reading GroupingKey from the group's first item. Every item
 * must be a ScriptViewModel, an empty group throws on Items[0], and ConvertBack is unsupported.
 */
using System;
using System.Windows.Data;
using ZalriLio.SQLQueryKeeper.UI.ViewModels;

namespace ZalriLio.SQLQueryKeeper.UI.ValueConverters
{
    public class CollectionViewGroupToFieldConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ((ScriptViewModel)((CollectionViewGroup) value).Items[0]).GroupingKey;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
