/*
 * Inverts a bound boolean for one-way bindings; converting back throws, so it cannot be used in
 * two-way bindings.
 */
using System;
using System.Globalization;

namespace LORNEZA.Converters
{
    public class InverseBoolConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any non-bool input, including null, yields false rather than true, so a missing
            // value never turns a bound flag on.
            return value is bool b && !b;
        }
    }
}
