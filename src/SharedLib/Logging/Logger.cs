using System;
using System.Diagnostics;

namespace TOSCAContinuousIntegration.TOSCACISharedLib.Logging
{
    /// <summary>
    /// Writes log lines, each with its level and the type that logs it, to the trace listeners.
    /// </summary>
    public static class Logger
    {
        public static void Debug(Type type, string message)
        {
            Write("DEBUG", type, message);
        }

        public static void Info(Type type, string message)
        {
            Write("INFO", type, message);
        }

        public static void Error(Type type, string message)
        {
            Write("ERROR", type, message);
        }

        private static void Write(string level, Type type, string message)
        {
            Trace.WriteLine($"{DateTime.Now:O} {level} {type?.Name}: {message}");
        }
    }
}
