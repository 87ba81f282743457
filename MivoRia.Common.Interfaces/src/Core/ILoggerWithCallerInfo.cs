/*
 * Fluent logging surface handed out by ILogger's Allow, From and InBackground. The four option
 * methods return the same interface, so they chain before a log call, and each of the five levels
 * has four overloads: format string with args, a Func<string>, an exception with an optional
 * message, and an exception with a Func<string>.
 */
using System;

namespace MivoRia.Common.Interfaces.Core
{
    public interface ILoggerWithCallerInfo
    {
        #region With Options
        /// <summary>
        /// Because each option method returns an ILoggerWithCallerInfo,
        /// log.From().WithoutEmail().Info("x") is a single expression.
        /// </summary>
        ILoggerWithCallerInfo WithEmail();
        ILoggerWithCallerInfo WithoutEmail();
        ILoggerWithCallerInfo WithOptions(LoggerOptions opts);
        ILoggerWithCallerInfo WithoutOptions(LoggerOptions opts);
        #endregion

        #region Debug
        void Debug(string msg, params object[] args);
        void Debug(Func<string> func);
        /// <summary>
        /// msg defaults to null, so an exception can be logged with no text.
        /// </summary>
        void Debug(Exception ex, string msg = null, params object[] args);
        void Debug(Exception ex, Func<string> func);
        #endregion

        #region Error
        void Error(string msg, params object[] args);
        void Error(Func<string> func);
        void Error(Exception ex, string msg = null, params object[] args);
        void Error(Exception ex, Func<string> func);
        #endregion

        #region Fatal
        void Fatal(string msg, params object[] args);
        void Fatal(Func<string> func);
        void Fatal(Exception ex, string msg = null, params object[] args);
        void Fatal(Exception ex, Func<string> func);
        #endregion

        #region Info
        void Info(string msg, params object[] args);
        void Info(Func<string> func);
        void Info(Exception ex, string msg = null, params object[] args);
        void Info(Exception ex, Func<string> func);
        #endregion Info

        #region Warn
        void Warn(string msg, params object[] args);
        void Warn(Func<string> func);
        void Warn(Exception ex, string msg = null, params object[] args);
        void Warn(Exception ex, Func<string> func);
        #endregion Warn
    }
}
