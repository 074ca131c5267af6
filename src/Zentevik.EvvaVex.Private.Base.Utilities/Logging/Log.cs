/*
 * Formats each call into one line of level, event and message, and sends it to the registered
 * Trace listeners through the shared Write helper. Only LogDebug is gated, by the event's Wall
 * setting; every other level writes unconditionally.
 */
using System;
using System.Diagnostics;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Logging
{
    /// <summary>
    /// Writes log lines (level, event, message, exception) through System.Diagnostics.Trace.
    /// </summary>
    public static class Log
    {
        public static void LogInfo(BaseLogEvent logEvent, string message)
        {
            Write("INFO", logEvent, message, null);
        }

        public static void LogInfo(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("INFO", logEvent, message, exception);
        }

        /// <summary>
        /// Same output as LogInfo: nothing here checks the event's switch, so this always writes.
        /// </summary>
        public static void LogInfoAlways(BaseLogEvent logEvent, string message)
        {
            Write("INFO", logEvent, message, null);
        }

        public static void LogInfoAlways(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("INFO", logEvent, message, exception);
        }

        public static void LogWarning(BaseLogEvent logEvent, string message)
        {
            Write("WARNING", logEvent, message, null);
        }

        public static void LogWarning(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("WARNING", logEvent, message, exception);
        }

        /// <summary>
        /// Writes only when the event is on.
        /// </summary>
        public static void LogDebug(BaseLogEvent logEvent, string message)
        {
            // isOn may read the Wall settings file on every call, and a null event throws here.
            if (logEvent.isOn)
            {
                Write("DEBUG", logEvent, message, null);
            }
        }

        public static void LogNonRecoverableError(BaseLogEvent logEvent, string message, Exception exception)
        {
            Write("ERROR", logEvent, message, exception);
        }

        /// <summary>
        /// Writes the exception's stack trace, or the current stack when it is null.
        /// </summary>
        public static void LogStackTrace(BaseLogEvent logEvent, Exception exception)
        {
            // Environment.StackTrace also holds the frames of this method and Write, above the
            // caller's own.
            Write("STACK", logEvent, exception != null ? exception.StackTrace : Environment.StackTrace, null);
        }

        private static void Write(string level, BaseLogEvent logEvent, string message, Exception exception)
        {
            // A null event concatenates as empty text; level INFO, event Save with ids 3 and 7,
            // and message done give INFO Save(3.7): done, and an exception is appended through its
            // ToString.
            Trace.WriteLine(level + " " + logEvent + ": " + message + (exception != null ? " " + exception : ""));
        }
    }
}
