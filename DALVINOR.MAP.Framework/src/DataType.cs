using System;

namespace DALVINOR.MAP.Framework
{
    /// <summary>
    /// Enumerates the predefined types of data that a property can represent.
    /// </summary>
    public enum DataType
    {
        /// <summary>
        ///  Custom data type
        /// </summary>
        Custom = 0,

        /// <summary>
        ///   Represents an instance in time, expressed as a date and time of day.
        /// </summary>
        DateTime,

        /// <summary>
        ///  Represents a date value.
        /// </summary>
        Date,

        /// <summary>
        /// Represents a time value.
        /// </summary>
        Time,

        /// <summary>
        /// Represents a continuous time during which an object exists.
        /// </summary>
        Duration,

        /// <summary>
        /// Represents a phone number value.
        /// </summary>
        PhoneNumber,

        /// <summary>
        /// Represents a currency value
        /// </summary>
        Currency,

        /// <summary>
        /// Represents text that is displayed.
        /// </summary>
        Text,

        /// <summary>
        /// Represents HTML
        /// </summary>
        Html,

        /// <summary>
        /// Represents multi-line text.
        /// </summary>
        MultilineText,

        /// <summary>
        /// Represents an e-mail address.
        /// </summary>
        EmailAddress,

        /// <summary>
        /// Represents a password value.
        /// </summary>
        Password,

        /// <summary>
        /// Represents a URL value.
        /// </summary>
        Url,

        /// <summary>
        /// Represents an URL to an image.
        /// </summary>
        ImageUrl,

        /// <summary>
        /// Represents a credit card number.
        /// </summary>
        CreditCard,

        /// <summary>
        /// Represents a postal code.
        /// </summary>
        PostalCode,

        /// <summary>
        /// Represents a file upload data type.
        /// </summary>
        Upload,

        /// <summary>
        /// Represents a comment.
        /// </summary>
        Comment
    }

    /// <summary>
    /// Names the predefined type of data that the marked member holds.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter | AttributeTargets.Method)]
    public class DataTypeAttribute : Attribute
    {
        public DataTypeAttribute(DataType dataType)
        {
            DataType = dataType;
        }

        public DataType DataType { get; }
    }
}
