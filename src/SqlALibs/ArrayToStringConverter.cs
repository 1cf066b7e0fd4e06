/*
 * Provides a WPF value converter that shows a string array as one comma-separated line. Only the
 * forward direction is implemented.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace torreRo
{
    public class ArrayToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any value that is not a string array, including null, becomes null here and yields
            // the empty string. For example, {"a","b"} gives "a, b".
            string[] val = value as string[];

            return val != null && val.Length > 0
                               ? string.Join(", ", val)
                               : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
