using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
  /// <summary>
  /// Process-wide holder for one logger. Init may succeed only once until Finish, and the Log/ILog
  /// setters are locked out once Init has run.
  /// </summary>
  public class LoggerSingleton
  {
    public const string ClassName = "LoggerSingleton";
    public const string TimeIntervalKey = "logger-singleton";
    public const string IdName = "Logging<br/>Level";
    /// <summary>
    /// Built once when the type is initialised. Any exception thrown while listing the LoggerLevel
    /// values surfaces as a type initialisation failure on first use of the class.
    /// </summary>
    public static readonly string TimeIntervalMonitorDescription =
      "This measures the length of a logged message.<br/>" +
      "The successes represent the number of messages logged (failures aren't applicable).<br/>" +
      "The ID values represent logging levels, as follows:<br/>" +
      MivoRia.Common.Interfaces.Core.EnumerationUtility.GetValuesString<LoggerLevel>(null, null, true, "<br/>", "&gt; ");
    private static object _lockObject = new object();
    private static LoggerSingleton _instance;
    /// <summary>
    /// Kept as ILogger so Init(ILogger) can hold any implementation. The Logger-typed accessor
    /// casts it, so it throws if a non-Logger was supplied.
    /// </summary>
    private static ILogger _log;

    public static Logger Log
    {
      get
      {
        // Throws InvalidCastException when the stored logger is an ILogger that is not a Logger.
        // Use ILog in that case.
        return (Logger)_log;
      }
      set
      {
        // Assignment is only allowed before Init. These setters do not take the lock, so a set
        // racing with Init is not ordered against it.
        if (null == _instance)
          _log = value;
        else
          throw new SingletonAlreadyInitializedException("Cannot assign Log after Init");
      }
    }

    public static ILogger ILog
    {
      get
      {
        return _log;
      }
      set
      {
        if (null == _instance)
          _log = value;
        else
          throw new SingletonAlreadyInitializedException("Cannot assign Log after Init");
      }
    }

    protected LoggerSingleton(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
    {
      LoggerParameters parms = new LoggerParameters(name, useApplicationLog, removeAll, applyAll, logFileDirectory);
      // Set log member data first so the object is still guaranteed to exist even if there is a problem starting up the logging process...
      _log = new Logger(parms);
      // Hooks the metric handler onto this logger. It fires on every logged message from now on.
      ApplyOnLoggingEvent();
    }

    protected LoggerSingleton(LoggerParameters parameters)
    {
      // Set log member data first so the object is still guaranteed to exist even if there is a problem starting up the logging process...
      _log = new Logger(parameters);
      ApplyOnLoggingEvent();
    }

    protected LoggerSingleton(Logger log)
    {
      _log = log;   /* Set log member data first so the object is still guaranteed to exist even if there is a problem starting up the logging process... */
      ApplyOnLoggingEvent();
    }

    protected LoggerSingleton(ILogger log)
    {
      _log = log;   /* Set log member data first so the object is still guaranteed to exist even if there is a problem starting up the logging process... */
      // Metrics are only wired for the concrete Logger, because the event belongs to that type and
      // not to ILogger.
      if (log is Logger)
        ApplyOnLoggingEvent();
    }

    /// <summary>
    /// Initializes the LoggerSingleton with default values.
    /// </summary>
    /// <returns>Returns the Log object (MivoRia.Common.Core.Log.Logger).</returns>
    /// <example>using MivoRia.Common.Core.Log;
    /// 
    /// namespace YourApplication.Example
    /// {
    ///   public class Program
    ///   {
    ///     public static void Main(string[] args)
    ///     {
    ///       LoggerSingleton.Init();
    ///       // Do your processing here.
    ///     }
    ///   }
    /// }
    /// </example>
    public static Logger Init()
    {
      // A null name falls back to the application name inside LoggerParameters.
      return Init(null, false, LoggerOptions.NONE, LoggerOptions.NONE, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the LoggerSingleton specifying the name to use for your logging (log file name, logger output, etc.).
    /// </summary>
    /// <param name="name">The name for this logging instance (null defaults to process name).</param>
    /// <returns>Returns the Log object (MivoRia.Common.Core.Log.Logger).</returns>
    /// <example>using MivoRia.Common.Core.Log;
    /// 
    /// namespace YourApplication.Example
    /// {
    ///   public class Program
    ///   {
    ///     public static void Main(string[] args)
    ///     {
    ///       LoggerSingleton.Init("Example");
    ///       // Do your processing here.
    ///     }
    ///   }
    /// }
    /// </example>
    public static Logger Init(string name)
    {
      return Init(name, false, LoggerOptions.NONE, LoggerOptions.NONE, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the LoggerSingleton specifying the name to use for your logging (log file name, logger output, etc.).
    /// </summary>
    /// <param name="name">The name for this logging instance (null defaults to process name).</param>
    /// <param name="useApplicationLog">Use the operating system's application log, if possible.</param>
    /// <returns>Returns the Log object (MivoRia.Common.Core.Log.Logger).</returns>
    /// <example>using MivoRia.Common.Core.Log;
    /// 
    /// namespace YourApplication.Example
    /// {
    ///   public class Program
    ///   {
    ///     public static void Main(string[] args)
    ///     {
    ///       LoggerSingleton.Init("Example", true);
    ///       // Do your processing here.
    ///     }
    ///   }
    /// }
    /// </example>
    public static Logger Init(string name, bool useApplicationLog)
    {
      return Init(name, useApplicationLog, LoggerOptions.NONE, LoggerOptions.NONE, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the Singleton specifying any settings you'd like to override
    /// that will be applied to all Loggable objects (removeAll has priority over applyAll and these
    /// settings will be applied based on the Logger.LoggerShouldLog result).
    /// </summary>
    /// <param name="name">The name for this logger instance</param>
    /// <param name="removeAll">
    /// The options that will be removed from every Loggable object when it is being logged
    /// </param>
    /// <param name="applyAll">
    /// The options that will be applied to every Loggable object when it is being logged
    /// </param>
    public static Logger Init(string name, LoggerOptions removeAll, LoggerOptions applyAll)
    {
      return Init(name, false, removeAll, applyAll, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the Singleton specifying any settings you'd like to override
    /// that will be applied to all Loggable objects (removeAll has priority over applyAll and these
    /// settings will be applied based on the Logger.LoggerShouldLog result).
    /// </summary>
    /// <param name="removeAll">
    /// The options that will be removed from every Loggable object when it is being logged
    /// </param>
    /// <param name="applyAll">
    /// The options that will be applied to every Loggable object when it is being logged
    /// </param>
    public static Logger Init(LoggerOptions removeAll, LoggerOptions applyAll)
    {
      return Init(null, false, removeAll, applyAll, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the Singleton with the options applied to every Loggable object.
    /// </summary>
    public static Logger Init(LoggerOptions applyAll)
    {
      return Init(null, false, LoggerOptions.NONE, applyAll, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the Singleton specifying any settings you'd like to override
    /// that will be applied to all Loggable objects (removeAll has priority over applyAll and these
    /// settings will be applied based on the Logger.LoggerShouldLog result).
    /// </summary>
    /// <param name="name">The name for this logger instance</param>
    /// <param name="useApplicationLog">
    /// True if the system's application log should be used instead of a log file
    /// </param>
    /// <param name="removeAll">
    /// The options that will be removed from every Loggable object when it is being logged
    /// </param>
    /// <param name="applyAll">
    /// The options that will be applied to every Loggable object when it is being logged
    /// </param>
    public static Logger Init(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll)
    {
      return Init(name, useApplicationLog, removeAll, applyAll, FileUtility.DirectoryLog);
    }

    /// <summary>
    /// Initializes the Singleton specifying any settings you'd like to override
    /// that will be applied to all Loggable objects (removeAll has priority over applyAll and these
    /// settings will be applied based on the Logger.LoggerShouldLog result).
    /// </summary>
    /// <param name="name">The name for this logger instance</param>
    /// <param name="logFileDirectory">The log file's directory</param>
    /// <param name="removeAll">
    /// The options that will be removed from every Loggable object when it is being logged
    /// </param>
    /// <param name="applyAll">
    /// The options that will be applied to every Loggable object when it is being logged
    /// </param>
    public static Logger Init(string name, string logFileDirectory, LoggerOptions removeAll, LoggerOptions applyAll)
    {
      return Init(name, false, removeAll, applyAll, logFileDirectory);
    }

    /// <summary>
    /// Initializes the Singleton specifying any settings you'd like to override
    /// that will be applied to all Loggable objects (removeAll has priority over applyAll and these
    /// settings will be applied based on the Logger.LoggerShouldLog result).
    /// </summary>
    /// <param name="name">The name for this logger instance</param>
    /// <param name="useApplicationLog">Use the application log (if possible in the local environment).</param>
    /// <param name="removeAll">
    /// The options that will be removed from every Loggable object when it is being logged
    /// </param>
    /// <param name="applyAll">
    /// The options that will be applied to every Loggable object when it is being logged
    /// </param>
    /// <param name="logFileDirectory">The log file's directory</param>
    public static Logger Init(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
    {
      // The check and the creation run under one lock, so concurrent Init calls yield exactly one
      // instance and the others throw.
      lock (_lockObject)
      {
        if (null == _instance)
          _instance = new LoggerSingleton(name, useApplicationLog, removeAll, applyAll, logFileDirectory);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }

      // Read outside the lock, so a Finish running at the same moment can make this return null.
      return Log;
    }

    public static Logger Init(LoggerParameters parameters)
    {
      lock (_lockObject)
      {
        if (null == _instance)
          _instance = new LoggerSingleton(parameters);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }

      return Log;
    }

    public static Logger Init(Logger log)
    {
      lock (_lockObject)
      {
        if (null == _instance)
          _instance = new LoggerSingleton(log);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }

      return Log;
    }

    public static ILogger Init(ILogger log)
    {
      lock (_lockObject)
      {
        if (null == _instance)
          _instance = new LoggerSingleton(log);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }

      // Returned as ILogger so callers that passed a non-Logger do not hit the cast in Log.
      return _log;
    }

    /// <summary>
    /// Only drops the references and leaves the logger itself running. Neither Shutdown nor Flush
    /// is called here. Init may be called again afterwards.
    /// </summary>
    public static void Finish()
    {
      lock (_lockObject)
      {
        if (null != _instance)
        {
          // The OnLogging subscription is not removed. A logger still held elsewhere keeps raising
          // metrics through the static handler.
          _log = null;
          _instance = null;
        }
      }
    }

    private static void ApplyOnLoggingEvent()
    {
      Logger logAsLoggerObject = _log as Logger;
      if (null != logAsLoggerObject)
        logAsLoggerObject.OnLogging += _log_OnLogging;
    }

    internal static void _log_OnLogging(object sender, LoggerEventArgs e)
    {
      var job = TimeIntervalMetricJob.Instance;
      // Metrics are skipped until the job exists and is initialised, so logging works before
      // metrics start.
      if (job?.IsInitialized == true)
      {
        // Level is shifted by one so the first LoggerLevel value is recorded as 1, for example
        // level 0 is stored as ID 1. The message length is the measured value, so a null message
        // would throw here.
        job.AddMetric(TimeIntervalKey, e.UtcTimestamp, (int)e.Level + 1, true, e.Message.Length, false, null, IdName, TimeIntervalMonitorDescription);
      }
    }

  }
}
