/*
 * Attribute that holds display-format settings for a field or property. The constructor turns on
 * ConvertEmptyStringToNull and HtmlEncode, so both default to true while the other settings keep
 * their type defaults.
 */
using System;

namespace DALVINOR.MAP.Framework
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class DisplayFormatAttribute : Attribute
    {
        public string DataFormatString { get; set; }

        public string NullDisplayText { get; set; }

        public bool ConvertEmptyStringToNull { get; set; }

        public bool ApplyFormatInEditMode { get; set; }

        public bool HtmlEncode { get; set; }

        public DisplayFormatAttribute()
        {
            ConvertEmptyStringToNull = true;
            HtmlEncode = true;
        }
    }
}
