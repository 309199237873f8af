using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class ConditionToColorConverter : IValueConverter
    {
        public static readonly ConditionToColorConverter Instance = new ConditionToColorConverter();

        /// <summary>
        /// Red when the value's text equals the parameter, ignoring case (e.g. "Emergency"); the
        /// default colour otherwise.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return string.Equals(value?.ToString(), parameter?.ToString(), StringComparison.OrdinalIgnoreCase)
                ? ConstantColors.DalvinorRedColor
                : Color.Default;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
