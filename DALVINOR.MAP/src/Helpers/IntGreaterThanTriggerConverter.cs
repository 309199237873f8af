/*
 * Reports whether a value, converted to int, is strictly greater than the parameter, or greater
 * than 0 when no parameter is given; ConvertBack does the same.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers {
	public class IntGreaterThanTriggerConverter : IValueConverter {
        public static readonly IntGreaterThanTriggerConverter Instance = new IntGreaterThanTriggerConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return DoWork(value, parameter);
        }

        static object DoWork(object value, object parameter) {
            var intValue = System.Convert.ToInt32(value);
            var maxValue = 0;
            if(parameter != null) {
                maxValue = System.Convert.ToInt32(parameter);
            }
            // Example: value 3 with parameter "3" gives false and value 4 gives true; with no
            // parameter, 0 gives false and 1 gives true.
            return intValue > maxValue;
        }
    }
}
