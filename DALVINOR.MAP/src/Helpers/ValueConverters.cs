/*
 * Two binding converters: a generic one between an enum's name or number and its int value, and a
 * one-way one that maps expense type numbers 0 and 1 to display names.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DALVINOR.MAP.Helpers
{
    public class EnumToIntConverter<T> : IValueConverter
    {
        public static readonly EnumToIntConverter<T> Instance = new EnumToIntConverter<T>();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both a member name and numeric text parse; the unboxing cast needs T to be an enum
            // backed by int, and a null value throws.
            var result = (int)Enum.Parse(typeof(T), value.ToString());
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Enum.Parse(typeof(T), value.ToString());
        }
    }

    public class ExpenseTypeToNameConverter : IValueConverter
    {
        public static readonly ExpenseTypeToNameConverter Instance = new ExpenseTypeToNameConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumValueString = value?.ToString();
            if (!string.IsNullOrEmpty(enumValueString))
            {
                // A failed parse leaves 0, so non-numeric text such as an enum member name maps to
                // "Business Meal"; numbers other than 0 and 1 give an empty string.
                int.TryParse(enumValueString, out int goalEnumValue);
                switch (goalEnumValue)
                {
                    case 0:
                        return "Business Meal";
                    case 1:
                        return "Other";
                }

            }
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null makes this converter one-way.
            return null;
        }
    }
}
