using System;
using DALVINOR.MAP.Logging;

namespace DALVINOR.MAP.LoggingInstance
{
    /// <summary>
    /// Static form of the shared Logging.Logger instance, for code that logs without holding an
    /// ILogger.
    /// </summary>
    public static class Logger
    {
        public static ILogger Instance => Logging.Logger.Instance;

        public static void Debug(LogMessageGenerator messageFunc) => Instance.Debug(messageFunc);

        public static void Info(LogMessageGenerator messageFunc) => Instance.Info(messageFunc);

        public static void Error(LogMessageGenerator messageFunc, Exception exception = null) => Instance.Error(exception, messageFunc);
    }
}
