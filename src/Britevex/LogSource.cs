/*
 * A Common.Logging logger that enables every level and sends every message, with itself as the
 * source, to LogManager.OnLog. AbstractLogger checks the Is...Enabled properties before it calls
 * WriteInternal, so filtering is left to the LogManager.Log handlers. ActLogger drops levels below
 * Info, and WinFileLogger drops levels below its Level.
 */
using System;
using Common.Logging;
using Common.Logging.Factory;

namespace Britevex
{
    /// <summary>
    /// Source of log.
    /// </summary>
    public class LogSource : AbstractLogger
    {
        private readonly string _name;

        /// <summary>
        /// Initializes a new instance of the <see cref="LogSource"/> class.
        /// </summary>
        /// <param name="name">The name.</param>
        public LogSource(string name)
        {
            // The name is kept as given; handlers concatenate or format it, so a null name shows
            // as empty brackets.
            _name = name;
        }

        /// <summary>
        /// Name of log source.
        /// </summary>
        /// <value>The name.</value>
        public string Name
        {
            get { return _name; }
        }

        #region ILog Members

        /// <summary>
        /// Is trace logging enabled?
        /// </summary>
        public override bool IsTraceEnabled
        {
            // All six properties return true, so no level is filtered out at this stage.
            get { return true; }
        }

        /// <summary>
        /// Is debug logging enabled?
        /// </summary>
        public override bool IsDebugEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Is error logging enabled?
        /// </summary>
        public override bool IsErrorEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Is fatal logging enabled?
        /// </summary>
        public override bool IsFatalEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Is info logging enabled?
        /// </summary>
        public override bool IsInfoEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Is warn logging enabled?
        /// </summary>
        public override bool IsWarnEnabled
        {
            get { return true; }
        }

        /// <summary>
        /// Actually sends the given log message to the given log level.
        /// </summary>
        /// <param name="level">The <see cref="LogLevel"/>.</param>
        /// <param name="message">The message.</param>
        /// <param name="exception">The exception.</param>
        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            // Passing this lets each handler read Name and tag the line with its source.
            LogManager.OnLog(this, level, message, exception);
        }

        #endregion
    }
}
