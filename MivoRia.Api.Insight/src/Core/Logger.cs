/*
 * Formats log entries at five severity levels and writes each one to the console and/or trace
 * output, according to a set of option flags kept for each level, then raises OnLogging with the
 * finished text. Every public Debug, Info, Warn, Error, Fatal, conditional and Exception overload
 * funnels into the protected Log method. Log filters by level, picks the level's prefix and
 * default options, and builds and emits the line under a lock. Exception renders an exception with
 * its first inner exception and stack trace, and escalates to Fatal when CheckForFatalException
 * recognises a resource-exhaustion failure, which also bumps a process-wide counter. The nested
 * LoggerWithCallerInfo wrapper, created by From, InBackground or Allow, prefixes each message with
 * the caller's file, member and line, adjusts the level's options through its own add and remove
 * masks, and then hands off to the same Logger.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Api.Insight.Core
{
    public class Logger : IDisposable, Common.Interfaces.Core.ILogger
    {
        /// <summary>
        /// Removes and applies nothing, so every level keeps DefaultOptions.
        /// </summary>
        public Logger() : this(0, 0)
        {
        }

        /// <summary>
        /// Raised from inside Log after the console and trace writes, on the logging thread while
        /// _lockLog is held. It fires for every entry that gets written, whatever its Console or
        /// Trace flags. Handlers receive the UTC timestamp, the level and the fully formatted text.
        /// Any Log call a handler makes writes nothing, because of the _inLogCount reentry check.
        /// </summary>
        public event EventHandler<LoggerEventArgs> OnLogging;

        /// <summary>
        /// Serialises the formatting and output section of Log across threads. Monitor locks are
        /// reentrant, so the same thread can enter again, and _inLogCount exists to handle that
        /// case.
        /// </summary>
        private object _lockLog = new object();

        /// <summary>
        /// Field initialisers run before any constructor body, so Init edits these starting values
        /// rather than empty sets.
        /// </summary>
        private LoggerOptions _optionsDebug = DefaultOptions;
        private LoggerOptions _optionsError = DefaultOptions;
        private LoggerOptions _optionsFatal = DefaultOptions;
        private LoggerOptions _optionsInfo = DefaultOptions;
        private LoggerOptions _optionsWarn = DefaultOptions;
        /// <summary>
        /// Log drops any level whose enum value compares greater than this, and Allow returns null
        /// for such levels. Nothing in this class changes it after construction.
        /// </summary>
        private LoggerLevel _maxLoggingLevel = LoggerLevel.Debug;

        /// <summary>
        /// Init clears removeAll from every level before ORing in applyAll, so a flag named in both
        /// ends up set. Example: removeAll = Timestamp and applyAll = Console leave each level with
        /// Prefix | Console.
        /// </summary>
        public Logger(LoggerOptions removeAll, LoggerOptions applyAll)
        {
            LoggerParameters parameters = new LoggerParameters(removeAll, applyAll);

            Init(parameters);
        }

        /// <summary>
        /// Unlike the other constructors, this one needs a caller-built LoggerParameters and
        /// rejects null before Init dereferences it.
        /// </summary>
        public Logger(LoggerParameters parameters)
        {
            if (parameters == null)
            {
                throw (new ArgumentNullException(nameof(parameters)));
            }

            Init(parameters);
        }

        #region LoggerWithCallerInfo

        /// <summary>
        /// Lightweight front end bound to one Logger and one call site. It holds two masks: one
        /// forces flags on and one forces them off, on top of the level's configured options for
        /// every call made through this instance.
        /// </summary>
        public class LoggerWithCallerInfo : ILoggerWithCallerInfo
        {
            /// <summary>
            /// Example: callerFile "/src/Orders.cs", callerName "Save" and callerLine 42 give the
            /// prefix "Orders.Save#42: ", which is prepended to every message.
            /// </summary>
            internal LoggerWithCallerInfo(Logger log, string callerFile, string callerName, int callerLine)
            {
                this._log = log;

                this._callerInfo =
                    Path.GetFileNameWithoutExtension(callerFile) + "." + callerName + "#" + callerLine.ToString() + ": ";
            }

            #region ILoggerWithCallerInfo Members

            /// <summary>
            /// AllowDebug is checked first, so the prefix concatenation and option merge are
            /// skipped when debug output is off; Log checks it again. Without args the non-format
            /// overload is used, so braces in msg are written literally instead of being parsed by
            /// string.Format.
            /// </summary>
            public void Debug(string msg, params object[] args)
            {
                if (this._log.AllowDebug)
                {
                    if (args == null || args.Length == 0)
                    {
                        this._log.Debug(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsDebug));
                    }
                    else
                    {
                        this._log.Debug(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsDebug), args);
                    }
                }
            }
            /// <summary>
            /// Resolves to Debug(string, params object[]) with an empty array, so the returned text
            /// is never treated as a format string.
            /// </summary>
            public void Debug(Func<string> func)
            {
                this.Debug(func.Invoke());
            }
            /// <summary>
            /// Exception concatenates the caller prefix with msg even when msg is null, which
            /// yields just the prefix. The Logger therefore always writes the caller line above the
            /// exception text.
            /// </summary>
            public void Debug(Exception ex, string msg = null, params object[] args)
            {
                if (this._log.AllowDebug)
                {
                    Exception(ex, MergeLoggerOptions(this._log.OptionsDebug), LoggerLevel.Debug, msg, args);
                }
            }
            /// <summary>
            /// Binds to the Exception, string overload with an empty args array.
            /// </summary>
            public void Debug(Exception ex, Func<string> func)
            {
                this.Debug(ex, func.Invoke());
            }

            /// <summary>
            /// Same routing as Debug without the AllowDebug gate; Log still applies the
            /// _maxLoggingLevel filter.
            /// </summary>
            public void Error(string msg, params object[] args)
            {
                if (args == null || args.Length == 0)
                {
                    this._log.Error(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsError));
                }
                else
                {
                    this._log.Error(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsError), args);
                }
            }

            public void Error(Func<string> func)
            {
                this.Error(func.Invoke());
            }

            /// <summary>
            /// The final level may become Fatal inside Logger.Exception if CheckForFatalException
            /// matches the exception.
            /// </summary>
            public void Error(Exception ex, string msg = null, params object[] args)
            {
                Exception(ex, MergeLoggerOptions(this._log.OptionsError), LoggerLevel.Error, msg, args);
            }
            public void Error(Exception ex, Func<string> func)
            {
                this.Error(ex, func.Invoke());
            }

            public void Fatal(string msg, params object[] args)
            {
                if (args == null || args.Length == 0)
                {
                    this._log.Fatal(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsFatal));
                }
                else
                {
                    this._log.Fatal(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsFatal), args);
                }
            }

            public void Fatal(Func<string> func)
            {
                this.Fatal(func.Invoke());
            }

            public void Fatal(Exception ex, string msg = null, params object[] args)
            {
                Exception(ex, MergeLoggerOptions(this._log.OptionsFatal), LoggerLevel.Fatal, msg, args);
            }

            public void Fatal(Exception ex, Func<string> func)
            {
                this.Fatal(ex, func.Invoke());
            }

            public void Info(string msg, params object[] args)
            {
                if (args == null || args.Length == 0)
                {
                    this._log.Info(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsInfo));
                }
                else
                {
                    this._log.Info(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsInfo), args);
                }
            }

            public void Info(Func<string> func)
            {
                this.Info(func.Invoke());
            }

            public void Info(Exception ex, string msg = null, params object[] args)
            {
                Exception(ex, MergeLoggerOptions(this._log.OptionsInfo), LoggerLevel.Info, msg, args);
            }

            public void Info(Exception ex, Func<string> func)
            {
                this.Info(ex, func.Invoke());
            }

            public void Warn(string msg, params object[] args)
            {
                if (args == null || args.Length == 0)
                {
                    this._log.Warn(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsWarn));
                }
                else
                {
                    this._log.Warn(this._callerInfo + msg, MergeLoggerOptions(this._log.OptionsWarn), args);
                }
            }

            public void Warn(Func<string> func)
            {
                this.Warn(func.Invoke());
            }

            public void Warn(Exception ex, string msg = null, params object[] args)
            {
                Exception(ex, MergeLoggerOptions(this._log.OptionsWarn), LoggerLevel.Warn, msg, args);
            }

            public void Warn(Exception ex, Func<string> func)
            {
                this.Warn(ex, func.Invoke());
            }

            /// <summary>
            /// Shorthand for WithOptions with the Email flag; it mutates and returns this same
            /// wrapper.
            /// </summary>
            public ILoggerWithCallerInfo WithEmail()
            {
                return WithOptions(LoggerOptions.Email);
            }

            public ILoggerWithCallerInfo WithoutEmail()
            {
                return WithoutOptions(LoggerOptions.Email);
            }

            /// <summary>
            /// Adds opts to the force-on mask and removes them from the force-off mask, so for any
            /// flag the latest With or Without call wins. It returns the same instance, so chained
            /// calls accumulate and stay in effect for every later call on this wrapper.
            /// </summary>
            public ILoggerWithCallerInfo WithOptions(LoggerOptions opts)
            {
                this._withLoggerOptions |= opts;
                this._withoutLoggerOptions &= ~(opts);

                return this;
            }

            /// <summary>
            /// Mirror of WithOptions. Example: WithEmail().WithoutEmail() leaves Email only in the
            /// force-off mask, so it is stripped.
            /// </summary>
            public ILoggerWithCallerInfo WithoutOptions(LoggerOptions opts)
            {
                this._withoutLoggerOptions |= opts;
                this._withLoggerOptions &= ~(opts);

                return this;
            }

            #endregion

            /// <summary>
            /// Example: level options Timestamp | Prefix, a force-on mask of Console and a
            /// force-off mask of Timestamp give Prefix | Console. If the result is None, Log falls
            /// back to the level's own options.
            /// </summary>
            private LoggerOptions MergeLoggerOptions(LoggerOptions opts)
            {
                return (opts | this._withLoggerOptions) & ~(this._withoutLoggerOptions);
            }

            /// <summary>
            /// Adds the caller prefix and passes the merged options through, leaving level
            /// escalation and formatting to Logger.Exception.
            /// </summary>
            private void Exception(Exception ex, LoggerOptions opts, LoggerLevel level, string msg, params object[] args)
            {
                this._log.Exception(ex, opts, level, this._callerInfo + msg, args);
            }

            private Logger _log;
            private string _callerInfo;
            /// <summary>
            /// Both masks start as default(LoggerOptions), so a fresh wrapper passes the level's
            /// options through unchanged.
            /// </summary>
            private LoggerOptions _withLoggerOptions;
            private LoggerOptions _withoutLoggerOptions;
        }

        #endregion

        /// <summary>
        /// Each prefix is padded to eight characters, so message text lines up across levels.
        /// </summary>
        const string PrefixInfo = "INFO:   ";
        const string PrefixDebug = "DEBUG:  ";
        const string PrefixWarn = "WARN:   ";
        const string PrefixError = "ERROR:  ";
        const string PrefixFatal = "FATAL:  ";

        /// <summary>
        /// Used as the starting option set of every level before Init runs.
        /// </summary>
        const LoggerOptions DefaultOptions = LoggerOptions.Timestamp | LoggerOptions.Prefix;

        private const string LogNamemeldaLor = "meldaLor";
        private const string LogNameApplication = "Application";

        /// <summary>
        /// Adding zero through Interlocked gives an atomic read of the shared counter from any
        /// thread.
        /// </summary>
        public static int FatalExceptionsCounter => Interlocked.Add(ref _countFatalExceptions, 0);

        private static int _countFatalExceptions = 0;

        /// <summary>
        /// Starts false, so Log discards Debug entries until this is set. Allow(LoggerLevel.Debug)
        /// does not consult it.
        /// </summary>
        public bool AllowDebug
        {
            get => _allowDebug;
            set => _allowDebug = value;
        }

        /// <summary>
        /// The setter replaces the whole flag set, whereas ApplyOptions and RemoveOptions edit
        /// individual bits.
        /// </summary>
        public LoggerOptions OptionsDebug
        {
            get => _optionsDebug;
            set => _optionsDebug = value;
        }
        public LoggerOptions OptionsError
        {
            get => _optionsError;
            set => _optionsError = value;
        }
        public LoggerOptions OptionsFatal
        {
            get => _optionsFatal;
            set => _optionsFatal = value;
        }
        public LoggerOptions OptionsInfo
        {
            get => _optionsInfo;
            set => _optionsInfo = value;
        }
        public LoggerOptions OptionsWarn
        {
            get => _optionsWarn;
            set => _optionsWarn = value;
        }

        bool _allowDebug;
        bool _isDisposed;
        /// <summary>
        /// Reentry depth on the thread that holds _lockLog. Log writes only when the value is 1
        /// after incrementing, so nested calls from the catch block or OnLogging handlers are
        /// suppressed.
        /// </summary>
        byte _inLogCount;

        /// <summary>
        /// Runs only if Dispose was not called, since Dispose suppresses finalization.
        /// </summary>
        ~Logger()
        {
            Dispose(false);
        }

        /// <summary>
        /// Interlocked keeps the process-wide count correct when several threads report fatal
        /// exceptions at once.
        /// </summary>
        public static void IncrementFatalExceptionsCounter()
        {
            Interlocked.Increment(ref _countFatalExceptions);
        }

        /// <summary>
        /// Returns true for out-of-memory, SEH and access-violation exceptions. It also returns
        /// true for IOException and Win32Exception, but only when the message contains the
        /// corresponding resource-exhaustion text, matched case-insensitively anywhere in the
        /// message. Any other exception type returns false.
        /// </summary>
        public static bool CheckForFatalException(Exception ex)
        {
            bool ret = false;

            if (ex is OutOfMemoryException)
            {
                ret = true;
            }
            else if (ex is SEHException)
            {
                ret = true;
            }
            else if (ex is AccessViolationException)
            {
                ret = true;
            }
            else if (ex is IOException)
            {
                // The match is on message text, so an IOException only counts when its message
                // contains this English phrase.
                const string MsgToCheckForNotEnoughStorage = "Not enough storage is available to process this command";

                if (0 <= ex.Message.IndexOf(MsgToCheckForNotEnoughStorage, 0, StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                }
            }
            else if (ex is Win32Exception)
            {
                const string MsgToCheckForInsufficientSystemResources = "Insufficient system resources exist to complete the requested service";

                if (0 <= ex.Message.IndexOf(MsgToCheckForInsufficientSystemResources, 0, StringComparison.OrdinalIgnoreCase))
                {
                    ret = true;
                }
            }

            // Every positive check increments the counter, so checking the same exception twice
            // counts it twice; Exception calls this once per logged exception.
            if (ret)
            {
                IncrementFatalExceptionsCounter();
            }

            return (ret);
        }

        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// True only when each of the five levels shares at least one bit with options, not when
        /// each level has every bit. Example: options = Console | Trace is true if Debug has only
        /// Console and the other levels have only Trace.
        /// </summary>
        public bool GetOptionsAll(LoggerOptions options)
        {
            bool ret = (
                    (0 < (_optionsDebug & options)) &&
                    (0 < (_optionsError & options)) &&
                    (0 < (_optionsFatal & options)) &&
                    (0 < (_optionsInfo & options)) &&
                    (0 < (_optionsWarn & options)));

            return (ret);
        }
        /// <summary>
        /// True when any single level shares at least one bit with options.
        /// </summary>
        public bool GetOptionsAny(LoggerOptions options)
        {
            bool ret = (
                    (0 < (_optionsDebug & options)) ||
                    (0 < (_optionsError & options)) ||
                    (0 < (_optionsFatal & options)) ||
                    (0 < (_optionsInfo & options)) ||
                    (0 < (_optionsWarn & options)));

            return (ret);
        }

        /// <summary>
        /// ORs options into one level's set. An empty options value returns at once and leaves
        /// everything unchanged.
        /// </summary>
        public void ApplyOptions(LoggerOptions options, LoggerLevel level)
        {
            if (options == default)
            {
                return;
            }

            switch (level)
            {
                case LoggerLevel.Debug:
                {
                    _optionsDebug |= options;
                }
                break;
                case LoggerLevel.Error:
                {
                    _optionsError |= options;
                }
                break;
                case LoggerLevel.Fatal:
                {
                    _optionsFatal |= options;
                }
                break;
                // Info shares its case with default, so any level value not listed here adds to
                // the Info options.
                case LoggerLevel.Info:
                default:
                {
                    _optionsInfo |= options;
                }
                break;
                case LoggerLevel.Warn:
                {
                    _optionsWarn |= options;
                }
                break;
            }
        }
        /// <summary>
        /// ORs options into all five levels; an empty value is a no-op.
        /// </summary>
        public void ApplyOptionsAll(LoggerOptions options)
        {
            if (options == default)
            {
                return;
            }

            _optionsDebug |= options;
            _optionsError |= options;
            _optionsFatal |= options;
            _optionsInfo |= options;
            _optionsWarn |= options;
        }

        /// <summary>
        /// Clears the given bits from one level. Unlike ApplyOptions, an unlisted level changes
        /// nothing rather than falling back to Info.
        /// </summary>
        public void RemoveOptions(LoggerOptions options, LoggerLevel level)
        {
            switch (level)
            {
                case LoggerLevel.Debug:
                {
                    _optionsDebug &= ~(options);
                }
                break;
                case LoggerLevel.Error:
                {
                    _optionsError &= ~(options);
                }
                break;
                case LoggerLevel.Fatal:
                {
                    _optionsFatal &= ~(options);
                }
                break;
                case LoggerLevel.Info:
                {
                    _optionsInfo &= ~(options);
                }
                break;
                case LoggerLevel.Warn:
                {
                    _optionsWarn &= ~(options);
                }
                break;
                default:
                {   //  "RemoveOptions": level ignored (option not removed)
                }
                break;
            }
        }
        /// <summary>
        /// Clears the given bits from all five levels; clearing an empty set leaves them unchanged,
        /// so no guard is needed.
        /// </summary>
        public void RemoveOptionsAll(LoggerOptions options)
        {
            _optionsDebug &= ~(options);
            _optionsError &= ~(options);
            _optionsFatal &= ~(options);
            _optionsInfo &= ~(options);
            _optionsWarn &= ~(options);
        }

        /// <summary>
        /// Takes the name from ProcessUtility.ApplicationNameVersion; the other lifecycle methods
        /// follow the same pattern and all log at Info.
        /// </summary>
        public void Start()
        {
            Start(ProcessUtility.ApplicationNameVersion);
        }
        public void Start(string processNameVersion)
        {
            // Example: processNameVersion "Worker" in a 64-bit process logs Starting "Worker"
            // (64-bit).
            Info("Starting \"{0}\" ({1})", processNameVersion, Is64BitMode() ? "64-bit" : "32-bit");
        }

        /// <summary>
        /// A native pointer is 8 bytes in a 64-bit process and 4 in a 32-bit one.
        /// </summary>
        private static bool Is64BitMode()
        {
            return System.Runtime.InteropServices.Marshal.SizeOf<nint>() == 8;
        }

        public void Pause()
        {
            Pause(ProcessUtility.ApplicationNameVersion);
        }
        public void Pause(string processNameVersion)
        {
            Info("Pausing \"{0}\"", processNameVersion);
        }

        public void Resume()
        {
            Resume(ProcessUtility.ApplicationNameVersion);
        }
        public void Resume(string processNameVersion)
        {
            Info("Resuming \"{0}\"", processNameVersion);
        }

        public void Stop()
        {
            Stop(ProcessUtility.ApplicationNameVersion);
        }
        public void Stop(string processNameVersion)
        {
            Info("Stopping \"{0}\"", processNameVersion);
        }

        public void Shutdown()
        {
            Shutdown(ProcessUtility.ApplicationNameVersion);
        }
        public void Shutdown(string processNameVersion)
        {
            Info("Shutting-down \"{0}\"", processNameVersion);
        }

        /// <summary>
        /// Passing None makes Log use _optionsDebug. The message is not formatted, so braces appear
        /// literally.
        /// </summary>
        public void Debug(string msg)
        {
            Log(LoggerLevel.Debug, msg, LoggerOptions.None);
        }
        /// <summary>
        /// Formatting happens before Log's level filter, so a malformed format string throws
        /// FormatException even when debug output is off.
        /// </summary>
        public void Debug(string msg, params object[] args)
        {
            Log(LoggerLevel.Debug, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
        }
        /// <summary>
        /// A non-None options value replaces this level's configured options for this one entry
        /// instead of adding to them. For example, passing Console alone writes with no timestamp
        /// and no prefix.
        /// </summary>
        public void Debug(string msg, LoggerOptions options)
        {
            Log(LoggerLevel.Debug, msg, options);
        }
        public void Debug(string msg, LoggerOptions options, params object[] args)
        {
            Log(LoggerLevel.Debug, string.Format(CultureInfo.InvariantCulture, msg, args), options);
        }

        /// <summary>
        /// Only the Log call is conditional; the caller has already evaluated msg before this runs.
        /// </summary>
        public void DebugIf(bool condition, string msg)
        {
            if (condition)
            {
                Log(LoggerLevel.Debug, msg, LoggerOptions.None);
            }
        }
        public void DebugIf(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Debug, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
            }
        }
        public void DebugIf(bool condition, string msg, LoggerOptions options)
        {
            if (condition)
            {
                Log(LoggerLevel.Debug, msg, options);
            }
        }
        public void DebugIf(bool condition, string msg, LoggerOptions options, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Debug, string.Format(CultureInfo.InvariantCulture, msg, args), options);
            }
        }

        /// <summary>
        /// Error overloads mirror the Debug ones, but they have no AllowDebug gate.
        /// </summary>
        public void Error(string msg)
        {
            Log(LoggerLevel.Error, msg, LoggerOptions.None);
        }
        public void Error(string msg, params object[] args)
        {
            Log(LoggerLevel.Error, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
        }
        public void Error(string msg, LoggerOptions options)
        {
            Log(LoggerLevel.Error, msg, options);
        }
        public void Error(string msg, LoggerOptions options, params object[] args)
        {
            Log(LoggerLevel.Error, string.Format(CultureInfo.InvariantCulture, msg, args), options);
        }

        //  Condition evaluates to -TRUE- logs the specified information.
        public void ErrorIf(bool condition, string msg)
        {
            if (condition)
            {
                Log(LoggerLevel.Error, msg, LoggerOptions.None);
            }
        }
        public void ErrorIf(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Error, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
            }
        }
        public void ErrorIf(bool condition, string msg, LoggerOptions options)
        {
            if (condition)
            {
                Log(LoggerLevel.Error, msg, options);
            }
        }

        /// <summary>
        /// Defaults to the Error level, with None so that Log uses the level's configured options.
        /// </summary>
        public void Exception(Exception ex, string msg = null, params object[] args)
        {
            Exception(ex, LoggerOptions.None, LoggerLevel.Error, msg, args);
        }
        public void Exception(Exception ex, LoggerOptions options, string msg = null, params object[] args)
        {
            Exception(ex, options, LoggerLevel.Error, msg, args);
        }
        /// <summary>
        /// Builds up to three parts: the caller's message line, the type and message of ex with its
        /// first inner exception, and the stack trace. A null ex throws before anything is logged.
        /// </summary>
        public void Exception(Exception ex, LoggerOptions options, LoggerLevel level, string message = null, params object[] args)
        {
            if (ex == null)
            {
                throw (new ArgumentNullException(nameof(ex)));
            }

            // The check also increments the fatal counter, and the level override then selects the
            // Fatal prefix and options in Log.
            if (CheckForFatalException(ex))
            {
                level = LoggerLevel.Fatal;
            }

            StringBuilder sb = new StringBuilder();

            if (message != null)
            {
                // The caller's message is formatted with the current culture, unlike the other
                // overloads, which use InvariantCulture. When args is empty, message is appended
                // as it is.
                if (args == null || args.Length == 0)
                {
                    sb.Append(message + Environment.NewLine);
                }
                else
                {
                    sb.AppendFormat(message + Environment.NewLine, args);
                }
            }

            // Example: new InvalidOperationException("bad") renders as "InvalidOperationException
            // - bad".
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0} - {1}", ex.GetType().Name, ex.Message);

            Exception exInner = ex.InnerException;

            if (exInner != null)
            {
                // Only the immediate inner exception is shown; deeper ones are omitted.
                sb.AppendFormat(CultureInfo.InvariantCulture, " (inner={0} - {1})", exInner.GetType().Name, exInner.Message);
            }

            // An exception that was never thrown has a null StackTrace, which AppendFormat renders
            // as an empty line.
            sb.AppendFormat("\r\n{0}\r\n", ex.StackTrace);

            // Passing the caller's options unchanged means None picks up the defaults of the
            // possibly escalated level.
            Log(level, sb.ToString(), options);
        }

        //  Condition evaluates to -TRUE- logs the specified information.
        public void ErrorIf(bool condition, string msg, LoggerOptions options, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Error, string.Format(CultureInfo.InvariantCulture, msg, args), options);
            }
        }

        /// <summary>
        /// Fatal overloads follow the Error pattern but are not counted by FatalExceptionsCounter;
        /// only CheckForFatalException and IncrementFatalExceptionsCounter change it.
        /// </summary>
        public void Fatal(string msg)
        {
            Log(LoggerLevel.Fatal, msg, LoggerOptions.None);
        }
        public void Fatal(string msg, params object[] args)
        {
            Log(LoggerLevel.Fatal, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
        }
        public void Fatal(string msg, LoggerOptions options)
        {
            Log(LoggerLevel.Fatal, msg, options);
        }
        public void Fatal(string msg, LoggerOptions options, params object[] args)
        {
            Log(LoggerLevel.Fatal, string.Format(CultureInfo.InvariantCulture, msg, args), options);
        }

        //  Condition evaluates to -TRUE- logs the specified information.
        public void FatalIf(bool condition, string msg)
        {
            if (condition)
            {
                Log(LoggerLevel.Fatal, msg, LoggerOptions.None);
            }
        }
        public void FatalIf(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Fatal, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
            }
        }
        public void FatalIf(bool condition, string msg, LoggerOptions options)
        {
            if (condition)
            {
                Log(LoggerLevel.Fatal, msg, options);
            }
        }
        public void FatalIf(bool condition, string msg, LoggerOptions options, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Fatal, string.Format(CultureInfo.InvariantCulture, msg, args), options);
            }
        }

        /// <summary>
        /// Entries are written synchronously inside Log, and this class keeps no buffer of its own
        /// to flush.
        /// </summary>
        public void Flush()
        {
        }

        public void Info(string msg)
        {
            Log(LoggerLevel.Info, msg, LoggerOptions.None);
        }
        public void Info(string msg, params object[] args)
        {
            Log(LoggerLevel.Info, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
        }
        public void Info(string msg, LoggerOptions options)
        {
            Log(LoggerLevel.Info, msg, options);
        }
        public void Info(string msg, LoggerOptions options, params object[] args)
        {
            Log(LoggerLevel.Info, string.Format(CultureInfo.InvariantCulture, msg, args), options);
        }

        //  Condition evaluates to -TRUE- logs the specified information.
        public void InfoIf(bool condition, string msg)
        {
            if (condition)
            {
                Log(LoggerLevel.Info, msg, LoggerOptions.None);
            }
        }
        public void InfoIf(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Info, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
            }
        }
        public void InfoIf(bool condition, string msg, LoggerOptions options)
        {
            if (condition)
            {
                Log(LoggerLevel.Info, msg, options);
            }
        }
        public void InfoIf(bool condition, string msg, LoggerOptions options, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Info, string.Format(CultureInfo.InvariantCulture, msg, args), options);
            }
        }

        public void Warn(string msg)
        {
            Log(LoggerLevel.Warn, msg, LoggerOptions.None);
        }
        public void Warn(string msg, params object[] args)
        {
            Log(LoggerLevel.Warn, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
        }
        public void Warn(string msg, LoggerOptions options)
        {
            Log(LoggerLevel.Warn, msg, options);
        }
        public void Warn(string msg, LoggerOptions options, params object[] args)
        {
            Log(LoggerLevel.Warn, string.Format(CultureInfo.InvariantCulture, msg, args), options);
        }

        //  Condition evaluates to -TRUE- logs the specified information.
        public void WarnIf(bool condition, string msg)
        {
            if (condition)
            {
                Log(LoggerLevel.Warn, msg, LoggerOptions.None);
            }
        }
        public void WarnIf(bool condition, string msg, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Warn, string.Format(CultureInfo.InvariantCulture, msg, args), LoggerOptions.None);
            }
        }
        public void WarnIf(bool condition, string msg, LoggerOptions options)
        {
            if (condition)
            {
                Log(LoggerLevel.Warn, msg, options);
            }
        }
        public void WarnIf(bool condition, string msg, LoggerOptions options, params object[] args)
        {
            if (condition)
            {
                Log(LoggerLevel.Warn, string.Format(CultureInfo.InvariantCulture, msg, args), options);
            }
        }

        #region ILogger

        /// <summary>
        /// The compiler fills in the caller attributes at the call site. Each call returns a new
        /// wrapper, so With/Without masks never carry over between call sites.
        /// </summary>
        public ILoggerWithCallerInfo From([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            return (new LoggerWithCallerInfo(this, callerFile, callerName, callerLine));
        }
        /// <summary>
        /// Builds exactly the same wrapper as From.
        /// </summary>
        public ILoggerWithCallerInfo InBackground([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "",
            [CallerLineNumber] int callerLine = 0)
        {
            return (new LoggerWithCallerInfo(this, callerFile, callerName, callerLine));
        }

        /// <summary>
        /// Returns null when Log would drop the level, so callers must guard with ?. before
        /// logging.
        /// </summary>
        public ILoggerWithCallerInfo Allow(LoggerLevel level = LoggerLevel.Debug, [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "",
                                            [CallerLineNumber] int callerLine = 0)
        {
            return (level <= _maxLoggingLevel) ? new LoggerWithCallerInfo(this, callerFile, callerName, callerLine) : null;
        }

        #endregion

        /// <summary>
        /// Only sets the flag, so repeated calls have no further effect.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
            }
        }

        /// <summary>
        /// Order matters: removal runs before application, so ApplyAll wins for flags named in
        /// both.
        /// </summary>
        protected void Init(LoggerParameters parameters)
        {
            if (parameters.RemoveAll != default)
            {
                RemoveOptionsAll(parameters.RemoveAll);
            }

            ApplyOptionsAll(parameters.ApplyAll);
        }

        /// <summary>
        /// Every public logging path ends here. Log filters by level, resolves the prefix and
        /// options, and under the lock writes to the console and to Trace and then raises
        /// OnLogging.
        /// </summary>
        protected void Log(LoggerLevel level, string msg, LoggerOptions options)
        {
            // Debug entries need AllowDebug set, and any level above _maxLoggingLevel is dropped
            // before any formatting work.
            if (((level == LoggerLevel.Debug) && !_allowDebug) ||
                (level > _maxLoggingLevel))
            {
                return;
            }

            // For a level not listed in the switch below, prefix stays null, which AppendFormat
            // renders as empty text, and options are used as passed.
            string prefix = null;
            StringBuilder sb = new StringBuilder(1024);

            // None means use the level's configured set, and any other value replaces that set for
            // this entry.
            switch (level)
            {
                case LoggerLevel.Debug:
                {
                    if (options == LoggerOptions.None)
                    {
                        options = _optionsDebug;
                    }

                    prefix = PrefixDebug;
                }
                break;
                case LoggerLevel.Error:
                {
                    if (options == LoggerOptions.None)
                    {
                        options = _optionsError;
                    }

                    prefix = PrefixError;
                }
                break;
                case LoggerLevel.Fatal:
                {
                    if (options == LoggerOptions.None)
                    {
                        options = _optionsFatal;
                    }

                    prefix = PrefixFatal;
                }
                break;
                case LoggerLevel.Info:
                {
                    if (options == LoggerOptions.None)
                    {
                        options = _optionsInfo;
                    }

                    prefix = PrefixInfo;
                }
                break;
                case LoggerLevel.Warn:
                {
                    if (options == LoggerOptions.None)
                    {
                        options = _optionsWarn;
                    }

                    prefix = PrefixWarn;
                }
                break;
            }

            lock (_lockLog)
            {
                try
                {
                    // The lock admits the same thread again, for example from the catch block or
                    // from an OnLogging handler. Such a nested entry sees a count of 2 and writes
                    // nothing.
                    if (++_inLogCount <= 1)
                    {
                        // One timestamp serves both the text and the event args, so they always
                        // agree.
                        DateTime ts = DateTime.UtcNow;

                        //  Timestamp
                        if ((options & LoggerOptions.Timestamp) > 0)
                        {
                            // The timestamp is taken in UTC before formatting.
                            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}> ", DateTimeUtility.GetString(ts, DateTimeUtility.Format.MMDDYYYYHHMISSTZ));
                        }

                        //  Prefix + ThreadId + Message
                        sb.AppendFormat(CultureInfo.InvariantCulture, "{0}{1}{2}",
                                        (((options & LoggerOptions.Prefix) > 0) ? prefix : string.Empty),
                                        (((options & LoggerOptions.ThreadId) > 0) ?
                                                string.Format(CultureInfo.InvariantCulture, "(tid={0}) ", Thread.CurrentThread.ManagedThreadId.ToString(CultureInfo.InvariantCulture)) :
                                                string.Empty),
                                        msg);

                        //  Console
                        if ((options & LoggerOptions.Console) > 0)
                        {
                            // With neither console flag set, the line is written normally. With
                            // ConsoleOverwrite, a carriage return and no newline let the next
                            // overwrite reuse the same console line. With ConsoleBreakLine alone,
                            // a carriage return comes first and a newline is added.
                            if ((options & (LoggerOptions.ConsoleBreakLine | LoggerOptions.ConsoleOverwrite)) == 0)
                            {
                                Console.WriteLine(sb.ToString());
                            }
                            else
                            {
                                // When both console flags are set, ConsoleOverwrite takes
                                // precedence.
                                if ((options & LoggerOptions.ConsoleOverwrite) > 0)
                                {
                                    Console.Write("\r" + sb.ToString());
                                }
                                else
                                {
                                    Console.WriteLine("\r" + sb.ToString());
                                }
                            }
                        }

                        //  Trace
                        if ((options & LoggerOptions.Trace) > 0)
                        {
                            // Trace output follows the configured trace listeners. OnLogging is
                            // raised next for every entry that reaches this point, whatever its
                            // Console or Trace flags.
                            Trace.WriteLine(sb.ToString());
                        }

                        //
                        //  Event
                        //
                        OnLogging?.Invoke(this, new LoggerEventArgs(ts, level, sb.ToString()));
                    }
                }
                catch (Exception ex)
                {
                    // The nested Exception call runs while _inLogCount is still 2, so it writes
                    // nothing, and the failure is swallowed rather than rethrown.
                    Exception(ex);
                }
                finally
                {
                    // Runs on every path, including the suppressed nested case, so the count
                    // returns to 0 once the outermost Log call on this thread exits.
                    --_inLogCount;
                }
            }
        }
    }
}
