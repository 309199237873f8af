using System.Linq;

namespace DALVINOR.MAP.Helpers
{
    public static class StringHelpers
    {
        /// <summary>
        /// Raises the first letter only, e.g. "dallas" gives "Dallas".
        /// </summary>
        public static string ToUppercaseFirst(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            return char.ToUpperInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// Ten digits are shown as "(817) 555-0100"; any other number is returned trimmed.
        /// </summary>
        public static string ToFormattedPhoneNumber(this string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }

            var digits = new string(value.Where(char.IsDigit).ToArray());
            return digits.Length == 10
                ? $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}"
                : value.Trim();
        }
    }
}
