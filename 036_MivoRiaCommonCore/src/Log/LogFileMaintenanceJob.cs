/*
 * Keeps a registry of LogFile objects keyed by name prefix and, each time the job runs, repairs
 * leftover temporary files, optionally compresses older files, and deletes the oldest files at
 * most once an hour. Configuration values live in static fields that AddParameters connects to
 * ConfigParameter change events, so every pass reads the latest values. Init creates the single
 * instance under the shared static lock. Add and Remove change the dictionary under that same
 * lock, while DoWork copies its values under the lock and then does all file work outside it, so
 * registering a LogFile never waits on disk I/O. For each file, DoWork runs CheckLogFile, then
 * CompressLogFile, then (when due) CleanupOldestLogFiles, in that order.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;

using ArgumentNullException = System.ArgumentNullException;
using StringComparison = System.StringComparison;

#endregion

namespace MivoRia.Common.Core.Log
{
    /// <summary>A 'Log File Maintenance' job, that detects advanced LogFile data-points (such as Temporary files) and corrects them.</summary>
    public class LogFileMaintenanceJob : Job
    {
        #region ClassName

        /// <summary>The unqualified class-name of this object-type.</summary>
        public new const  string ClassName = "LogFileMaintenanceJob";

        #endregion Properties (constants; all | Summary)

        #region OnTempFileExtensionDropped

        /// <summary>Occurs when the 'temp-file' extension is removed from a 'temp' log-file.</summary>
        public event EventHandler<LogFileMaintenanceJobEventArgs> OnTempFileExtensionDropped;

        #endregion Events (server-pushed notifications; all | Summary)

        #region Instance

        /// <summary>Gets the instance of the singleton-class of this type.</summary>
        public static LogFileMaintenanceJob Instance { get; private set; }

        #endregion Properties (singleton; all | Summary)

        #region ActivateCompressedStorageOnOldLogFiles

        /// <summary>
        /// The compression switch is a plain boolean parameter with no limits object; the field
        /// starts false and changes only when the parameter's OnSetValue handler in AddParameters
        /// runs.
        /// </summary>
        private const    string                            ParameterActivateCompressedStorageOnOldLogFiles            = "ActivateCompressedStorageOnOldLogFiles";
        private const    string                            ParameterActivateCompressedStorageOnOldLogFilesDescription = "This parameter decides if the old log files will be compressed.";
        private const    bool                              ParameterActivateCompressedStorageOnOldLogFilesDefault     = false;
        private static   bool                              _activateCompressedStorageOnOldLogFiles                    = false;

        /// <summary>Gets a value indicating whether to activate compressed storage on old log files.</summary>
        /// <value> <c>true</c> if to activate compressed storage on old log files; otherwise, <c>false</c>.</value>
        public static bool ActivateCompressedStorageOnOldLogFiles
        {
            get { return _activateCompressedStorageOnOldLogFiles; }
        }

        #endregion ActivateCompressedStorageOnOldLogFiles

        #region MinDaysOldToDeleteOldLogFiles

        /// <summary>
        /// Allows 1 to 730 days, default 15. CompressLogFile also reads this value: it compresses
        /// only while the compression hours are below days*24, e.g. 240 &lt; 15*24 = 360 allows it,
        /// but with 10 days 240 &lt; 240 fails and no compression happens.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits ParameterMinDaysOldToDeleteOldLogFilesLimits = new ConfigParameterIntegerLimits(defaultValue: 15, minValue: 1, maxValue: 730);

        private const    string                               ParameterMinDaysOldToDeleteOldLogFiles            = "MinDaysOldToDeleteOldLogFiles";
        private const    string                               ParameterMinDaysOldToDeleteOldLogFilesDescription = "Specifies the min-#-of-days-old a log file must be before it can get automatically deleted.";
        private static   int                                  _minDaysOldToDeleteOldLogFiles                    = ParameterMinDaysOldToDeleteOldLogFilesLimits.DefaultInt;

        /// <summary>Gets the minimum # of days-old a log file must be to be automatically 'oldest-file(s)-to-delete'.</summary>
        public static int MinDaysOldToDeleteOldLogFiles
        {
            get { return _minDaysOldToDeleteOldLogFiles; }
        }

        #endregion MinDaysOldToDeleteOldLogFiles

        #region LowDiskSpaceThreshold

        /// <summary>
        /// Allows 1 to 25, default 10, and is compared with the free-space percentage worked out in
        /// CleanupOldestLogFiles, where at or below this value the shorter low-disk retention
        /// applies.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterLowDiskSpaceThresholdLimits            = new ConfigParameterIntegerLimits(defaultValue: 10, minValue: 1, maxValue: 25);
        private const           string                       ParameterLowDiskSpaceThreshold                = "LogFileMaintenanceLowDiskSpaceThreshold";
        private const           string                       ParameterLowDiskSpaceThresholdDescription     = "Specifies the low-disk-space threshold (as a percentage of available disk-space) that will cause the oldest log-files to be cleaned up, that are at least as old as the 'MinDaysOldToDeleteOldLogFilesIfLowDiskSpace' setting.";
        private static          int                          _lowDiskSpaceThreshold                        = ParameterLowDiskSpaceThresholdLimits.DefaultInt;

        #endregion LowDiskSpaceThreshold

        #region MinDaysOldToDeleteOldLogFilesIfLowDiskSpace

        /// <summary>
        /// Allows 1 to 30 days, default 5, and takes effect only when it is smaller than the normal
        /// retention in days.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpaceLimits            = new ConfigParameterIntegerLimits(defaultValue: 5, minValue: 1, maxValue: 30);
        private const           string                       ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpace                = "MinDaysOldToDeleteOldLogFilesIfLowDiskSpace";
        private const           string                       ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpaceDescription     = "Specifies the min-#-of-days-old a log file can be before it can get automatically deleted, provided the log drive is low on disk space.";
        private static          int                          _minDaysOldToDeleteOldLogFilesIfLowDiskSpace                        = ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpaceLimits.DefaultInt;

        #endregion MinDaysOldToDeleteOldLogFilesIfLowDiskSpace

        #region MinHoursOldToCompressOldLogFiles

        /// <summary>
        /// Allows 2 to 720 hours, default 240, and serves both as the age handed to
        /// GetPreviousLogFiles and as the last-write age a file must reach before it is compressed.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinHoursOldToCompressOldLogFilesLimits            = new ConfigParameterIntegerLimits(defaultValue: 240, minValue: 2, maxValue: 720);
        private const           string                       ParameterMinHoursOldToCompressOldLogFiles                = "MinHoursOldToCompressOldLogFiles";
        private const           string                       ParameterMinHoursOldToCompressOldLogFilesDescription     = "Specifies the min-#-of-hours-old a log file to be compressed.";
        private static          int                          _minHoursOldToCompressOldLogFiles                        = ParameterMinHoursOldToCompressOldLogFilesLimits.DefaultInt;

        #endregion MinHoursOldToCompressOldLogFiles

        #region TimeIntervalMetricJob

        /// <summary>
        /// Metric keys used by CompressLogFile: the first records how many files were compressed,
        /// the second how many whole seconds the pass took.
        /// </summary>
        private const           string                       TimeIntervalKeyCompressOldLogFiles                       = "compress-old-log-files";
        private const           string                       TimeIntervalKeyCompressOldLogFilesSpan                   = "compress-old-log-files-span";
        /// <summary>
        /// Stays null until Initialize runs, and CompressLogFile checks for null before recording
        /// metrics.
        /// </summary>
        private                 TimeIntervalMetricJob        _timeIntervalMetricJob                                   = null;

        #endregion TimeIntervalMetricJob

        #region Parameters

        /// <summary>Adds the class-type parameters to a 'parameters' container.</summary>
        /// <param name="parameters">Where to add the parameters.</param>
        public static new void AddParameters(ConfigParameterContainer parameters)
        {
            // Each parameter's OnSetValue handler casts the sender back to ConfigParameter and
            // writes its value into the matching static field, so later DoWork passes use the new
            // value without any other plumbing.
            var parameter = new ConfigParameter(ParameterMinDaysOldToDeleteOldLogFiles, ParameterMinDaysOldToDeleteOldLogFilesDescription, ParameterMinDaysOldToDeleteOldLogFilesLimits);
            parameter.OnSetValue += (sender, e) => _minDaysOldToDeleteOldLogFiles = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);
            
            parameter = new ConfigParameter(ParameterLowDiskSpaceThreshold, ParameterLowDiskSpaceThresholdDescription, ParameterLowDiskSpaceThresholdLimits);
            parameter.OnSetValue += (sender, e) => _lowDiskSpaceThreshold = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpace, ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpaceDescription, ParameterMinDaysOldToDeleteOldLogFilesIfLowDiskSpaceLimits);
            parameter.OnSetValue += (sender, e) => _minDaysOldToDeleteOldLogFilesIfLowDiskSpace = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);

            // This parameter uses the boolean-default constructor and reads ValueBool, unlike the
            // integer parameters that are built from limits objects.
            parameter = new ConfigParameter(ParameterActivateCompressedStorageOnOldLogFiles, ParameterActivateCompressedStorageOnOldLogFilesDescription, ParameterActivateCompressedStorageOnOldLogFilesDefault);
            parameter.OnSetValue += (sender, e) => _activateCompressedStorageOnOldLogFiles = ((ConfigParameter)sender).ValueBool;
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterMinHoursOldToCompressOldLogFiles, ParameterMinHoursOldToCompressOldLogFilesDescription, ParameterMinHoursOldToCompressOldLogFilesLimits);
            parameter.OnSetValue += (sender, e) => _minHoursOldToCompressOldLogFiles = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);
        }

        #endregion Parameters

        #region constructors

        /// <summary>Prevents a default instance of the <see cref="LogFileMaintenanceJob" /> class from being created.</summary>
        protected LogFileMaintenanceJob() { RunFrequencySec = 60; }

        #endregion constructors (all | Summary)

        #region Init

        /// <summary>[MustCall] [SingletonInitializationMethod] Initializes the singleton instance under lock, before any other use of it.</summary>
        /// <returns>The singleton instance.</returns>
        /// <exception cref="SingletonAlreadyInitializedException">If already initialized.</exception>
        public static LogFileMaintenanceJob Init()
        {
            #region bounds-check

            // The check and the creation run under the same lock that guards the dictionary, so
            // two racing callers cannot both create an instance. A second call throws instead of
            // replacing Instance, which would drop every registered LogFile.
            lock (_lockMaintenance)
            {
                if (Instance == null)
                    Instance = new LogFileMaintenanceJob();
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }
            #endregion bounds-check

            return Instance;
        }

        #endregion Init

        #region DoWork

        /// <summary>Performs work available for execution on the <see cref="Job" /> class.</summary>
        /// <returns><c>true</c> if the work was completed; otherwise, <c>false</c>.</returns>
        public override bool DoWork()
        {
            #region declarations

            // retval is never reassigned, so DoWork returns true on every path that does not
            // throw, including when nothing is registered.
            bool                            retval = true;
            List<LogFile> logFiles = null;
            #endregion declarations

            #region Enumerate through our list of LogFile instances for work to perform
            // The values are copied while holding the lock, so Add or Remove can change the
            // dictionary during the slow file work without breaking the enumeration below.
            lock (_lockMaintenance)
            {
                // With nothing registered, logFiles stays null, the pass does nothing, and
                // _lastCleanupCheckUtc is left unchanged.
                if (0 < _dictionaryLogFiles.Count)
                {
                    logFiles = new List<LogFile>(_dictionaryLogFiles.Count);

                    foreach (var logFileKvp in _dictionaryLogFiles)
                    {
                        logFiles.Add(logFileKvp.Value);
                    }
                }
            }
            #endregion Enumerate through our list of LogFile instances for work to perform

            #region Perform current work
            if (logFiles != null)
            {
                var utcNow = DateTime.UtcNow;
                // Cleanup is due on the first pass, because the field starts at DateTime.MinValue,
                // or once at least one hour has passed. For example, a last check at 10:00 skips a
                // pass at 10:59 (0.98 h) and runs one at 11:00.
                var doCleanup = _lastCleanupCheckUtc.Equals(DateTime.MinValue) || 1 <= (utcNow - _lastCleanupCheckUtc).TotalHours;

                // The timestamp is recorded before the loop, so the next hour is measured from the
                // start of this pass, not from its end.
                if (doCleanup)
                    _lastCleanupCheckUtc = utcNow;

                // No exception is caught here, so a failure in any step for one LogFile ends the
                // pass and skips the remaining files.
                foreach (var logFile in logFiles)
                {
                    CheckLogFile(logFile);
                    CompressLogFile(logFile);

                    if (doCleanup)
                        CleanupOldestLogFiles(logFile);
                }
            }

            #endregion Perform current work

            return retval;
        }

        #endregion DoWork

        #region Initialize

        /// <summary>Performs initialization of the object state when starting the job.</summary>
        protected override void Initialize()
        {
            // The metric job is looked up when the job starts; if that yields null,
            // CompressLogFile simply records no metrics.
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;

            base.Initialize();
        }

        #endregion Initialize

        #region Singleton

        /// <summary>Adds a new LogFile instance to the maintenance collection to be managed for file switching.</summary>
        /// <param name="logFile">the log file to add to the maintenance collection.</param>
        /// <returns><c>true</c> if the logfile is added successfully, <c>false</c> otherwise.</returns>
        /// <exception cref="ArgumentNullException">logFile</exception>
        public bool Add(LogFile logFile)
        {
            #region bounds-check

            // The null check must come before the lock, because the body dereferences NamePrefix.
            if (logFile == null)
                throw new ArgumentNullException(nameof(logFile));

            #endregion bounds-check

            #region declarations

            bool retval = false;

            #endregion declarations

            lock (_lockMaintenance)
            {
                // NamePrefix is the identity: a second LogFile with a prefix already present is
                // not added, Add returns false, and the first registration stays.
                if (!_dictionaryLogFiles.ContainsKey(logFile.NamePrefix))
                {
                    _dictionaryLogFiles.Add(logFile.NamePrefix, logFile);
                    retval = true;
                }
            }

            return retval;
        }

        /// <summary>Removes a log file object from the maintenance collection so that it is no longer managed for file switching.</summary>
        /// <param name="logFile">the log file to remove from the maintenance collection.</param>
        /// <returns><c>true</c> if the log-file was removed from the collection; otherwise, <c>false</c>.</returns>
        public bool Remove(LogFile logFile)
        {
            #region declarations

            bool retval = false;

            #endregion declarations

            lock (_lockMaintenance)
            {
                // Removal is by prefix alone, so it removes whichever LogFile is registered under
                // that prefix, even if it is a different object from the argument.
                retval = _dictionaryLogFiles.Remove(logFile.NamePrefix);
            }

            return retval;
        }

        #endregion Singleton

        #region Count property

        /// <summary>Gets the number of LogFiles that are being checked for size.</summary>
        public int Count
        {
            get
            {
                // Dictionary is not safe for concurrent reads and writes, so even this read takes
                // the lock shared with Add, Remove and DoWork.
                lock (_lockMaintenance)
                {
                    return _dictionaryLogFiles.Count;
                }
            }
        }

        #endregion Count property

        #region CheckLogFile method

        /// <summary>
        /// Closes out the LogFile's own state, then, for LogFiles that write with a temporary
        /// extension, finds finished temp files in the top directory. Empty or missing ones are
        /// deleted, and the rest are copied to the same name without the temp suffix.
        /// </summary>
        private void CheckLogFile(LogFile logFile)
        {
            #region declarations

            ILogger               log          = Log;

            #endregion declarations

            logFile.DoCheckClose();

            #region check for 'temp' files
            var directoryName = logFile.DirectoryName;

            if (logFile.UseTempExtensionWhenWriting && Directory.Exists(directoryName))
            {
                // Only the top directory is searched, using the LogFile's own temp-file pattern.
                var files             = Directory.GetFiles(directoryName, logFile.FilePatternTemp, SearchOption.TopDirectoryOnly);
                var fileCountMax      = files.Length;

                if ( fileCountMax > 0 )
                {
                    string path;
                    int    removeCount    = 0;
                    int    deleteCount    = 0;
                    int    idx            = -1;

                    var currentTimestampUtc = DateTime.UtcNow;
                    // The current interval stamp is the cutoff: a temp file whose name-derived
                    // timestamp is earlier belongs to an interval that has already ended.
                    var currentTimeStamp    = LogFile.GetLogStampCurrent(currentTimestampUtc, logFile.Interval);
                    var timestamp           = DateTime.MinValue;

                    foreach ( var tmpFileName in files ) {
                        timestamp = logFile.GetTimestamp(tmpFileName);

                        // A timestamp of DateTime.MinValue from GetTimestamp is skipped.
                        // IsOpenWriting is a property of the LogFile, not of the file, so while
                        // the LogFile has a file open for writing, no temp file is processed in
                        // this pass.
                        if (timestamp > DateTime.MinValue && timestamp < currentTimeStamp && !logFile.IsOpenWriting)
                        {
                            var fileInfo = new FileInfo(tmpFileName);

                            // Missing or zero-length temp files have nothing worth keeping, so
                            // they are deleted and counted as deleted rather than copied.
                            if ( false == fileInfo.Exists || !(0 < fileInfo.Length) ) {
                                FileUtility.DeleteSafe(tmpFileName);
                                deleteCount++;
                            }
                            else {
                                // The name is cut at the last ".tmp", compared case-insensitively,
                                // so "app.log.TMP" becomes "app.log"; anything after that last
                                // occurrence is dropped as well.
                                idx  = tmpFileName.LastIndexOf(".tmp", StringComparison.OrdinalIgnoreCase);
                                path = tmpFileName.Substring(0, idx);

                                // Only a Copy that returns true counts as a fix and raises the
                                // event, which receives the destination path without the temp
                                // suffix.
                                if (FileUtility.Copy(tmpFileName, path, true, true, false, log)) {
                                    removeCount++;

                                    if (null != OnTempFileExtensionDropped)
                                        OnTempFileExtensionDropped(this, new LogFileMaintenanceJobEventArgs(path));
                                }
                            }
                        }
                    }

                    // A line is logged only when this pass fixed or deleted at least one temp
                    // file, so passes with nothing to do log nothing.
                    if ( 0 < removeCount || 0 < deleteCount ) {
                        log.Info("LogFileMaintenanceJobCheckLogFile:  log_name={0}, fixed-temp-files={1}, deleted-temp-files={2}", logFile.NamePrefix, removeCount, deleteCount);
                    }
                }
            }
            #endregion check for 'temp' files
        }

        #endregion CheckLogFile method

        #region CompressLogFile method

        private void CompressLogFile(LogFile logFile)
        {
            // Compression runs only when it is switched on, the LogFile is not already compressed,
            // and compression would happen before deletion. With the defaults, 240 h < 15*24 = 360
            // h, so it runs.
            if (_activateCompressedStorageOnOldLogFiles && !logFile.IsCompressed && _minHoursOldToCompressOldLogFiles < (_minDaysOldToDeleteOldLogFiles*24))
            {
                // The timer starts before the directory scan, so the recorded span covers the
                // whole compression pass, and the age checks below use its start time.
                LoggerTimer timer = new LoggerTimer(this.Log, "(\"" + logFile.NamePrefix + "\")"); DateTime utcStartTime = timer.UtcStartTime;
                int         count = 0;

                var directoryName = logFile.DirectoryName;

                if (Directory.Exists(directoryName))
                {
                    // The hours value fills the hours slot of the TimeSpan, e.g. 240 becomes a
                    // 10-day span, passed with TimeSpan.MaxValue to GetPreviousLogFiles.
                    var maxCompressionAge               = new TimeSpan(0, _minHoursOldToCompressOldLogFiles, 0, 0);
                    string[] previousOlderLogFiles = logFile.GetPreviousLogFiles(maxCompressionAge, TimeSpan.MaxValue);

                    // A null result and an empty array are both treated as nothing to compress.
                    if ((previousOlderLogFiles?.Length ?? 0) > 0)
                    {
                        foreach (var previousOlderLogFileName in previousOlderLogFiles)
                        {
                            var fileInfo = new FileInfo(previousOlderLogFileName);

                            // The extension comparison is exact and case-sensitive, so files
                            // already ending in ".gz" are not compressed again.
                            if (fileInfo.Extension != ".gz")
                            {
                                // Age is measured from the file's last write time to the timer's
                                // start, which is a second filter on top of the one
                                // GetPreviousLogFiles applied.
                                var age = (utcStartTime - fileInfo.LastWriteTimeUtc);

                                if (age.TotalHours >= _minHoursOldToCompressOldLogFiles)
                                {
                                    // The original is deleted only after CompressFile returns, and
                                    // each file that gets here adds one to count.
                                    CompressionUtility.CompressFile(previousOlderLogFileName);
                                    FileUtility.DeleteSafe(previousOlderLogFileName);
                                    count++;
                                }
                            }
                        }
                    }
                }

                // The timer is stopped and metrics are recorded only when at least one file was
                // compressed, so empty passes leave no metric entries.
                if (0 < count)
                {
                    timer.Counter = count;
                    timer.Stop();

                    if (_timeIntervalMetricJob != null)
                    {
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyCompressOldLogFiles, utcStartTime, 0, true, count, false, null, null, null);
                        // The cast truncates the span to whole seconds, e.g. 2.9 s is recorded as
                        // 2.
                        _timeIntervalMetricJob.AddMetric(TimeIntervalKeyCompressOldLogFilesSpan, utcStartTime, 0, true, (long)timer.Span.TotalSeconds, false, null, null, null);
                    }
                }
            }
        }

        #endregion CompressLogFile method

        #region CleanupOldestLogFiles method

        /// <summary>
        /// Chooses a retention in days (normal, or shorter when the log drive is low on space) and
        /// then asks the LogFile to delete older files.
        /// </summary>
        private void CleanupOldestLogFiles(LogFile logFile)
        {
            var minDaysOldToDeleteOldLogFiles = _minDaysOldToDeleteOldLogFiles;

            // The low-disk override is considered only when the LogFile allows it and the low-disk
            // retention is shorter than the normal one; otherwise the normal value is used
            // unchanged.
            if ( logFile.CanRemoveOldestLogFilesIfLowDiskSpace && _minDaysOldToDeleteOldLogFilesIfLowDiskSpace < _minDaysOldToDeleteOldLogFiles ) {
                var directoryName = logFile.DirectoryName;
                if (Directory.Exists(directoryName))
                {
                    string   driveLetter = null;
                    // The drive is taken from the text before the first colon, e.g. "C:\logs"
                    // gives "C". A path with no colon leaves diskSpace at double.MaxValue, so the
                    // drive never counts as low.
                    var      i           = directoryName.IndexOf(':');
                    DriveInfo drive       = null;
                    double   diskSpace    = double.MaxValue;

                    if ( 0 < i ) {
                        driveLetter = directoryName.Substring(0, i).Trim();

                        if (!string.IsNullOrEmpty(driveLetter)) {
                            drive = new DriveInfo(driveLetter);

                            var totalFreeSpaceBytes = drive.TotalFreeSpace;
                            var totalDiskSpaceBytes = drive.TotalSize;
                            diskSpace = MathUtility.GetPercentage(totalFreeSpaceBytes, totalDiskSpaceBytes);
                        }
                    }

                    // With the defaults, 8 percent free is at or below the 10 percent threshold,
                    // so retention drops from 15 days to 5.
                    if (diskSpace <= _lowDiskSpaceThreshold)
                        minDaysOldToDeleteOldLogFiles = _minDaysOldToDeleteOldLogFilesIfLowDiskSpace;
                }
            }

            // This call runs whether or not the directory exists or the disk check happened; only
            // the number of days varies.
            logFile.DeleteOldLogFiles(minDaysOldToDeleteOldLogFiles);
        }

        #endregion CleanupOldestLogFiles method

        #region Variables

        /// <summary>
        /// Keyed by LogFile.NamePrefix. This is an instance field, but it is guarded by the static
        /// lock below.
        /// </summary>
        private Dictionary<string, LogFile>         _dictionaryLogFiles     = new Dictionary<string, LogFile>();
        /// <summary>
        /// Static so that Init, which runs before any instance exists, and the instance members all
        /// use the same lock.
        /// </summary>
        private static object                       _lockMaintenance        = new object();
        /// <summary>
        /// The default DateTime equals DateTime.MinValue, which is what makes the first DoWork pass
        /// with files run cleanup.
        /// </summary>
        private DateTime                            _lastCleanupCheckUtc;

        #endregion Variables (declarations; all | Summary)
    }
}
