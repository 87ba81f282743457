using System;
using System.Globalization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.IO;
using System.IO;

namespace MivoRia.Hawk.Common.CaptureServer.Library
{
    /// <summary>Responsible for deleting physical capture-files from the capture-server.</summary>
    public class CleanupCaptureFileJob : Job
    {
#region Properties

        /// <summary>Gets the Job instance.</summary>
        public static CleanupCaptureFileJob Instance { get { return _instance; } }

        /// <summary>Gets the max #-of-days to keep test capture-files.</summary>
        public static int MaxDaysToKeepTestFiles { get { return _maxDaysToKeepTestFiles; } }

        /// <summary>Gets the max #-of-days to keep inactive test capture-files.</summary>
        public static int MaxDaysToKeepTestFilesInactive { get { return _maxDaysToKeepTestFilesInactive; } }

        /// <summary>
        /// When this is null, every division is treated as active and no per-division storage days
        /// are applied.
        /// </summary>
        public CheckDivisionIsActiveDelegate DivisionIsActiveDelegate
        {
            get { return _delDivisionIsActive; }
            set { _delDivisionIsActive = value; }
        }

        /// <summary>
        /// When this is null, every test is treated as active.
        /// </summary>
        public CheckTestIsActiveDelegate TestIsActiveDelegate
        {
            get { return _delTestIsActive; }
            set { _delTestIsActive = value; }
        }
#endregion

#region Private Constructors

        /// <summary>Initializes the singleton.</summary>
        private CleanupCaptureFileJob() : base() { RunFrequencySec = 3600; }  // run hourly
        #endregion

#region Public Methods


        /// <summary>Provides a (client-provided) callback to determine the max #-of-storage days, for a given division.</summary>
        /// <param name="divisionId">The unique identifier of the division.</param>
        /// <param name="maxStorageDays">The #-of-days to keep test-records.</param>
        /// <returns>True if division exists, and is active; False otherwise.</returns>
        public delegate bool CheckDivisionIsActiveDelegate(int divisionId, out short? maxStorageDays);

        /// <summary>Provides a (client-provided) callback to determine if a test exists, and is active.</summary>
        /// <param name="testId">The unique identifier of the test.</param>
        /// <returns>True if test exists, and is active; False otherwise.</returns>
        public delegate bool CheckTestIsActiveDelegate(long testId);

        /// <summary>Adds required parameters for configuration management.</summary>
        /// <param name="isHost">True is service-is-host; False if service-is-client.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost)
        {
            // configuration parameters are only needed if the service is in "host"-mode...
            if (!isHost)
            {
                // In client mode no parameters are registered, so the static fields keep their
                // defaults.
                return;
            }
            //
            // configuration properties (for runtime)
            //       
            parameters.Add(new IntConfigParameter(ParameterMaxDaysToKeepInstantaneousFiles, ParameterMaxDaysToKeepInstantaneousFilesDescription, ParameterMaxDaysToKeepInstantaneousFilesLimits, x => _maxDaysToKeepInstantaneousFiles = x));
            parameters.Add(new IntConfigParameter(ParameterMaxDaysToKeepTestFiles, ParameterMaxDaysToKeepTestFilesDescription, ParameterMaxDaysToKeepTestFilesLimits, x => _maxDaysToKeepTestFiles = x));
            parameters.Add(new IntConfigParameter(ParameterMaxDaysToKeepTestFilesInactive, ParameterMaxDaysToKeepTestFilesInactiveDescription, ParameterMaxDaysToKeepTestFilesInactiveLimits, x => _maxDaysToKeepTestFilesInactive = x));
            parameters.Add(new IntConfigParameter(ParameterMaxHoursOldToKeepInstantaneousResultFiles, ParameterMaxHoursOldToKeepInstantaneousResultFilesDescription, ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits, x => _maxHoursToKeepInstantaneousResultFiles = x));
        }


