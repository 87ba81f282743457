using System;
using Microsoft.Extensions.Logging;

namespace MivoRia.Common.Server.Log
{
    /// <summary>
    /// Attaches to Kestrel HTTP server and forwards log messages
    /// </summary>
    /// <remarks>
    /// This implementation is based on the `MockLogger` and `MockLoggerProvider` classes
    /// found in `server_tests/TestLogger.cs` in the dotnet-websockets GitHub repository.
    /// </remarks>
    public class KestrelLogger : ILogger 
    {
        /// <summary>
        /// Exceptions whose formatted message starts with this text are dropped entirely and not
        /// logged.
        /// </summary>
        private const string ExceptionMessageStartToIgnore = "WebMonitorService - Connection";

        private readonly Interfaces.Core.ILogger _log;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="log"></param>
        public KestrelLogger(Interfaces.Core.ILogger log)
        {
            _log = log;
        }

        public bool IsExceptionEmailEnabled { get; set; }

        public virtual string GetMessage<TState>(TState state, Func<TState, Exception, string> formatter)
        {
            // The exception is passed as null, so the text never includes exception details; those
            // are logged separately.
            return formatter(state, null);
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            // A null scope is allowed by the ILogger contract, and callers treat it as having
            // nothing to dispose.
            return null; // no scopes are implemented
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level reports as enabled; filtering happens in Log, where only Warning and
            // above are kept.
            return true;
        }

        public void Log<TState>(
            LogLevel logLevel, EventId eventId, TState state, Exception exception,
            Func<TState, Exception, string> formatter)
        {
            // Any entry that carries an exception takes this path whatever its level, and then
            // returns without reaching the level switch.
            if (exception != null)
            {
                string message = GetMessage(state, formatter);
                if (!message.StartsWith(ExceptionMessageStartToIgnore))
                {
                    // default configuration sends exceptions via email
                    // prevent an email from being sent with a web monitor exception
                    var logOptions = 
                        (IsExceptionEmailEnabled) ?
                        _log.OptionsError :
                        _log.OptionsError & ~Interfaces.Core.LoggerOptions.Email;
                    // Kestrel doesn't catch exceptions deterministically even with try-catch,
                    // so our only option is to log the exception out
                    _log?.Exception(exception, logOptions, 
                        Interfaces.Core.LoggerLevel.Error, message);
                }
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
                default:
                    // don't log Trace, Debug, Information or None
                    break;
            }                
        }
    } // class KestrelLogger
} // namespace MivoRia.Common.Server.Log
