/*
 * Writes Info, Warning and Error messages to the console, each prefixed with its trace level, by
 * passing them to one private Trace method.
 */
using System;

namespace MagnuM
{
    public static class AppTrace
    {
        public enum ETraceLevel : int
        {
            Debug = 0,
            Info,
            Warning,
            Error
        }

        private static void Trace(string message, ETraceLevel traceLevel)
        {
            // The enum value prints by its name, so a warning "low battery" appears as "Warning:
            // low battery".
            Console.WriteLine(traceLevel + ": " + message);
        }

        public static void Debug(string message)
        {
        }

        public static void Info(string message, bool displayMessage = true)
        {
            Trace(message, ETraceLevel.Info);
        }

        public static void Warning(string message, bool displayMessage = true)
        {
            Trace(message, ETraceLevel.Warning);
        }

        public static void Error(string message, bool displayMessage = true)
        {
            Trace(message, ETraceLevel.Error);
        }
    }
}
