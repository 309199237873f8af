/*
 * Maps a bool, or its string form, to a colour: true gives the parameter colour or a translucent
 * grey default, and false gives Color.Default; ConvertBack runs the same mapping.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers {
	public class FalseBoolToColorConverter : IValueConverter {
        public static readonly FalseBoolToColorConverter Instance = new FalseBoolToColorConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            return DoWork(value, parameter);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return DoWork(value, parameter);
        }

        static object DoWork(object value, object parameter) {
            Color param = Color.FromHex("#B3666666");
            if (value != null) {
                
                bool check;
                var valueAsString = value as string;
                
                if (valueAsString != null)
                {
                    // The comparison ignores case, so "True" and "TRUE" count as true; every other
                    // string counts as false.
                    check = valueAsString.ToLowerInvariant() == "true";
                }
                else
                {
                    check = (bool)value;
                }

                if(parameter != null) {
                    // The parameter must already be a Color object, because it is cast, not
                    // parsed.
                    param = (Color)parameter;
                }
                return check ? param : Color.Default;
            }

            // A null value returns the boolean false, not a colour.
            return false;
        }
    }
}
