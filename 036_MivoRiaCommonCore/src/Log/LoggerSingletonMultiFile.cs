/*
 * Keeps one started logger per identifier in a static dictionary, built from a map of identifiers
 * to LoggerParameters and shared across the process. Init creates the instance under a lock and
 * refuses a second call until Finish shuts the loggers down and empties the map. Between the two,
 * GetLogger looks loggers up by identifier.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
  public sealed class LoggerSingletonMultiFile
  {
    public const string ClassName = "LoggerSingletonMultiFile";
    private static object _lockObject = new object();
    private static LoggerSingletonMultiFile _instance;
    private static IDictionary<string, ILogger> _loggerFileList = new Dictionary<string, ILogger>(3);

    public static LoggerSingletonMultiFile Instance
    {
      get
      {
        lock (_lockObject)
        {
          return _instance;
        }
      }
    }

    public static int CountLoggerFileList
    {
      get
      {
        lock (_lockObject)
        {
          return _loggerFileList.Count;
        }
      }
    }

    private LoggerSingletonMultiFile(IDictionary<string, LoggerParameters> loggerParameterList)
    {
      // A null map still produces an instance, only with no loggers in it.
      if (null == loggerParameterList)
        return;

      foreach (var logParameters in loggerParameterList.Keys)
      {
        // Each logger is started before it is stored, and it is held behind a LoggerWrapper so
        // that callers see it only as an ILogger.
        var log = new Logger(loggerParameterList[logParameters]);
        log.Start();
        _loggerFileList.Add(logParameters, new LoggerWrapper(log));
      }
    }

    /// <summary>
    /// Initializes the LoggerSingletonMultiFile, starting one logger per identifier.
    /// </summary>
    /// <example>using MivoRia.Common.Core.Log;
    /// 
    /// namespace YourApplication.Example
    /// {
    ///   public class Program
    ///   {
    ///     public static void Main(string[] args)
    ///     {
    ///       LoggerSingletonMultiFile.Init(new Dictionary&lt;string, LoggerParameters&gt; { { "Example", new LoggerParameters("Example") } });
    ///       // Do your processing here.
    ///     }
    ///   }
    /// }
    /// </example>
    public static LoggerSingletonMultiFile Init(IDictionary<string, LoggerParameters> loggerParameterList)
    {
      lock (_lockObject)
      {
        if (null == _instance)
          _instance = new LoggerSingletonMultiFile(loggerParameterList);
        else
          throw new SingletonAlreadyInitializedException(ClassName);
      }

      return _instance;
    }

    public static ILogger GetLogger(string identifier)
    {
      // An identifier that was not passed to Init makes the dictionary indexer throw
      // KeyNotFoundException.
      return _loggerFileList[identifier];
    }

    public static void Finish()
    {
      lock (_lockObject)
      {
        // Shuts the loggers down before the entries are cleared.
        foreach (var log in _loggerFileList.Values)
        {
          log.Shutdown();
          log.Flush();
        }
        // Emptying the map lets a later Init fill it again without Add throwing on keys that are
        // already present.
        _loggerFileList?.Clear();
        if (null != _instance)
          _instance = null;
      }
    }
  }
}
