/*
 * Holds the settings a Logger is built from: the log file's directory, name prefix, rotation
 * interval, highest level logged and timestamp format, whether to use the application log, and the
 * option sets to apply to or strip from every logged item. Each field except the prefix, the flags
 * and the two option sets starts with a set default. Name and LogFileDirectory fall back to
 * process-wide values when they are null or blank. The constructors only assign through the public
 * properties, so their inputs get the same blank checks as later assignments.
 */
using System;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Common.Core.Log
{
  public class LoggerParameters
  {
    /// <summary>
    /// Holds the default log directory until a non-blank path is assigned; the setter puts this
    /// value back for null or blank input.
    /// </summary>
    private string _logFileDirectory = FileUtility.DirectoryLog;
    private LogFile.LogInterval _logFileInterval = LogFile.LogInterval.Hours1;
    private LoggerLevel _maxLoggingLevel = LoggerLevel.Debug;
    private string _logFileNamePrefix;
    private bool _logFileLogInfoUponClose;
    private bool _logFileUseTempExtensionWhenWriting;
    private DateTimeUtility.Format _logTimestampFormat = DateTimeUtility.Format.MMDDYYYYHHMISSTZ;
    private bool _useApplicationLog;
    private LoggerOptions _applyAll;
    private LoggerOptions _removeAll;
    /// <summary>
    /// Stays null until Name is assigned, so until then the getter reports the application name as
    /// read at that moment.
    /// </summary>
    private string _name;

    #region Logger Attributes

    public bool UseApplicationLog
    {
      get { return _useApplicationLog; }
      set { _useApplicationLog = value; }
    }

    public LoggerOptions ApplyAll
    {
      get { return _applyAll; }
      set { _applyAll = value; }
    }

    public LoggerOptions RemoveAll
    {
      get { return _removeAll; }
      set { _removeAll = value; }
    }

    #endregion Logger Attributes

    #region LogFile Attributes

    public LogFile.LogInterval LogFileInterval
    {
      get { return _logFileInterval; }
      set { _logFileInterval = value; }
    }

    public LoggerLevel MaxLoggingLevel
    {
      get { return _maxLoggingLevel; }
      set { _maxLoggingLevel = value; }
    }

    public string LogFileNamePrefix
    {
      get { return _logFileNamePrefix; }
      set { _logFileNamePrefix = value; }
    }

    public bool LogFileLogInfoUponClose
    {
      get { return _logFileLogInfoUponClose; }
      set { _logFileLogInfoUponClose = value; }
    }

    public bool LogFileUseTempExtensionWhenWriting
    {
      get { return _logFileUseTempExtensionWhenWriting; }
      set { _logFileUseTempExtensionWhenWriting = value; }
    }

    /// <summary>
    /// An auto-property with no initializer, so it starts at 0 unless assigned.
    /// </summary>
    public int MinDaysOldToDeleteOldLogFiles { get; set; }

    #endregion LogFile Attributes

    public string LogFileDirectory
    {
      get
      {
        return _logFileDirectory ?? FileUtility.DirectoryLog;
      }
      set
      {
        // Whitespace-only input counts as blank, because "  ".Trim() has length 0, so the default
        // directory is stored instead; a non-blank value is stored untrimmed.
        if (null != value && value.Trim().Length > 0)
          _logFileDirectory = value;
        else
          _logFileDirectory = FileUtility.DirectoryLog;
      }
    }

    public DateTimeUtility.Format LogTimestampFormat
    {
      get { return _logTimestampFormat; }
      set { _logTimestampFormat = value; }
    }

    public string Name
    {
      get
      {
        return _name ?? ProcessUtility.ApplicationName;
      }
      set
      {
        // A blank name stores the application name read now, so later reads keep that value; an
        // unset name instead reads it again on each get.
        if (null != value && value.Trim().Length > 0)
          _name = value;
        else
          _name = ProcessUtility.ApplicationName;
      }
    }

    public LoggerParameters() { }
    public LoggerParameters(string name)
    {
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
    /// Name is not assigned here, so it reports ProcessUtility.ApplicationName through the getter's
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
    public LoggerParameters(string name, bool useApplicationLog, LoggerOptions removeAll, LoggerOptions applyAll, string logFileDirectory)
    {
      Name = name;
      UseApplicationLog = useApplicationLog;
      RemoveAll = removeAll;
      ApplyAll = applyAll;
      LogFileDirectory = logFileDirectory;
    }
  }
}
