/*
 * Declares a leveled logger: option sets per level, a Debug switch, plain and formatted overloads
 * from Fatal to Debug, exception logging, flush and shutdown, and three entry points that hand
 * back an ILoggerWithCallerInfo.
 */
using System;
using System.Runtime.CompilerServices;

namespace MivoRia.Common.Interfaces.Core
{
    public interface ILogger
    {
        LoggerOptions OptionsDebug { get; }
        LoggerOptions OptionsError { get; }
        LoggerOptions OptionsInfo { get; }
        LoggerOptions OptionsWarn { get; }

        bool AllowDebug { get; set; }
        void Start(string processNameVersion);
        void Debug(string msg);
        void Debug(string msg, params object[] args);
        void Error(string msg);
        void Error(string msg, params object[] args);
        /// <summary>An error with its exception (logged as Exception does).</summary>
        void Error(Exception ex, string msg, params object[] args) => Exception(ex, msg, args);
        /// <summary>
        /// msg defaults to null, so Exception(ex) alone is a valid call.
        /// </summary>
        void Exception(Exception ex, string msg = null, params object[] args);
        void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args);
        void Fatal(string msg);
        void Fatal(string msg, params object[] args);
        void Flush();
        void Info(string msg);
        void Info(string msg, params object[] args);
        void Warn(string msg);
        void Warn(string msg, params object[] args);
        /// <summary>
        /// The compiler fills the three Caller* parameters at each call site, so a caller passes at
        /// most the level, which defaults to Debug.
        /// </summary>
        ILoggerWithCallerInfo Allow(LoggerLevel level = LoggerLevel.Debug, [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = default);
        ILoggerWithCallerInfo From([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = default);
        ILoggerWithCallerInfo InBackground([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = default);
        void Shutdown();
    }
}
