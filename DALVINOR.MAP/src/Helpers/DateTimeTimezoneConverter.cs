using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class DateTimeTimezoneConverter : IValueConverter
    {
        public static readonly DateTimeTimezoneConverter Instance = new DateTimeTimezoneConverter();

        public enum DateTimezoneConverterTypes
        {
            Local,
        }

        /// <summary>
        /// Shows a stored UTC time in the device's time zone.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime && parameter is DateTimezoneConverterTypes.Local)
            {
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc).ToLocalTime();
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
