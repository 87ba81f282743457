/*
 * Wraps a log4net logger with five level methods, each in two overloads: one takes a delegate that
 * produces the message, the other takes an ErrorEntry whose message is turned into such a
 * delegate. The delegate runs only after the level check passes, so callers can pass string
 * building cheaply. Format prefixes every line with a UTC timestamp, a padded level label, and the
 * caller's file name without extension and member name, which the caller-info attributes fill in
 * at each call site; any exception chain follows the message.
 */
using MivoRia.Hawk.Agent.Service.Api.Interfaces;
using MivoRia.Hawk.Agent.Service.Api.Models;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace MivoRia.Hawk.Agent.Service.Api.Servers
{
    public class LoggerWrapper : ILoggerWrapper
    {
        public LoggerWrapper()
        {
            // The logger is named after Program and kept in a static field, so every instance
            // writes through the same logger and each construction assigns it again.
            _log = log4net.LogManager.GetLogger(typeof(Program));
            // When log4net reports its repository as not configured, the repository's
            // configuration messages are written to the console.
            if (log4net.LogManager.GetRepository().Configured == false)
            {
                foreach (var m in log4net.LogManager.GetRepository().ConfigurationMessages)
                {
                    System.Console.WriteLine(m);
                }
            }
        }

        #region ILog

        /// <summary>
        /// Labels are indexed from 0 (FATAL) to 4 (DEBUG) and padded to five characters, so " WARN"
        /// and " INFO" line up with the others.
        /// </summary>
        static readonly string[] _levelIndicator = { "FATAL", "ERROR", " WARN", " INFO", "DEBUG" };
        /// <summary>
        /// Null until the first LoggerWrapper is constructed; calling any level method before that
        /// throws.
        /// </summary>
        static log4net.ILog _log = null;

        public void Fatal( Func<string> method, Exception exception = null, [CallerFilePath]            string callerFile = "",
                                                                            [CallerMemberName]          string callerName = "",
                                                                            [CallerLineNumber]          int    callerLine = 0 )
        {
            // The level check comes before method() runs, so a disabled level never evaluates the
            // message delegate.
            if( _log.IsFatalEnabled )
            {
                _log.Fatal( Format( _levelIndicator[ 0 ], callerFile, callerName, method(), exception ) );
            }
        }

        public void Fatal( ErrorEntry errorEntry, Exception exception = null,  [CallerFilePath]      string callerFile = "",
                                                                               [CallerMemberName]    string callerName = "",
                                                                               [CallerLineNumber]    int    callerLine = 0)
        {
            // The ErrorEntry overloads pass on the caller information they received, so the log
            // line names the original caller and not this wrapper.
            Fatal( delegate { return errorEntry.message; },
                exception, callerFile, callerName, callerLine);
        }

        public void Error( Func<string> method, Exception exception = null, [CallerFilePath]            string callerFile = "",
                                                                            [CallerMemberName]          string callerName = "",
                                                                            [CallerLineNumber]          int    callerLine = 0 )
        {
            if( _log.IsErrorEnabled )
            {
                _log.Error( Format( _levelIndicator[ 1 ], callerFile, callerName, method(), exception ) );
            }
        }

        public void Error( ErrorEntry errorEntry, Exception exception = null,  [CallerFilePath]      string callerFile = "",
                                                                               [CallerMemberName]    string callerName = "",
                                                                               [CallerLineNumber]    int    callerLine = 0 )
        {
            Error( delegate { return errorEntry.message; },
                exception, callerFile, callerName, callerLine );
        }

        public void Warning( Func<string> method, Exception exception = null, [CallerFilePath]          string callerFile = "",
                                                                              [CallerMemberName]        string callerName = "",
                                                                              [CallerLineNumber]        int    callerLine = 0)
        {
            if( _log.IsWarnEnabled )
            {
                _log.Warn( Format( _levelIndicator[ 2 ], callerFile, callerName, method(), exception ) );
            }
        }

        public void Warning( ErrorEntry errorEntry, Exception exception = null, [CallerFilePath]       string callerFile = "",
                                                                                [CallerMemberName]     string callerName = "",
                                                                                [CallerLineNumber]     int    callerLine = 0)
        {
            Warning( delegate { return errorEntry.message; },
                exception, callerFile, callerName, callerLine);
        }


        public void Info(   Func<string> method, Exception exception = null,   [CallerFilePath]     string callerFile = "",
                                                                               [CallerMemberName]   string callerName = "",
                                                                               [CallerLineNumber]   int    callerLine = 0)
        {
            if( _log.IsInfoEnabled )
            {
                _log.Info( Format( _levelIndicator[ 3 ], callerFile, callerName, method(), exception ) );
            }
        }

        public void Info( ErrorEntry errorEntry, Exception exception = null,   [CallerFilePath]       string callerFile = "",
                                                                               [CallerMemberName]     string callerName = "",
                                                                               [CallerLineNumber]     int    callerLine = 0)
        {
            Info( delegate { return errorEntry.message; },
                exception, callerFile, callerName, callerLine);
        }

        public void Debug(  Func<string> method, Exception exception = null,  [CallerFilePath]         string callerFile = "",
                                                                              [CallerMemberName]       string callerName = "",
                                                                              [CallerLineNumber]       int    callerLine = 0 )
        {
            if( _log.IsDebugEnabled )
            {
                _log.Debug( Format( _levelIndicator[ 4 ], callerFile, callerName, method(), exception ) );
            }
        }

        public void Debug( ErrorEntry errorEntry, Exception exception = null,  [CallerFilePath]        string callerFile = "",
                                                                               [CallerMemberName]      string callerName = "",
                                                                               [CallerLineNumber]      int    callerLine = 0 )
        {
            Debug( delegate { return errorEntry.message; },
                exception, callerFile, callerName, callerLine );
        }

        /// <summary>
        /// For example, Info from GetNetworkSettings in NetworkModel.cs gives the timestamp in
        /// yyyy/MM/dd HH:mm:ss.fff form, then " INFO NetworkModel GetNetworkSettings: GET
        /// /network".
        /// </summary>
        string Format( string levelIndicator, string callerFile, string callerName, string message, Exception exception = null )
        {
            var formatted = string.Format("{0:yyyy/MM/dd HH:mm:ss.fff} {1} ", DateTime.UtcNow, levelIndicator) +
                            Path.GetFileNameWithoutExtension(callerFile) + " " + callerName + ": " + message;

            // Follows the InnerException chain from outermost to innermost and appends each
            // exception's message and stack trace on new lines, so an exception wrapping one other
            // adds two blocks.
            while(exception != null)
            {
                formatted += Environment.NewLine + exception.Message + Environment.NewLine + exception.StackTrace;
                exception = exception.InnerException;
            }

            return formatted;
        }
        #endregion
    }
}
