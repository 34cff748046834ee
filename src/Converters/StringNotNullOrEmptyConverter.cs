using System;
using System.Globalization;

namespace LORNEZA.Converters
{
    /// <summary>
    /// True for a non-empty string; null and any other input convert to false.
    /// </summary>
    public class StringNotNullOrEmptyConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is string s && s.Length > 0;
        }
    }
}
