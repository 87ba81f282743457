/*
 * Adapts logging calls to ILogger: each of the adapter's Debug, Error, Fatal, Info and Warn
 * methods formats with string.Format and ends in the virtual three-argument LogMsg, with a
 * one-letter level code and a fixed "Context" string. From and Allow return a LoggerWithCallerInfo
 * that prefixes messages with the caller's file, member and line and holds per-instance option
 * masks. InBackground wraps such a logger so each call becomes an Action queued on one
 * BackgroundDispatcher, created on first use and shared by later InBackground calls on the same
 * adapter.
 */
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Interfaces.Core;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace MivoRia.Agent.Services.TestEng.Legacy.Internal
{
    public class HarmonyLogAdapter : ILogger
    {
        /// <summary>
        /// Per-level routing flags, exposed through the Options* properties; Debug, Info and Warn
        /// start with Environment, DbLog and File, and Error and Fatal also add Email. The
        /// caller-info logger merges one of these with its own masks before each exception call.
        /// </summary>
        private MivoRia.Common.Interfaces.Core.LoggerOptions _optionsDebug = MivoRia.Common.Interfaces.Core.LoggerOptions.Environment | MivoRia.Common.Interfaces.Core.LoggerOptions.DbLog | MivoRia.Common.Interfaces.Core.LoggerOptions.File;
        private MivoRia.Common.Interfaces.Core.LoggerOptions _optionsError = MivoRia.Common.Interfaces.Core.LoggerOptions.Environment | MivoRia.Common.Interfaces.Core.LoggerOptions.File | MivoRia.Common.Interfaces.Core.LoggerOptions.Email | MivoRia.Common.Interfaces.Core.LoggerOptions.DbLog;
        private MivoRia.Common.Interfaces.Core.LoggerOptions _optionsFatal = MivoRia.Common.Interfaces.Core.LoggerOptions.Environment | MivoRia.Common.Interfaces.Core.LoggerOptions.File | MivoRia.Common.Interfaces.Core.LoggerOptions.Email | MivoRia.Common.Interfaces.Core.LoggerOptions.DbLog;
        private MivoRia.Common.Interfaces.Core.LoggerOptions _optionsInfo = MivoRia.Common.Interfaces.Core.LoggerOptions.Environment | MivoRia.Common.Interfaces.Core.LoggerOptions.DbLog | MivoRia.Common.Interfaces.Core.LoggerOptions.File;
        private MivoRia.Common.Interfaces.Core.LoggerOptions _optionsWarn = MivoRia.Common.Interfaces.Core.LoggerOptions.Environment | MivoRia.Common.Interfaces.Core.LoggerOptions.DbLog | MivoRia.Common.Interfaces.Core.LoggerOptions.File;
        private const LoggerOptions DefaultOptions = LoggerOptions.Environment | LoggerOptions.File | LoggerOptions.DbLog;
        /// <summary>
        /// Ceiling used by Allow: a requested level that compares greater than this value yields
        /// null instead of a logger.
        /// </summary>
        private MivoRia.Common.Interfaces.Core.LoggerLevel _maxLoggingLevel = MivoRia.Common.Interfaces.Core.LoggerLevel.Debug;

        private MivoRia.Agent.Foundation.Logging.Interfaces.IGlobalLoggerPolicy _LoggerPolicy { get; }

        /// <summary>
        /// Created lazily by the first InBackground call and reused afterwards, so all background
        /// loggers from one adapter share one queue.
        /// </summary>
        private BackgroundDispatcher _dispatcher;

        public MivoRia.Common.Interfaces.Core.LoggerOptions OptionsDebug { get => _optionsDebug; set => _optionsDebug = value; }
        public MivoRia.Common.Interfaces.Core.LoggerOptions OptionsError { get => _optionsError; set => _optionsError = value; }
        public MivoRia.Common.Interfaces.Core.LoggerOptions OptionsFatal { get => _optionsFatal; set => _optionsFatal = value; }
        public MivoRia.Common.Interfaces.Core.LoggerOptions OptionsInfo { get => _optionsInfo; set => _optionsInfo = value; }
        public MivoRia.Common.Interfaces.Core.LoggerOptions OptionsWarn { get => _optionsWarn; set => _optionsWarn = value; }

        /// <summary>
        /// Read only by the caller-info logger's Debug overloads; the adapter's own Debug methods
        /// log whatever this flag holds.
        /// </summary>
        private bool _allowDebug;
        public bool AllowDebug { get => _allowDebug; set => _allowDebug = value; }

        /// <summary>
        /// Logger bound to one call site: it prepends a prefix built once in the constructor and
        /// forwards plain messages to the adapter's level methods. The With/Without masks are
        /// mutable state on this instance, so options set by chaining stay in force for every later
        /// call made through it.
        /// </summary>
        public class LoggerWithCallerInfo : ILoggerWithCallerInfo
        {
            private HarmonyLogAdapter _log;
            private string _callerInfo;
            private MivoRia.Common.Interfaces.Core.LoggerOptions _withLoggerOptions;
            private MivoRia.Common.Interfaces.Core.LoggerOptions _withoutLoggerOptions = 0;

            internal LoggerWithCallerInfo(HarmonyLogAdapter log, string callerFile, string callerName, int callerLine)
            {
                _log = log;
                // Only the file name without folder or extension is kept; for example callerFile
                // "C:\src\Runner.cs", callerName "Run" and callerLine 42 give "Runner.Run#42: ".
                _callerInfo = System.IO.Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine.ToString() + ": ";
            }
            public void Debug(string msg, params object[] args)
            {
                // Debug output is dropped entirely unless AllowDebug is set on the adapter.
                if (_log.AllowDebug) _log.Debug(_callerInfo + msg, args);
            }
            /// <summary>
            /// The delegate runs before the AllowDebug check, so it executes even when debug output
            /// is off, and its result is then passed through string.Format with no arguments, so
            /// any literal braces in it must be doubled.
            /// </summary>
            public void Debug(Func<string> func)
            {
                Debug(func.Invoke());
            }
            public void Debug(Exception ex, string msg = null, params object[] args)
            {
                if (_log.AllowDebug) this.Exception(ex, MergeLoggerOptions(_log.OptionsDebug), LoggerLevel.Debug, msg, args);
            }
            public void Debug(Exception ex, Func<string> func)
            {
                Debug(ex, func.Invoke());
            }
            public void Exception(Exception ex, string msg = null, params object[] args)
            {
                this.Exception(ex, MergeLoggerOptions(_log.OptionsError), LoggerLevel.Exception, msg, args);
            }
            /// <summary>
            /// Formats msg only when it is non-null, then writes through the adapter's two-argument
            /// LogMsg using the level's enum name, such as "Error", instead of the one-letter codes
            /// the plain methods send; the caller prefix is not added on this path.
            /// </summary>
            public void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args)
            {
                string formatMsg = msg != null ? string.Format(msg, args) : string.Empty;
                _log.LogMsg(level.ToString(), $"Exception thrown. {formatMsg}{Environment.NewLine}{ex}");
            }
            public void Error(string msg, params object[] args)
            {
                _log.Error(_callerInfo + msg, args);
            }
            public void Error(Func<string> func)
            {
                Error(func.Invoke());
            }
            public void Error(Exception ex, string msg = null, params object[] args)
            {
                this.Exception(ex, MergeLoggerOptions(_log.OptionsError), LoggerLevel.Error, msg, args);
            }
            public void Error(Exception ex, Func<string> func)
            {
                Error(ex, func.Invoke());
            }
            public void Fatal(string msg, params object[] args)
            {
                _log.Fatal(_callerInfo + msg, args);
            }
            public void Fatal(Func<string> func)
            {
                Fatal(func.Invoke());
            }
            public void Fatal(Exception ex, string msg = null, params object[] args)
            {
                this.Exception(ex, MergeLoggerOptions(_log.OptionsFatal), LoggerLevel.Fatal, msg, args);
            }
            public void Fatal(Exception ex, Func<string> func)
            {
                Fatal(ex, func.Invoke());
            }
            public void Info(string msg, params object[] args)
            {
                _log.Info(_callerInfo + msg, args);
            }
            public void Info(Func<string> func)
            {
                Info(func.Invoke());
            }
            public void Info(Exception ex, string msg = null, params object[] args)
            {
                this.Exception(ex, MergeLoggerOptions(_log.OptionsInfo), LoggerLevel.Info, msg, args);
            }
            public void Info(Exception ex, Func<string> func)
            {
                Info(ex, func.Invoke());
            }
            public void Warn(string msg, params object[] args)
            {
                _log.Warn(_callerInfo + msg, args);
            }
            public void Warn(Func<string> func)
            {
                Warn(func.Invoke());
            }
            public void Warn(Exception ex, string msg = null, params object[] args)
            {
                this.Exception(ex, MergeLoggerOptions(_log.OptionsWarn), LoggerLevel.Warn, msg, args);
            }
            public void Warn(Exception ex, Func<string> func)
            {
                Warn(ex, func.Invoke());
            }
            // ILoggerWithCallerInfo
            public ILoggerWithCallerInfo WithEmail() => WithOptions(LoggerOptions.Email);
            public ILoggerWithCallerInfo WithoutEmail() => WithoutOptions(LoggerOptions.Email);
            /// <summary>
            /// Sets opts in the forced-on mask and clears the same bits in the forced-off mask, so
            /// the two masks never overlap and the latest call for a given flag wins; returns this
            /// so calls can be chained.
            /// </summary>
            public ILoggerWithCallerInfo WithOptions(MivoRia.Common.Interfaces.Core.LoggerOptions opts)
            {
                _withLoggerOptions |= opts;
                _withoutLoggerOptions &= ~opts;
                return this;
            }
            public ILoggerWithCallerInfo WithoutOptions(MivoRia.Common.Interfaces.Core.LoggerOptions opts)
            {
                _withoutLoggerOptions |= opts;
                _withLoggerOptions &= ~opts;
                return this;
            }
            /// <summary>
            /// Forced-on bits are applied before forced-off bits; for example
            /// Environment|DbLog|File after WithEmail() and WithoutOptions(File) becomes
            /// Environment|DbLog|Email.
            /// </summary>
            private LoggerOptions MergeLoggerOptions(MivoRia.Common.Interfaces.Core.LoggerOptions opts)
            {
                return (opts | _withLoggerOptions) & ~_withoutLoggerOptions;
            }
        }

        /// <summary>
        /// Turns every logging call into a closure queued on the shared dispatcher. The closures
        /// capture msg, args, ex and func, so a Func is invoked and args are formatted when the
        /// dispatcher processes the item, not when the call is made.
        /// </summary>
        private class BackgroundLoggerWithCallerInfo : ILoggerWithCallerInfo
        {
            private ILoggerWithCallerInfo _log;
            private BackgroundDispatcher _backgroundProcessor;

            public BackgroundLoggerWithCallerInfo(BackgroundDispatcher backgroundProcessor, ILoggerWithCallerInfo log)
            {
                _backgroundProcessor = backgroundProcessor;
                _log = log;
            }
            public void Debug(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Debug(msg, args));
            public void Debug(Func<string> func) => _backgroundProcessor.Add(() => _log.Debug(func));
            public void Debug(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Debug(ex, msg, args));
            public void Debug(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Debug(ex, func));
            public void Error(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Error(msg, args));
            public void Error(Func<string> func) => _backgroundProcessor.Add(() => _log.Error(func));
            public void Error(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Error(ex, msg, args));
            public void Error(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Error(ex, func));
            public void Fatal(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Fatal(msg, args));
            public void Fatal(Func<string> func) => _backgroundProcessor.Add(() => _log.Fatal(func));
            public void Fatal(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Fatal(ex, msg, args));
            public void Fatal(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Fatal(ex, func));
            public void Info(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Info(msg, args));
            public void Info(Func<string> func) => _backgroundProcessor.Add(() => _log.Info(func));
            public void Info(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Info(ex, msg, args));
            public void Info(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Info(ex, func));
            public void Warn(string msg, params object[] args) => _backgroundProcessor.Add(() => _log.Warn(msg, args));
            public void Warn(Func<string> func) => _backgroundProcessor.Add(() => _log.Warn(func));
            public void Warn(Exception ex, string msg = null, params object[] args) => _backgroundProcessor.Add(() => _log.Warn(ex, msg, args));
            public void Warn(Exception ex, Func<string> func) => _backgroundProcessor.Add(() => _log.Warn(ex, func));

            //ILoggerWithCallerInfo
            public ILoggerWithCallerInfo WithEmail() => _log.WithEmail();
            /// <summary>
            /// These option methods run at once on the wrapped logger and return that logger, not
            /// this wrapper, so logging calls chained after them are made synchronously.
            /// </summary>
            public ILoggerWithCallerInfo WithOptions(LoggerOptions opts) => _log.WithOptions(opts);
            public ILoggerWithCallerInfo WithoutEmail() => _log.WithoutEmail();
            public ILoggerWithCallerInfo WithoutOptions(LoggerOptions opts) => _log.WithoutOptions(opts);
        }

        /// <summary>
        /// Runs each queued Action synchronously inside ProcessItemAsync and reports completion at
        /// once. The constructor hands the base processor the values 1 and 1000 and a handler that
        /// passes any exception it receives to the adapter's Exception method.
        /// </summary>
        private class BackgroundDispatcher : ConcurrentProcessor<Action>
        {
            public BackgroundDispatcher(HarmonyLogAdapter log) : base(1, 1000, ex => log.Exception(ex))
            {
            }

            protected override Task ProcessItemAsync(Action item, CancellationToken cancellationToken)
            {
                item();
                return Task.CompletedTask;
            }
        }

        /// <summary>
        /// The compiler fills in caller file, member and line at each call site, and passing them
        /// explicitly overrides that. Returns null when level compares greater than
        /// _maxLoggingLevel, so callers must check the result, for example with ?., before logging.
        /// </summary>
        public ILoggerWithCallerInfo Allow(MivoRia.Common.Interfaces.Core.LoggerLevel level = LoggerLevel.Debug
            , [CallerFilePath] string callerFile = ""
            , [CallerMemberName] string callerName = ""
            , [CallerLineNumber] int callerLine = 0)
        {
            if (level > _maxLoggingLevel) return null;
            return new LoggerWithCallerInfo(this, callerFile, callerName, callerLine);
        }
        public void Debug(string msg) => LogMsg("D", msg);
        public void Debug(string msg, params object[] args) => this.Debug(string.Format(msg, args));
        public void Error(string msg) => LogMsg("E", msg);
        public void Error(string msg, params object[] args) => this.Error(string.Format(msg, args));
        public void Exception(Exception ex, string msg = null, params object[] args)
        {
        }
        public void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string msg = null, params object[] args)
        {
        }
        public void Fatal(string msg) => LogMsg("F", msg);
        public void Fatal(string msg, params object[] args) => this.Fatal(string.Format(msg, args));
        public void Flush()
        {
        }

        /// <summary>
        /// Virtual end point of every level method; a derived type overrides it to decide where the
        /// level, context and message go.
        /// </summary>
        public virtual void LogMsg(string level, string context, string message)
        {
        }

        /// <summary>
        /// Supplies the fixed string "Context" as the context for every call coming from this
        /// class.
        /// </summary>
        protected void LogMsg(string level, string message)
        {
            this.LogMsg(level, "Context", message);
        }
        /// <summary>
        /// Returns a new caller-info logger on each call, so options set with With/Without on one
        /// logger do not carry over to the next.
        /// </summary>
        public ILoggerWithCallerInfo From([CallerFilePath] string callerFile = ""
            , [CallerMemberName] string callerName = ""
            , [CallerLineNumber] int callerLine = 0)
        {
            return new LoggerWithCallerInfo(this, callerFile, callerName, callerLine);
        }
        /// <summary>
        /// Passes its own caller values on to From, so the prefix names the code that called
        /// InBackground rather than InBackground itself.
        /// </summary>
        public ILoggerWithCallerInfo InBackground([CallerFilePath] string callerFile = ""
            , [CallerMemberName] string callerName = ""
            , [CallerLineNumber] int callerLine = 0)
        {
            if (_dispatcher == null)
            {
                _dispatcher = new BackgroundDispatcher(this);
            }
            return new BackgroundLoggerWithCallerInfo(_dispatcher, this.From(callerFile, callerName, callerLine));
        }
        public void Info(string msg) => LogMsg("I", msg);
        public void Info(string msg, params object[] args) => this.Info(string.Format(msg, args));
        public void Shutdown()
        {
        }
        public void Start(string processNameVersion)
        {
        }
        public void Warn(string msg) => LogMsg("W", msg);
        public void Warn(string msg, params object[] args) => this.Warn(string.Format(msg, args));
    }
}
