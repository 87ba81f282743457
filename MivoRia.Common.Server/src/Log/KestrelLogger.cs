/*
 * Adapts the Microsoft.Extensions.Logging interface used by Kestrel onto the application's own
 * logger. Entries that carry an exception go to the logger's Exception method unless their message
 * starts with the ignored prefix. Other entries are forwarded only at Warning, Error or Critical,
 * and lower levels are dropped.
 */
using MivoRia.Common.Interfaces.Core;
using Microsoft.Extensions.Logging;
using System;

namespace MivoRia.Common.Server.Log
{
    /// <seealso cref="Microsoft.Extensions.Logging.ILogger" />
    public class KestrelLogger : Microsoft.Extensions.Logging.ILogger
    {
        readonly MivoRia.Common.Interfaces.Core.ILogger _log = null;

        public KestrelLogger(MivoRia.Common.Interfaces.Core.ILogger log)
        {
            _log = log;
        }


        /// <summary>
        /// When false, the email flag is removed from the error options used for exception entries.
        /// </summary>
        public bool IsExceptionEmailEnabled { get; set; }

        #region Overrideable

        /// <summary>
        /// Exception entries whose formatted message starts with this text are discarded entirely.
        /// </summary>
        private static readonly string ExceptionMessageStartToIgnore = "WebMonitorService - Connection";

        /// <summary>
        /// Gets the message from the state
        /// </summary>
        /// <typeparam name="TState"></typeparam>
        /// <param name="state"></param>
        /// <param name="formatter"></param>
        /// <returns></returns>
        public virtual string GetMessage<TState>(TState state, Func<TState, Exception, string> formatter)
        {
            // Passes null as the exception, so the text comes from the state alone; derived
            // classes may override this.
            return formatter(state, null);
        }
        #endregion


        public IDisposable BeginScope<TState>(TState state)
        {
            // Callers get no scope object, so scopes have no effect.
            return null;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level reports as enabled, so the switch in Log does the filtering.
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (exception != null)
            {
                string msg = GetMessage(state, formatter);
                if (!msg.StartsWith(ExceptionMessageStartToIgnore))
                {
                    // The AND with the inverted MSG_TO_EMAIL flag clears only that bit and keeps
                    // every other flag in OptionsError.
                    LoggerOptions options = IsExceptionEmailEnabled ? _log.OptionsError : (LoggerOptions)(_log.OptionsError & ~LoggerOptions.MSG_TO_EMAIL);
                    _log?.Exception(exception, options, LoggerLevel.USER, msg);
                }
                // Returning here keeps an exception entry from also being logged a second time by
                // its level.
                return;
            }
            switch (logLevel)
            {
                case LogLevel.Warning:
                    _log?.Warn(GetMessage(state, formatter));
                    break;
                case LogLevel.Error:
                    _log?.Error(GetMessage(state, formatter));
                    break;
                case LogLevel.Critical:
                    _log?.Fatal(GetMessage(state, formatter));
                    break;
                // Trace, Debug, Information and None all end up here and are dropped.
                default:
                    break;
            }
        }
    }
}
