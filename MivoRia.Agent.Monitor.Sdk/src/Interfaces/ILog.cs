using System;

namespace MivoRia.Agent.Monitor.Sdk.Interfaces
{
    /// <summary>
    /// The logger a monitor writes to (log4net-shaped); Hosting's LogAdapter implements it.
    /// </summary>
    public interface ILog
    {
        /// <summary>
        /// The Is*Enabled flags let a caller skip building a message that the level would drop.
        /// </summary>
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }

        /// <summary>
        /// message is an object, so any value can be logged; turning it into text is left to the
        /// logger.
        /// </summary>
        void Debug(object message);
        /// <summary>
        /// The exception is passed apart from the message text.
        /// </summary>
        void Debug(object message, Exception exception);
        /// <summary>
        /// The Format methods take a composite format string; the overloads with one to three
        /// arguments avoid the params array.
        /// </summary>
        void DebugFormat(string format, params object[] args);
        void DebugFormat(string format, object arg0);
        void DebugFormat(string format, object arg0, object arg1);
        void DebugFormat(string format, object arg0, object arg1, object arg2);
        /// <summary>
        /// The provider sets the culture used to format the arguments.
        /// </summary>
        void DebugFormat(IFormatProvider provider, string format, params object[] args);

        void Info(object message);
        void Info(object message, Exception exception);
        void InfoFormat(string format, params object[] args);
        void InfoFormat(string format, object arg0);
        void InfoFormat(string format, object arg0, object arg1);
        void InfoFormat(string format, object arg0, object arg1, object arg2);
        void InfoFormat(IFormatProvider provider, string format, params object[] args);

        void Warn(object message);
        void Warn(object message, Exception exception);
        void WarnFormat(string format, params object[] args);
        void WarnFormat(string format, object arg0);
        void WarnFormat(string format, object arg0, object arg1);
        void WarnFormat(string format, object arg0, object arg1, object arg2);
        void WarnFormat(IFormatProvider provider, string format, params object[] args);

        void Error(object message);
        void Error(object message, Exception exception);
        void ErrorFormat(string format, params object[] args);
        void ErrorFormat(string format, object arg0);
        void ErrorFormat(string format, object arg0, object arg1);
        void ErrorFormat(string format, object arg0, object arg1, object arg2);
        void ErrorFormat(IFormatProvider provider, string format, params object[] args);

        void Fatal(object message);
        void Fatal(object message, Exception exception);
        void FatalFormat(string format, params object[] args);
        void FatalFormat(string format, object arg0);
        void FatalFormat(string format, object arg0, object arg1);
        void FatalFormat(string format, object arg0, object arg1, object arg2);
        void FatalFormat(IFormatProvider provider, string format, params object[] args);
    }

    /// <summary>
    /// Hands out a logger per class.
    /// </summary>
    public interface ILoggerServices
    {
        /// <summary>
        /// A logger is looked up by Type; pass the calling class, e.g. typeof(PortUrlProcessor).
        /// </summary>
        ILog GetLogger(Type type);
    }
}
