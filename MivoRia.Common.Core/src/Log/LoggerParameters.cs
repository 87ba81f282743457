/*
 * Holds the settings a Logger is built from: log file directory, rotation interval, file naming
 * and temp-extension choices, timestamp format, maximum level, process name and option masks. The
 * type only stores and normalises values; LoggerSingleton and LoggerSingletonMultiFile hand an
 * instance to the Logger constructor. Name and LogFileDirectory replace blank input with a utility
 * default, both in their setters and in their getters, while every other property stores its value
 * as given. The constructors only assign through the public setters, so the same normalisation
 * applies however an instance is created.
 */
using System;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;


namespace MivoRia.Common.Core.Log
{
    public class LoggerParameters
    {
        #region Fields&Properties

        #region LogFileDirectory

        /// <summary>
        /// Starts at the utility default, so a directory is available even when no constructor
        /// argument or setter supplies one.
        /// </summary>
        string _logFileDirectory = FileUtility.DirectoryLog;

        public string LogFileDirectory
        {
            get { return _logFileDirectory ?? FileUtility.DirectoryLog; }
            set
            {
                // Blank means null, empty or whitespace only: for example "  " trims to length 0
                // and resets to the default. Non-blank input is stored untrimmed, so " logs "
                // keeps its spaces.
                if (value == null || 0 >= value.Trim().Length)
                {
                    _logFileDirectory = FileUtility.DirectoryLog;
                    return;
                }

                _logFileDirectory = value;
            }
        }

        #endregion

        #region LogFileInterval

        LogFile.LogInterval _logFileInterval = LogFile.LogInterval.Hours1;

        public LogFile.LogInterval LogFileInterval
        {
            get { return _logFileInterval; }
            set { _logFileInterval = value; }
        }

        #endregion

        #region LogFileLogInfoUponClose

        bool _logFileLogInfoUponClose;

        public bool LogFileLogInfoUponClose
        {
            get { return _logFileLogInfoUponClose; }
            set { _logFileLogInfoUponClose = value; }
        }

        #endregion

        #region LogFileNamePrefix

        string _logFileNamePrefix;

        public string LogFileNamePrefix
        {
            get { return _logFileNamePrefix; }
            set { _logFileNamePrefix = value; }
        }

        #endregion

        #region LogFileUseTempExtensionWhenWriting

        bool _logFileUseTempExtensionWhenWriting;

        public bool LogFileUseTempExtensionWhenWriting
        {
            get { return _logFileUseTempExtensionWhenWriting; }
            set { _logFileUseTempExtensionWhenWriting = value; }
        }

        #endregion

        #region LogTimestampFormat

        DateTimeUtility.Format _logTimestampFormat = DateTimeUtility.Format.MMDDYYYYHHMISSTZ;

        public DateTimeUtility.Format LogTimestampFormat
        {
            get { return _logTimestampFormat; }
            set { _logTimestampFormat = value; }
        }

        #endregion

        #region MaxLoggingLevel

        LoggerLevel _maxLoggingLevel = LoggerLevel.Debug;

        public LoggerLevel MaxLoggingLevel
        {
            get { return _maxLoggingLevel; }
            set { _maxLoggingLevel = value; }
        }

        #endregion

        #region Name

        /// <summary>
        /// Left null by constructors that take no name, in which case the getter reports
        /// ProcessUtility.ApplicationName rather than null.
        /// </summary>
        string _name;

        public string Name
        {
            get { return _name ?? ProcessUtility.ApplicationName; }
            set
            {
                // Same blank test as LogFileDirectory: Name = "" stores the application name,
                // while Name = " svc " stores " svc " with its spaces intact.
                if (value == null || 0 >= value.Trim().Length)
                {
                    _name = ProcessUtility.ApplicationName;
                    return;
                }

                _name = value;
            }
        }

        #endregion

        #region ApplyAll

        LoggerOptions _applyAll;

        public LoggerOptions ApplyAll
        {
            get { return _applyAll; }
            set { _applyAll = value; }
        }

        #endregion

        #region RemoveAll

        LoggerOptions _removeAll;

        public LoggerOptions RemoveAll
        {
            get { return _removeAll; }
            set { _removeAll = value; }
        }

        #endregion

        #region UseApplicationLog

        bool _useApplicationLog;

        public bool UseApplicationLog
        {
            get { return _useApplicationLog; }
            set { _useApplicationLog = value; }
        }

        #endregion

        #region MinDaysOldToDeleteOldLogFiles

        /// <summary>
        /// An int auto-property with no initialiser, so it is 0 unless assigned; no range check is
        /// made here.
        /// </summary>
        public int MinDaysOldToDeleteOldLogFiles
        {
            get;
            set;
        }

        #endregion

        #endregion

        #region Ctors

        /// <summary>
        /// Leaves every field at its initialiser, so Name reads as the application name and
        /// LogFileDirectory as FileUtility.DirectoryLog.
        /// </summary>
        public LoggerParameters()
        {
        }

        public LoggerParameters(string name)
        {
            // Goes through the setter so a null or blank name becomes the application name.
            Name = name;
        }

        public LoggerParameters(string name, bool useApplicationLog)
        {
            Name = name;
            UseApplicationLog = useApplicationLog;
        }

        public LoggerParameters(string name, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            Name = name;
            RemoveAll = removeAll;
            ApplyAll = applyAll;
        }

        /// <summary>
        /// Name is not assigned here, so it keeps reporting the application name through the getter
        /// fallback.
        /// </summary>
        public LoggerParameters(LoggerOptions removeAll, LoggerOptions applyAll)
        {
            RemoveAll = removeAll;
            ApplyAll = applyAll;
        }

        public LoggerParameters(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            Name = name;
            UseApplicationLog = useApplicationLog;
            RemoveAll = removeAll;
            ApplyAll = applyAll;
        }

        public LoggerParameters(string name, string logFileDirectory, LoggerOptions removeAll, LoggerOptions applyAll)
        {
            Name = name;
            LogFileDirectory = logFileDirectory;
            RemoveAll = removeAll;
            ApplyAll = applyAll;
        }

        public LoggerParameters(string name, bool useApplicationLog,
            LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
        {
            Name = name;
            UseApplicationLog = useApplicationLog;
            RemoveAll = removeAll;
            ApplyAll = applyAll;
            // Same values as the four-argument overload plus the directory; this is the form
            // LoggerSingleton builds from its Init arguments, and a blank directory falls back to
            // FileUtility.DirectoryLog.
            LogFileDirectory = logFileDirectory;
        }

        #endregion
    }
}
