using Newtonsoft.Json.Converters;
using System.Globalization;

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Used for JSON Serialization.
    /// </summary>
    public class IgnoreTypeDateTimeConverter : IsoDateTimeConverter
    {
        /// <summary>
        /// Constructor. Set the DateTimeStyles to RoundtripKind,
        /// so the kind of the date is kept when serialized.
        /// </summary>
        public IgnoreTypeDateTimeConverter()
        {
            // RoundtripKind keeps the Kind on parse and write, so a UTC value stays UTC instead of
            // turning into local time.
            DateTimeStyles = DateTimeStyles.RoundtripKind;
        }
    }
}
