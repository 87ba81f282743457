/*
 * Adapts the monitor SDK's ILoggerServices to the application's Logger. GetLogger wraps the shared
 * Logger in a new LogImpl whose context prefix is the requesting type's short name plus a dot.
 * Every LogImpl method funnels into a per-level *FormatImpl helper that prefixes the context and
 * runs the Logger call through SafeExec, which swallows any exception. Debug output is gated by
 * Logger.AllowDebug, while error, fatal, info and warn are always reported as enabled.
 * IFormatProvider overloads drop the provider, and exceptions passed alongside a message are
 * written separately through Logger.Exception.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using MivoRia.Common.Core.Log;
using System;
using System.Linq;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Used temporarily to appease the CP.Agent.Monitor.Hosting framework and provide some logging while testing
    /// the Legacy version of the framework.
    /// </summary>
    public class TemporaryLoggerBridge : ILoggerServices
    {
        /// <summary>
        /// Single Logger shared by every LogImpl this bridge hands out.
        /// </summary>
        private Logger _log;

        /// <summary>
        /// Returns an ILog object using the specified type name
        /// </summary>
        /// <param name="type">Type to use as part of the logging context</param>
        /// <returns>ILog object</returns>
        ILog ILoggerServices.GetLogger(Type type)
        {
            // Explicit implementation, so callers reach it only through an ILoggerServices
            // reference.
            return this.GetLoggerImpl(type);
        }

        /// <summary>
        /// Bridge from CP.Agent.Monitor.Sdk.Interfaces.ILoggerServices to MivoRia.Common.Core.Log.Logger.
        /// </summary>
        /// <param name="log"></param>
        public TemporaryLoggerBridge(Logger log)
        {
            _log = log;
        }

        #region Private Methods

        private ILog GetLoggerImpl(Type type)
        {
            // Uses the short type name, so same-named types in different namespaces share a
            // prefix; a null type yields the "<unknown-logger>" context.
            return new LogImpl(_log, (type != null) ? type.Name : "<unknown-logger>");
        }
        #endregion

        #region Private Class

        /// <summary>
        /// Holds no state besides the Logger and prefix, so a new instance per GetLogger call is
        /// cheap.
        /// </summary>
        private class LogImpl : ILog
        {
            private Logger _log;
            private string _context;

            public LogImpl(Logger log, string context)
            {
                _log = log;
                // The trailing dot separates context from message, e.g. type Worker and message
                // "Started" produce "Worker.Started".
                _context = context + ".";
            }

            #region ILog Members

            /// <summary>
            /// Tracks the Logger's setting live rather than caching it, so a later change to
            /// AllowDebug takes effect here.
            /// </summary>
            public bool IsDebugEnabled => _log.AllowDebug;

            /// <summary>
            /// The non-debug levels report as always enabled; filtering for them, if any, is left
            /// to the Logger.
            /// </summary>
            public bool IsErrorEnabled => true;

            public bool IsFatalEnabled => true;

            public bool IsInfoEnabled => true;

            public bool IsWarnEnabled => true;

            public void Debug(object message)
            {
                // Each single-argument level method delegates to its two-argument form with a null
                // exception.
                this.Debug(message, null);
            }

            public void Debug(object message, Exception exception)
            {
                if (_log.AllowDebug)
                {
                    // A null message becomes an empty string, leaving only the context prefix,
                    // e.g. "Worker.".
                    this.DebugFormatImpl((message ?? string.Empty).ToString());

                    if (exception != null)
                    {
                        // The exception is logged after the message, outside SafeExec, so a
                        // failure in Logger.Exception is not caught here.
                        _log.Exception(exception);
                    }
                }
            }

            public void DebugFormat(string format, object arg0)
            {
                this.DebugFormatImpl(format, arg0);
            }

            public void DebugFormat(string format, params object[] args)
            {
                this.DebugFormatImpl(format, args);
            }

            /// <summary>
            /// The provider is ignored; the Logger applies its own formatting to the arguments.
            /// </summary>
            public void DebugFormat(IFormatProvider provider, string format, params object[] args)
            {
                this.DebugFormatImpl(format, args);
            }

            public void DebugFormat(string format, object arg0, object arg1)
            {
                this.DebugFormatImpl(format, arg0, arg1);
            }

            public void DebugFormat(string format, object arg0, object arg1, object arg2)
            {
                this.DebugFormatImpl(format, arg0, arg1, arg2);
            }

            public void Error(object message)
            {
                this.Error(message, null);
            }

            public void Error(object message, Exception exception)
            {
                // Unlike Debug, there is no enabled check, so the message and any exception are
                // always passed on.
                this.ErrorFormatImpl((message ?? string.Empty).ToString());

                if (exception != null)
                {
                    _log.Exception(exception);
                }
            }

            public void ErrorFormat(string format, object arg0)
            {
                this.ErrorFormatImpl(format, arg0);
            }

            public void ErrorFormat(string format, params object[] args)
            {
                this.ErrorFormatImpl(format, args);
            }

            /// <summary>
            /// The provider is dropped here as well, as in every IFormatProvider overload of this
            /// class.
            /// </summary>
            public void ErrorFormat(IFormatProvider provider, string format, params object[] args)
            {
                this.ErrorFormatImpl(format, args);
            }

            public void ErrorFormat(string format, object arg0, object arg1)
            {
                this.ErrorFormatImpl(format, arg0, arg1);
            }

            public void ErrorFormat(string format, object arg0, object arg1, object arg2)
            {
                this.ErrorFormatImpl(format, arg0, arg1, arg2);
            }

            public void Fatal(object message)
            {
                this.Fatal(message, null);
            }

            public void Fatal(object message, Exception exception)
            {
                // Fatal messages follow the same pattern as Error: message first, then the
                // exception as its own entry.
                this.FatalFormatImpl((message ?? string.Empty).ToString());

                if (exception != null)
                {
                    _log.Exception(exception);
                }
            }

            public void FatalFormat(string format, object arg0)
            {
                this.FatalFormatImpl(format, arg0);
            }

            public void FatalFormat(string format, params object[] args)
            {
                this.FatalFormatImpl(format, args);
            }

            /// <summary>
            /// Provider ignored, matching the other levels.
            /// </summary>
            public void FatalFormat(IFormatProvider provider, string format, params object[] args)
            {
                this.FatalFormatImpl(format, args);
            }

            public void FatalFormat(string format, object arg0, object arg1)
            {
                this.FatalFormatImpl(format, arg0, arg1);
            }

            public void FatalFormat(string format, object arg0, object arg1, object arg2)
            {
                this.FatalFormatImpl(format, arg0, arg1, arg2);
            }

            public void Info(object message)
            {
                this.Info(message, null);
            }

            public void Info(object message, Exception exception)
            {
                // Info is written unconditionally, with a null message reduced to the bare context
                // prefix.
                this.InfoFormatImpl((message ?? string.Empty).ToString());

                if (exception != null)
                {
                    _log.Exception(exception);
                }
            }

            public void InfoFormat(string format, object arg0)
            {
                this.InfoFormatImpl(format, arg0);
            }

            public void InfoFormat(string format, params object[] args)
            {
                this.InfoFormatImpl(format, args);
            }

            /// <summary>
            /// Provider ignored, matching the other levels.
            /// </summary>
            public void InfoFormat(IFormatProvider provider, string format, params object[] args)
            {
                this.InfoFormatImpl(format, args);
            }

            public void InfoFormat(string format, object arg0, object arg1)
            {
                this.InfoFormatImpl(format, arg0, arg1);
            }

            public void InfoFormat(string format, object arg0, object arg1, object arg2)
            {
                this.InfoFormatImpl(format, arg0, arg1, arg2);
            }

            public void Warn(object message)
            {
                this.Warn(message, null);
            }

            public void Warn(object message, Exception exception)
            {
                // Warn is written unconditionally; any exception is logged after the message.
                this.WarnFormatImpl((message ?? string.Empty).ToString());

                if (exception != null)
                {
                    _log.Exception(exception);
                }
            }

            public void WarnFormat(string format, object arg0)
            {
                this.WarnFormatImpl(format, arg0);
            }

            public void WarnFormat(string format, params object[] args)
            {
                this.WarnFormatImpl(format, args);
            }

            /// <summary>
            /// Provider ignored, matching the other levels.
            /// </summary>
            public void WarnFormat(IFormatProvider provider, string format, params object[] args)
            {
                this.WarnFormatImpl(format, args);
            }

            public void WarnFormat(string format, object arg0, object arg1)
            {
                this.WarnFormatImpl(format, arg0, arg1);
            }

            public void WarnFormat(string format, object arg0, object arg1, object arg2)
            {
                this.WarnFormatImpl(format, arg0, arg1, arg2);
            }
            #endregion

            #region Private members

            /// <summary>
            /// A null format is treated as empty so the concatenation always yields at least the
            /// context.
            /// </summary>
            private string AsContext(string format)
            {
                return _context + (format ?? string.Empty);
            }

            private void DebugFormatImpl(string format, params object[] args)
            {
                // Checked here too because the DebugFormat overloads call this directly without
                // going through Debug; for Debug(object, Exception) the check simply repeats.
                if (_log.AllowDebug)
                {
                    // Arguments are forwarded unchanged; only the format string gains the context
                    // prefix.
                    this.SafeExec(() => _log.Debug(this.AsContext(format), args));
                }
            }

            private void ErrorFormatImpl(string format, params object[] args)
            {
                this.SafeExec(() => _log.Error(this.AsContext(format), args));
            }

            private void FatalFormatImpl(string format, params object[] args)
            {
                this.SafeExec(() => _log.Fatal(this.AsContext(format), args));
            }

            private void InfoFormatImpl(string format, params object[] args)
            {
                this.SafeExec(() => _log.Info(this.AsContext(format), args));
            }

            private void WarnFormatImpl(string format, params object[] args)
            {
                this.SafeExec(() => _log.Warn(this.AsContext(format), args));
            }

            /// <summary>
            /// Catches everything thrown by the wrapped call, so a failing log write never
            /// propagates to the monitor code that logged it.
            /// </summary>
            private void SafeExec(Action p)
            {
                try
                {
                    p();
                }
                catch (Exception)
                {
                    // Ignore logging errors
                }
            }
            #endregion

        }

        #endregion
    }
}
