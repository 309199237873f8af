using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class StringDateConverter : IValueConverter
    {
        public static readonly StringDateConverter Instance = new StringDateConverter();

        private const string FormatSeparator = "_-_";

        /// <summary>
        /// The parameter holds the stored format and the display format, joined by "_-_". E.g.
        /// "2019-03-05_02-10-00-PM" with "yyyy-MM-dd_hh-mm-ss-tt_-_MMMM dd, yyyy" gives
        /// "March 05, 2019". Text that does not match the stored format is shown as it is.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var formats = parameter.ToString().Split(new[] { FormatSeparator }, StringSplitOptions.None);
            if (DateTime.TryParseExact(value?.ToString(), formats[0], culture, DateTimeStyles.None, out var date))
            {
                return date.ToString(formats[1], culture);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
