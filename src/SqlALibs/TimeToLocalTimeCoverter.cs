/*
 * Provides a WPF converter that shows DateTime values in local time and turns edited values back
 * into UTC.
 */
using System;
using System.Windows.Data;
using System.Globalization;


namespace torreRo
{
    public class TimeToLocalTimeCoverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,CultureInfo culture) 
        {
            // Any value whose runtime type is not DateTime yields the current time instead.
            if (value.GetType() == typeof(DateTime))
            {
                // ToLocalTime treats a DateTime of Unspecified kind as UTC, so an unmarked stored
                // time is still shifted.
                return ((DateTime)value).ToLocalTime();
            }
            else
                return DateTime.Now.ToLocalTime();
        }
        public object ConvertBack(object value, Type targetType, object parameter,CultureInfo culture)
        {
            if (value.GetType() == typeof(DateTime))
            {
                // ToUniversalTime treats Unspecified kind as local time before shifting.
                return ((DateTime)value).ToUniversalTime();
            }
            else
                return DateTime.Now.ToUniversalTime();
        }
    }
}
