/*
 * Writes log messages at or above a chosen level to the Unity console through Debug.Log,
 * Debug.LogWarning and Debug.LogError, one line each. Attach subscribes to LogManager.Log. A
 * message raised on the main thread is written at once, after the entries queued by other threads
 * are drained; other threads only append to pendingLogs under a lock, and Flush (called every
 * frame by ApplicationComponent) writes them. IsInLogging is true while a line is being written,
 * so ApplicationComponent does not feed the console line back into Common.Logging.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Common.Logging;
using UnityEngine;

namespace Britevex
{
    public sealed class UnityDebugLogger
    {
        private static int mainThreadId;

        private bool attached;
        private LogLevel logLevel;
        private bool showDateTime;
        private readonly List<LogEntity> pendingLogs = new List<LogEntity>();

        private class LogEntity
        {
            public string Name;
            public LogLevel Level;
            public object Message;
            public Exception Exception;
        }

        /// <param name="showDateTime">Starts each line with the local time.</param>
        public UnityDebugLogger(LogLevel logLevel, bool showDateTime)
        {
            if (mainThreadId == 0)
            {
                mainThreadId = Thread.CurrentThread.ManagedThreadId;
            }
            this.logLevel = logLevel;
            this.showDateTime = showDateTime;
        }

        public bool IsInLogging { get; private set; }

        public void Attach()
        {
            if (attached)
            {
                return;
            }
            LogManager.Log += OnLog;
            attached = true;
        }

        private void OnLog(LogSource source, LogLevel level, object message, Exception exception)
        {
            if (level < logLevel)
            {
                return;
            }

            if (Thread.CurrentThread.ManagedThreadId == mainThreadId)
            {
                Flush();
                WriteLog(source.Name, level, message, exception);
            }
            else
            {
                lock (pendingLogs)
                {
                    pendingLogs.Add(new LogEntity
                    {
                        Name = source.Name,
                        Level = level,
                        Message = message,
                        Exception = exception,
                    });
                }
            }
        }

        public void Flush()
        {
            lock (pendingLogs)
            {
                foreach (LogEntity entity in pendingLogs)
                {
                    WriteLog(entity.Name, entity.Level, entity.Message, entity.Exception);
                }
                pendingLogs.Clear();
            }
        }

        private void WriteLog(string name, LogLevel level, object message, Exception exception)
        {
            // Example: source "Net", level Warn and message "timeout" give "[Net] timeout" through
            // Debug.LogWarning; any exception is added on the next line.
            string logString = string.Format("[{0}] {1}", name, message);
            if (showDateTime)
            {
                logString = DateTime.Now.ToString("HH:mm:ss.fff ") + logString;
            }
            if (exception != null)
            {
                logString += "\n" + exception;
            }

            IsInLogging = true;
            if (level >= LogLevel.Error)
            {
                Debug.LogError(logString);
            }
            else if (level == LogLevel.Warn)
            {
                Debug.LogWarning(logString);
            }
            else
            {
                Debug.Log(logString);
            }
            IsInLogging = false;
        }
    }
}
