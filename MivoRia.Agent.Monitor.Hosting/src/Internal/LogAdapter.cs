/*
 * Adapts ILog calls onto one level-tagged sink. Every Debug, Info, Warn, Error and Fatal overload
 * reduces to a single string, which the two-argument LogMsg cuts to the truncation policy's
 * length. It then passes the string, with the context fixed at construction, to the overridable
 * three-argument LogMsg. Format overloads run string.Format first, and exception overloads append
 * a newline and the exception's text. The Is*Enabled properties compare against the global
 * policy's minimum level, but the message methods don't consult them.
 */
using MivoRia.Agent.Foundation.Logging.Interfaces;
using MivoRia.Agent.Monitor.Hosting.Interfaces;
using MivoRia.Agent.Monitor.Sdk.Interfaces;
using System;

namespace MivoRia.Agent.Monitor.Hosting.Internal
{
    internal class LogAdapter : ILog
    {
        /// <summary>
        /// Read once per process and used to put an exception's text on its own line after the
        /// message.
        /// </summary>
        private static readonly string Newline = Environment.NewLine;
        private string _Context
		{
            get;
        }
        private IGlobalLoggerPolicy _LoggerPolicy 
        {
            get;
        }
        private ILogAdapterPolicy _TruncationPolicy
		{
            get;
        }
        /// <summary>
        /// The truncation policy is required and checked once here, so LogMsg can rely on
        /// MaxLogLineLength being -1, 0 or positive; context is stored as given and sent with every
        /// message.
        /// </summary>
        public LogAdapter(IGlobalLoggerPolicy loggerPolicy, ILogAdapterPolicy truncationPolicy, string context)        
        {
            _LoggerPolicy = loggerPolicy;
            _TruncationPolicy = truncationPolicy ?? throw new ArgumentNullException(nameof(truncationPolicy));
            if (_TruncationPolicy.MaxLogLineLength <-1) 
                throw new ArgumentOutOfRangeException(nameof(ILogAdapterPolicy.MaxLogLineLength), $"{nameof(ILogAdapterPolicy.MaxLogLineLength)} can't be less than -1!");
            _Context = context;
        }

        /// <summary>
        /// Levels compare as integers, 1 for Debug up to 5 for Fatal, so a minimum of 3 enables
        /// Warn, Error and Fatal but not Info or Debug.
        /// </summary>
        public bool IsFatalEnabled => (int)((ILoggerPolicy)this._LoggerPolicy).MinimumLogLevel <= 5;

        public bool IsWarnEnabled => (int)((ILoggerPolicy)this._LoggerPolicy).MinimumLogLevel <= 3;

        public bool IsInfoEnabled => (int)((ILoggerPolicy)this._LoggerPolicy).MinimumLogLevel <= 2;

        public bool IsDebugEnabled => (int)((ILoggerPolicy)this._LoggerPolicy).MinimumLogLevel <= 1;

        public bool IsErrorEnabled => (int)((ILoggerPolicy)this._LoggerPolicy).MinimumLogLevel <= 4;

        /// <summary>
        /// The message must not be null, since ToString is called on it directly; the letter D tags
        /// the level for the final LogMsg.
        /// </summary>
        public void Debug(object message) => LogMsg("D", message.ToString());

        /// <summary>
        /// The combined text goes through the same truncation, so a long exception text can be cut
        /// off before its stack trace ends.
        /// </summary>
        public void Debug(object message, Exception exception) => Debug($"{message}{Newline}{exception}");

        /// <summary>
        /// string.Format throws FormatException when the placeholders don't match the arguments,
        /// before anything reaches LogMsg.
        /// </summary>
        public void DebugFormat(IFormatProvider provider, string format, params object[] args) => Debug(string.Format(provider, format, args));

        public void DebugFormat(string format, params object[] args) => Debug(string.Format(format, args));

        public void DebugFormat(string format, object arg0) => Debug(string.Format(format, arg0));

        public void DebugFormat(string format, object arg0, object arg1, object arg2) => Debug(string.Format(format, arg0, arg1, arg2));