        /// <summary>Initializes the singleton.</summary>
        public static CleanupCaptureFileJob Init()
        { lock (_lockObject) { if (_instance == null) _instance = new CleanupCaptureFileJob(); else throw new SingletonAlreadyInitializedException(ClassName); } return _instance; }

        /// <summary>Gets the sub-directories of a given directory, in a content-safe manner.</summary>
        /// <param name="path">The full path name of the directory.</param>
        /// <returns>An string array of directories; null on failure.</returns>
        public static string[] GetDirectories(string path)
        {
            // Callers list nothing for null but delete no folder for it; every exception, such as
            // a missing path or a denied access, ends up here.
            string[] result = null;
            try
            {
                result = Directory.GetDirectories(path);
            }
            catch (Exception) { }
            return result;
        }
        #endregion

#region Private Methods


        /// <summary>Deletes a given directory, in a content-safe manner.</summary>
        /// <param name="path">The full path name of the directory.</param>
        /// <returns>True if successful; False otherwise.</returns>
        private static bool DeleteDirectory(string path)
        {
            var result = true;
            // Recursive delete; any exception is reported as false so one locked directory does
            // not stop the rest of the cleanup.
            try { Directory.Delete(path, true); } catch (Exception) { result = false; }
            return result;
        }

        /// <summary>Executes the Job's work.</summary>
        /// <returns>Always True.</returns>
        public override bool DoWork()
        {
            // Both cleanups run on every pass; DoWork returns true even when nothing could be
            // deleted.
            DoCleanupCaptureInstantaneousFiles();
            DoCleanupCaptureTestFiles();
            return true;
        }

        /// <summary>Initializes the object.</summary>
        protected override void Initialize()
        {
            _timeIntervalMetricJob = TimeIntervalMetricJob.Instance;
            base.Initialize();
        }

        /// <summary>Performs calendar-day-based clean-up of instantaneous capture-files.</summary>
        private void DoCleanupCaptureInstantaneousFiles()
        {
            // get current time...
            var log = new LoggerTimer(this.Log);
            var utcNow = log.UtcStartTime;

            // #-of-days/hours
            var minDateToKeep = utcNow.AddDays(-_maxDaysToKeepInstantaneousFiles);
            var countDeletedFiles = 0;
            var countDeletedDirectories = 0;

            // compute path...
            var dirDivs = FileUtility.ConcatenateDirectoryAndFile(CaptureServerUtility.DirectoryInstantaneous, "divisions");
            FileUtility.DeleteOldFilesFromDirectory(dirDivs, null, minDateToKeep, true, false, false, ref countDeletedFiles, ref countDeletedDirectories);
            log.Counter = countDeletedFiles;
            if (0 < countDeletedDirectories)
            {
                log.Suffix = string.Format(CultureInfo.InvariantCulture, "directories={0}", countDeletedDirectories);
            }
            log.Stop();

            // track stats...
            if (_timeIntervalMetricJob != null)
            {
                // The count metric adds files and directories together; the span metric truncates
                // the duration to whole seconds.
                _timeIntervalMetricJob.AddMetric(CleanupCaptureFileJob.TimeIntervalKeyCleanupCaptureInstantaneous, utcNow, count: (countDeletedDirectories + countDeletedFiles), description: TimeIntervalKeyCleanupCaptureInstantaneousDescription);
                _timeIntervalMetricJob.AddMetric(CleanupCaptureFileJob.TimeIntervalKeyCleanupCaptureInstantaneousSpan, utcNow, count: (long) log.Span.TotalSeconds, description: TimeIntervalKeyCleanupCaptureInstantaneousSpanDescription);
            }
        }

