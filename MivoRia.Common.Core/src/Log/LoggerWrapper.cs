/*
 * Adapts a concrete Logger to the ILogger interface by forwarding every member to the wrapped
 * instance without adding behaviour. LoggerSingletonMultiFile stores each logger it creates
 * through this type, so callers get the ILogger surface while the Logger keeps its own state. The
 * per-level option masks are exposed read-only, while AllowDebug is passed through in both
 * directions.
 */
using System;
using System.Runtime.CompilerServices;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    public class LoggerWrapper : ILogger
    {
        #region Ctors

        public LoggerWrapper(Logger logger)
        {
            // No null check: a null logger is accepted here, and every later member call then
            // throws NullReferenceException.
            _logger = logger;
        }

        #endregion

        #region Fields

        Logger _logger;

        #endregion

        #region Properties

        public LoggerOptions OptionsDebug
        {
            get { return _logger.OptionsDebug; }
        }

        public LoggerOptions OptionsError
        {
            get { return _logger.OptionsError; }
        }

        public LoggerOptions OptionsInfo
        {
            get { return _logger.OptionsInfo; }
        }

        public LoggerOptions OptionsWarn
        {
            get { return _logger.OptionsWarn; }
        }

        public bool AllowDebug
        {
            get { return _logger.AllowDebug; }
            set { _logger.AllowDebug = value; }
        }

        #endregion

        #region Logging Methods

        /// <summary>
        /// Takes a process name and version, unlike the parameterless Start that
        /// LoggerSingletonMultiFile calls on the Logger directly.
        /// </summary>
        public void Start(string processNameVersion)
        {
            _logger.Start(processNameVersion);
        }

        public void Debug(string msg)
        {
            _logger.Debug(msg);
        }

        /// <summary>
        /// The args array is handed on as the same array, so formatting happens in Logger exactly
        /// as if it were called directly.
        /// </summary>
        public void Debug(string msg, params object[] args)
        {
            _logger.Debug(msg, args);
        }

        public void Error(string msg)
        {
            _logger.Error(msg);
        }

        public void Error(string msg, params object[] args)
        {
            _logger.Error(msg, args);
        }

        public void Exception(Exception ex, string msg = null, params object[] args)
        {
            _logger.Exception(ex, msg, args);
        }

        /// <summary>
        /// Both Exception overloads keep a null msg default, and the wrapper forwards null
        /// unchanged.
        /// </summary>
        public void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args)
        {
            _logger.Exception(ex, options, level, msg, args);
        }

        public void Fatal(string msg)
        {
            _logger.Fatal(msg);
        }

        public void Fatal(string msg, params object[] args)
        {
            _logger.Fatal(msg, args);
        }

        public void Flush()
        {
            _logger.Flush();
        }

        public void Info(string msg)
        {
            _logger.Info(msg);
        }

        public void Info(string msg, params object[] args)
        {
            _logger.Info(msg, args);
        }

        public void Warn(string msg)
        {
            _logger.Warn(msg);
        }

        public void Warn(string msg, params object[] args)
        {
            _logger.Warn(msg, args);
        }

        public ILoggerWithCallerInfo Allow(
            LoggerLevel level = LoggerLevel.Debug,
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            // The caller attributes are filled where the wrapper method is called. Passing them on
            // explicitly stops Logger's own defaults from recording this file and method instead.
            return _logger.Allow(level, callerFile, callerName, callerLine);
        }

        public ILoggerWithCallerInfo From(
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            return _logger.From(callerFile, callerName, callerLine);
        }

        public ILoggerWithCallerInfo InBackground(
            [CallerFilePath] string callerFile = "",
            [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            // Same explicit hand-off of caller file, member and line as Allow and From, so the
            // background entry points at the original call site.
            return _logger.InBackground(callerFile, callerName, callerLine);
        }

        /// <summary>
        /// LoggerSingletonMultiFile.Finish calls this for each logger it holds.
        /// </summary>
        public void Shutdown()
        {
            _logger.Shutdown();
        }

        #endregion
    }
}
