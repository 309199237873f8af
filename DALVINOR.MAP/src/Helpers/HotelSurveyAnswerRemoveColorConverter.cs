using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class HotelSurveyAnswerRemoveColorConverter : IValueConverter
    {
        public static readonly HotelSurveyAnswerRemoveColorConverter Instance = new HotelSurveyAnswerRemoveColorConverter();

        /// <summary>
        /// Drops the colour that survey answers start with: "YELLOW-Noise – Interior" is shown as
        /// "Noise – Interior". Other text is shown as it is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var answer = value?.ToString();
            var separator = answer?.IndexOf('-') ?? -1;
            if (separator > 0 && Array.Exists(new[] { "GREEN", "WHITE", "YELLOW", "RED" }, color => string.Equals(color, answer.Substring(0, separator), StringComparison.OrdinalIgnoreCase)))
            {
                return answer.Substring(separator + 1);
            }

            return answer;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