        /// <summary>Performs calendar-day-based clean-up of test capture-files.</summary>
        private void DoCleanupCaptureTestFiles()
        {
            // get current time...
            var log = new LoggerTimer(Log);
            var utcNow = log.UtcStartTime;
            // Test retention is counted from UTC midnight, so results do not depend on the hour
            // the job runs.
            var utcDate = utcNow.Date;

            // #-of-days/hours
            var minAgeToKeep = utcDate.AddDays(-_maxDaysToKeepTestFiles);
            var minAgeToKeepInactive = utcDate.AddDays(-_maxDaysToKeepTestFilesInactive);
            var countDeletedFiles = 0;
            var countDeletedTests = 0;
            var countDeletedDivisions = 0;

            // iterate thru the divisions...
            var dirDivs = FileUtility.ConcatenateDirectoryAndFile(CaptureServerUtility.DirectoryTests, "divisions");
            var dirsDivisions = GetDirectories(dirDivs);

            // A failed directory listing is treated as having no divisions, so the run finishes
            // with zero deletions instead of throwing.
            var countDivisions = (dirsDivisions != null) ? dirsDivisions.Length : 0;
            for (var i = 0; i < countDivisions; i++)
            {
                // retrieve 'division'...
                var dirDivision = dirsDivisions[i];

                // The counters are passed by ref so they accumulate across all divisions in this
                // run.
                DoCleanupCaptureDivisionTests(utcDate, minAgeToKeep, minAgeToKeepInactive, dirDivision, ref countDeletedDivisions, ref countDeletedTests, ref countDeletedFiles);
            }

            // track stats...
            log.Counter = countDeletedFiles;
            // The suffix is written only when directories were removed, so runs that delete only
            // files log just the counter.
            if ((0 < countDeletedDivisions) || (0 < countDeletedTests))
            {
                log.Suffix = string.Format(CultureInfo.InvariantCulture, "directories:  divisions={0}, tests={1}", countDeletedDivisions, countDeletedTests);
            }
            log.Stop();
            if (_timeIntervalMetricJob != null)
            {
                // One count combines date directories, tests and divisions removed in this run.
                _timeIntervalMetricJob.AddMetric(CleanupCaptureFileJob.TimeIntervalKeyCleanupCaptureTests, utcNow, count: (countDeletedFiles + countDeletedTests + countDeletedDivisions), description: TimeIntervalKeyCleanupCaptureTestsDescription);
                _timeIntervalMetricJob.AddMetric(CleanupCaptureFileJob.TimeIntervalKeyCleanupCaptureTestsSpan, utcNow, count: (long) log.Span.TotalSeconds, description: TimeIntervalKeyCleanupCaptureTestsSpanDescription);
            }
        }
        
