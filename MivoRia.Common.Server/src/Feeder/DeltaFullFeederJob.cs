/*
 * Runs a feeder job that either reads feed files into memory or writes them out, alternating
 * between full snapshots and incremental delta files whose names carry a 14-digit UTC stamp. In
 * read mode (no connection), DoWork calls MoveFromInputToWorking to copy new files from the input
 * directory into the working directory and queue the newest full file plus later deltas.
 * DoWorkReading then hands them to the abstract DoWorkReadingFull and DoWorkReadingDelta. In write
 * mode, DoWork picks delta or full from the run-frequency schedule, stamps a new file name and
 * calls DoWorkWriting. The formats, globs and regexes all derive once from the first file name
 * assigned, and each run's metric goes to a full or delta cache according to _currentIsDelta.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Net;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using Microsoft.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace MivoRia.Common.Server.Feeder
{
    /// <summary>
    /// Derived classes supply the two reading hooks below and the DoWorkWriting call used by
    /// DoWork; this class owns the scheduling, file movement and pruning around them.
    /// </summary>
    public abstract class DeltaFullFeederJob : FeederJob
    {
        /// <summary>
        /// Raised only on the read path of DoWork: the before event just ahead of DoWorkReading,
        /// and the after event only when it returns true; an exception from either handler is
        /// caught there and fails the run.
        /// </summary>
        public event EventHandler<EventArgs> OnAfterDoWorkReading;
        public event EventHandler<EventArgs> OnBeforeDoWorkReading;

        public const string ClassName = nameof(DeltaFullFeederJob);
        protected const string LabelDelta = "delta";
        protected const string LabelFull = "full";
        protected const string LabelLightweight = "_lightweight";
        protected const string LabelPopulation = "_Pop";
        /// <summary>
        /// A rejected file goes into a folder of this name beside it, and
        /// DeleteOldFilesReadRejected removes entries older than MaxDaysToKeepRejectedFiles days
        /// from the working directory's rejected folder.
        /// </summary>
        protected const string RejectedFolder = "rejected";
        protected const int MaxDaysToKeepRejectedFiles = 90;
        /// <summary>
        /// These templates take a job identifier in {0}, so each job gets its own configuration
        /// key, for example RunFreqSecDelta followed by that identifier.
        /// </summary>
        protected const string ParameterLastDeltaFeedUtcFormat = "LastDeltaFeed{0}Utc";
        protected const string ParameterLastFullFeedUtcFormat = "LastFullFeed{0}Utc";
        protected const string ParameterRunFreqSecDeltaFormat = "RunFreqSecDelta{0}";
        protected const string ParameterRunFreqSecFullFormat = "RunFreqSecFull{0}";
        protected const string ParameterRunFreqSecReadFormat = "RunFreqSecRead{0}";
        protected const string ParameterMaxChangeDatePrevUtcFormat = "MaxChangeDatePrev{0}Utc";
        protected const string ParameterLastDeltaFeedUtcFormatDescription = "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.";
        protected const string ParameterLastFullFeedUtcFormatDescription = "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.";
        protected const string ParameterRunFreqSecDeltaFormatDescription = "Specifies the frequency for running the delta feed for the {0}.";
        protected const string ParameterRunFreqSecReadFormatDescription = "Specifies the frequency for running the read feed for the {0}.";
        protected const string ParameterRunFreqSecFullFormatDescription = "Specifies the frequency for running the full feed for the {0}.";
        protected const string ParameterMaxChangeDatePrevUtcFormatDescription = "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.";
        /// <summary>
        /// ChangeDateLimits is built when the type initializes, so its upper bound is the UTC time
        /// of that moment and does not advance while the process runs.
        /// </summary>
        protected static readonly DateTime ChangeDateMin = new DateTime(2008, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        protected static readonly ConfigParameterDateTimeLimits ChangeDateLimits = new ConfigParameterDateTimeLimits(ChangeDateMin, ChangeDateMin, DateTime.UtcNow);
        /// <summary>
        /// Unlike the per-job templates above, these keys carry no job identifier, so one setting
        /// applies to every job derived from this class.
        /// </summary>
        private const string ParameterBackwardsBufferSec = "DeltaFullFeederJobBackwardsBufferSec";
        private const string ParameterBackwardsBufferSecDescription = "Specifies the number of seconds to look backwards from the previous max change date during delta writes";
        private const string ParameterFutureBufferSec = "DeltaFullFeederJobFutureBufferSec";
        private const string ParameterFutureBufferSecDescription = "Specifies the number of seconds in the future from the previous max change date during delta writes";
        private const string ParameterAssociatedObjectsOptimizedQueryEnabled = "DeltaFullFeederJobAssociatedObjectsOptimizedQueryEnabled";
        private const string ParameterAssociatedObjectsOptimizedQueryEnabledDescription = "Specifies whether to use optimized associated object queryies.";
        private const bool ParameterAssociatedObjectsOptimizedQueryEnabledDefault = true;
        /// <summary>
        /// The DefaultInt values seed _runFreqSecDelta and _runFreqSecFull, and the RunFreqSecDelta
        /// and RunFreqSecFull setters pass new values through Validate on these limits.
        /// </summary>
        protected static readonly ConfigParameterIntegerLimits RunFreqSecFullLimits = new ConfigParameterIntegerLimits(86400, 3600, 604800);
        protected static readonly ConfigParameterIntegerLimits RunFreqSecDeltaLimits = new ConfigParameterIntegerLimits(300, 60, 3600);
        protected static readonly ConfigParameterIntegerLimits RunFreqSecDeltaLimitsHighPriority = new ConfigParameterIntegerLimits(120, 60, 3600);
        protected static readonly ConfigParameterIntegerLimits RunFreqSecReadLimitsHighPriority = new ConfigParameterIntegerLimits(15, 15, 3600);
        /// <summary>
        /// Matches any path containing _delta_ or _full_ followed by a 14 to 17 digit stamp and a
        /// dot, ignoring case, and captures the digits in group 1. It does not check the base name,
        /// so it accepts every job's files, unlike the per-job regexes.
        /// </summary>
        protected static readonly Regex RegexFeederFilePattern = new Regex("^.*_(?:" + LabelDelta + "|" + LabelFull + ")_(\\d{14,17})\\..*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        private static readonly ConfigParameterIntegerLimits ParameterBackwardsBufferSecLimits = new ConfigParameterIntegerLimits(5, 1, 60);
        private static readonly ConfigParameterIntegerLimits ParameterFutureBufferSecLimits = new ConfigParameterIntegerLimits(7200, 300, 86400);
        /// <summary>
        /// Static, so values set by the AddParameters callbacks apply to every instance of every
        /// derived job in the process.
        /// </summary>
        private static int _deltaFeedBackwardsBufferSec = ParameterBackwardsBufferSecLimits.DefaultInt;
        private static int _deltaFeedFutureBufferSec = ParameterFutureBufferSecLimits.DefaultInt;
        private static bool _associatedObjectsOptimizedQueryEnabled = ParameterAssociatedObjectsOptimizedQueryEnabledDefault;

        /// <summary>
        /// Chooses delta or full for the current run: UpdateFileName uses it to pick the file
        /// format and AddCachedMetric uses it to pick the metric cache, so it must be set before
        /// either is called.
        /// </summary>
        private bool _currentIsDelta;
        private int _runFreqSecDelta = RunFreqSecDeltaLimits.DefaultInt;
        private int _runFreqSecFull = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Holds delta-run metrics, while full-run metrics go to the base cache; it is assigned
        /// only in CreateCachedMetrics.
        /// </summary>
        protected ListJob<FeederMetric> _cachedMetricsDelta;
        private DateTime _lastFullFeedUtc;       //  protected by _lockLastFullFeed
        private DateTime _lastDeltaFeedUtc;
        private DateTime _maxChangeDatePrevUtc;
        /// <summary>
        /// Newest name stamp among the working files examined by the last MoveFromInputToWorking,
        /// reported in the read metric; it is DateTime.MinValue when none matched.
        /// </summary>
        private DateTime _maxNewFeederTimeUtc;   //  set during MoveFromInputToWorking
        private Regex _regexFilePatternDelta;
        private Regex _regexFilePatternFull;
        /// <summary>
        /// The working full file last read successfully; MoveFromInputToWorking skips the newest
        /// full file when it equals this path, so the same snapshot is not reloaded.
        /// </summary>
        private string _currentFileFull;
        private string _currentFileDelta;
        /// <summary>
        /// These formats, globs and regexes are filled once by the FileName setter; DeleteOldFiles
        /// does nothing while any of the four it checks is still null.
        /// </summary>
        private string _fileFormatDelta;
        private string _fileFormatFull;
        private string _filePatternDelta;
        private string _filePatternFull;
        private string _filePatternDeltaLightweight;
        private string _filePatternFullLightweight;
        private string _filePatternDeltaPopulation;
        private string _filePatternFullPopulation;
        /// <summary>
        /// Working delta files queued for the next DoWorkReading, in the order GetMostRecentFiles
        /// returned them; the list is cleared at the start of each move and again after the deltas
        /// are read.
        /// </summary>
        private List<string> _listNewWorkingDeltaFiles = new List<string>();
        /// <summary>
        /// Working full file queued for reading, or null; null makes DoWorkReading treat the run as
        /// delta-only.
        /// </summary>
        private string _newWorkingFullFile;
        /// <summary>
        /// Reset to zero by each move; the queued full file's length is assigned first, then the
        /// lengths of newly queued deltas are added.
        /// </summary>
        private long _newFileBytes;     //  delta + full aggregate file-bytes
        private object _lockLastFullFeed = new object();    //  locks get/set of _lastFullFeedUtc

        /// <summary>
        /// Stores name stamps, not paths, of delta files already queued since the current full file
        /// was chosen, so two delta files with the same stamp count as one. The set is cleared
        /// whenever a new full file is queued.
        /// </summary>
        private HashSet<DateTime> SetReadDeltaFiles { get; set; } = new HashSet<DateTime>();

        /// <summary>
        /// Called by DoWorkReading while the queued full file is in NewWorkingFullFile; a false
        /// result or an exception leaves CurrentFileFull unchanged, and an exception also sends the
        /// file to the rejected folder.
        /// </summary>
        protected abstract bool DoWorkReadingFull();

        /// <summary>
        /// Called once per queued delta file, after any full file; a false result marks the run
        /// failed, but later deltas are still offered.
        /// </summary>
        protected abstract bool DoWorkReadingDelta(string deltaWorkingFile);

        public static void AddParameters(ConfigParameterContainer parameters)
        {
            //
            //  Initializes the parameter container with parameters that pertain to a FullDeltaFeederJob class.  Other derived
            //  classes can add parameters to this container, AFTER this function has been called (MUST USE base method constructor).
            //
            parameters.Add(new IntConfigParameter(ParameterBackwardsBufferSec, ParameterBackwardsBufferSecDescription, ParameterBackwardsBufferSecLimits, value => _deltaFeedBackwardsBufferSec = value));
            parameters.Add(new IntConfigParameter(ParameterFutureBufferSec, ParameterFutureBufferSecDescription, ParameterFutureBufferSecLimits, value => _deltaFeedFutureBufferSec = value));
            parameters.Add(new BoolConfigParameter(ParameterAssociatedObjectsOptimizedQueryEnabled, ParameterAssociatedObjectsOptimizedQueryEnabledDescription, ParameterAssociatedObjectsOptimizedQueryEnabledDefault, value => _associatedObjectsOptimizedQueryEnabled = value));
        }

        /// <summary>
        /// Both helpers split the name at its first dot: for Items.xml as a delta, the format is
        /// Items_delta_{0}.xml, with {0} later filled by the stamp, and the glob is Items_delta_
        /// followed by fourteen ? wildcards and .xml. A name without a dot makes IndexOf return -1,
        /// and Substring then throws.
        /// </summary>
        public static string GetFileFormat(string fileName, bool isDelta)
        {
            return GetFormat(fileName, isDelta, "{0}_{1}_{{0}}{2}");
        }

        public static string GetFilePattern(string fileName, bool isDelta)
        {
            return GetFormat(fileName, isDelta, "{0}_{1}_??????????????{2}");
        }

        /// <summary>
        /// Inserts _lightweight before the first dot of the glob, so Items.xml gives the delta or
        /// full glob with _lightweight placed just before .xml.
        /// </summary>
        public static string GetLightweightFilePattern(string fileName, bool isDelta)
        {
            string pattern = GetFilePattern(fileName, isDelta);
            int i = pattern.IndexOf('.');
            pattern = pattern.Substring(0, i) + LabelLightweight + pattern.Substring(i);
            return pattern;
        }

        /// <summary>
        /// Inserts _Pop and a * wildcard before the first dot, so population files with any text
        /// after _Pop match, for example a full glob ending _Pop*.xml.
        /// </summary>
        public static string GetPopulationFilePattern(string fileName, bool isDelta)
        {
            string pattern = GetFilePattern(fileName, isDelta);
            int i = pattern.IndexOf('.');
            pattern = $"{pattern.Substring(0, i)}{LabelPopulation}*{pattern.Substring(i)}";
            return pattern;
        }

        /// <summary>
        /// Builds a case-insensitive regex that allows any directory prefix and captures exactly 14
        /// digits after base_delta_ or base_full_, followed by the extension.
        /// </summary>
        public static Regex GetRegexFilePattern(string fileName, bool isDelta)
        {
            int i = fileName.IndexOf('.');
            Regex reg = new Regex(string.Format(CultureInfo.InvariantCulture, "^.*{0}_{1}_(\\d{{14}}){2}", fileName.Substring(0, i), isDelta ? LabelDelta : LabelFull, fileName.Substring(i)), RegexOptions.IgnoreCase);
            return reg;
        }
        /// <summary>
        /// Returns DateTime.MinValue when the name carries no _delta_ or _full_ stamp; otherwise it
        /// converts the captured digits as UTC.
        /// </summary>
        public static DateTime GetDateTimeFromDeltaFullFileName(string fileName)
        {
            DateTime datetimeUtc = DateTime.MinValue;
            Match match = RegexFeederFilePattern.Match(fileName);
            if (match.Success)
                datetimeUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
            return datetimeUtc;
        }

        /// <summary>
        /// Fills {0} with the name before the first dot, {1} with delta or full, and {2} with the
        /// rest of the name from the dot onward; doubled braces in a caller's format survive as a
        /// literal {0} for the stamp.
        /// </summary>
        private static string GetFormat(string fileName, bool isDelta, string format)
        {
            int i = fileName.IndexOf('.');
            string pattern = string.Format(CultureInfo.InvariantCulture, format, fileName.Substring(0, i), isDelta ? LabelDelta : LabelFull, fileName.Substring(i));
            return pattern;
        }

        /// <summary>
        /// Each constructor passes through to FeederJob; the overloads without
        /// useConnectionWithDictionary pass false for it, and those without dirName pass null.
        /// </summary>
        protected DeltaFullFeederJob(bool useConnection, string fileName)
            : base(useConnection, false, fileName, null)
        {
        }
        protected DeltaFullFeederJob(bool useConnection, string fileName, string dirName)
            : base(useConnection, false, fileName, dirName)
        {
        }
        protected DeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName)
            : base(useConnection, useConnectionWithDictionary, fileName, null)
        {
        }

        protected DeltaFullFeederJob(bool useConnection, bool useConnectionWithDictionary, string fileName, string dirName)
            : base(useConnection, useConnectionWithDictionary, fileName, dirName)
        {
        }

        /// <summary>
        /// Performs one iteration. When IsReadyForProcessing is false, it does nothing and returns
        /// true; otherwise UseConnection false selects the read path and true selects the write
        /// path.
        /// </summary>
        public override bool DoWork()
        {
            bool ok = true;
            ILogger log = Log;
            TimeSpan duration = TimeSpan.Zero;
            DateTime startTime = DateTime.MinValue;
            if (IsReadyForProcessing)
            {
                if (!UseConnection)
                {//**READ**
                    // A false result means no new full or delta file was queued, so the run
                    // returns false without reading, recording a metric or pruning.
                    ok = MoveFromInputToWorking();
                    if (ok)
                    {
                        //
                        //  Feed Reading-specific metrics
                        //
                        startTime = DateTime.UtcNow;
                        try
                        {
                            OnBeforeDoWorkReading?.Invoke(this, EventArgs.Empty);
                            ok = DoWorkReading();
                            if (ok) OnAfterDoWorkReading?.Invoke(this, EventArgs.Empty);
                        }
                        catch (Exception ex)
                        {
                            ok = false;
                            log?.Exception(ex);
                        }
                        // The measured duration covers both events as well as the reading itself.
                        duration = DateTime.UtcNow - startTime;
                        try
                        {
                            // The metric goes to the delta or full cache according to
                            // _currentIsDelta as DoWorkReading left it, so a run that read a full
                            // file and deltas is recorded as full.
                            AddCachedMetric(new FeederMetric(startTime, ok, Count, duration, _newFileBytes, _maxNewFeederTimeUtc));
                        }
                        catch (Exception ex)
                        {
                            log?.Exception(ex, LoggerOptions.None, LoggerLevel.Warn);
                        }
                        // Old working files are pruned only after a successful read, so the files
                        // of a failed read stay in place.
                        if (ok)
                            DeleteOldFiles();
                    }
                }
                else
                {//**WRITE**
                    // Legacy dictionary writers load the latest working files once before their
                    // first write; IsFirstReadIteration is cleared afterwards even when nothing
                    // could be moved.
                    if (UseConnectionWithDictionary && IsFirstReadIteration)
                    {
                        // A full write is the default when no file can be moved; DoWorkReading
                        // overwrites this flag whenever it runs.
                        _currentIsDelta = false;
                        if (MoveFromInputToWorking())
                        {
                            try
                            {
                                DoWorkReading();    //  legacy feeder (UseConnectionWithDictionary) - ignore error and write cache
                            }
                            catch (Exception ex)
                            {
                                log?.Exception(ex);
                            }
                            // With entries loaded, a delta write is chosen unless the full
                            // schedule is due; with none loaded, the flag keeps the value the read
                            // step left.
                            if (0 < Count)
                                _currentIsDelta = !IsReadyForFullWrite;
                        }
                        IsFirstReadIteration = false;
                    }
                    else
                    {
                        // Picks delta unless a full write is due; IsReadyForFullWrite is also true
                        // while MaxChangeDatePrevUtc is DateTime.MinValue, so under this
                        // implementation such a job writes full every time.
                        _currentIsDelta = !IsReadyForFullWrite;
                    }
                    DeleteOldFiles();
                    // CurrentFeedTimeUtc is both the stamp in the output name and the start of the
                    // write duration, so it must be set before UpdateFileName.
                    CurrentFeedTimeUtc = DateTime.UtcNow;
                    UpdateFileName();
                    {
                        try
                        {
                            //
                            //  Hook abstract class function, similar to the UseConnection bool block above (*** ONLY HOOK)
                            //
                            ok = DoWorkWriting();
                            // The counter resets whenever DoWorkWriting returns without throwing,
                            // including when it returns false.
                            _sqlTimeoutErrorCount = 0;
                        }
                        catch (Exception ex)
                        {
                            ok = false;
                            HandleException(log, ex);
                            // In unit-test mode the exception propagates, skipping the metric and
                            // the schedule update below.
                            if (IsInUnitTestMode)
                                throw;
                        }
                        // DirectoryOutputFileName joins the working directory with the name chosen
                        // by UpdateFileName, so the metric describes the file this run wrote.
                        var fileOutput = new FileInfo(DirectoryOutputFileName);
                        duration = DateTime.UtcNow - CurrentFeedTimeUtc;
                        try
                        {
                            AddCachedMetric(new FeederMetric(CurrentFeedTimeUtc, ok, Count, duration, fileOutput));
                        }
                        catch (Exception ex)
                        {
                            log?.Exception(ex, LoggerOptions.None, LoggerLevel.Warn);
                        }
                        // The schedule advances only when the write succeeded and Count is above
                        // zero, so an empty or failed run leaves the last feed time unchanged and
                        // the same write is due again next iteration. For example, with a 300
                        // second delta frequency, a delta run at 10:00 makes the next delta due at
                        // 10:05.
                        if (ok && 0 < Count)
                        {
                            if (_currentIsDelta)
                                _lastDeltaFeedUtc = CurrentFeedTimeUtc;
                            else
                                LastFullFeedUtc = CurrentFeedTimeUtc;
                        }
                    }
                }
                // Marks the first feed done after any successful run, and also after a failed run
                // that still left entries loaded.
                if (!IsFirstFeedComplete && (ok || 0 < Count))
                    IsFirstFeedComplete = true;
            }
            return ok;
        }

        public override void ForceFullFeed(bool doResume)
        {
            // DateTime.MinValue makes IsReadyForFullWrite true for the next write and, in read
            // mode, makes every stamped input file count as newer than the last full feed.
            LastFullFeedUtc = DateTime.MinValue;
            if (doResume)
                Resume();
        }

        protected override void Initialize()
        {
            //
            //  If writing, uses smallest of run-frequencies (delta + full))
            //
            ILogger log = Log;
            log?.Debug("DeltaFullFeederJob.Initialize(BEGIN):  {0}", GetType().Name);
            // Writers wake at the shorter of the two intervals, so whichever feed type is due next
            // is not delayed; for example, 300 and 86400 seconds give a 300 second cycle. Later
            // changes to the frequencies do not update RunFrequencySec.
            if (UseConnection)
                RunFrequencySec = Math.Min(_runFreqSecDelta, _runFreqSecFull);
            try
            {
                // Requires CreateCachedMetrics to have assigned _cachedMetricsDelta; any exception
                // here, including one from a null cache, is logged as a warning and initialization
                // continues.
                _cachedMetricsDelta.ReadWrite(true);
                _cachedMetricsDelta.Sort();
            }
            catch (Exception ex)
            {
                log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this));
            }
            base.Initialize();
            log?.Debug("DeltaFullFeederJob.Initialize(END):    {0}", GetType().Name);
        }

        protected override void Terminate()
        {
            try
            {
                // Paired with the ReadWrite(true) call in Initialize; a failure is only logged,
                // and base termination still runs.
                _cachedMetricsDelta.ReadWrite(false);
            }
            catch (Exception ex)
            {
                Log?.Warn(Logger.GetExceptionMessageWithAdditionalInfoClassName(ex, this));
            }
            base.Terminate();
        }

        protected override bool MoveFromInputToWorking()
        {
            bool ok = false;
            bool useConnection = UseConnection;
            // Read once through the locked property, so every comparison in this move uses the
            // same value.
            DateTime lastFullFeedUtc = LastFullFeedUtc;
            // Lower bound for the working delta scan: it starts at the last full feed time and
            // moves to the stamp of a newly queued full file, so only deltas newer than the
            // snapshot being loaded are queued.
            DateTime fullFileUtc = _lastFullFeedUtc;
            // Both input lists are built only in read mode; in write mode they stay null and are
            // used only inside the !useConnection block.
            string[] deltaFiles = useConnection ? null : GetMostRecentFiles(false, true, _lastFullFeedUtc);
            string[] fullFiles = useConnection ? null : GetMostRecentFiles(false, false, lastFullFeedUtc);
            Match match;
            DateTime changeDateUtc;
            FileInfo fi;
            string file;
            string[] files;
            string dirWorking = DirectoryWorking;
            ILogger log = Log;
            Regex regex = RegexFeederFilePattern;
            // Queue state from the previous move is discarded before scanning.
            _listNewWorkingDeltaFiles.Clear();
            _maxNewFeederTimeUtc = DateTime.MinValue;
            _newFileBytes = 0;
            _newWorkingFullFile = null;
            if (!useConnection)
            {
                // Input deltas newer than the last full feed and not already queued are copied to
                // the working directory; the rest are deleted from input so they are not offered
                // again.
                if (0 != deltaFiles.Length)
                {//**READ
                    foreach (string fileFull in deltaFiles)
                    {
                        match = regex.Match(fileFull);
                        if (match.Success)
                        {
                            changeDateUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                            if (!SetReadDeltaFiles.Contains(changeDateUtc) && changeDateUtc > lastFullFeedUtc)
                            {//** do not attempt to move a file that was already moved for partial read feeds
                                try
                                {
                                    // When CopyToDirectory reports false, the input file is
                                    // deleted; an IOException is only logged, which leaves the
                                    // file in input for the next iteration.
                                    if (!FileUtility.CopyToDirectory(fileFull, dirWorking, !FileUtility.IsFileOnNetworkDrive(fileFull), false, log))
                                        FileUtility.DeleteSafe(fileFull, log, LoggerLevel.Warn);
                                }
                                catch (IOException ex)
                                {
                                    log?.Exception(ex);
                                }
                            }
                            else
                            {
                                //
                                //  Found duplicate delta-file - Do not send it back up for reading in the future
                                //
                                FileUtility.DeleteSafe(fileFull, log, LoggerLevel.Warn);
                            }
                        }
                    }
                }
                // Input full files newer than the last full feed are copied like the deltas, and
                // older or equal ones are deleted from input.
                if (0 != fullFiles.Length)
                {//**READ
                    foreach (string fileFull in fullFiles)
                    {
                        match = regex.Match(fileFull);
                        if (match.Success)
                        {
                            changeDateUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                            if (changeDateUtc > lastFullFeedUtc)
                            {//** do not attempt to move a file that was already moved for partial read feeds
                                try
                                {
                                    if (!FileUtility.CopyToDirectory(fileFull, dirWorking, !FileUtility.IsFileOnNetworkDrive(fileFull), false, log))
                                        FileUtility.DeleteSafe(fileFull, log, LoggerLevel.Warn);
                                }
                                catch (IOException ex)
                                {
                                    log?.Exception(ex);
                                }
                            }
                            else
                            {
                                //
                                //  Found older FULL file than current LastFullFeedUtc - Do not send it back up for reading in the future
                                //
                                FileUtility.DeleteSafe(fileFull, log, LoggerLevel.Warn);
                            }
                        }
                    }
                }
            }
            // Queues the newest working full file when it differs from the one last read and is
            // either a first-iteration file or newer than the last full feed. For example, with
            // CurrentFileFull and the last full time both at 09:00 and a working full file stamped
            // 10:00, that file is queued and fullFileUtc becomes 10:00.
            file = GetMostRecentFile(true, false);
            if (null != file && (null == _currentFileFull || !_currentFileFull.Equals(file)))
            {
                match = regex.Match(file);
                if (match.Success)
                {
                    changeDateUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                    fi = new FileInfo(file);
                    if (fi.Exists && (IsFirstReadIteration || changeDateUtc > lastFullFeedUtc))
                    {
                        _newWorkingFullFile = file;
                        _newFileBytes = fi.Length;
                        _maxNewFeederTimeUtc = changeDateUtc;
                        fullFileUtc = changeDateUtc;  //  Initialize the Date (for cross-processing between Threads)
                        // Clearing starts delta tracking afresh for the new snapshot, so stamps
                        // recorded against the previous full file no longer block deltas.
                        SetReadDeltaFiles.Clear();
                        ok = true;
                    }
                }
            }
            // Takes working deltas strictly newer than fullFileUtc; for a snapshot at 10:00 and
            // deltas at 09:55, 10:05 and 10:10, only the last two are considered.
            files = GetMostRecentFiles(true, true, fullFileUtc);
            if (0 < files.Length)
            {
                foreach (string fileFull in files)
                {
                    match = regex.Match(fileFull);
                    if (match.Success)
                    {
                        fi = new FileInfo(fileFull);
                        if (fi.Exists)
                        {
                            changeDateUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                            // The maximum stamp counts every matching delta, including ones queued
                            // earlier, while the byte total and the queue take only stamps not
                            // seen before.
                            if (changeDateUtc > _maxNewFeederTimeUtc)
                                _maxNewFeederTimeUtc = changeDateUtc;
                            if (!SetReadDeltaFiles.Contains(changeDateUtc))
                            {
                                _newFileBytes += fi.Length;
                                _listNewWorkingDeltaFiles.Add(fileFull);
                                SetReadDeltaFiles.Add(changeDateUtc);
                            }
                        }
                    }
                }
                // Without a new full file, the move succeeds only if at least one unseen delta was
                // queued.
                if (!ok)
                    ok = 0 < _listNewWorkingDeltaFiles.Count;   //   Valid iff any of the (recent) delta files exist
            }
            if (ok)
            {
                // IsFirstReadIteration stays true until a move queues something, which keeps the
                // first-iteration checks here and in IsReadyForProcessing active.
                if (IsFirstReadIteration)
                    IsFirstReadIteration = false;
            }
            return ok;
        }

        protected override bool DoWorkReading()
        {
            bool ok = true;
            ILogger log = Log;
            // A queued full file makes this a full read, and deltas queued in the same move are
            // still applied afterwards on top of the snapshot.
            _currentIsDelta = null == _newWorkingFullFile;
            if (!_currentIsDelta)
            {
                try
                {
                    ok = DoWorkReadingFull();
                    // Only a successful read records the file as current, so the next move does
                    // not treat a failed snapshot as loaded.
                    if (ok)
                        _currentFileFull = _newWorkingFullFile;
                }
                catch (Exception ex)
                {
                    ok = false;
                    // The extra text asking for a forced full feed is added only when no full file
                    // has ever been read successfully.
                    log?.Error(Logger.GetExceptionMessage(ex, $" (class='{GetType().Name}, file='{_newWorkingFullFile}')" + (null == _currentFileFull ? " - *** Manually force a full feed, since this application is lacking a full feed! ***" : string.Empty)));
                    MoveFeederFileToRejectedDirectory(_newWorkingFullFile);
                }
                // Cleared whether or not the read worked, so the same file is not read twice in
                // one run.
                _newWorkingFullFile = null;
            }
            int len = _listNewWorkingDeltaFiles.Count;
            if (0 < len)
            {
                string file;
                // Each delta is attempted even after an earlier one failed; CurrentFileDelta ends
                // as the last delta read successfully.
                for (int i = 0; i < len; i++)
                {
                    file = _listNewWorkingDeltaFiles[i];
                    try
                    {
                        if (DoWorkReadingDelta(file))
                            _currentFileDelta = file;
                        else
                            ok = false;     //  if we failed to find the FULL file that this file depended on, then we abort on the delta reading
                    }
                    catch (Exception ex)
                    {
                        ok = false;
                        log?.Error(Logger.GetExceptionMessage(ex, $" (class='{GetType().Name}', file='{file}')" + " - *** Manually force a full feed, since the delta feed failed to load properly! ***"));
                        MoveFeederFileToRejectedDirectory(file);
                    }
                }
                // Clearing here keeps a later DoWorkReading from replaying these deltas if no move
                // runs in between.
                _listNewWorkingDeltaFiles.Clear();
            }
            return ok;
        }

        protected override void DeleteOldFiles()
        {
            // Until the FileName setter has derived the patterns and regexes, nothing is deleted.
            if (null == _filePatternDelta || null == _regexFilePatternDelta || null == _filePatternFull || null == _regexFilePatternFull)
                return;
            if (!UseConnection)
                DeleteOldFilesRead();
            else
                DeleteOldFilesWrite();
        }

        protected virtual void DeleteOldFilesRead()
        {
            string dir = DirectoryWorking;
            if (!Directory.Exists(dir))
                return;
            ILogger log = Log;
            LoggerTimer lt = new LoggerTimer(log);
            string[] filesFull = Directory.GetFiles(dir, _filePatternFull);
            string[] filesDelta = Directory.GetFiles(dir, _filePatternDelta);
            Match match;
            DateTime time;
            DateTime timeFirstRead = lt.UtcStartTime;
            // Read-side files qualify by their name stamp, not their file time: the stamp must be
            // at least MinHoursOldToDelete hours old and strictly older than the last full feed.
            // For example, with 24 hours, a check at 12:00 and a last full feed at 08:00 that day,
            // a file stamped 11:00 the previous day is deleted, while one stamped 13:00 the
            // previous day is kept.
            TimeSpan span = new TimeSpan(MinHoursOldToDelete, 0, 0);
            DateTime previousDay = timeFirstRead - span;
            DateTime timeFull = LastFullFeedUtc;
            int deleteCount = 0;
            if (0 != filesFull.Length)
            {
                foreach (string file in filesFull)
                {
                    match = _regexFilePatternFull.Match(file);
                    if (match.Success)
                    {
                        time = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                        // A file the per-job regex does not match is never deleted here, and only
                        // deletions that DeleteSafe reports are counted.
                        if (time <= previousDay && time < timeFull && FileUtility.DeleteSafe(file, log, LoggerLevel.Warn))
                            ++deleteCount;
                    }
                }
            }
            if (0 != filesDelta.Length)
            {
                foreach (string file in filesDelta)
                {
                    match = _regexFilePatternDelta.Match(file);
                    if (match.Success)
                    {
                        time = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                        if (time <= previousDay && time < timeFull && FileUtility.DeleteSafe(file, log, LoggerLevel.Warn))
                            ++deleteCount;
                    }
                }
            }
            // The timer is stopped, with the count attached, only when something was deleted.
            if (0 < deleteCount)
            {
                lt.Counter = deleteCount;
                lt.Stop();
            }
            // Rejected files are then pruned under their own day-based rule.
            DeleteOldFilesReadRejected();
        }

        protected virtual void DeleteOldFilesWrite()
        {
            string dir = DirectoryWorking;
            if (!Directory.Exists(dir))
                return;
            ILogger log = Log;
            LoggerTimer lt = new LoggerTimer(log);
            string[] filesFull = Directory.GetFiles(dir, _filePatternFull);
            string[] filesDelta = Directory.GetFiles(dir, _filePatternDelta);
            // The write side judges age by each file's last write time, not its name stamp, and
            // also sweeps lightweight and population files.
            List<string> filesDeltaLight = new List<string>();
            filesDeltaLight.AddRange(Directory.GetFiles(dir, _filePatternDeltaLightweight));
            filesDeltaLight.AddRange(Directory.GetFiles(dir, _filePatternFullLightweight));
            filesDeltaLight.AddRange(Directory.GetFiles(dir, _filePatternDeltaPopulation));
            filesDeltaLight.AddRange(Directory.GetFiles(dir, _filePatternFullPopulation));
            FileInfo fi;
            DateTime timeFirstRead = lt.UtcStartTime;
            TimeSpan span = new TimeSpan(MinHoursOldToDelete, 0, 0);
            DateTime previousDay = timeFirstRead - span;
            int deleteCount = 0;
            //
            //  "Full" Feed
            //
            //  For a full feed we want to ignore the most recent file, since we need it reference when writing out the delta feed
            //
            int len = filesFull.Length;
            // The final entry of the full-file listing is never deleted here, so a single full
            // file is never removed and at least one survives.
            if (1 < len)
            {
                string file;
                for (int i = 0; i < len - 1; i++)
                {
                    file = filesFull[i];
                    fi = new FileInfo(file);
                    if (fi.LastWriteTimeUtc <= previousDay && FileUtility.DeleteSafe(file, log, LoggerLevel.Warn))
                        ++deleteCount;
                }
            }
            //
            //  "Delta" Feed (lightweight feed is used as an additional feed type)
            //
            len = filesDelta.Length;
            // Every delta file is a candidate; unlike the read side, there is no comparison with
            // the last full feed.
            if (0 < len)
            {
                string file;
                for (int i = 0; i < len; i++)
                {
                    file = filesDelta[i];
                    fi = new FileInfo(file);
                    if (fi.LastWriteTimeUtc <= previousDay && FileUtility.DeleteSafe(file, log, LoggerLevel.Warn))
                        ++deleteCount;
                }
            }
            len = filesDeltaLight.Count;
            for (int i = 0; i < len; i++)
            {
                fi = new FileInfo(filesDeltaLight[i]);
                if (fi.LastWriteTimeUtc <= previousDay && FileUtility.DeleteSafe(filesDeltaLight[i], log, LoggerLevel.Warn))
                    ++deleteCount;
            }
            if (0 < deleteCount)
            {
                lt.Counter = deleteCount;
                lt.Stop();
            }
        }

        protected override void CreateCachedMetrics()
        {
            //
            //  ***   OVER-RIDES THE BASE CLASS *** 
            //
            //  Creates 2 possible feed metrics, since the connection is used for both read and write
            //
            string fileName = FileName;
            string dirName = DirectoryName;
            int i = fileName.IndexOf('.');
            string fileBase = fileName.Substring(0, i);
            string ext = fileName.Substring(i);
            // Cache names always end in .gz: for Items.xml the caches are Items_delta_cache.xml.gz
            // and Items_full_cache.xml.gz, while Items.xml.gz keeps its extension unchanged.
            if (-1 == ext.IndexOf(".gz", StringComparison.OrdinalIgnoreCase))
                ext += ".gz";
            string fileDelta = string.Format(CultureInfo.InvariantCulture, "{0}_delta_cache{1}", fileBase, ext);
            string fileFull = string.Format(CultureInfo.InvariantCulture, "{0}_full_cache{1}", fileBase, ext);
            //
            //  Determine appropriate cache directory (use a 'cache' sub-directory, if one was not defined)
            //
            string dirCache = FileUtility.DirectoryCache ?? FileUtility.ConcatenateDirectoryAndFile(dirName, "cache");
            //
            //  Initialize the cache
            //
            _cachedMetrics = new ListJob<FeederMetric>(1, fileFull, dirCache, MaxCachedMetrics);
            _cachedMetricsDelta = new ListJob<FeederMetric>(1, fileDelta, dirCache, MaxCachedMetrics);
        }

        protected override void AddCachedMetric(FeederMetric metric)
        {
            // Routing depends on _currentIsDelta at the moment of the call, so callers set the
            // flag first.
            if (_currentIsDelta)
                _cachedMetricsDelta.Add(metric, true);
            else
                base.AddCachedMetric(metric);
        }

        protected void UpdateFileName()
        {
            // The stamp comes from CurrentFeedTimeUtc, so this must run again after any change to
            // that time or to the delta flag.
            FileName = GetFeederFileName(_currentIsDelta, CurrentFeedTimeUtc);
        }

        public string GetFeederFileName(bool isDelta, DateTime timestampUtc)
        {
            // The stamp is 14 digits (yyyyMMddHHmmss), which the shared regex, the
            // "??????????????" glob and the per-job regexes all accept.
            return string.Format(CultureInfo.InvariantCulture, isDelta ? _fileFormatDelta : _fileFormatFull, DateTimeUtility.GetString(timestampUtc, DateTimeUtility.Format.yyyyMMddHHmmss));
        }

        protected string GetMostRecentFile(bool fromWorkingDir, bool isDelta)
        {
            string file = null;
            string dir = fromWorkingDir ? DirectoryWorking : DirectoryInput;   //  Avoid delta reading the previous FromInput while already Moved to Working
            if (!Directory.Exists(dir))
                return file;
            // Uses the per-job glob and regex, so the FileName setter must have run first.
            string pattern = isDelta ? FilePatternDelta : FilePatternFull;
            string[] files = DirectoryUtility.GetSortedFiles(dir, pattern);
            Regex regex = isDelta ? RegexFilePatternDelta : RegexFilePatternFull;
            if (0 != files.Length)
            {
                Match match;
                DateTime dateTimeUtc;
                // Takes the last entry of the sorted listing and returns it only if its stamp
                // converts to something later than DateTime.MinValue; otherwise it returns null,
                // as it also does for a missing or empty directory.
                string last = files[files.Length - 1];
                match = regex.Match(last);
                if (match.Success)
                {
                    dateTimeUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                    if (dateTimeUtc > DateTime.MinValue)
                        file = last;
                }
            }
            return file;
        }

        protected string[] GetMostRecentFiles(bool fromWorkingDir, bool isDelta, DateTime previousMaxDate)
        {
            List<string> files = new List<string>();
            string dir = fromWorkingDir ? DirectoryWorking : DirectoryInput;   //  Avoid delta reading the previous FromInput while already Moved to Working
            // A missing directory yields an empty array rather than null, so callers can test
            // Length directly.
            if (!Directory.Exists(dir))
                return files.ToArray();
            string pattern = isDelta ? FilePatternDelta : FilePatternFull;
            string[] filesEntryDir = DirectoryUtility.GetSortedFiles(dir, pattern);
            Regex regex = isDelta ? RegexFilePatternDelta : RegexFilePatternFull;
            Match match;
            DateTime dateTimeUtc;
            foreach (string file in filesEntryDir)
            {
                match = regex.Match(file);
                if (match.Success)
                {
                    dateTimeUtc = DateTimeUtility.ConvertStringToDateTimeUtc($"{match.Groups[1]}", false);
                    // Keeps only strictly newer stamps: with previousMaxDate at 10:00, files
                    // stamped 10:00 and 10:05 return only the 10:05 one, in the listing's order.
                    if (dateTimeUtc > previousMaxDate)
                        files.Add(file);
                }
            }
            return files.ToArray();
        }

        protected void MoveFeederFileToRejectedDirectory(string file)
        {
            try
            {
                FileInfo fi = new FileInfo(file);
                // The rejected folder sits beside the file, so a working file lands in the working
                // directory's rejected subfolder, which DeleteOldFilesReadRejected prunes.
                FileUtility.CopyToDirectory(file, FileUtility.ConcatenatePaths(fi.DirectoryName, RejectedFolder), true, true, Log);
            }
            catch (Exception ex)
            {
                Log?.Warn(Logger.GetExceptionMessage(ex, " (file='" + file + "')", false, false));
                //  if we could not move the bad file to the rejected directory, still want to delete it ...
                FileUtility.DeleteSafe(file);
            }
        }

        protected void DeleteOldFilesReadRejected()
        {
            string dir = FileUtility.ConcatenatePaths(DirectoryWorking, RejectedFolder);
            if (!Directory.Exists(dir))
                return;
            ILogger log = Log;
            LoggerTimer lt = new LoggerTimer(log);
            string[] files = Directory.GetFiles(dir);
            DateTime timeFirstRead = lt.UtcStartTime;
            // Keeps rejected files for 90 days by last write time; every file in the folder is a
            // candidate, whatever its name.
            DateTime previousDay = timeFirstRead.AddDays(-MaxDaysToKeepRejectedFiles);
            FileInfo fi;
            int deleteCount = 0;
            if (0 != files.Length)
            {
                foreach (string file in files)
                {
                    fi = new FileInfo(file);
                    if (fi.LastWriteTimeUtc <= previousDay && FileUtility.DeleteSafe(file, log, LoggerLevel.Warn))
                        ++deleteCount;
                }
            }
            if (0 < deleteCount)
            {
                lt.Counter = deleteCount;
                lt.Stop();
            }
        }

        #region "For UnitTest ONLY"

        public void ResetRunFrequenciesForUnitTest(int deltaSec, int fullSec)
        {
            // Writes the fields directly, bypassing the Validate checks of the RunFreqSecDelta and
            // RunFreqSecFull setters. The IsReadyFor checks see the new values at once, but
            // RunFrequencySec changes only if Initialize runs afterwards.
            _runFreqSecDelta = deltaSec;
            _runFreqSecFull = fullSec;
        }

        #endregion "For UnitTest ONLY"

        #region "Accessors"

        public bool CurrentIsDelta
        {
            get
            {
                return _currentIsDelta;
            }
            protected set
            {
                // The file name is rebuilt only on an actual change, keeping the current format in
                // step with the flag.
                if (_currentIsDelta != value)
                {
                    _currentIsDelta = value;
                    UpdateFileName();
                }
            }
        }

        public string CurrentFileDelta
        {
            get
            {
                return _currentFileDelta;
            }
            protected set
            {
                _currentFileDelta = value;
            }
        }

        public string CurrentFileFull
        {
            get
            {
                return _currentFileFull;
            }
            protected set
            {
                _currentFileFull = value;
            }
        }

        public string FileFormatDelta
        {
            get
            {
                return _fileFormatDelta;
            }
        }

        public string FilePatternDelta
        {
            get
            {
                return _filePatternDelta;
            }
        }

        public Regex RegexFilePatternDelta
        {
            get
            {
                return _regexFilePatternDelta;
            }
        }

        public string FileFormatFull
        {
            get
            {
                return _fileFormatFull;
            }
        }

        public string FilePatternFull
        {
            get
            {
                return _filePatternFull;
            }
        }

        protected string NewWorkingFullFile
        {
            get
            {
                return _newWorkingFullFile;
            }
            set
            {
                _newWorkingFullFile = value;
            }
        }

        protected List<string> ListNewWorkingDeltaFiles
        {
            get
            {
                return _listNewWorkingDeltaFiles;
            }
            set
            {
                _listNewWorkingDeltaFiles = value;
            }
        }

        /// <summary>
        /// The most recent time in which the delta feed was run (UTC)
        /// </summary>
        public DateTime LastDeltaFeedUtc
        {
            get
            {
                return _lastDeltaFeedUtc;
            }
            protected set
            {
                _lastDeltaFeedUtc = value;
            }
        }

        /// <summary>
        /// The most recent time in which the full feed was run (UTC)
        /// </summary>
        public DateTime LastFullFeedUtc
        {
            get
            {
                // Every access through this property takes _lockLastFullFeed.
                lock (_lockLastFullFeed)
                {
                    return _lastFullFeedUtc;
                }
            }
            set
            {
                lock (_lockLastFullFeed)
                {
                    _lastFullFeedUtc = value;
                }
            }
        }

        /// <summary>
        /// The maximum date from the previous execution run, which is stored for resume feed deltas
        /// </summary>
        public DateTime MaxChangeDatePrevUtc
        {
            get
            {
                return _maxChangeDatePrevUtc;
            }
            protected set
            {
                _maxChangeDatePrevUtc = value;
            }
        }

        public Regex RegexFilePatternFull
        {
            get
            {
                return _regexFilePatternFull;
            }
        }

        public int RunFreqSecDelta
        {
            get
            {
                return _runFreqSecDelta;
            }
            protected set
            {
                // Out-of-range values go through Validate on the matching limits rather than being
                // stored as given.
                _runFreqSecDelta = RunFreqSecDeltaLimits.Validate(value);
            }
        }

        public int RunFreqSecFull
        {
            get
            {
                return _runFreqSecFull;
            }
            protected set
            {
                _runFreqSecFull = RunFreqSecFullLimits.Validate(value);
            }
        }

        public override string DirectoryOutputFileName
        {
            get
            {
                // Output always lands in the working directory under the current stamped FileName.
                return FileUtility.ConcatenateDirectoryAndFile(DirectoryWorking, FileName);
            }
        }

        public override string FileName
        {
            get
            {
                return base.FileName;
            }
            protected set
            {
                base.FileName = value;
                string fileName = base.FileName;
                // Formats and patterns are derived only while _fileFormatDelta is null, that is,
                // from the first non-null name. Later stamped names set by UpdateFileName, such as
                // Items_delta_ plus a stamp and .xml, do not replace them, which keeps the globs
                // matching every stamp of this job.
                if (null != fileName && null == _fileFormatDelta)
                {
                    _fileFormatDelta = GetFileFormat(fileName, true);
                    _fileFormatFull = GetFileFormat(fileName, false);
                    _filePatternDelta = GetFilePattern(fileName, true);
                    _filePatternFull = GetFilePattern(fileName, false);
                    _filePatternFullLightweight = GetLightweightFilePattern(fileName, true);
                    _filePatternDeltaLightweight = GetLightweightFilePattern(fileName, false);
                    _filePatternFullPopulation = GetPopulationFilePattern(fileName, false);
                    _filePatternDeltaPopulation = GetPopulationFilePattern(fileName, true);
                    _regexFilePatternDelta = GetRegexFilePattern(fileName, true);
                    _regexFilePatternFull = GetRegexFilePattern(fileName, false);
                }
            }
        }

        public override bool IsReadyForProcessing
        {
            get
            {
                bool ok = false;
                if (!UseConnection)
                {
                    //
                    //  Reading.  If not first pass, some files may have moved on the FromInput directory and we need to 
                    //  look in the Working directory.  Need intelligence to determine how to process the files in the WorkingDir
                    //
                    if (!IsFirstReadIteration)
                    {
                        //
                        //  NOT First Load -- CHECK 'input'
                        //
                        string[] filesFull = GetMostRecentFiles(false, false, LastFullFeedUtc);
                        string[] filesDelta = GetMostRecentFiles(false, true, LastFullFeedUtc);
                        ok = 0 != filesDelta.Length || 0 != filesFull.Length;    //  Valid iff any of the (recent) delta or full files exist
                    }
                    else
                    {
                        //
                        //  First Load - CHECK 'working', then 'input'
                        //
                        string fileInput;
                        // On the first pass, working is checked before input and full before
                        // delta, so a snapshot already in working can be loaded at startup; any
                        // single file found makes the job ready.
                        fileInput = GetMostRecentFile(true, false);     //**Has _FULL file LargeSize - good startup job
                        if (null == fileInput)
                        {
                            fileInput = GetMostRecentFile(false, false);    //**FromInput _FULL file
                            if (null == fileInput)
                            {
                                fileInput = GetMostRecentFile(true, true);  //  **Otherwise, check for the newest _DELTA files
                                if (null == fileInput)
                                    fileInput = GetMostRecentFile(false, true);
                            }
                        }
                        ok = null != fileInput;
                    }
                }
                else if (IsReadyForDeltaWrite || IsReadyForFullWrite || (UseConnectionWithDictionary && IsFirstReadIteration))
                {
                    // Writers are ready when either schedule is due, and also for a legacy
                    // dictionary writer's initial load.
                    ok = true;
                }
                return ok;
            }
        }

        public virtual bool IsReadyForDeltaWrite
        {
            get
            {
                // A delta write is due once the delta frequency has passed since the last delta,
                // and at once while the last delta time is still DateTime.MinValue. For example, a
                // last delta at 10:00 with 300 seconds is due from 10:05.
                TimeSpan duration = new TimeSpan(0, 0, _runFreqSecDelta);
                DateTime timeAfterDelta = _lastDeltaFeedUtc + duration;
                DateTime timeCurrentUtc = DateTime.UtcNow;
                return timeCurrentUtc >= timeAfterDelta;
            }
        }

        public virtual bool IsReadyForFullWrite
        {
            get
            {
                TimeSpan duration = new TimeSpan(0, 0, _runFreqSecFull);
                DateTime timeAfterFull = LastFullFeedUtc + duration;
                DateTime timeCurrentUtc = DateTime.UtcNow;
                // Besides the schedule, a full write is forced when a legacy dictionary writer
                // holds no entries or when MaxChangeDatePrevUtc is still DateTime.MinValue.
                return timeCurrentUtc >= timeAfterFull || (0 == Count && UseConnectionWithDictionary) || _maxChangeDatePrevUtc.Equals(DateTime.MinValue);
            }
        }

        /// <summary>
        /// Read-only views of the static values that the AddParameters callbacks set.
        /// </summary>
        public static int DeltaFeedBackwardsBufferSec { get => _deltaFeedBackwardsBufferSec; }
        public static int DeltaFeedFutureBufferSec { get => _deltaFeedFutureBufferSec; }
        public static bool AssociatedObjectsOptimizedQueryEnabled => _associatedObjectsOptimizedQueryEnabled;

        #endregion "Accessors"
    }
}
