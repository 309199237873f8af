/*
 * Console logger reached through a lazily created shared instance: Info and Error build their text
 * from caller delegates and write it to standard output, while Debug drops it.
 */
using System;
using System.Diagnostics;

namespace DALVINOR.MAP.Logging
{
    public class Logger : ILogger
    {
        /// <summary>
        /// Filled on the first read of Instance and reused afterwards.
        /// </summary>
        static ILogger _Instance;
        /// <summary>
        /// Private, so callers go through Instance.
        /// </summary>
        Logger()
        {
        }

        [DebuggerStepThrough]
        public void Debug(LogMessageGenerator messageFunc)
        {
        }

        [DebuggerStepThrough]
        public void Info(LogMessageGenerator messageFunc)
        {
            if (messageFunc != null)
            {
                Console.WriteLine(messageFunc.Invoke());
            }
        }

        [DebuggerStepThrough]
        public void Error(Exception e, LogMessageGenerator messageFunc)
        {
            var message = string.Empty;
            if (messageFunc != null)
            {
                message = messageFunc();
            }

            if (e != null)
            {
                // Example: delegate text "x" plus exception e gives "x", a newline, then
                // e.ToString(); with no delegate text, only the exception text is used.
                message += message.IsNotNullOrEmpty() ? $"{Environment.NewLine}{e}" : e.ToString();
            }

            // Nothing is written when neither the delegate nor the exception gives text.
            if (message.IsNotNullOrEmpty())
            {
                Error(() => message);
            }
        }

        [DebuggerStepThrough]
        public void Error(LogMessageGenerator messageFunc)
        {
            if (messageFunc != null)
            {
                Console.WriteLine(messageFunc.Invoke());
            }
        }

        public static ILogger Instance
        {
            get
            {
                return _Instance ?? (_Instance = new Logger());
            }
        }
    }
}