        /// <summary>Performs directory-based clean-up of the capture-files of a division.</summary>
        public void DoCleanupCaptureDivisionTests(DateTime utcDate, DateTime minAgeToKeep, DateTime minAgeToKeepInactive, string dirDivision, ref int countDeletedDivisions, ref int countDeletedTests, ref int countDeletedDates)
        {
            var divisionId = 0;
            long testId;
            bool isDivActive = true;
            // Each test starts as active and is re-evaluated per test below, so one inactive test
            // does not carry its state over to the next.
            bool isTestActive = true;
            DirectoryInfo dInfo;
            //
            if (_delDivisionIsActive != null)
            {
                dInfo = new DirectoryInfo(dirDivision);
                // A division directory whose name is not an integer never reaches the callback and
                // is treated as active with the default retention.
                if (Int32.TryParse(dInfo.Name, out divisionId))
                {
                    short? maxStorageDays;
                    isDivActive = _delDivisionIsActive(divisionId, out maxStorageDays);
                    if (isDivActive && maxStorageDays.HasValue)
                    {
                        // The per-division storage days replace the configured default only for an
                        // active division that returns a value. For an inactive division this
                        // value is unused, because the inactive cutoff wins below.
                        minAgeToKeep = utcDate.AddDays(-maxStorageDays.Value);
                    }
                }
            }

            var dirsTest = GetDirectories(dirDivision);
            var countTests = (dirsTest != null) ? dirsTest.Length : 0;
            if (0 < countTests)
            {
                for (int j = 0; j < countTests; j++)
                {
                    // retrieve 'test'...
                    var dirTest = dirsTest[j];

                    // check if 'test' is active...
                    isTestActive = true;
                    if (_delTestIsActive != null)
                    {
                        dInfo = new DirectoryInfo(dirTest);
                        // A test directory whose name is not a long is treated as active, so it
                        // keeps the normal cutoff.
                        if (long.TryParse(dInfo.Name, out testId))
                        {
                            isTestActive = _delTestIsActive(testId);
                        }
                    }

                    // iterate thru dates (i.e. storage directories), deleting older ones...
                    var minAge = ((isDivActive && isTestActive) ? minAgeToKeep : minAgeToKeepInactive);
                    //
                    var dirsDates = GetDirectories(dirTest);
                    var countDates = (dirsDates != null) ? dirsDates.Length : 0;
                    if (0 < countDates)
                    {
                        for (int k = 0; k < countDates; k++)
                        {
                            var dirDate = dirsDates[k];
                            var sepLast = dirDate.LastIndexOf(Path.DirectorySeparatorChar);
                            // The name after the last separator is the date; entries with no
                            // separator past the first character are skipped.
                            if (0 < sepLast)
                            {
                                // compute 'date' from the directory name...
                                var dt = dirDate.Substring(sepLast + 1);
                                var dtDate = DateTimeUtility.ConvertStringToDateTimeUtc(dt, false);
                                // Example: with 14 retention days the cutoff is UTC midnight 14
                                // days before today, so the directory for exactly that day is kept
                                // and the day before it is deleted.
                                var isDateValid = (dtDate < minAge);
                                if (!isDateValid)
                                {
                                    // Directories after the first one that is not older than the
                                    // cutoff are never examined, so this loop assumes dates come
                                    // back in ascending order. A date directory is deleted only
                                    // when its parsed date is strictly earlier than minAge.
                                    break;
                                }

                                if (DeleteDirectory(dirDate))
                                {
                                    ++countDeletedDates;
                                }
                            }
                        }
                    }
                    // *IF* no dates remain, delete the test directory...
                    else if (dirsDates != null && DeleteDirectory(dirTest))
                    {
                        ++countDeletedTests;
                    }
                }
            }
            // *IF* no sub-directories remain, delete the directory...
            else if (dirsTest != null && DeleteDirectory(dirDivision))
            {
                ++countDeletedDivisions;
            }
        }
        #endregion

#region Constants & Data Structures
        public const string ClassName = "CleanupCaptureFileJob";

        private const string TimeIntervalKeyCleanupCaptureInstantaneous = "cleanup-capture-instantaneous";
        private const string TimeIntervalKeyCleanupCaptureInstantaneousDescription = "This measures the #-of-deleted files and directories during instant-test capture file cleanup processing.";

        private const string TimeIntervalKeyCleanupCaptureInstantaneousSpan = "cleanup-capture-instantaneous-span";
        private const string TimeIntervalKeyCleanupCaptureInstantaneousSpanDescription = "This measures the #-of-seconds to perform the instant-test capture file cleanup processing.";

        private const string TimeIntervalKeyCleanupCaptureTests = "cleanup-capture-tests";
        private const string TimeIntervalKeyCleanupCaptureTestsDescription = "This measures the #-of-deleted files and directories during scheduled-test capture file cleanup processing.";

        private const string TimeIntervalKeyCleanupCaptureTestsSpan = "cleanup-capture-tests-span";
        private const string TimeIntervalKeyCleanupCaptureTestsSpanDescription = "This measures the #-of-seconds to perform the scheduled-test capture file cleanup processing.";

        private const string TimeIntervalKeyCleanupInstantaneous = "cleanup-instantaneous";
        private const string TimeIntervalKeyCleanupInstantaneousDescription = "This measures the #-of-deleted files and directories during instant-file cleanup processing.";   

