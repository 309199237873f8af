/*
 * Collects shared date patterns and text delimiters; all are compile-time constants except the
 * historical date format, which depends on App.IsPhone.
 */
namespace DALVINOR.MAP
{
    public static class ConstantFormats
    {
        public const string GeneralExpenseDateTimeFormat = @"MMMM d, yyyy";
        public const string DateTimeMonthYearFormat = @"MMMM yyyy";
        /// <summary>
        /// The 12-hour hh needs tt, the AM/PM designator, to keep morning and evening names apart.
        /// </summary>
        public const string ExpenseReceiptFileNameDateFormat = @"yyyy-MM-dd_hh-mm-ss-tt";

        /// <summary>
        /// This is set once, when the class is first initialized.
        /// </summary>
        public static readonly string HistoricalDateTimeFormat = App.IsPhone ? @"MM/dd/yy" : @"MMM d, yyyy";

        public const string GeneralDelimiter = @", ";

        public const string TextPlusDelimiter = @"_+_";
        public const string TextMinusDelimiter = @"_-_";
    }
}
