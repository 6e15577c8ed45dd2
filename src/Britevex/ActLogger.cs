/*
 * Subscribes to LogManager.Log and turns each message at Info level or above into the matching
 * ActLogManager call, with the source name in brackets in front. Attach and Detach check a flag,
 * so repeated calls never add or remove the handler twice.
 */
using System;
using Common.Logging;

namespace Britevex
{
    public sealed class ActLogger
    {
        private bool attached;

        public void Attach()
        {
            if (attached)
            {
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
            attached = false;
        }

        private void OnLog(LogSource source, global::Common.Logging.LogLevel level, object message, Exception exception)
        {
            // In Common.Logging's level order, values below Info are All, Trace and Debug, which are
            // dropped here. Off passes this check but matches no branch below.
            if (level < global::Common.Logging.LogLevel.Info)
            {
                return;
            }

            string messageWithException;
            if (exception == null)
            {
                messageWithException = "[" + source.Name + "]" + message;
            }
            else
            {
                // Example: source "Net", message "timeout" and an exception give "[Net]timeout,
                // e=" followed by the exception's ToString text.
                messageWithException = "[" + source.Name + "]" + message + ", e=" + exception;
            }

            if (level == global::Common.Logging.LogLevel.Info)
            {
                G.ActLogManager.LogInfo(messageWithException);
            }
            else if (level == global::Common.Logging.LogLevel.Warn)
            {
                G.ActLogManager.LogWarn(messageWithException);
            }
            else if (level == global::Common.Logging.LogLevel.Error)
            {
                G.ActLogManager.LogError(messageWithException);
            }
            else if (level == global::Common.Logging.LogLevel.Fatal)
            {
                G.ActLogManager.LogFatal(messageWithException);
            }
        }
    }
}
