/*
 * Builds and publishes a feed of web page test folders, with each folder's devices and schedule
 * intervals attached. A writing run queries folder rows through EF: in delta mode those changed
 * inside a window anchored on the stored previous max change date, plus ids of deleted folders
 * from the change log; in full mode all active rows. It then attaches interval and device rows to
 * the listed folders and writes the new change date and feed time back to configuration
 * parameters, and after a successful write sends the file to other servers. A reading run instead
 * rebuilds in-memory lookups by folder id and device id after each successful read. Configuration
 * flows through static fields set by callbacks registered in AddParameters and copied into the
 * instance in Initialize, so AddParameters must run before Initialize and before any write.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Contains the job for capturing the WPT Test Folder feeds.
    /// </summary>
    public class FeederWebPageTestFolderJob : DictionaryDeltaFullFeederJob<int, FeederWebPageTestFolder>
    {
        #region Constants

        /// <summary>
        /// Used as the name passed to SingletonAlreadyInitializedException when Init is called a
        /// second time.
        /// </summary>
        public const string ClassName = "FeederWebPageTestFolderJob";
        /// <summary>
        /// Embedded in every parameter name and description below, so changing it renames all of
        /// this job's configuration keys.
        /// </summary>
        private const string FeederJobType = "WptTestFolder";
        /// <summary>
        /// The output file name carries a .gz suffix; the constructor marks the job as compressed
        /// to match.
        /// </summary>
        private const string FeederFileName = "feeder_wpt_folder.dat.gz";

        // Parameter names
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        // Parameter names
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        // Parameter names
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        // Parameter names
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        // Parameter names
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        // Parameter names
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        // Parameter names
        private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

        // Parameter descriptions
        private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        // query input
        public const string MonitorParameterDeviceId = "did";

        #endregion

        #region Static Fields

        /// <summary>
        /// The static fields below are written by the parameter callbacks registered in
        /// AddParameters and start at the defaults of their limit objects until a parameter value
        /// is set; Initialize copies them onto the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// Kept so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write values back after a
        /// query; it stays null until AddParameters runs, and those writes then fail.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
        /// <summary>
        /// Assigned once by Init and read through Instance; it is null until Init succeeds.
        /// </summary>
        protected static FeederWebPageTestFolderJob _instance;
        /// <summary>
        /// Guards the check-then-create in Init so two concurrent callers cannot both build an
        /// instance.
        /// </summary>
        protected static object _lockTest = new object();

        #endregion

        #region Properties

        /// <summary>
        /// Get the job's singleton instance.
        /// </summary>
        public static FeederWebPageTestFolderJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Get the name of the monitor.
        /// </summary>
        public override string MonitorName
        {
            get { return "wpt-test-folder"; }
        }

        /// <summary>
        /// Get a description of the monitor.
        /// </summary>
        public override string MonitorDescription
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                                                                     " via the parameter 'id', provided that the process is not a feeder process." +
                                                                     "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                                                                     "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); }
        }

        #endregion

        #region Fields

        /// <summary>
        /// Lookup caches rebuilt by CacheFolderLookupDictionaries and read under _lockDictionary;
        /// they are separate from the base dictionary and stay empty until a successful read or a
        /// unit-test dictionary is set.
        /// </summary>
        private Dictionary<int, FeederWebPageTestFolder> _dictionaryTestFolderIdToFolder = new Dictionary<int, FeederWebPageTestFolder>();
        private Dictionary<int, FeederWebPageTestDevice> _dictionaryDeviceIdToDevice = new Dictionary<int, FeederWebPageTestDevice>();

        #endregion

        #region Constructors and Destructor

        protected FeederWebPageTestFolderJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Marks the feeder file as compressed, matching the gzip suffix of FeederFileName.
            IsCompressed = true;
        }

        /// <summary>
        /// Add the job's specific parameters to the callers parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="isHost">is server a host.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Stored even for host processes, but the three date parameters written back during a
            // query are registered only in the non-host branch, so a writing job needs
            // AddParameters called with isHost false.
            _parameters = parameters;

            // A non-host process gets the delta and full run frequencies plus three readable date
            // parameters; a host process gets only the read frequency.
            if (!isHost)
            {
                // The callback copies each set value into the static field, which Initialize later
                // assigns to RunFreqSecDelta.
                parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimitsHighPriority, x => { _runFreqSecDeltaStatic = x; }));

                var parameter = new ConfigParameter(ParameterRunFreqSecFull,
                                                    ParameterRunFreqSecFullDescription,
                                                    RunFreqSecFullLimits);
            
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };

                parameters.Add(parameter);
                // The three date parameters default to DateTime.MinValue; Initialize passes them
                // through ChangeDateLimits.Validate before use.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc,
                                                    ParameterLastDeltaFeedUtcDescription,
                                                    DateTime.MinValue,
                                                    ConfigParameter.InputTypes.Readable);

                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };

                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterLastFullFeedUtc,
                                                    ParameterLastFullFeedUtcDescription,
                                                    DateTime.MinValue,
                                                    ConfigParameter.InputTypes.Readable);

                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };

                parameters.Add(parameter);
                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                                                    ParameterMaxChangeDatePrevUtcDescription,
                                                    DateTime.MinValue,
                                                    ConfigParameter.InputTypes.Readable);

                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };

                parameters.Add(parameter);
            }
            else
            {
                parameters.Add(new IntConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority, x => { _runFreqSecReadStatic = x; }));
            }

            // Registered for both host and non-host processes, so MaxCachedMetrics is configurable
            // in either mode.
            var parameterMaxCachedMetrics = new ConfigParameter(ParameterMaxCachedMetrics,
                                                                ParameterMaxCachedMetricsDescription,
                                                                MaxCachedMetricLimits);
            
            parameterMaxCachedMetrics.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };

            parameters.Add(parameterMaxCachedMetrics);
        }

        /// <summary>
        /// Initialize the job's singleton instance.
        /// </summary>
        /// <param name="useConnection">Specifies that we want to connect to the database.</param>
        /// <returns>FeederWebPageTestFolderJob.</returns>
        public static FeederWebPageTestFolderJob Init(bool useConnection)
        {
            // Delegates with useConnectionWithDictionary false.
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initialize the job's singleton instance.
        /// </summary>
        /// <param name="useConnection">Specifies that we want to connect to the database.</param>
        /// <param name="useConnectionWithDictionary">Specifies that we want our own dictionary, separate from '_backEndInstance', but we still want the connection.</param>
        /// <returns>FeederWebPageTestFolderJob.</returns>
        public static FeederWebPageTestFolderJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The whole check and creation sit under _lockTest; a second call throws instead of
            // returning the existing instance.
            lock (_lockTest)
            {
                if (_instance == null)
                {
                    _instance = new FeederWebPageTestFolderJob(useConnection, useConnectionWithDictionary);
                    // Registers the new instance with the monitor registry so monitor queries such
                    // as GetMonitorContentWithParameters can reach it.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Copies the static parameter values onto the instance before base.Initialize runs, so the
        /// base sees configured values rather than defaults.
        /// </summary>
        protected override void Initialize()
        {
            // assign parameter values
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // With a connection the job writes feeds and needs the delta/full schedule and stored
            // dates; without one it only reads, and gets the single read frequency.
            if (UseConnection)
            {
                // Each stored date goes through ChangeDateLimits.Validate, and the static is
                // overwritten with the result, so later reads of the static see the validated
                // value.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            else
            {
                RunFrequencySec = _runFreqSecReadStatic;
            }

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(6);
        }

        protected override bool DoWorkReading()
        {
            // Lookups are rebuilt only after the base read reports success; on failure the
            // previous lookup contents stay in place.
            var isSuccess = base.DoWorkReading();

            if (isSuccess)
            {
                CacheFolderLookupDictionaries();
            }

            return isSuccess;
        }

        protected override bool DoWorkWriting()
        {
            // When validation against the machine job fails, nothing is written and the run
            // reports failure.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
            {
                return false;
            }

            var isSuccess = base.DoWorkWriting();

            // The file is sent out only after a successful write and only when a machine job
            // instance exists; otherwise the write still counts as successful.
            if (isSuccess && FeederMachineJob.Instance != null)
            {
                var flags = FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt;
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName,
                    FileName,
                    flags);
            }

            return isSuccess;
        }

        protected override void DoWorkWritingQuery()
        {
            // Runs one query pass, delta or full according to CurrentIsDelta, adding each folder
            // through Add and then enriching the listed folders with intervals and devices.
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;
            var dbContextRead = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            var wptTestFolders = dbContextRead.WptFolder;
            FeederWebPageTestFolder feeder;
            IQueryable<WptFolder> queryWptTestFolders;
            var utcQueryStart = timer.UtcStartTime;
            // Delta window example: previous max change 11:50:00 with a 30 s backwards buffer
            // gives a lower bound of 11:49:30; a start of 12:00:00 with a 10 s future buffer gives
            // an exclusive upper bound of 12:00:10, so rows near both edges are fetched again.
            var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;

            // Delta-based query
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            // Passed by ref to the change-log call below.
            DateTime maxDeletionDateUtcLast = DateTime.MinValue;
            List<long> deletedObjects = null;
            bool isAnyChanges = false;

            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Delta reads rows whose ChangeDate lies in the buffered window regardless of status;
            // full reads only rows with the active status and applies no date bound.
            if (isDelta)
            {
                queryWptTestFolders = wptTestFolders.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                queryWptTestFolders = wptTestFolders.Where(c => c.StatusTypeId == (byte)AvailableStatusType.Active);
            }

            // Each row marks the run as having changes and raises maxChangeDate, which later moves
            // the delta anchor forward.
            foreach (var feederWebPageTestFoldersTemp in queryWptTestFolders)
            {
                isAnyChanges = true;

                feeder = new FeederWebPageTestFolder((WptFolder)feederWebPageTestFoldersTemp);
                Add(feeder);

                if (feeder.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = feeder.ChangeDate;
                }
            }

            if (isDelta)
            {
                var changeLogDelete = AvailableObjectType.WebPageTestFolder;
                // Deletions are read over the same buffered window as the change query; each
                // returned id is cast to int to match the dictionary key type.
                deletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, changeLogDelete, connection, log, ref maxDeletionDateUtcLast, true);

                if (deletedObjects != null)
                {
                    foreach (var @object in deletedObjects)
                    {
                        var folderId = (int)@object;
                        // The deleted folder is added through the same Add call as changed
                        // folders, as an entry built from its id alone.
                        feeder = new FeederWebPageTestFolder(folderId);
                        Add(feeder);
                    }
                }
            }

            // next query
            if ((0 < CountList) && (!isDelta || isAnyChanges))
            {
                // Reached only when CountList is positive and the run is full or the folder query
                // returned rows; deletions alone in a delta never get here. The anchor is the
                // earlier of start and max change date: a row changed at 12:00:05 with start
                // 12:00:00 stores 12:00:00, so the next delta begins there minus the backwards
                // buffer.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDate));
                }

                // Intervals and devices are attached to the folders already in the list, so these
                // queries must follow the folder query.
                DoScheduleIntervalQuery();

                DoWebPageTestDevicesQuery();

                // Records the feed time in the delta or full parameter, and the timer counter
                // records CountList.
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }


            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederWebPageTestFolder value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // The long monitor id is narrowed to the int key; lookup uses this job's indexer.
            return this[(int)id];
        }

        /// <summary>
        /// Rebuilds the folder and device lookups after replacing the dictionary, so tests see the
        /// same lookups a successful read would produce.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederWebPageTestFolder> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            CacheFolderLookupDictionaries();
        }

        public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            string valueString;

            // A "did" parameter is recorded in extraTitleInfo even when it does not parse or
            // matches no device; in those cases the base handles the request with that title info.
            if (parameters.TryGetValue(MonitorParameterDeviceId, out valueString))
            {
                extraTitleInfo = "device_id:" + valueString;
                int valueDeviceId;

                if (int.TryParse(valueString, out valueDeviceId))
                {
                    var webPageTestDevice = GetWebPageTestDevice(valueDeviceId);

                    if (webPageTestDevice != null)
                    {
                        // Renders the device through the shared monitor header/content/footer
                        // formatter in the requested format, followed by a horizontal rule.
                        var htmlWriter = new HtmlWriter(2048)
                                         .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, webPageTestDevice))
                                         .Hr();
                        return htmlWriter.ToString();
                    }
                }
            }

            return base.GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo);
        }

        public FeederWebPageTestFolder GetWebPageTestFolder(int testFolderId)
        {
            // Reads under the same lock that CacheFolderLookupDictionaries holds while rebuilding,
            // so a lookup never sees a half-filled dictionary.
            lock (_lockDictionary)
            {
                FeederWebPageTestFolder retVal;

                if (_dictionaryTestFolderIdToFolder.SafeCount() > 0 && _dictionaryTestFolderIdToFolder.TryGetValue(testFolderId, out retVal))
                {
                    return retVal;
                }
            }

            return null;
        }

        /// <summary>
        /// get devices for a test
        /// </summary>
        /// <param name="testId"></param>
        /// <returns></returns>
        public List<FeederWebPageTestDevice> GetWebPageTestDevicesForTest(long testId)
        {
            return null;
        }

        /// <summary>
        /// Return the Device corresponding to the id
        /// </summary>
        /// <param name="deviceId">key index</param>
        /// <returns></returns>
        public FeederWebPageTestDevice GetWebPageTestDevice(int deviceId)
        {
            FeederWebPageTestDevice retVal = null;

            // The null-conditional call leaves retVal null when the dictionary is null;
            // TryGetValue sets it to null on a miss, so unknown ids return null.
            lock (_lockDictionary)
            {
                if (_dictionaryDeviceIdToDevice?.TryGetValue(deviceId, out retVal) == true)
                {
                }
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// Clears and refills both lookups from _dictionary under _lockDictionary; duplicate folder
        /// ids or device ids keep the last entry seen.
        /// </summary>
        private void CacheFolderLookupDictionaries()
        {
            lock (_lockDictionary)
            {
                _dictionaryTestFolderIdToFolder.Clear();
                _dictionaryDeviceIdToDevice.Clear();

                if (_dictionary.SafeCount() != 0)
                {
                    foreach (var folder in _dictionary.Values)
                    {
                        _dictionaryTestFolderIdToFolder[folder.FolderId] = folder;

                        // Folders without devices still get a folder entry but add nothing to the
                        // device lookup.
                        if (folder.ListDevices.SafeCount() > 0)
                        {
                            foreach (var device in folder.ListDevices)
                            {
                                _dictionaryDeviceIdToDevice[device.Id] = device;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the WPT Test Device query
        /// </summary>
        protected void DoWebPageTestDevicesQuery()
        {
            var timer = new LoggerTimer(Log);
            // The list size picks between a filtered query and a full scan below.
            var currentInventoryCount = _list.Count;

            // Uses its own data context with a separate timeout argument from the folder query.
            var connectionQuery = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var wptDevice = connectionQuery.WptDevice;
            var wptDevices = wptDevice.Select(c => c);
            // Keyed by each listed folder's Id; ToDictionary throws ArgumentException if two list
            // entries share an Id.
            var dictionaryWebPageTestFolders = _list.ToDictionary(t => t.Id, t => t);

            // Performance: If we have no more than a certain amount of items, we only want their folders' data,
            // otherwise we want all data
            if (currentInventoryCount <= FeederJob.MaxItemsForFullScan)
            {
                // For a small list, only devices whose FolderId is among the listed folders are
                // requested; for a larger list all devices are read and filtered in the loop.
                wptDevices = wptDevices.Where(item => dictionaryWebPageTestFolders.Keys.Contains(item.FolderId));
            }

            foreach (var webPageTestDevice in wptDevices)
            {
                FeederWebPageTestFolder testFolder;
                // Needed for the full-scan branch, where rows for folders not in the list are
                // skipped; the timer counter counts only attached devices.
                if (dictionaryWebPageTestFolders.TryGetValue(webPageTestDevice.FolderId, out testFolder))
                {
                    var feeder = new FeederWebPageTestDevice(webPageTestDevice);
                    testFolder.AddDevice(feeder);
                    timer.Counter++;
                }
            }

            foreach (var testFolder in dictionaryWebPageTestFolders.Values)
            {
                // Sort the intervals by interval index
                testFolder.ListScheduledIntervals?.Sort((i1, i2) => i1.IntervalIndex.CompareTo(i2.IntervalIndex));
            }

            timer.Stop();
        }

        /// <summary>
        /// Runs the WPT Schedule Interval query
        /// </summary>
        private void DoScheduleIntervalQuery()
        {
            var timer = new LoggerTimer(Log);
            // Same approach as the device query: the list size decides whether to filter intervals
            // by folder id in the query or scan them all.
            var currentInventoryCount = _list.Count;

            var connection = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var wptScheduleInterval = connection.WptScheduleInterval;
            var wptScheduleIntervals = wptScheduleInterval.Select(c => c);
            // Keyed by each listed folder's Id; duplicate Ids make ToDictionary throw.
            var dictionaryWebPageTestFolders = _list.ToDictionary(t => t.Id, t => t);

            // Performance: If we have no more than a certain amount of items, we only want their folders' data,
            // otherwise we want all data
            if (currentInventoryCount <= FeederJob.MaxItemsForFullScan)
            {
                wptScheduleIntervals = wptScheduleIntervals.Where(item => dictionaryWebPageTestFolders.Keys.Contains(item.FolderId));
            }

            foreach (var webPageTestScheduleInterval in wptScheduleIntervals)
            {
                FeederWebPageTestFolder webTestFolder;
                // Intervals for folders not in the list are dropped; each kept one is appended to
                // its folder, so order depends on query order until the sort below.
                if (dictionaryWebPageTestFolders.TryGetValue(webPageTestScheduleInterval.FolderId, out webTestFolder))
                {
                    var feeder = new FeederWebPageTestScheduleInterval(webPageTestScheduleInterval);
                    webTestFolder.AddScheduleInterval(feeder);
                    timer.Counter++;
                }
            }

            // Ascending IntervalIndex; folders with a null interval list are skipped by the
            // null-conditional call.
            foreach (var testFolder in dictionaryWebPageTestFolders.Values)
            {
                // Sort the intervals by interval index
                testFolder.ListScheduledIntervals?.Sort((i1, i2) => i1.IntervalIndex.CompareTo(i2.IntervalIndex));
            }

            timer.Stop();
        }

        /// <summary>
        /// Update the parameter value in the DB.
        /// </summary>
        /// <param name="isDelta"></param>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Writes CurrentFeedTimeUtc into the registered parameter, whose OnSetValue callback
            // also updates the matching static field.
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates the instance property used by the next delta query and also stores the value
            // in the parameter, whose callback updates the static copy Initialize reads.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

    }
}
