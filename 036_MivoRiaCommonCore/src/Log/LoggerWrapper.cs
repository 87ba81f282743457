/*
 * Adapts a concrete Logger to the ILogger interface by passing each property and method straight
 * to it, adding no state or checks of its own. LoggerSingletonMultiFile stores its loggers through
 * this type.
 */
using System;
using System.Runtime.CompilerServices;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
  public class LoggerWrapper : ILogger
  {
    /// <summary>
    /// Set once in the constructor; a null logger is accepted and only fails, with
    /// NullReferenceException, on the first forwarded call.
    /// </summary>
    private Logger _logger;

    public LoggerWrapper(Logger logger)
    {
      _logger = logger;
    }

    public LoggerOptions OptionsDebug { get { return _logger.OptionsDebug; } }

    public LoggerOptions OptionsError { get { return _logger.OptionsError; } }

    public LoggerOptions OptionsInfo { get { return _logger.OptionsInfo; } }

    public LoggerOptions OptionsWarn { get { return _logger.OptionsWarn; } }

    /// <summary>
    /// The setter writes through, so changing AllowDebug here changes it on the wrapped Logger
    /// itself.
    /// </summary>
    public bool AllowDebug { get { return _logger.AllowDebug; } set { _logger.AllowDebug = value; } }

    public void Start(string processNameVersion)
    {
      _logger.Start(processNameVersion);
    }

    public void Debug(string msg)
    {
      _logger.Debug(msg);
    }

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

    /// <summary>
    /// The optional message and argument list pass through unchanged, so a null msg reaches
    /// Logger.Exception as null.
    /// </summary>
    public void Exception(Exception ex, string msg = null, params object[] args)
    {
      _logger.Exception(ex, msg, args);
    }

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

    public ILoggerWithCallerInfo Allow(LoggerLevel level = LoggerLevel.Debug, [CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
    {
      return _logger.Allow(level, callerFile, callerName, callerLine);
    }

    /// <summary>
    /// Passes caller info on in the same way as Allow, without a level.
    /// </summary>
    public ILoggerWithCallerInfo From([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
    {
      return _logger.From(callerFile, callerName, callerLine);
    }

    public ILoggerWithCallerInfo InBackground([CallerFilePath] string callerFile = "", [CallerMemberName] string callerName = "", [CallerLineNumber] int callerLine = 0)
    {
      return _logger.InBackground(callerFile, callerName, callerLine);
    }

    /// <summary>
    /// Shuts down the wrapped logger directly. LoggerSingletonMultiFile.Finish calls this; LoggerSingleton.Finish does not.
    /// </summary>
    public void Shutdown()
    {
      _logger.Shutdown();
    }
  }
}
