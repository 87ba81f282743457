/*
 * Wraps an existing ILog so every message and format string it passes on starts with a bracketed
 * context tag. Each logging call goes to the wrapped logger with the same level, exception, format
 * provider and arguments, and only the message or format string is changed, by Decorate or
 * DecorateFormat. The level-enabled flags pass through unchanged. The context is fixed at
 * construction and shared by all calls.
 */
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Plugins.LogDecorator.Internal
{
    /// <summary>
    /// Members are virtual, so a subclass can override single levels while the rest keep the
    /// prefixing.
    /// </summary>
    internal class Log : ILog
    {
        private readonly ILog _log;
        /// <summary>
        /// Tag placed in square brackets before each message. It may be empty, which gives a bare
        /// "[]" prefix, as happens when LoggerServices is built with only the inner factory.
        /// </summary>
        private readonly string _context;


        /// <summary>
        /// Both arguments are required, and a null for either throws ArgumentNullException, so a
        /// constructed instance never forwards to null.
        /// </summary>
        public Log(ILog log, string context)
        {
            _log = log ?? throw new ArgumentNullException(nameof(log));
            _context = context ?? throw new ArgumentNullException(nameof(context));
        }

        /// <summary>
        /// Not decorated: these only report whether the wrapped logger would emit a level, so the
        /// callers see the wrapped logger's settings.
        /// </summary>
        public virtual bool IsFatalEnabled => _log.IsFatalEnabled;

        public virtual bool IsWarnEnabled => _log.IsWarnEnabled;

        public virtual bool IsInfoEnabled => _log.IsInfoEnabled;

        public virtual bool IsDebugEnabled => _log.IsDebugEnabled;

        public virtual bool IsErrorEnabled => _log.IsErrorEnabled;

        public virtual void Debug(object message) => _log.Debug(Decorate(message));

        public virtual void Debug(object message, Exception exception) => _log.Debug(Decorate(message), exception);

        /// <summary>
        /// Only the format string gets the prefix, and the provider and arguments reach the wrapped
        /// logger untouched. Because the tag comes before the format text, placeholders such as {0}
        /// still map to the same arguments.
        /// </summary>
        public virtual void DebugFormat(IFormatProvider provider, string format, params object[] args) => _log.DebugFormat(provider, DecorateFormat(format), args);

        public virtual void DebugFormat(string format, params object[] args) => _log.DebugFormat(DecorateFormat(format), args);

        public virtual void DebugFormat(string format, object arg0) => _log.DebugFormat(DecorateFormat(format), arg0);

        public virtual void DebugFormat(string format, object arg0, object arg1, object arg2) => _log.DebugFormat(DecorateFormat(format), arg0, arg1, arg2);

        public virtual void DebugFormat(string format, object arg0, object arg1) => _log.DebugFormat(DecorateFormat(format), arg0, arg1);

        public virtual void Error(object message) => _log.Error(Decorate(message));

        public virtual void Error(object message, Exception exception) => _log.Error(Decorate(message), exception);

        public virtual void ErrorFormat(string format, object arg0, object arg1, object arg2) => _log.ErrorFormat(DecorateFormat(format), arg0, arg1, arg2);

        public virtual void ErrorFormat(IFormatProvider provider, string format, params object[] args) => _log.ErrorFormat(provider, DecorateFormat(format), args);

        public virtual void ErrorFormat(string format, object arg0, object arg1) => _log.ErrorFormat(DecorateFormat(format), arg0, arg1);

        public virtual void ErrorFormat(string format, object arg0) => _log.ErrorFormat(DecorateFormat(format), arg0);

        public virtual void ErrorFormat(string format, params object[] args) => _log.ErrorFormat(DecorateFormat(format), args);

        public virtual void Fatal(object message) => _log.Fatal(Decorate(message));

        public virtual void Fatal(object message, Exception exception) => _log.Fatal(Decorate(message), exception);

        public virtual void FatalFormat(string format, object arg0, object arg1, object arg2) => _log.FatalFormat(DecorateFormat(format), arg0, arg1, arg2);

        public virtual void FatalFormat(string format, object arg0) => _log.FatalFormat(DecorateFormat(format), arg0);

        public virtual void FatalFormat(string format, params object[] args) => _log.FatalFormat(DecorateFormat(format), args);

        public virtual void FatalFormat(IFormatProvider provider, string format, params object[] args) => _log.FatalFormat(provider, DecorateFormat(format), args);

        public virtual void FatalFormat(string format, object arg0, object arg1) => _log.FatalFormat(DecorateFormat(format), arg0, arg1);

        public virtual void Info(object message, Exception exception) => _log.Info(Decorate(message), exception);

        public virtual void Info(object message) => _log.Info(Decorate(message));

        public virtual void InfoFormat(string format, object arg0, object arg1, object arg2) => _log.InfoFormat(DecorateFormat(format), arg0, arg1, arg2);

        public virtual void InfoFormat(string format, object arg0, object arg1) => _log.InfoFormat(DecorateFormat(format), arg0, arg1);

        public virtual void InfoFormat(string format, object arg0) => _log.InfoFormat(DecorateFormat(format), arg0);

        public virtual void InfoFormat(string format, params object[] args) => _log.InfoFormat(DecorateFormat(format), args);

        public virtual void InfoFormat(IFormatProvider provider, string format, params object[] args) => _log.InfoFormat(provider, DecorateFormat(format), args);

        public virtual void Warn(object message) => _log.Warn(Decorate(message));

        public virtual void Warn(object message, Exception exception) => _log.Warn(Decorate(message), exception);

        public virtual void WarnFormat(string format, object arg0, object arg1) => _log.WarnFormat(DecorateFormat(format), arg0, arg1);

        public virtual void WarnFormat(string format, object arg0) => _log.WarnFormat(DecorateFormat(format), arg0);

        public virtual void WarnFormat(string format, params object[] args) => _log.WarnFormat(DecorateFormat(format), args);

        public virtual void WarnFormat(IFormatProvider provider, string format, params object[] args) => _log.WarnFormat(provider, DecorateFormat(format), args);

        public virtual void WarnFormat(string format, object arg0, object arg1, object arg2) => _log.WarnFormat(DecorateFormat(format), arg0, arg1, arg2);

        /// <summary>
        /// Builds the text by string interpolation, so a non-string message such as a StringBuilder
        /// is first turned into its string form, and a null message leaves only the tag. For
        /// example, context "web-a1b2-T7" and message "Started" give "[web-a1b2-T7]Started".
        /// </summary>
        private object Decorate(object message) => $"[{_context}]{message}";

        /// <summary>
        /// Reuses Decorate for format strings. The cast cannot fail because Decorate always returns
        /// an interpolated string, and a null format becomes just the tag.
        /// </summary>
        private string DecorateFormat(object format) => (string)Decorate(format);
    }
}
