/*
 * Formats DateTime values as short date text for bindings and parses edited text back into a
 * DateTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Globalization;

namespace rxassist_wpf
{
    internal class DateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToShortDateString uses the thread's current culture, not the culture argument.
            // Values that are not DateTime pass through unchanged.
            if (value is DateTime)
                return ((DateTime)value).ToShortDateString();
            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string strValue = value.ToString();
            DateTime resultDateTime;
            // Text that doesn't parse as a date is returned as is, still a string.
            if (DateTime.TryParse(strValue, out resultDateTime))
                return resultDateTime;
            return value;
        }
    }
}
