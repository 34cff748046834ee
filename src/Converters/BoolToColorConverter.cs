using System;
using System.Globalization;

namespace LORNEZA.Converters
{
    /// <summary>
    /// True gives the purple accent, anything else the muted colour.
    /// </summary>
    public class BoolToColorConverter : Microsoft.Maui.Controls.IValueConverter
    {
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Color.FromArgb(value is bool b && b ? "#A855F7" : "#5C5178");
        }
    }
}
