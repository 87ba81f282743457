using System.Runtime.CompilerServices;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    /// <summary>
    /// Holds one app-wide logger. Init may succeed only once until Finish is called; a second call
    /// throws SingletonAlreadyInitializedException.
    /// </summary>
    public class LoggerSingleton
    {
        #region Constants

        public const string ClassName = "LoggerSingleton";
        public const string TimeIntervalKey = "logger-singleton";

        public static readonly string TimeIntervalMonitorDescription = 
            "This measures the length of a logged message.<br/>" + 
            "The successes represent the number of messages logged (failures aren't applicable).<br/>" + 
            "The ID values represent logging levels, as follows:<br/>" +
            MivoRia.Common.Interfaces.Core.EnumerationUtility.GetValuesString<LoggerLevel>(null, null,
                true, "<br/>", "&gt; ");
        /// <summary>
        /// Contains an HTML line break because it is shown as a label in the metric display, like
        /// the description above.
        /// </summary>
        public const string IdName = "Logging<br/>Level";

        #endregion

        #region Fields, Locks and Properties

        static object _lockObject = new object();

        static LoggerSingleton _instance;

        static ILogger _log;

        /// <summary>
        /// The getter casts to Logger, so reading it throws InvalidCastException when an ILogger of
        /// another type was set through ILog or Init(ILogger).
        /// </summary>
        public static Logger Log
        {
            get { return (Logger)_log; }
            set
            {
                // Assigning is only allowed before Init; once an instance exists the logger is
                // fixed until Finish.
                if (_instance == null)
                {
                    _log = value;
                }
                else
                {
                    throw new SingletonAlreadyInitializedException("Cannot assign Log after Init");
                }
            }
        }

        public static ILogger ILog
        {
            get { return _log; }
            set
            {
                if (_instance == null)
                {
                    _log = value;
                }
                else
                {
                    throw new SingletonAlreadyInitializedException("Cannot assign Log after Init");
                }
            }
        }

        #endregion

        #region Ctors

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerSingleton"/> class.
        /// </summary>
        /// <param name='name'>Process name.</param>
        protected LoggerSingleton(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
        {
            LoggerParameters p = (
                new LoggerParameters(
                    name,
                    useApplicationLog,
                    removeAll,
                    applyAll,
                    logFileDirectory
                    )
                );
            // The metric handler is attached after construction, so every message from this logger
            // feeds the metric.
            _log = new Logger(p);
            ApplyOnLoggingEvent();
        }

        protected LoggerSingleton(LoggerParameters parameters)
        {
            _log = new Logger(parameters);
            ApplyOnLoggingEvent();
        }

        protected LoggerSingleton(Logger log)
        {
            _log = log;
            ApplyOnLoggingEvent();
        }

        /// <summary>
        /// Only a concrete Logger exposes OnLogging; other ILogger types log without feeding the
        /// metric.
        /// </summary>
        protected LoggerSingleton(ILogger log)
        {
            _log = log;
            if (log is Logger)
            {
                ApplyOnLoggingEvent();
            }
        }

        #endregion

        /// <summary>
        /// Subscribes the static handler. A Logger passed to Init again after Finish gets a second
        /// subscription and its messages are counted twice.
        /// </summary>
        static void ApplyOnLoggingEvent()
        {
            if (_log is Logger)
            {
                ((Logger) _log).OnLogging += _log_OnLogging;
            }
        }

        #region Init and Finish

        public static Logger Init()
        {
            // A null name makes LoggerParameters use the application name.
            return (Init(null, false, LoggerOptions.None, LoggerOptions.None, FileUtility.DirectoryLog));
        }

        public static Logger Init(string name)
        {
            return (Init(name, false, LoggerOptions.None, LoggerOptions.None, FileUtility.DirectoryLog));
        }

        public static Logger Init(string name, bool useApplicationLog)
        {
            return (Init(name, useApplicationLog, LoggerOptions.None, LoggerOptions.None, FileUtility.DirectoryLog));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerSingleton"/> class.
        /// </summary>
        /// <param name='name'>Process name.</param>
        /// <param name='removeAll'>What <see cref="LoggerOptions"/> to exclude from all logging messages.</param>
        /// <param name='applyAll'>What <see cref="LoggerOptions"/> to include in all logging messages.</param>
        public static Logger Init(string name, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            return (Init(name, false, removeAll, applyAll, FileUtility.DirectoryLog));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerSingleton"/> class.
        /// </summary>
        /// <param name='removeAll'>What <see cref="LoggerOptions"/> to exclude from all logging messages.</param>
        /// <param name='applyAll'>What <see cref="LoggerOptions"/> to include in all logging messages.</param>
        public static Logger Init(LoggerOptions removeAll, LoggerOptions applyAll)
        {
            return (Init(null, false, removeAll, applyAll, FileUtility.DirectoryLog));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerSingleton"/> class.
        /// </summary>
        /// <param name='name'>Process name.</param>
        /// <param name='removeAll'>What <see cref="LoggerOptions"/> to exclude from all logging messages.</param>
        /// <param name='applyAll'>What <see cref="LoggerOptions"/> to include in all logging messages.</param>
        public static Logger Init(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            return (Init(name, useApplicationLog, removeAll, applyAll, FileUtility.DirectoryLog));
        }

        public static Logger Init(string name, string logFileDirectory, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            return (Init(name, false, removeAll, applyAll, logFileDirectory));
        }

        public static Logger Init(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
        {
            // The lock keeps two threads from both seeing no instance and creating two loggers.
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LoggerSingleton(name, useApplicationLog, removeAll, applyAll, logFileDirectory);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            // Read outside the lock, so a Finish running at the same time can make this return
            // null.
            return Log;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LoggerSingleton"/> class.
        /// </summary>
        /// <param name='parameters'>The logger parameters.</param>
        public static Logger Init(LoggerParameters parameters)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LoggerSingleton(parameters);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return Log;
        }

        /// <summary>
        /// Call this method to pass a pre-instantiated <see cref="Logger"/> object for the singleton <see cref="Logger"/> instance.
        /// </summary>
        /// <param name='log'>Any <see cref="Logger"/> object.</param>
        public static Logger Init(Logger log)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LoggerSingleton(log);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return Log;
        }

        /// <summary>
        /// Call this method to pass a pre-instantiated <see cref="Logger"/> object for the singleton <see cref="Logger"/> instance.
        /// </summary>
        /// <param name='log'>Any <see cref="ILogger"/> object.</param>
        public static ILogger Init(ILogger log)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LoggerSingleton(log);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            // Returns the raw ILogger, because Log would throw if it is not a Logger.
            return _log;
        }

        /// <summary>
        /// Finish this instance.
        /// </summary>
        public static void Finish()
        {
            // Only clears the references; the logger is not shut down or flushed and its OnLogging
            // handler stays attached.
            lock (_lockObject)
            {
                if (_instance != null)
                {
                    _log = null;
                    _instance = null;
                }
            }
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Drops the metric quietly until the metric job exists and is initialised, so messages
        /// logged early are not counted.
        /// </summary>
        internal static void _log_OnLogging(object sender, LoggerEventArgs e)
        {
            TimeIntervalMetricJob job = TimeIntervalMetricJob.Instance;
            if (job == null
                || !job.IsInitialized)
                return;

            // The message length is the measured value and the level the ID; a null Message would
            // throw here.
            job.AddMetric(TimeIntervalKey, e.UtcTimestamp,
                (int)e.Level + 1, true,  // Increment level by 1 so it's not equal to zero
                e.Message.Length, false, null, IdName, TimeIntervalMonitorDescription);
        }

        #endregion
    }
}