        public void DebugFormat(string format, object arg0, object arg1) => Debug(string.Format(format, arg0, arg1));

        public void Error(object message) => LogMsg("E", message.ToString());

        public void Error(object message, Exception exception) => Error($"{message}{Newline}{exception}");

        public void ErrorFormat(IFormatProvider provider, string format, params object[] args) => Error(string.Format(provider, format, args));

        public void ErrorFormat(string format, params object[] args) => Error(string.Format(format, args));

        public void ErrorFormat(string format, object arg0) => Error(string.Format(format, arg0));

        public void ErrorFormat(string format, object arg0, object arg1, object arg2) => Error(string.Format(format, arg0, arg1, arg2));

        public void ErrorFormat(string format, object arg0, object arg1) => Error(string.Format(format, arg0, arg1));

        public void Fatal(object message) => LogMsg("F", message.ToString());

        public void Fatal(object message, Exception exception) => Fatal($"{message}{Newline}{exception}");

        public void FatalFormat(IFormatProvider provider, string format, params object[] args) => Fatal(string.Format(provider, format, args));

        public void FatalFormat(string format, params object[] args) => Fatal(string.Format(format, args));

        public void FatalFormat(string format, object arg0) => Fatal(string.Format(format, arg0));

        public void FatalFormat(string format, object arg0, object arg1, object arg2) => Fatal(string.Format(format, arg0, arg1, arg2));

        public void FatalFormat(string format, object arg0, object arg1) => Fatal(string.Format(format, arg0, arg1));

        public void Info(object message) => LogMsg("I", message.ToString());

        public void Info(object message, Exception exception) => Info($"{message}{Newline}{exception}");

        public void InfoFormat(IFormatProvider provider, string format, params object[] args) => Info(string.Format(provider, format, args));

        public void InfoFormat(string format, params object[] args) => Info(string.Format(format, args));

        public void InfoFormat(string format, object arg0) => Info(string.Format(format, arg0));

        public void InfoFormat(string format, object arg0, object arg1, object arg2) => Info(string.Format(format, arg0, arg1, arg2));

        public void InfoFormat(string format, object arg0, object arg1) => Info(string.Format(format, arg0, arg1));

        public void Warn(object message) => LogMsg("W", message.ToString());

        public void Warn(object message, Exception exception) => Warn($"{message}{Newline}{exception}");

        public void WarnFormat(IFormatProvider provider, string format, params object[] args) => Warn(string.Format(provider, format, args));

        public void WarnFormat(string format, params object[] args) => Warn(string.Format(format, args));

        public void WarnFormat(string format, object arg0) => Warn(string.Format(format, arg0));

        public void WarnFormat(string format, object arg0, object arg1, object arg2) => Warn(string.Format(format, arg0, arg1, arg2));

        public void WarnFormat(string format, object arg0, object arg1) => Warn(string.Format(format, arg0, arg1));

        /// <summary>
        /// Last step of every logging call, receiving the level letter, the context and the already
        /// truncated message; being public and virtual, it is where a derived type receives each
        /// finished line.
        /// </summary>
        public virtual void LogMsg(string level, string context, string message)
        {

        }

        protected void LogMsg(string level, string message)
        {
            var (length, suffix) = (_TruncationPolicy.MaxLogLineLength, _TruncationPolicy.TruncationSuffix);
            switch(length)
            {
                // -1 means no limit, so the message is forwarded unchanged.
                case -1:
                    break;
                // 0 drops the text entirely while still forwarding the level and context.
                case 0:
                    message = string.Empty;
                    break;
                default:
                    // Only longer messages are cut: with a limit of 10 and suffix "...", a
                    // 15-character message becomes its first 10 characters plus "...", 13 in all,
                    // so the suffix can push the result past the limit.
                    if (message.Length > length)
                        message = $"{message.AsSpan(0, length)}{suffix}";
                    break;
            }

            LogMsg(level, _Context, message);
        }
    }
}
