/*
 * Writes log messages at or above a chosen level to a UTF-16 text file, one line each. Attach
 * opens the file and subscribes to LogManager.Log. A message raised on the main thread is written
 * at once, after the entries queued by other threads are drained; other threads only append to
 * pendingLogs under a lock. Detach unsubscribes, then writes the queued entries, flushes and
 * closes the writer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Common.Logging;

namespace Britevex
{
    public sealed class WinFileLogger
    {
        /// <summary>
        /// Static and set by the first instance's constructor, so the thread that builds the first
        /// WinFileLogger counts as the main thread for all instances; 0 means it is not yet set.
        /// </summary>
        private static int mainThreadId;

        private bool attached;
        private string logFilePath;
        private LogLevel logLevel;
        private StreamWriter fileStreamWriter;
        private readonly List<LogEntity> pendingLogs = new List<LogEntity>();

        private class LogEntity
        {
            public string Name;
            public LogLevel Level;
            public object Message;
            public Exception Exception;
        }

        public WinFileLogger(string logFilePath, LogLevel logLevel)
        {
            if (mainThreadId == 0)
            {
                mainThreadId = Thread.CurrentThread.ManagedThreadId;
            }
            this.logFilePath = logFilePath;
            this.logLevel = logLevel;
        }

        public LogLevel Level
        {
            get { return logLevel; }
            set { logLevel = value; }
        }

        public bool IsInLogging { get; private set; }

        public void Attach()
        {
            if (attached)
            {
                return;
            }
            try
            {
                // FileShare.Read lets other readers open the file while it is being written.
                fileStreamWriter = new StreamWriter(new FileStream(logFilePath, FileMode.Create, FileAccess.Write, FileShare.Read), Encoding.Unicode);
            }
            catch (Exception)
            {
                // If the file cannot be opened, the logger stays detached and never subscribes, so
                // no message reaches a missing writer.
                return;
            }
            LogManager.Log += OnLog;
            attached = true;
        }

        public void Detach()
        {
            if (!attached)
            {
                return;
            }
            LogManager.Log -= OnLog;
            Flush();
            attached = false;

            if (fileStreamWriter != null)
            {
                fileStreamWriter.Flush();
                fileStreamWriter.Close();
            }
        }

        private void OnLog(LogSource source, LogLevel level, object message, Exception exception)
        {
            // This compares enum order: with Level set to Warn, Info and lower are dropped, while
            // Warn, Error and Fatal pass.
            if (level < logLevel)
            {
                return;
            }

            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                // Draining the queue first keeps earlier lines from other threads ahead of this
                // newer one.
                Flush();
                WriteLog(source.Name, level, message, exception);
            }
            else
            {
                PendLog(source.Name, level, message, exception);
            }
        }

        private void PendLog(string name, LogLevel level, object message, Exception exception)
        {
            lock (pendingLogs)
            {
                pendingLogs.Add(new LogEntity
                {
                    Name = name,
                    Level = level,
                    Message = message,
                    Exception = exception,
                });
            }    
        }

        public void Flush()
        {
            // There is no writer until Attach succeeds, so the call returns early before then.
            if (!attached)
            {
                return;
            }
            lock (pendingLogs)
            {
                foreach (LogEntity entity in pendingLogs)
                {
                    WriteLog(entity.Name, entity.Level, entity.Message, entity.Exception);
                }
                pendingLogs.Clear();
                // The writer is flushed on every main-thread message, so lines reach the file
                // without waiting for Detach.
                fileStreamWriter.Flush();
            }
        }

        private void WriteLog(string name, LogLevel level, object message, Exception exception)
        {
            // Example: source "Net", level Warn and message "timeout" give "[Net] WARN  timeout",
            // and any exception is added on the next line.
            string logString = string.Format("[{0}] {1} {2}", name, LevelStrings[(int) level], message);
            if (exception != null)
            {
                logString += "\n" + exception;
            }
            // IsInLogging is true only while WriteLine runs.
            IsInLogging = true;
            fileStreamWriter.WriteLine(logString);
            IsInLogging = false;
        }

        /// <summary>
        /// Indexed by the LogLevel integer, from All at 0 to Off at 7. The names are padded to five
        /// characters so the message column lines up.
        /// </summary>
        private static readonly string[] LevelStrings =
        {
            string.Empty,
            "TRACE",
            "DEBUG",
            "INFO ",
            "WARN ",
            "ERROR",
            "FATAL",
            "OFF  ",
        };
    }
}
