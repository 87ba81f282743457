/*
 * Keeps an in-memory set of test folders keyed by id and serves it to monitor queries and
 * folder-path lookups. With UseConnection set, the data comes from the back-end database;
 * otherwise it is read back from a compressed feed file. On the database path, DoWorkWritingQuery
 * runs either a delta query over a change-date window or a full query of active folders, then
 * attaches associated settings, headers, locations and custom data to each folder and records
 * timestamps in the shared configuration parameters. DoWorkWriting then sends the written file to
 * other servers. Static fields hold configuration values that AddParameters' callbacks update and
 * that Initialize copies into the single instance created by Init.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Collections.Concurrent;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Life;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Folders are keyed by their int id, and the job also serves as a synthetic-test source
    /// through IFeederSyntheticTestJob.
    /// </summary>
    public class FeederTestFolderJob
        : DictionaryDeltaFullFeederJob<int, FeederTestFolder>, IFeederSyntheticTestJob<FeederTestFolder>
    {
        #region Constructors

        /// <summary>
        /// Protected, so within this code an instance is created only through Init, which enforces
        /// a single instance.
        /// </summary>
        protected FeederTestFolderJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Output is compressed, which matches the ".gz" suffix of FeederFileName.
            IsCompressed = true;
        }

        #endregion

        //====================================================================================

        #region Constants

        public const string ClassName = "FeederTestFolderJob";
        /// <summary>
        /// Inserted into every parameter name and description below, so each configuration key
        /// carries the "TestFolder" suffix.
        /// </summary>
        private const string FeederJobType = "TestFolder";
        private const string FeederFileName = "feeder_test_folder.dat.gz";
        /// <summary>
        /// Monitor query-string keys for filtering by division and by product;
        /// GetCustomMonitorResults reads them and CreateAdditionalTableRecordsForSearchOnClick
        /// registers them.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";
        private const string MonitorParameterProductId = "p";

        /// <summary>
        /// Configuration key under which UpdateLastFeedUtc stores the time of the most recent delta
        /// run.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc
            = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
                            FeederJobType);

        /// <summary>
        /// Configuration key under which UpdateLastFeedUtc stores the time of the most recent full
        /// run.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc
            = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
                            FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Configuration key holding the highest change date seen so far; the next delta query
        /// starts its window from this value.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc
            = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecRead
            = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecReadDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull
            = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription
            = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        #endregion

        //====================================================================================

        #region Static Members

        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// Delta and read frequencies default to the high-priority limits, while the full frequency
        /// uses the plain limits.
        /// </summary>
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Set by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write back
        /// through it, so it must be assigned before any database run.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// These three timestamps start at DateTime.MinValue, are overwritten by parameter
        /// callbacks, and are clamped by ChangeDateLimits in Initialize.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Guards only the creation of _instance in Init.
        /// </summary>
        private static object _lockTestFolder = new object();
        /// <summary>
        /// The single instance published by Init and exposed through Instance; it stays null until
        /// Init runs.
        /// </summary>
        private static FeederTestFolderJob _instance;

        #endregion

        //====================================================================================

        #region Instance Members

        private bool _hasNewDataToWrite;
        /// <summary>
        /// Exposed as a plain flag; nothing else in this class reads it.
        /// </summary>
        private bool _loadSyntheticLocationData;
        /// <summary>
        /// When true, DoWorkReading and DoWorkWriting rebuild the parent-to-children map that
        /// LookupTestFolderChildren depends on.
        /// </summary>
        private bool _populateTestFolderParentDictionary;
        /// <summary>
        /// Scratch FeederTest reused by GetSyntheticPopulationIds, so that method overwrites it on
        /// every call instead of allocating a new one.
        /// </summary>
        private FeederTest _temporaryTest;
        /// <summary>
        /// Captured from FeederMachineJob.Instance in Initialize; DoWorkWriting uses it to validate
        /// the job and to send the output file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Maps a parent folder id to the ids of its direct children. It is replaced as a whole
        /// under _lockTestFolderToTestFolderIds and never changed in place, so readers can use a
        /// fetched child list without holding the lock.
        /// </summary>
        private Dictionary<int, IList<int>> _dictionaryTestFolderParentToTestFolderIds;
        /// <summary>
        /// Per-instance lock that guards only the swap and read of
        /// _dictionaryTestFolderParentToTestFolderIds, separate from the base class's
        /// _lockDictionary.
        /// </summary>
        private object _lockTestFolderToTestFolderIds = new object();

        #endregion

        //====================================================================================

        #region Properties

        public static FeederTestFolderJob Instance
        {
            // Returns null until Init has been called.
            get { return _instance; }
        }

        public bool LoadSyntheticLocationData
        {
            get { return _loadSyntheticLocationData; }
            set { _loadSyntheticLocationData = value; }
        }

        /// <summary>
        /// Turns on the rebuild of the parent map after reads and writes; while it is false,
        /// LookupTestFolderChildren finds no children.
        /// </summary>
        public bool PopulateTestFolderParentDictionary
        {
            get { return _populateTestFolderParentDictionary; }
            set { _populateTestFolderParentDictionary = value; }
        }



        /// <summary>
        /// Monitor help text; its 'd' and 'p' parameters are the ones handled in
        /// GetCustomMonitorResults.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return
                    string.Format(CultureInfo.InvariantCulture,
                                  @"Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.
Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.
Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip
Furthermore, you can also search by division via the 'd' parameter,
and/or by product via the 'p' parameter.", FeederJobType);
            }
        }

        public override string MonitorName
        {
            get { return "test-folder"; }
        }

        #region IFeederSyntheticTestJob<FeederTestFolder> Members

        /// <summary>
        /// The FolderTest type is cast to byte in the association queries below and passed to the
        /// change-log and optimized query helpers, so it decides which association rows match.
        /// </summary>
        public AvailableObjectType ObjectType
        {
            get { return AvailableObjectType.FolderTest; }
        }

        /// <summary>
        /// Explicit implementation that exposes the base class's list of items queued to be fed.
        /// </summary>
        List<FeederTestFolder> IFeederSyntheticTestJob<FeederTestFolder>.ListItemsToBeFed
        {
            get { return base.ListItemsToBeFed; }
        }

        ILogger IFeederSyntheticTestJob<FeederTestFolder>.Log
        {
            get { return Log; }
        }

        #endregion

        #endregion

        //====================================================================================

        #region Public Members

        public static FeederTestFolderJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // Creation and registration happen under the lock, so two concurrent Init calls cannot
            // both create an instance.
            lock (_lockTestFolder)
            {
                if (null == _instance)
                {
                    _instance = new FeederTestFolderJob(useConnection, useConnectionWithDictionary);
                    // Registers the job with the monitor query singleton so that monitor requests
                    // reach MonitorName and GetCustomMonitorResults.
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second Init always throws, even when the arguments differ, so the job's
                    // connection settings are fixed by the first call.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        public static FeederTestFolderJob Init(bool useConnection)
        {
            // Shorthand that leaves the dictionary-based connection off, which also prevents the
            // parent-map rebuild in DoWorkWriting.
            return Init(useConnection, false);
        }

        /// <summary>
        /// Each parameter's OnSetValue callback copies the new value into the matching static
        /// field, which Initialize later reads. With isHost false, it registers the delta and full
        /// frequencies and the three bookkeeping timestamps; with isHost true, it registers only
        /// the read frequency. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index _parameters
        /// by the non-host names, so the database path needs this method to have run with isHost
        /// false.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost=true)
        {
            _parameters = parameters;
            ConfigParameter param;
            if (!isHost)
            {
                param = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
                param.OnSetValue += (sender, e) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);

                // Timestamp parameters default to DateTime.MinValue, meaning no recorded run;
                // Initialize then clamps them with ChangeDateLimits.
                param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                param.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(param);
            }
            else
            {
                param = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
                param.OnSetValue += (sender, e) =>
                {
                    _runFreqSecReadStatic = ((ConfigParameter) sender).ValueInt;
                };
                parameters.Add(param);
            }

            // In both cases, feeder host and non-feeder host form.

            param = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            param.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt;
            };
            parameters.Add(param);
        }

        /// <summary>
        /// Rejects ids at or below zero, ids already present (a folder loop), and any call made
        /// after five ids have been collected. For example, with four ids held, Count is 4, so a
        /// fifth new id is accepted and added; with five held, the check fails. An accepted id is
        /// added to the caller's dictionary as a side effect.
        /// </summary>
        public static bool ValidateTestFolderId(int testFolderId, Dictionary<int, bool> dictionaryTestFolderIds)
        {
            bool localFolderLoop;
            bool isValid = (0 < testFolderId && dictionaryTestFolderIds.Count <= 4
                && !dictionaryTestFolderIds.TryGetValue(testFolderId, out localFolderLoop));

            if (isValid)
                dictionaryTestFolderIds.Add(testFolderId, true);

            return isValid;
        }

        /// <summary>
        /// Rebuilds the parent map right after injecting test data, so LookupTestFolderChildren
        /// sees the injected folders without a read or write pass.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederTestFolder> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateTestFolderParentDictionary();
        }

        #endregion

        //====================================================================================

        #region Protected Members

        protected override void Initialize()
        {
            // Values are copied from the static fields once, so later parameter changes do not
            // reach these instance properties through this method.
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                // Clamps persisted timestamps into ChangeDateLimits before they drive the next
                // delta window; an unset MinValue is replaced by whatever that validator returns.
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            else
            {
                // Without a connection the job only reads the feed file, so only the read
                // frequency applies.
                RunFrequencySec = _runFreqSecReadStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;
            // Runs after all properties are set, so the base initialization sees the configured
            // frequencies and timestamps.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header is tagged TestFolder so that a reader can tell the file's type.
            return new DeltaFullFeederFileHeader(FeederHeaderType.TestFolder);
        }

        protected override bool DoWorkWriting()
        {
            // Stops the write pass when MachineJobUtility rejects this job for the current machine
            // job.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            // Reset before the base write so that afterwards it is true only if DoWorkWritingQuery
            // set it since this point.
            _hasNewDataToWrite = false;
            bool isSuccess = base.DoWorkWriting();
            // The file is sent only after a successful write, to the synthetic, BGP, WPT and
            // real-user server groups named in the flags.
            if (isSuccess && null != _feederMachineJob)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.LogServersBgp
                    | FeederMachineJob.SendToMachineFlags.LogServersWpt
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);

            // The parent map is rebuilt only when new rows were actually fed, the dictionary-based
            // connection is on, and the rebuild flag is set.
            if (isSuccess && _hasNewDataToWrite && UseConnectionWithDictionary && _populateTestFolderParentDictionary)
                UpdateTestFolderParentDictionary();

            return isSuccess;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once so that the query filter, the deleted-object lookup and UpdateLastFeedUtc
            // all use the same delta-or-full mode.
            bool isDelta = CurrentIsDelta;
            LoggerTimer timer = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");
            FeederTestFolder test;
            IDbConnection conn = Connection;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<TestFolder> testFolderQuery = dataContext.TestFolder,
                                    testFolders;
            DateTime utcStartTime = timer.UtcStartTime;
            // The delta window ends DeltaFeedFutureBufferSec seconds past the start time, so rows
            // stamped slightly ahead of this clock are still picked up.
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime maxQueryEndDate = DateTime.MinValue;
            List<long> listDeletedObjects = null;
            bool tryAssociatedRegularExpressions = false;
            // Starts the window DeltaFeedBackwardsBufferSec seconds before the previous maximum
            // change date, so rows near the previous boundary are fetched again instead of
            // skipped.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            // Overrides the command timeout on this context before the main query enumerates.
            dataContext.CommandTimeout = 300; // Set longer timeout, to avoid overly-loaded back-end database problems.

            // A delta query takes rows changed inside the window whatever their status, so
            // deactivated folders are included. A full query takes only active folders. The
            // lambdas capture the local dates, which are translated when the foreach enumerates.
            testFolders = (isDelta ? testFolderQuery.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd) :
                                    testFolderQuery.Where(c => c.StatusTypeId == (int) StatusType.Active));

            foreach (TestFolder data in testFolders)
            {
                // Marks that the delta returned at least one changed row; a delta that finds only
                // deletions later skips the associated-data step and the timestamp updates.
                if (isDelta)
                    tryAssociatedRegularExpressions = true;

                test = new FeederTestFolder(data);
                Add(test);

                // Tracks the newest change date among fetched rows for the next delta's starting
                // point.
                if (test.ChangeDate > maxChangeDate)
                    maxChangeDate = test.ChangeDate;
            }

            if (isDelta)
            {
                // Deletions are read from the change log over the same window; each deleted id is
                // queued as a FeederTestFolder built from the id alone.
                listDeletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.FolderTest,
                                                                                 conn, Log, ref maxQueryEndDate, true);
                if (null != listDeletedObjects)
                {
                    foreach (long id in listDeletedObjects)
                    {
                        test = new FeederTestFolder((int) id);
                        Add(test);
                    }
                }

            }

            // CountList includes queued deletions, but in delta mode the block below runs only if
            // at least one changed row was read.
            int workingCount = CountList;
            if (0<workingCount && (!isDelta || (isDelta && tryAssociatedRegularExpressions)))
            {
                if(AssociatedObjectsOptimizedQueryEnabled)
                {
                        // ProcessList may lower the working count; when it drops to zero, the
                        // association queries are skipped, but the certificate, authentication and
                        // proxy lookups below still run.
                        workingCount = ProcessList(workingCount, isDelta);
                }

                if(workingCount > 0)
                {
                    if (AssociatedObjectsOptimizedQueryEnabled)
                    {
                        FeederUtilityEF.DoOptimizedQueryFolderProductOrTestAssociatedObjects(Log, dataContext, _list, AvailableObjectType.FolderTest,
                                                                                              MaxItemsForFullScan);
                    }
                    else
                    {
                        // Advanced settings must be loaded before regular expressions, because
                        // DoQueryAssociatedRegularExpression reads each folder's
                        // AssociatedAdvancedSettings and skips folders that have none.
                        DoQueryAssociatedAdvancedSettings();
                        DoQueryAssociatedRegularExpression();
                        DoQueryAssociatedRequestHeaders();
                        DoQueryAssociatedCustomTestDataElements();
                        DoQueryAssociatedSyntheticLocationGroups();
                        DoQueryAssociatedSyntheticLocations();
                    }
                }

                FeederUtilityEF.DoQueryAssociatedCertificateData(this);
    
                FeederAuthenticationJob.DoQueryAssociatedAuthentications(this);
    
                FeederProxyConfigJob.DoQueryAssociatedProxyConfigs(this);
    
                // Required for bookkeeping next time around.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStartTime, maxChangeDate));

                UpdateLastFeedUtc(isDelta);

                timer.Counter = CountList;
                // Tells DoWorkWriting that this pass produced data, which allows the parent-map
                // rebuild.
                _hasNewDataToWrite = true;
            }

            timer.Stop();
        }

        protected override bool DoWorkReading()
        {
            bool isSuccess = base.DoWorkReading();
            // Unlike the write path, the rebuild after a read depends only on the rebuild flag,
            // not on UseConnectionWithDictionary.
            if (isSuccess && _populateTestFolderParentDictionary)
                UpdateTestFolderParentDictionary();

            return isSuccess;
        }

        /// <summary>
        /// Supplies each folder's change date to the base class.
        /// </summary>
        protected override DateTime GetChangeDate(FeederTestFolder value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed with a cast to match the int dictionary
            // key.
            return this[(int) id];
        }

        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            // Registers the division and product filters as extra integer monitor parameters;
            // returning null adds no extra table records.
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
                new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int, null, 0, true, false));
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
                new MonitorParameter(MonitorParameterProductId, "Product-ID", MonitorParameter.DataType.Int, null, 0, true, false));

            return null;
        }

        /// <summary>
        /// Filters by division and product, where zero means no filter on that field. When the
        /// incoming list is empty, the whole dictionary is scanned under its lock; otherwise the
        /// given list is filtered in place. The title gains ":" before the first tag and "|"
        /// between tags, so a null title with d=5 and p=7 becomes ":division=5|product=7".
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederTestFolder> listItems, ref string extraTitleInfo)
        {
            int divisionId = 0;
            int productId = 0;
            string temp;

            // A missing or unparsable value leaves the id at zero, which turns that filter off.
            if (parameters.TryGetValue(MonitorParameterDivisionId, out temp))
                int.TryParse(temp, out divisionId);
            if (parameters.TryGetValue(MonitorParameterProductId, out temp))
                int.TryParse(temp, out productId);

            // With both filters off, the list and title are returned unchanged.
            if (0<divisionId || 0<productId)
            {
                FeederTestFolder test;
                var sb = new StringBuilder();
                sb.AppendFormat(extraTitleInfo ?? string.Empty);
                if (0<divisionId) sb.AppendFormat(CultureInfo.InvariantCulture, "{0}division={1}", 0<sb.Length ? "|" : ":", divisionId);
                if (0 < productId) sb.AppendFormat(CultureInfo.InvariantCulture, "{0}product={1}", 0 < sb.Length ? "|" : ":", productId);
                extraTitleInfo = sb.ToString();
                if (null == listItems)
                    listItems = new List<FeederTestFolder>();
                int count = listItems.Count;
                // An empty list is taken as "no prior match", so matches are collected from the
                // full dictionary instead.
                if (0 == count)
                {
                    lock (_lockDictionary)
                    {
                        foreach (KeyValuePair<int, FeederTestFolder> pair in _dictionary)
                        {
                            test = pair.Value;
                            if ((0 == divisionId || divisionId == test.DivisionId)
                                && (0 == productId || productId == test.ProductId))
                            {
                                listItems.Add(test);
                            }
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < count; i++)
                    {
                        test = listItems[i];
                        // Same test as the collection branch, inverted: an item is dropped when
                        // its division differs from a set division filter or its product differs
                        // from a set product filter.
                        if (!(0 == divisionId || divisionId == test.DivisionId)
                            || (0 != productId && !(productId == test.ProductId)))
                        {
                            // Decrementing i and count after RemoveAt keeps the loop on the
                            // element that shifted into this slot and inside the shortened list.
                            listItems.RemoveAt(i--);
                            count--;
                        }
                    }
                }
            }
        }

        /// <remarks>Not thread-safe, to keep it fast.</remarks>
        public bool LookupTestFolders(int testFolderId, IList<string> listTestFolders)
        {
            // Cleared first because names are inserted at the front, and any leftover entries
            // would mix into the path.
            listTestFolders.Clear(); // Should be empty already.
            FeederTestFolder folder;
            int depth = 0;
            // Walks up through ParentId for at most five levels, which also ends the walk if
            // parent links form a cycle. For example, with Leaf (id 30) under Sub (id 20) under
            // Root (id 10, ParentId 0), the result is Root, Sub, Leaf, and the walk stops once
            // ParentId is 0.
            while (0 < testFolderId && depth <= 4)
            {
                folder = this[testFolderId];
                if (null != folder)
                {
                    listTestFolders.Insert(0, folder.Name);
                    testFolderId = folder.ParentId;
                }
                else
                {
                    // An unknown id ends the walk, leaving whatever part of the path was already
                    // found.
                    break;
                }
                depth++;
            }

            // True when at least the starting folder was found.
            return 0 < listTestFolders.Count;
        }

        /// <summary>
        /// Recursively collects parentId and all its descendants into the caller's dictionary,
        /// going down to depth 4. The visited check stops cycles and repeats. The child calls'
        /// results are ignored, so the return is true whenever this parentId passed the first
        /// check, because it was just added.
        /// </summary>
        public bool LookupTestFolderChildren(int parentId, Dictionary<int, bool> dictionaryTestFolderIds, int depth)
        {
            if (!(0 < parentId && depth <= 4)
                || dictionaryTestFolderIds.ContainsKey(parentId))
            {
                return false;
            }

            dictionaryTestFolderIds.Add(parentId, true);
            IList<int> children = null;

            // Only fetching the child list needs the lock, because the map is replaced whole
            // rather than changed, so the fetched list can be walked after the lock is released.
            lock (_lockTestFolderToTestFolderIds)
            {
                if (null != _dictionaryTestFolderParentToTestFolderIds)
                    _dictionaryTestFolderParentToTestFolderIds.TryGetValue(parentId, out children);
            }

            if (null != children)
            {
                // Children are visited one level deeper. Starting at depth 0, the fifth level is
                // visited at depth 4, and its children are refused.
                depth++;
                foreach (int childId in children)
                    LookupTestFolderChildren(childId, dictionaryTestFolderIds, depth);
            }

            return 0 < dictionaryTestFolderIds.Count;
        }

        public virtual IHawkDataContext GetHawkDataContext()
        {
            // Default context with a 300-second timeout; the virtual overloads let a subclass
            // supply a different context.
            return FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
        }

        public virtual IHawkDataContext GetHawkDataContext(int timeoutSec)
        {
            return FeederUtilityEF.GetHawkDataContextEF(Connection, timeoutSec);
        }

        #endregion

        //====================================================================================

        #region Private Members

        /// <remarks>This function can modify _list items.</remarks>
        private void DoQueryAssociatedAdvancedSettings()
        {
            // Builds one query filtered on the captured folderId and changes that variable before
            // each FirstOrDefault. Each execution therefore issues a separate query for the
            // current folder. Only active folders without UtilizeAdvancedSettingParent get their
            // own settings object.
            LoggerTimer timer = new LoggerTimer(Log);
            int folderId = 0;
            IHawkDataContext dataContext = GetHawkDataContext();
            dataContext.CommandTimeout = 20;
            IQueryable<AssociatedAdvancedSettings> associatedAdvancedSettingsQuery
                = FeederUtilityEF.BuildAssociatedAdvancedSettingsQuery(dataContext, ObjectType);
            // folderId is captured by reference, so the filter uses whatever value it holds when
            // the query runs, not zero.
            associatedAdvancedSettingsQuery = associatedAdvancedSettingsQuery.Where(x => x.ObjectId == folderId);
            AssociatedAdvancedSettings aas;
            foreach (FeederTestFolder folder in _list.Where(x => x.IsActive))
            {
                if (folder.UtilizeAdvancedSettingParent)
                    continue;

                folderId = folder.Id;
                aas = associatedAdvancedSettingsQuery.FirstOrDefault();
                if (null != aas)
                {
                    folder.AssociatedAdvancedSettings = new FeederAssociatedAdvancedSettings(aas);
                    timer.Counter++;
                }
            }

            timer.Stop();
        }

        private void DoQueryAssociatedRegularExpression()
        {
            // Uses the same captured-variable pattern as the advanced-settings query, but runs
            // only for folders whose advanced settings carry the RegularExpression test flag.
            LoggerTimer timer = new LoggerTimer(Log);
            // Declared as long, unlike the int ids in the other association queries, so it matches
            // the type of RegexAssociation.ObjectId in the filter.
            long folderId = 0;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<RegexAssociation> regexAssociationQuery = FeederUtilityEF.BuildAssociatedRegularExpressionQuery(dataContext, ObjectType);
            regexAssociationQuery = regexAssociationQuery.Where(x => x.ObjectId == folderId);
            foreach (FeederTestFolder folder in _list.Where(x => x.IsActive))
            {
                folderId = folder.Id;
                FeederAssociatedAdvancedSettings aas = folder.AssociatedAdvancedSettings;
                if (null == aas)
                    continue;

                if (!aas.HasTestFlag(AvailableTestFlag.RegularExpression))
                    continue;

                RegexAssociation ra = regexAssociationQuery.FirstOrDefault();
                if (null != ra)
                {
                    aas.AssignRegexAssociation(ra);
                    timer.Counter++;
                }
            }
            timer.Stop();
        }

        private void DoQueryAssociatedRequestHeaders()
        {
            // Runs one query per active folder that does not set UtilizeRequestSettingParent, and
            // adds each returned header until AddRequestHeader returns false, which stops that
            // folder's loop.
            LoggerTimer timer = new LoggerTimer(Log);

            int testFolderId = 0,
                count = _list.Count,
                i = 0;
            FeederTestFolder folder;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<AssociatedRequestHeader> associatedRequestHeaderQuery = dataContext.AssociatedRequestHeader;
            dataContext.CommandTimeout = 60;
            // Matches rows by object type and the captured testFolderId; changing testFolderId
            // before each foreach re-targets the query.
            IQueryable<AssociatedRequestHeader> queryAssociatedRequestHeader = associatedRequestHeaderQuery.Where(c => c.ObjectTypeId == (byte) ObjectType
                                                                                                                       && c.ObjectId == testFolderId);
            while (i < count)
            {
                folder = _list[i++];
                if (!folder.IsActive || folder.UtilizeRequestSettingParent)
                    continue;

                testFolderId = folder.Id;
                foreach (AssociatedRequestHeader ih in queryAssociatedRequestHeader)
                {
                    if (folder.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(ih)))
                        timer.Counter++;
                    else
                        break;
                }
            }

            timer.Stop();
        }

        private void DoQueryAssociatedSyntheticLocations()
        {
            // Loads synthetic location ids per active folder, skipping folders that set
            // UtilizeScheduleSettingParent; it stops a folder's loop once AddSyntheticLocationId
            // returns false.
            LoggerTimer timer = new LoggerTimer(Log);

            int testFolderId = 0,
                count = _list.Count,
                i = 0;
            FeederTestFolder folder;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<AssociatedSyntheticLocation> associatedSyntheticLocationQuery = dataContext.AssociatedSyntheticLocation;
            dataContext.CommandTimeout = 60;
            IQueryable<AssociatedSyntheticLocation> queryAssociatedSyntheticLocation = associatedSyntheticLocationQuery.Where(c => c.ObjectTypeId == (byte) ObjectType
                                                                                                                       && c.ObjectId == testFolderId);
            while (i < count)
            {
                folder = _list[i++];
                if (!folder.IsActive || folder.UtilizeScheduleSettingParent)
                    continue;

                testFolderId = folder.Id;
                foreach (AssociatedSyntheticLocation ih in queryAssociatedSyntheticLocation)
                {
                    if (folder.AddSyntheticLocationId(ih.SyntheticLocationId))
                        timer.Counter++;
                    else
                        break;
                }
            }

            timer.Stop();
        }

        private void DoQueryAssociatedSyntheticLocationGroups()
        {
            // Mirrors the synthetic-location loader for location groups, with the same skip rule
            // on UtilizeScheduleSettingParent and the same early stop.
            LoggerTimer timer = new LoggerTimer(Log);

            int testFolderId = 0,
                count = _list.Count,
                i = 0;
            FeederTestFolder folder;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<AssociatedSyntheticLocationGroup> associatedSyntheticLocationGroupQuery = dataContext.AssociatedSyntheticLocationGroup;
            dataContext.CommandTimeout = 60;
            IQueryable<AssociatedSyntheticLocationGroup> queryAssociatedSyntheticLocationGroup
                = associatedSyntheticLocationGroupQuery.Where(c => c.ObjectTypeId == (byte) ObjectType
                                                                    && c.ObjectId == testFolderId);
            while (i < count)
            {
                folder = _list[i++];
                if (!folder.IsActive || folder.UtilizeScheduleSettingParent)
                    continue;

                testFolderId = folder.Id;
                foreach (AssociatedSyntheticLocationGroup ih in queryAssociatedSyntheticLocationGroup)
                {
                    if (folder.AddSyntheticLocationGroupId(ih.SyntheticLocationGroupId))
                        timer.Counter++;
                    else
                        break;
                }
            }

            timer.Stop();
        }

        private void DoQueryAssociatedCustomTestDataElements()
        {
            // Loads custom test-data element ids only for active folders with
            // UtilizeCustomTestDataSettingSpecific set, the reverse polarity of the parent flags
            // used by the other loaders.
            LoggerTimer timer = new LoggerTimer(Log);

            long testFolderId = 0; 
            int count = _list.Count,
                i = 0;
            FeederTestFolder folder;
            IHawkDataContext dataContext = GetHawkDataContext();
            IQueryable<CustomTestDataElementAssociation> customTestDataElementAssociationQuery
                = dataContext.CustomTestDataElementAssociation;
            dataContext.CommandTimeout = 60;
            IQueryable<CustomTestDataElementAssociation> queryAssociatedCustomTestDataElement
                = customTestDataElementAssociationQuery.Where(c => c.ObjectTypeId == (byte) ObjectType
                                                                    && c.ObjectId == testFolderId);
            while (i < count)
            {
                folder = _list[i++];
                if (!folder.IsActive || !folder.UtilizeCustomTestDataSettingSpecific)
                    continue;

                testFolderId = folder.Id;
                foreach (CustomTestDataElementAssociation ctdea in queryAssociatedCustomTestDataElement)
                {
                    if (folder.AddCustomTestDataElementId(ctdea.CustomTestDataElementId))
                        timer.Counter++;
                    else
                        break;
                }
            }

            timer.Stop();
        }

        //================
        // LastFeedUtc
        //================

        private void UpdateLastFeedUtc(bool isDelta)
        {
            // Writes CurrentFeedTimeUtc into the delta or full timestamp parameter, matching the
            // mode DoWorkWritingQuery ran in.
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        //======================
        // MaxChangeDatePrevUtc
        //======================

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates both the live property used by the next delta window and the persisted
            // configuration parameter.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        private void UpdateTestFolderParentDictionary()
        {
            ILogger logger = Log;
            LoggerTimer timer = new LoggerTimer(logger);

            // The previous map's size is read under the lock only to size the new map.
            int estimatedLength = 0;
            lock (_lockTestFolderToTestFolderIds)
            {
                if (null != _dictionaryTestFolderParentToTestFolderIds)
                    estimatedLength = _dictionaryTestFolderParentToTestFolderIds.Count;
            }

            // Capacity is 1 + 2 × the previous parent count, with a floor of 1001; for example,
            // 800 parents the last time gives 1601.
            Dictionary<int, IList<int>> dictionary = new Dictionary<int, IList<int>>(Math.Max(1001, 1 + 2 * estimatedLength));
            IList<int> children;
            FeederTestFolder testFolder;
            int childId, parentId;
            int counter = 0;
            // The base dictionary's lock is held only while scanning, and the new map is built
            // privately, so readers of the old map are not blocked.
            lock (_lockDictionary)
            {
                if (null != _dictionary)
                {
                    foreach (var keyvalue in _dictionary)
                    {
                        counter++;
                        childId = keyvalue.Key;
                        testFolder = keyvalue.Value;
                        parentId = testFolder.ParentId;
                        // Top-level folders, with ParentId zero or less, are not keys in the map;
                        // they appear only as the children of nothing.
                        if (0 < parentId)
                        {
                            if (false == dictionary.TryGetValue(parentId, out children))
                            {
                                children = new List<int>();
                                dictionary.Add(parentId, children);
                            }
                            children.Add(childId);
                        }
                    }
                }
            }

            timer.Counter = counter;
            timer.Suffix = string.Format(CultureInfo.InvariantCulture, "parent-test-folders={0}", dictionary.Count);

            // The finished map is published in one assignment, so LookupTestFolderChildren sees
            // either the old map or the complete new one.
            lock (_lockTestFolderToTestFolderIds)
            {
                _dictionaryTestFolderParentToTestFolderIds = dictionary;
            }

            timer.Stop();
        }

        private HashSet<short> GetSyntheticPopulationIds(FeederTestFolder folder)
        {
            // Returns null when the division job is missing or not loaded, when the folder is
            // null, when the division is unknown, or when no locations are targeted.
            if (!(null != FeederDivisionJob.Instance && FeederDivisionJob.Instance.HasDataLoaded)
                || null == folder)
            {
                return null;
            }

            FeederDivision division = FeederDivisionJob.Instance[folder.DivisionId];
            if (null != division)
            {
                ITestRunSettings trs = null;
                Dictionary<int, bool> dictionaryTestFolderIds = new Dictionary<int, bool>();
                // Fills the shared scratch test with the folder's ids so
                // GetTargetedSyntheticLocations can resolve locations as if a test lived in this
                // folder.
                if (null == _temporaryTest)
                    _temporaryTest = new FeederTest {Id = 1};

                _temporaryTest.TestFolderId = folder.Id;
                _temporaryTest.DivisionId = folder.DivisionId;
                _temporaryTest.ProductId = folder.ProductId;

                IDictionary<short, FeederSyntheticLocation> collection
                    = FeederTestFlyweightJob.GetTargetedSyntheticLocations(folder.ProductId, folder.Id, _temporaryTest, ref trs, dictionaryTestFolderIds,
                                                                     division, true);
                if (0 < collection.SafeCount())
                {
                    // The HashSet reduces the targeted locations to their distinct synthetic
                    // population ids.
                    HashSet<short> hashSyntheticPopulationIds = new HashSet<short>();
                    foreach (var sl in collection)
                        hashSyntheticPopulationIds.Add(sl.Value.SyntheticPopulationId);

                    return hashSyntheticPopulationIds;
                }
            }

            return null;
        }

        private FeederTestFolder CreateLightRecord(FeederTestFolder original)
        {
            // Copies only the identity, hierarchy, version and change-date fields, replaces the
            // name with a fixed mask, and leaves all associated data empty.
            return new FeederTestFolder
                {
                    DivisionId = original.DivisionId,
                    Id = original.Id,
                    IsActive = original.IsActive,
                    Name = "*****",
                    ParentId = original.ParentId,
                    ProductId = original.ProductId,
                    Version = original.Version,
                    ChangeDate = original.ChangeDate
                };
        }

        #endregion
    }
}
