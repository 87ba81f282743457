/*
 * Feeds web page test folders, with their schedule intervals and devices, from the database into a
 * compressed feeder file; reading processes rebuild lookups by folder id and device id from it.
 * AddParameters registers configuration parameters whose callbacks fill static fields, Init
 * creates the single instance, and Initialize copies those statics into the base job, so
 * parameters must be registered before the job runs. On the writing side, DoWorkWritingQuery loads
 * folders for a delta window or the full active set, adds change-log deletions, attaches child
 * rows, and stores the new resume point and feed time back into the parameters; DoWorkWriting then
 * ships the file to servers. On the reading side, DoWorkReading and SetDictionaryForUnitTest
 * refresh two lookup dictionaries that the introspection methods and the 'did' monitor parameter
 * read under the base dictionary lock.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederWebPageTestFolderJob : DictionaryDeltaFullFeederJob<int, FeederWebPageTestFolder>
    {
        #region Fields
        public const string ClassName = "FeederWebPageTestFolderJob";
        /// <summary>
        /// Query-string key that GetMonitorContentWithParameters checks for; its value is parsed as
        /// an int device id.
        /// </summary>
        public const string MonitorParameterDeviceId = "did";
        private const string FeederJobType = "WptTestFolder";
        private const string FeederFileName = "feeder_wpt_folder.dat.gz";
        #endregion
        #region Static properties
        /// <summary>
        /// Every parameter name embeds FeederJobType, so each name is distinct from other feeder
        /// jobs' parameters in the shared container.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = $"LastDeltaFeed{FeederJobType}Utc";

        private static readonly string ParameterLastDeltaFeedUtcDescription =
            $"Specifies the most recent time (utc) in which the delta feed ran for the '{FeederJobType}' job.";

        private static readonly string ParameterLastFullFeedUtc = $"LastFullFeed{FeederJobType}Utc";

        private static readonly string ParameterLastFullFeedUtcDescription =
            $"Specifies the most recent time (utc) in which the full feed ran for the '{FeederJobType}' job.";

        private static readonly string ParameterMaxCachedMetrics = $"MaxCachedFeederMetrics{FeederJobType}";

        private static readonly string ParameterMaxCachedMetricsDescription =
            $"Specifies the max-#-of-cached {FeederJobType} feeder-metric items.";

        private static readonly string ParameterMaxChangeDatePrevUtc = $"MaxChangeDatePrev{FeederJobType}Utc";

        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            $"Specifies the maximum previous change-date (utc) of the data held by the last '{FeederJobType}' job run, which is used for delta-feeds to resume from the last time processing occurred.";

        private static readonly string ParameterRunFreqSecDelta = $"RunFreqSecDelta{FeederJobType}";

        private static readonly string ParameterRunFreqSecDeltaDescription =
            $"Specifies the frequency for running the delta feed for the {FeederJobType}.";

        private static readonly string ParameterRunFreqSecFull = $"RunFreqSecFull{FeederJobType}";

        private static readonly string ParameterRunFreqSecFullDescription =
            $"Specifies the frequency for running the full feed for the {FeederJobType}.";

        private static readonly string ParameterRunFreqSecRead = $"RunFreqSecRead{FeederJobType}";

        private static readonly string ParameterRunFreqSecReadDescription =
            $"Specifies the frequency for running the read feed for the {FeederJobType}.";

        /// <summary>
        /// These statics hold limit defaults until the matching parameter callback in AddParameters
        /// overwrites them; Initialize reads them when the job starts.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;
        #endregion
        #region Static fields
        /// <summary>
        /// Guards creation of the singleton in Init.
        /// </summary>
        protected static object _lockTest = new object();
        #endregion
        #region Static parameter fields
        /// <summary>
        /// Set by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index it by names
        /// registered only in the non-host branch.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;
        /// <summary>
        /// DateTime.MinValue means no run has been recorded yet; Initialize passes these through
        /// ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;
        #endregion
        #region Instance variables
        /// <summary>
        /// Stays null until Init succeeds, so Instance returns null before then.
        /// </summary>
        protected static FeederWebPageTestFolderJob _instance = null;
        #endregion

        #region Overridden properties
        public static FeederWebPageTestFolderJob Instance => _instance;

        public override string MonitorName => "wpt-test-folder";
        public override string MonitorDescription => string.Format(
            CultureInfo.InvariantCulture,
            "Displays either the {0} totals or a specific {0}'s detailed information "
            + " via the parameter 'id', provided that the process is not a feeder process.\n"
            + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
            + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
            FeederJobType
        );
        #endregion
        #region Fields
        /// <summary>
        /// Filled only by CacheFolderLookupDictionaries, keyed by each folder's FolderId rather
        /// than by the base dictionary key.
        /// </summary>
        private Dictionary<int, FeederWebPageTestFolder> _dictionaryTestFolderIdToFolder = new();
        /// <summary>
        /// Flattened view of every folder's ListDevices, keyed by device Id; a device id seen twice
        /// keeps the last folder's device.
        /// </summary>
        private Dictionary<int, FeederWebPageTestDevice> _dictionaryDeviceIdToDevice = new();
        #endregion

        #region Initializers
        protected FeederWebPageTestFolderJob(bool useConnection, bool useConnectionWithDictionary) : base(
            useConnection,
            useConnectionWithDictionary,
            FeederFileName
        )
        {
            // The output file name ends in .gz, and this flag makes the base job write and read it
            // compressed.
            IsCompressed = true;
        }
        #endregion

        // Static functions
        #region Static methods
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Kept so later writes of feed times and resume points can update the persisted
            // parameter values.
            _parameters = parameters;

            // The non-host branch registers the writer's delta and full frequencies and three
            // persisted timestamps; the host branch registers only the read frequency. Both
            // register the metric cache size.
            if (!isHost)
            {
                parameters.Add(new IntConfigParameter(
                    ParameterRunFreqSecDelta,
                    ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimitsHighPriority,
                    x => _runFreqSecDeltaStatic = x
                ));
                var p = new ConfigParameter(
                    ParameterRunFreqSecFull,
                    ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits
                );
                // The callback copies each newly set value into the static field, so Initialize
                // sees the configured value rather than the default.
                p.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(p);

                p = new ConfigParameter(
                    ParameterLastDeltaFeedUtc,
                    ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime
                );
                p.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(p);

                p = new ConfigParameter(
                    ParameterLastFullFeedUtc,
                    ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime
                );
                p.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(p);

                p = new ConfigParameter(
                    ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime
                );
                p.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(p);
            }
            else
            {
                parameters.Add(new IntConfigParameter(
                    ParameterRunFreqSecRead,
                    ParameterRunFreqSecReadDescription,
                    RunFreqSecReadLimitsHighPriority,
                    x => _runFreqSecReadStatic = x
                ));
            }

            // Registered in both branches, because Initialize assigns MaxCachedMetrics whether or
            // not a connection is used.
            var op = new ConfigParameter(
                ParameterMaxCachedMetrics,
                ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits
            );
            op.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(op);
        }

        /// <summary>
        /// Shorthand that leaves useConnectionWithDictionary false.
        /// </summary>
        public static FeederWebPageTestFolderJob Init(bool useConnection)
            => Init(useConnection, false);

        public static FeederWebPageTestFolderJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockTest)
            {
                // A second call throws rather than returning the existing job, so Init must run
                // exactly once per process.
                if (_instance == null)
                {
                    _instance = new FeederWebPageTestFolderJob(
                        useConnection,
                        useConnectionWithDictionary
                    );
                    // Registering with the monitor singleton makes the job reachable through
                    // MonitorName and the monitor parameters.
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

        #region Overridden methods
        protected override void Initialize()
        {
            base.MaxCachedMetrics = _maxCachedMetricsStatic;
            // With a connection the job writes and needs the delta and full schedule plus the
            // resume timestamps; without one it only reads the file at the read frequency.
            if (UseConnection)
            {
                // Stored timestamps are clamped by ChangeDateLimits before the base job uses them
                // as query bounds.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                base.LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                base.LastFullFeedUtc = _lastFullFeedUtcStatic;
                base.MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                base.RunFreqSecDelta = _runFreqSecDeltaStatic;
                base.RunFreqSecFull = _runFreqSecFullStatic;
            }
            else
            {
                base.RunFrequencySec = _runFreqSecReadStatic;
            }
            // Called last so the base initialization sees the values just assigned.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
            => new DeltaFullFeederFileHeader((byte)6);

        protected override bool DoWorkReading()
        {
            // Lookup caches are rebuilt only after a successful read; on failure the previous
            // caches stay as they were.
            var ret = base.DoWorkReading(); 
            if (ret)
            {
                CacheFolderLookupDictionaries();
            }
            return ret;
        }
        protected override bool DoWorkWriting()
        {
            // Writing stops with false, producing no file, when validation against the machine job
            // fails.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance)) return false;

            var ret = base.DoWorkWriting();

            // The file is sent only when writing succeeded and a machine job exists; the flags
            // pick the partition updater synthetic services and the WPT schedule servers.
            if (ret && FeederMachineJob.Instance != null)
            {
                FeederMachineJob.Instance.SendFileToServers(
                    DirectoryOutputFileName,
                    FileName,
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt,
                    null,
                    false
                );
            }

            return ret;
        }

        protected override void DoWorkWritingQuery()
        {
            // The delta or full mode is captured once so the query, deletions and timestamp update
            // all use the same mode for this run.
            bool isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, $"({(isDelta ? "delta" : "full")})");
            var connection = Connection;
            var db = connection.GetHawkDataContextEF(timeout: 300);
            var query = db.WptFolder;
            FeederWebPageTestFolder folder;
            IQueryable<WptFolder> queryResults;
            // The delta window ends slightly after the run start to catch rows whose change date
            // lies a little in the future.
            DateTime utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime changeLogMaxChangeDate = DateTime.MinValue;
            List<long> listDeletedIds = null;
            bool wasQuerySuccessful = false;
            // The window starts before the stored resume point to re-read rows near the boundary;
            // with a 30-second backwards buffer, a stored 10:00:00 starts the window at 09:59:30.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                // Delta reads every changed row whatever its status, so inactive rows are fed too,
                // while a full run reads only active folders.
                queryResults = query.Where(c =>
                    c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
                    c.ChangeDate < utcQueryEnd
                );
            }
            else
            {
                queryResults = query.Where(c =>
                    c.StatusTypeId == (byte)StatusTypes.Active
                );
            }

            foreach (var r in queryResults)
            {
                // Set only when a delta returns at least one changed row; a full run ignores this
                // flag.
                if (isDelta) wasQuerySuccessful = true;
                folder = new FeederWebPageTestFolder(r);
                Add(folder);

                if (folder.ChangeDate > maxChangeDate) maxChangeDate = folder.ChangeDate;
            }

            if (isDelta)
            {
                // Deletions come from the change log over the same window, since deleted rows no
                // longer match the folder query.
                listDeletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd,
                    AvailableObjectType.WptFolder,
                    connection,
                    log,
                    ref changeLogMaxChangeDate
                );
                if (listDeletedIds != null)
                {
                    foreach (var id in listDeletedIds)
                    {
                        // Change-log ids are long; folder keys are int, so each id is narrowed
                        // before building an id-only folder item.
                        int id2 = (int)id;
                        folder = new FeederWebPageTestFolder(id2);
                        Add(folder);
                    }
                }
            }

            // A full run proceeds whenever it found items; a delta proceeds only if changed rows
            // were returned, so a delta holding only deletions records no new timestamps and runs
            // no child queries.
            if (CountList > 0 && (!isDelta || wasQuerySuccessful))
            {
                // The resume point is clamped to the run start; with a start of 12:00:00 and a
                // newest row at 12:00:05, 12:00:00 is stored.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));
                // Child queries run after all folders are added, because they attach rows to items
                // in the current list.
                DoScheduleIntervalQuery();
                DoWebPageTestDevicesQuery();
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        /// <summary>
        /// The base job reads each folder's change date through this override.
        /// </summary>
        protected override DateTime GetChangeDate(FeederWebPageTestFolder value) => value.ChangeDate;

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to the int key.
        /// </summary>
        protected override object GetMonitorItem(long id)
            => this[(int)id];

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederWebPageTestFolder> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            // Rebuilds the lookups so introspection calls see the injected dictionary.
            CacheFolderLookupDictionaries();
        }
        public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, ref string extraTitleInfo)
        {
            // DeviceId
            if (parameters.TryGetValue(MonitorParameterDeviceId, out string deviceId))
            {
                // The title shows the raw value even when it is not a valid int.
                extraTitleInfo = $"device_id:{deviceId}";
                // A non-numeric id or an unknown device falls through to the base content.
                if (int.TryParse(deviceId, out int did))
                {
                    FeederWebPageTestDevice device = GetWebPageTestDevice(did);
                    if (device != null)
                    {
                        var html = new HtmlWriter(2048);
                        html
                            .Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, device))
                            .Hr();
                        return html.ToString();
                    }
                }
            }

            return base.GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo);
        }
        #endregion

        #region Introspection
        public FeederWebPageTestFolder GetWebPageTestFolder(int testFolderId)
        {
            // Uses the base dictionary lock so lookups never see a half-rebuilt cache.
            lock (_lockDictionary)
            {
                if (_dictionaryTestFolderIdToFolder.SafeCount() > 0)
                {
                    // Returns null for an unknown id or an empty cache.
                    if (_dictionaryTestFolderIdToFolder.TryGetValue(testFolderId, out var folder)) return folder;
                }
            }
            return null;
        }

        public List<FeederWebPageTestDevice> GetWebPageTestDevicesForTest(long testId)
        {
            return null;
        }

        public FeederWebPageTestDevice GetWebPageTestDevice(int deviceId)
        {
            FeederWebPageTestDevice ret = null;
            lock (_lockDictionary)
            {
                // The null-conditional call leaves ret null when the dictionary is null or the id
                // is missing.
                _dictionaryDeviceIdToDevice?.TryGetValue(deviceId, out ret);
            }
            return ret;
        }
        #endregion

        // Non static functions
        #region Non Static
        private void CacheFolderLookupDictionaries()
        {
            lock (_lockDictionary)
            {
                // Both caches are cleared first, so an empty base dictionary leaves them empty
                // rather than stale.
                _dictionaryTestFolderIdToFolder.Clear();
                _dictionaryDeviceIdToDevice.Clear();

                if (_dictionary.SafeCount() == 0) return;
                foreach (var t in _dictionary.Values)
                {
                    // A later folder with the same FolderId replaces an earlier one.
                    _dictionaryTestFolderIdToFolder[t.FolderId] = t;

                    if (t.ListDevices.SafeCount() > 0)
                    {
                        foreach (var d in t.ListDevices)
                        {
                            _dictionaryDeviceIdToDevice[d.Id] = d;
                        }
                    }
                }
            }
        }
        protected void DoWebPageTestDevicesQuery()
        {
            var timer = new LoggerTimer(Log);
            // The count of folders loaded in this run decides whether the database filters by
            // folder id.
            int dc = _list.Count;
            
            var db = Connection.GetHawkDataContextEF(timeout: 60);
            var query = db.WptDevice;
            var queryResults = query.Select(c => c);
            // Maps the current list by Id; ToDictionary throws if two items share an Id.
            var dictionary = _list.ToDictionary(t => t.Id, t => t);
            // For a small list the folder ids are sent to the database as a filter; above
            // MaxItemsForFullScan every device row is read and unmatched rows are skipped in
            // memory.
            if (dc <= MaxItemsForFullScan)
            {
                queryResults = queryResults.Where(item => dictionary.Keys.Contains(item.FolderId));
            }
            
            foreach (var d in queryResults)
            {
                // Rows whose folder is not in this run's list are skipped.
                if (!dictionary.TryGetValue(d.FolderId, out var folder))
                {
                    continue;
                }
                var device = new FeederWebPageTestDevice(d);
                folder.AddDevice(device);
                // The timer counts only devices actually attached to a folder.
                timer.Counter++;
            }

            foreach (var t in dictionary.Values)
            {
                // Each folder's schedule intervals are put in IntervalIndex order, with null lists
                // skipped.
                t.ListScheduledIntervals?.Sort((i1, i2) => i1.IntervalIndex.CompareTo(i2.IntervalIndex));
            }
            timer.Stop();
        }
        private void DoScheduleIntervalQuery()
        {
            var timer = new LoggerTimer(Log);
            int dc = _list.Count;
            
            var db = Connection.GetHawkDataContextEF(timeout: 60);
            var query = db.WptScheduleInterval;
            var queryResults = query.Select(c => c);            
            // Same key map and size threshold as the device query, so both attach child rows only
            // to folders loaded in this run.
            var dictionary = _list.ToDictionary(t => t.Id, t => t);
            if (dc <= MaxItemsForFullScan)
            {
                queryResults = queryResults.Where(item => dictionary.Keys.Contains(item.FolderId));
            }

            foreach (var r in queryResults)
            {
                if (!dictionary.TryGetValue(r.FolderId, out var folder))
                {
                    continue;
                }

                var scheduleInterval = new FeederWebPageTestScheduleInterval(r);
                folder.AddScheduleInterval(scheduleInterval);
                timer.Counter++;
            }

            foreach (var t in dictionary.Values)
            {
                // Intervals are sorted by IntervalIndex, ascending, after all rows have been
                // attached.
                t.ListScheduledIntervals?.Sort((i1, i2) => i1.IntervalIndex.CompareTo(i2.IntervalIndex));
            }
            timer.Stop();
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Writes the current feed time into the delta or full parameter, matching the mode of
            // the run that just finished.
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates the base job's resume point for the next delta and the persisted parameter,
            // so both hold the same value.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        #endregion
    }
}
