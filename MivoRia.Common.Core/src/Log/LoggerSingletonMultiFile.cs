/*
 * Keeps one set of named loggers per process in a static dictionary. Init, allowed once until
 * Finish, builds a Logger from each LoggerParameters entry, starts it and stores it wrapped in a
 * LoggerWrapper under the entry's key. GetLogger then hands out the ILogger for a key. Finish
 * shuts down and flushes every cached logger, empties the dictionary and clears the instance so
 * Init may run again.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    public sealed class LoggerSingletonMultiFile
    {
        #region Static Fields and Locks

        static object _lockObject = new object();

        #endregion

        #region Constants

        public const string ClassName = "LoggerSingletonMultiFile";

        #endregion

        #region Properties

        static LoggerSingletonMultiFile _instance;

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

        #endregion

        #region Cache

        /// <summary>
        /// Static, so the private constructor fills the same dictionary that the static getters
        /// read; keys come from an IDictionary and so cannot repeat.
        /// </summary>
        static IDictionary<string, ILogger> _loggerFileList = new Dictionary<string, ILogger>(3);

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

        #endregion

        #region Ctors and Inits

        LoggerSingletonMultiFile(IDictionary<string, LoggerParameters> loggerParameterList)
        {
            // A null list still yields an instance, only with an empty cache.
            if (loggerParameterList == null)
            {
                return;
            }

            foreach (string k in loggerParameterList.Keys)
            {
                Logger l = new Logger(loggerParameterList[k]);
                l.Start();
                _loggerFileList.Add(k, new LoggerWrapper(l));
            }
        }

        public static LoggerSingletonMultiFile Init(IDictionary<string, LoggerParameters> loggerParameterList)
        {
            lock (_lockObject)
            {
                if (_instance == null)
                {
                    _instance = new LoggerSingletonMultiFile(loggerParameterList);
                }
                else
                {
                    // A second Init before Finish fails instead of replacing the loggers already
                    // cached.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion

        #region Getters

        /// <summary>
        /// An unknown identifier makes the dictionary indexer throw KeyNotFoundException, and a
        /// null one throws ArgumentNullException.
        /// </summary>
        public static ILogger GetLogger(string identifier)
        {
            return (_loggerFileList[identifier]);
        }

        #endregion

        #region Finish

        public static void Finish()
        {
            lock (_lockObject)
            {
                if (_loggerFileList != null)
                {
                    // The cached loggers are shut down before being dropped, so anything still buffered
                    // is flushed here.
                    foreach (ILogger logger in _loggerFileList.Values)
                    {
                        logger.Shutdown();
                        logger.Flush();
                    }
                    _loggerFileList.Clear();
                }

                if (_instance != null)
                {
                    _instance = null;
                }
            }
        }

        #endregion
    }
}
