using System;

namespace DALVINOR.MAP.Logging
{
    /// <summary>
    /// Used to handle the logging of information or exception.  Implements Microsofts Log levels
    /// and pattern, and each level takes a generator for the message string; the error level has
    /// an overload that also takes an exception object.
    /// https://docs.microsoft.com/en-us/aspnet/core/fundamentals/logging
    /// 
    /// <para>
    /// Log level | Description | Log method
    /// - | - | - |
    /// Debug  |  Used to log messages that are Debug or higher | Debug(messageFunc)
    /// Error  |  Used to log messages that are error or higher. The error can be a message or an exception object | Error(messageFunc) or Error(e, messageFunc)
    /// Info  |  Used to log messages that are Info or higher | Info(messageFunc)
    /// </para>
    /// 
    /// </summary>
    public interface ILogger
    {
        #region LogMessageGenerator version
        /// <summary>
        /// Each level takes a generator, so a message string is built only when the call actually
        /// evaluates it.
        /// </summary>
        void Debug(LogMessageGenerator messageFunc);

        /// <summary>
        /// This overload carries the exception along with the message.
        /// </summary>
        void Error(Exception e, LogMessageGenerator messageFunc);

        void Error(LogMessageGenerator messageFunc);

        void Info(LogMessageGenerator messageFunc);
        #endregion
    }
}
