/*
 * A static hub: GetLogger hands out LogSource instances, and each of them reports through OnLog,
 * which raises the Log event for every attached handler. With no handler attached, the message is
 * dropped.
 */
using System;
using Common.Logging;

namespace Britevex
{
    public static class LogManager
    {
        public delegate void LogHandler(LogSource source, LogLevel level, object message, Exception exception);

        public static event LogHandler Log;

        public static ILog GetLogger(string name)
        {
            return new LogSource(name);
        }

        internal static void OnLog(LogSource source, LogLevel level, object message, Exception exception)
        {
            LogHandler log = Log;
            if (log != null)
            {
                log(source, level, message, exception);
            }
        }
    }
}
