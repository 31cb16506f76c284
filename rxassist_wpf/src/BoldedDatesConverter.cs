/*
 * Marks chosen dates for WPF bindings. Convert returns a non-null object when the bound DateTime
 * is in the shared static list and null otherwise, and ConvertBack passes the value back
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Globalization;

namespace rxassist_wpf
{
    internal class BoldedDatesConverter : IValueConverter
    {
        public static List<DateTime> list = new List<DateTime>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            object retval = "foo!";
            // value must be a boxed DateTime or the cast throws. Only null versus non-null matters
            // to callers, not the returned string's text.
            if (!list.Contains((DateTime)value)) retval = null;
            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