        private const string TimeIntervalKeyCleanupInstantaneousSpan = "cleanup-instantaneous-span";
        private const string TimeIntervalKeyCleanupInstantaneousSpanDescription = "This measures the #-of-seconds to perform the instant-file file cleanup processing.";                                

        private const string ParameterMaxDaysToKeepInstantaneousFiles = "CaptureServerMaxDaysToKeepInstantaneousFiles";
        private const string ParameterMaxDaysToKeepInstantaneousFilesDescription = "Specifies the max-#-of-days to keep instantaneous capture-files.";

        private const string ParameterMaxDaysToKeepTestFiles = "CaptureServerMaxDaysToKeepTestFiles";
        private const string ParameterMaxDaysToKeepTestFilesDescription = "Specifies the max-#-of-days to keep test (non-instantaneous) capture-files.";

        private const string ParameterMaxDaysToKeepTestFilesInactive = "CaptureServerMaxDaysToKeepTestFilesInactive";
        private const string ParameterMaxDaysToKeepTestFilesInactiveDescription = "Specifies the max-#-of-days to keep test (non-instantaneous) capture-files if the test, division or client is deemed inactive (or deleted).";

        private const string ParameterMaxHoursOldToKeepInstantaneousResultFiles = "CaptureServerMaxHoursToKeepInstantaneousResultFiles";
        private const string ParameterMaxHoursOldToKeepInstantaneousResultFilesDescription = "Specifies the max-#-of-hours-old to keep instantaneous result-files.";
        #endregion

#region Private Fields

        /// <summary>Specifies the pattern of instantaneous capture-files (that can be deleted).</summary>
        private const string InstantaneousFilePattern = "test_results_*_*_*.dat.gz";

        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepInstantaneousFilesLimits = new ConfigParameterIntegerLimits(7, 2, 14);
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepTestFilesLimits = new ConfigParameterIntegerLimits(14, 2, 90);
        private static readonly ConfigParameterIntegerLimits ParameterMaxDaysToKeepTestFilesInactiveLimits = new ConfigParameterIntegerLimits(7, 2, 14);
        /// <summary>
        /// 42*5*24 = 5040 hours as the upper bound.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits = new ConfigParameterIntegerLimits(169, 2, 42*5*24);

        private static object _lockObject = new object();

        #region Ref to the singleton-instance...
        /// <summary>Maintains a reference to the singleton instance.</summary>
        private static CleanupCaptureFileJob _instance;

        private TimeIntervalMetricJob _timeIntervalMetricJob;
        #endregion

        #region Configuration Properties...

        /// <summary>Specifies the max #-of-days to keep 'instantaneous' capture-files.</summary>
        private static int _maxDaysToKeepInstantaneousFiles = ParameterMaxDaysToKeepInstantaneousFilesLimits.DefaultInt;

        /// <summary>Specifies the max #-of-days to keep 'scheduled' capture-files.</summary>
        private static int _maxDaysToKeepTestFiles = ParameterMaxDaysToKeepTestFilesLimits.DefaultInt;

        /// <summary>Specifies the max #-of-days to keep 'scheduled' capture-files for clients, which are inactive.</summary>
        private static int _maxDaysToKeepTestFilesInactive = ParameterMaxDaysToKeepTestFilesInactiveLimits.DefaultInt;

        /// <summary>Specifies the max #-of-hours to keep 'instantaneous' result-files.</summary>
        private static int _maxHoursToKeepInstantaneousResultFiles = ParameterMaxHoursOldToKeepInstantaneousResultFilesLimits.DefaultInt;
        #endregion


        // private delegates/events...
        #region Delegates
        private CheckDivisionIsActiveDelegate _delDivisionIsActive;

        private CheckTestIsActiveDelegate _delTestIsActive;
        #endregion
        #endregion
    }
}
