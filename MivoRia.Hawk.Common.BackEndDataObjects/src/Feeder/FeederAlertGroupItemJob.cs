/*
 * Keeps an in-memory feed of alert-group items keyed by item id. A writing process fills it either
 * by a full query of active rows or by a delta query over a change-date window, writes a
 * compressed feeder file and sends it to other servers. DoWorkWritingQuery loads the rows and adds
 * id-only entries for cached ids that are no longer active. It then attaches notifications,
 * filters, push-endpoint ids and instruction text, either with one query per item or with batched
 * queries. Static fields take configuration values through callbacks registered in AddParameters,
 * and Initialize copies them into the job; on a reading process each successful read rebuilds a
 * whole new index from alert-group id to its items.
 */
using System;
using System.Collections;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton job whose base dictionary maps item id to FeederAlertGroupItem; this class adds
    /// the alert-group index, the association queries and the monitor filter by alert group.
    /// </summary>
    public class FeederAlertGroupItemJob : DictionaryDeltaFullFeederJob<int, FeederAlertGroupItem>
    {
        #region constants

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederAlertGroupItemJob";

        /// <summary>
        /// Spliced into every parameter name and description below, so for example
        /// ParameterRunFreqSecDelta becomes "RunFreqSecDeltaAlertGroupItem".
        /// </summary>
        private const string FeederJobType = "AlertGroupItem";
        /// <summary>
        /// Passed to the base as the output file; the constructor sets IsCompressed to true to
        /// match.
        /// </summary>
        private const string FeederFileName = "feeder_alert_group_item.dat.gz";

        /// <summary>
        /// Query key for filtering monitor results by alert-group id; GetCustomMonitorResults reads
        /// it and CreateAdditionalTableRecordsForSearchOnClick advertises it.
        /// </summary>
        private const string MonitorParameterAlertGroupId = "g";

        /// <summary>
        /// Lower bound on the initial capacity of each rebuilt alert-group index, so a rebuild does
        /// not start from a small table and regrow repeatedly.
        /// </summary>
        private const int MinCapacityCachedAlertGroups = 25000;

        /// <summary>
        /// Timeouts in seconds handed to GetHawkDataContextEF; only the per-item endpoint query
        /// uses the shorter one.
        /// </summary>
        private const int ConnectionTimeoutSec = 300;
        private const int EndpointsConnectionTimeoutSec = 60;

        /// <summary>
        /// Header type byte handed to DeltaFullFeederFileHeader in CreateHeader.
        /// </summary>
        private const byte FeederHeaderType = 31;
        /// <summary>
        /// ObjectTypeId value that picks, out of PushApiEndpointAssociation, the rows that belong
        /// to alert-group items.
        /// </summary>
        private const int ObjectTypeAlertGroupItem = 27;
        /// <summary>
        /// Status id treated as active: the full feed loads only these rows, and the delta feed
        /// uses them to find cached ids to drop.
        /// </summary>
        private const int StatusTypeActive = 0;

        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Name of the stored resume point; UpdateMaxChangeDatePrevUtc writes it after each query
        /// run, and Initialize reads it back through the matching static field.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecRead = string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecReadDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        #endregion

        #region static & read-only fields

        /// <summary>
        /// Static mirrors of configuration values; each holds its limit's default until the
        /// parameter's OnSetValue callback overwrites it.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Guards only the check-and-create step in Init.
        /// </summary>
        private static object _lockAlertGroupItem = new object();

        #endregion

        #region static fields

        /// <summary>
        /// Container handed to AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
        /// write results back into it by name.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// DateTime.MinValue until configured; Initialize passes each through
        /// ChangeDateLimits.Validate before the job uses it.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

        private static FeederAlertGroupItemJob _instance = null;

        #endregion

        #region fields

        /// <summary>
        /// Index from alert-group id to its items. CacheAlertGroupDictionary replaces it with a new
        /// dictionary instead of editing it, so a caller holding the old reference keeps a
        /// consistent snapshot.
        /// </summary>
        private Dictionary<int, List<FeederAlertGroupItem>> _dictionaryAlertGroupToAlertGroupItems = new Dictionary<int, List<FeederAlertGroupItem>>();

        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; it may be null, and DoWorkWriting
        /// checks that before sending.
        /// </summary>
        private FeederMachineJob _feederMachineJob = null;

        #endregion

        #region properties

        public static FeederAlertGroupItemJob Instance => _instance;

        /// <summary>
        /// Reports 0 while the index is null, which happens before the first rebuild or when the
        /// base dictionary was null.
        /// </summary>
        public int CountAlertGroupToAlertGroupItems => _dictionaryAlertGroupToAlertGroupItems?.Count ?? 0;

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                            " via the parameter 'id', provided that the process is not a feeder process.\n" +
                            "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                            "\n" +
                            "Use the format parameter 'fmt' to return the matched results in another format besides HTML, " +
                            "such as: json, csv, binary, binarygzip\n" +
                            "Furthermore, you can also search by alert-group via the 'g' parameter.", FeederJobType);

        public override string MonitorName => "alert-group-item";

        #endregion

        #region instantiation

        /// <summary>
        /// Protected so that instances come only through Init.
        /// </summary>
        protected FeederAlertGroupItemJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Registers this job's configuration parameters and keeps the container for later
        /// write-backs. With isHost false, it registers the delta and full frequencies and the
        /// three timestamps; with isHost true, only the read frequency. The max-cached-metrics
        /// parameter is registered in both cases. Each OnSetValue callback copies the parsed value
        /// into its static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimitsHighPriority);
                parameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // The three timestamps use text input and default to DateTime.MinValue; after each
                // run the query code writes new values back into these parameters.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Text);
                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Text);
                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Text);
                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }
            else
            {
                parameter = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, RunFreqSecReadLimitsHighPriority);
                parameter.OnSetValue += (sender, e) => { _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Same as the two-argument overload with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederAlertGroupItemJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the instance and registers it with MonitorQuerySingleton under the lock. Any
        /// later call throws SingletonAlreadyInitializedException, so exactly one instance exists.
        /// </summary>
        public static FeederAlertGroupItemJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockAlertGroupItem)
            {
                if (_instance == null)
                {
                    _instance = new FeederAlertGroupItemJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        #endregion

        #region protected / overrides

        /// <summary>
        /// Copies the static configuration values into the instance before base.Initialize runs. A
        /// process with a connection gets the validated timestamps and the delta and full
        /// frequencies; any other process gets only the read frequency as RunFrequencySec.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Validated values are also written back to the statics, so later reads of the
                // statics see the same clamped dates.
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
                RunFrequencySec = _runFreqSecReadStatic;

            // Fetched before base.Initialize, so the machine job is already in place when the base
            // starts its work.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(FeederHeaderType);
        }

        /// <summary>
        /// Writes nothing and returns false when MachineJobUtility.ValidateFeederJob rejects the
        /// job. After a successful write the file goes to the listed server groups, and the result
        /// reports only whether the file was written.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            bool written = base.DoWorkWriting();

            if (written && _feederMachineJob != null)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);

            return written;
        }

        /// <summary>
        /// Rebuilds the alert-group index after the test dictionary is installed, as a real read
        /// does.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederAlertGroupItem> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            CacheAlertGroupDictionary();
        }

        /// <summary>
        /// Rebuilds the alert-group index only after a read that changed data, and only when
        /// UseConnection is false or UseConnectionWithDictionary is true.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool updated = base.DoWorkReading();

            if (updated)
            {
                if (!UseConnection || UseConnectionWithDictionary)
                    CacheAlertGroupDictionary();
            }

            return updated;
        }

        /// <summary>
        /// Runs one delta or full query, adds the results through Add, loads associated rows for
        /// the added items and then records the new resume point and feed time.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;

            ILogger logMain = Log;
            LoggerTimer eTimer = new LoggerTimer(logMain, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection connection = Connection;

            IHawkDataContext hawkDataContext = connection.GetHawkDataContextEF(ConnectionTimeoutSec);

            IQueryable<AlertGroupItem> dbSetAlertGroupItem = hawkDataContext.AlertGroupItem;

            FeederAlertGroupItem value;

            // Both window bounds come from the timer's start, so the window and the resume point
            // use the same clock reading.
            DateTime utcQueryStart = eTimer.UtcStartTime;
            // Upper bound of the delta window. For example, with DeltaFeedFutureBufferSec at 30, a
            // run starting at time T includes rows with a change date before T+30s.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);

            DateTime maxChangeDateUtc = DateTime.MinValue;
            DateTime localMaxChangeDatePrevUtc = MaxChangeDatePrevUtc;

            List<int> removedIds = null;
            bool processed = false;

            // Lower bound of the delta window. For example, with a stored resume point P and
            // DeltaFeedBackwardsBufferSec at 60, the query starts at P-60s, so rows near the
            // previous boundary are read again.
            DateTime maxChangeDatePrevUtcPlusBuffer = localMaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            IQueryable<AlertGroupItem> results;

            // Delta reads the half-open window [lower, upper) whatever the status is; full reads
            // only active rows.
            if (isDelta)
                results = dbSetAlertGroupItem.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            else
                results = dbSetAlertGroupItem.Where(c => c.StatusTypeId == StatusTypeActive);

            foreach (AlertGroupItem entity in results)
            {
                // Records that the delta change query returned at least one row; the check after
                // the loop needs this.
                if (isDelta)
                    processed = true;

                value = new FeederAlertGroupItem(entity);
                Add(value);

                // Tracks the newest change date seen, which becomes the next resume point.
                if (value.ChangeDate > maxChangeDateUtc)
                    maxChangeDateUtc = value.ChangeDate;
            }

            if (isDelta)
            {
                /*
                 * The delta query purges records that are marked as deleted.
                 * However, some entities are disabled, not deleted.
                 * Therefore, the feeder jobs are supposed to perform self maintenance and remove deleted ids.
                 * Since the records are not sent, the only way to find these ids is to query all the active ids
                 * and exclude the cached ids that are not among them.
                 */
                List<int> activeIds = dbSetAlertGroupItem.Where(c => c.StatusTypeId == StatusTypeActive).Select(c => c.Id).ToList();
                // Cached ids missing from the active list; each one is then added as an id-only
                // item built from its id alone.
                removedIds = _dictionary.Keys.Except(activeIds).ToList();

                if (removedIds != null)
                {
                    foreach (int removedId in removedIds)
                    {
                        value = new FeederAlertGroupItem(removedId);
                        Add(value);
                    }
                }
            }

            // Number of items added during this run.
            int count = CountList;

            // A full run goes on whenever items were added. A delta run goes on only if its change
            // query returned rows, so ids found only by the removal check do not by themselves
            // trigger the association queries or the timestamp updates.
            if (0 < count && (!isDelta || processed))
            {
                // ProcessList may lower the count. If it reaches 0, the association queries are
                // skipped but the timestamps below are still updated.
                if (AssociatedObjectsOptimizedQueryEnabled)
                    count = ProcessList(count, isDelta);

                if (0 < count)
                {
                    // The batched path gets its own data context, passed to all four batched
                    // queries.
                    if (AssociatedObjectsOptimizedQueryEnabled)
                        DoOptimizedQueryAlertGroupItemAssociatedObjects(connection.GetHawkDataContextEF(ConnectionTimeoutSec));

                    else
                    {
                        // The per-item path runs the four queries in turn, each walking the whole
                        // list.
                        DoQueryAlertGroupItemNotifications();
                        DoQueryAlertGroupItemFilters();
                        DoQueryAlertGroupItemEndpoints();
                        DoQueryAlertGroupItemInstructions();
                    }
                }

                // MinValue means no row was read, so the resume point stays unchanged. Otherwise
                // the earlier of the query start and the newest change date is stored: with start
                // T and newest change T+5s, T is kept.
                if (!maxChangeDateUtc.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateUtc));

                UpdateLastFeedUtc(isDelta);

                // The logged count is the one after ProcessList.
                eTimer.Counter = count;
            }

            eTimer.Stop();
        }

        protected override DateTime GetChangeDate(FeederAlertGroupItem value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Narrows the monitor's long id to int to index the base dictionary.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Adds "g" as an Int32 search parameter; returning null adds no extra table records.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
                new MonitorParameter(
                    MonitorParameterAlertGroupId,
                    "Alert-Group-ID",
                    MonitorParameter.DataType.Int32
                )
            );

            return null;
        }

        /// <summary>
        /// Adds the alert-group index size to the base key/value records.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            HtmlWriter optKeyValueRecords = new HtmlWriter();

            optKeyValueRecords.Append(base.GetMonitorContentKeyValueRecords(format));
            optKeyValueRecords.TableKeyValueRecord("Count-Alert-Group-to-Alert-Group-Items", CountAlertGroupToAlertGroupItems);

            return optKeyValueRecords.ToString();
        }

        /// <summary>
        /// Applies the "g" filter on top of the other monitor filters. A missing, non-numeric or
        /// non-positive value leaves alertGroupId at 0, and the results are untouched.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederAlertGroupItem> listItems, ref string extraTitleInfo)
        {
            int alertGroupId = 0;

            if (parameters.TryGetValue(MonitorParameterAlertGroupId, out string monitorAlertGroupId))
                int.TryParse(monitorAlertGroupId, out alertGroupId);

            if (0 < alertGroupId)
            {
                // For example, an empty title becomes ":alert_group=7", and "name=x" becomes
                // "name=x|alert_group=7".
                extraTitleInfo = $"{extraTitleInfo}{(!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":")}alert_group={alertGroupId}";

                if (listItems == null)
                    listItems = new List<FeederAlertGroupItem>();

                FeederAlertGroupItem item;
                int listCount = listItems.Count;

                // With no earlier matches, every cached item is scanned under the dictionary lock.
                // Otherwise the earlier results are narrowed in place.
                if (listCount == 0)
                {
                    lock (_lockDictionary)
                    {
                        // retrieve the data from the memory feeder
                        foreach (KeyValuePair<int, FeederAlertGroupItem> entry in _dictionary)
                        {
                            item = entry.Value;

                            if (alertGroupId == item.AlertGroupId)
                                listItems.Add(item);
                        }
                    }
                }
                else
                {
                    // filter the data
                    for (int i = 0; i < listCount; i++)
                    {
                        item = listItems[i];

                        if (alertGroupId != item.AlertGroupId)
                        {
                            // After RemoveAt the next element shifts into slot i, so i and
                            // listCount both step back to check it and to stop at the new end.
                            listItems.RemoveAt(i--);
                            --listCount;
                        }
                    }
                }
            }
        }

        #endregion

        #region methods

        // Since this method is called while the main query is active, a second connection is utilized
        private void DoQueryAlertGroupItemNotifications()
        {
            // Attaches notification group ids to each active item, one database query per item.
            LoggerTimer t = new LoggerTimer(Log);

            IHawkDataContext hawkDataContext = Connection.GetHawkDataContextEF(ConnectionTimeoutSec);

            IQueryable<AlertGroupItemNotification> dbSetAlertGroupItemNotification = hawkDataContext.AlertGroupItemNotification;

            int alertGroupItemId = 0;
            int count = _list.Count;

            int index = 0;

            FeederAlertGroupItem item;

            // Built once. The lambda captures the local alertGroupItemId, and EF reads the
            // captured value each time the query is enumerated, so setting it before each foreach
            // makes each run use the current item.
            IQueryable<AlertGroupItemNotification> query = dbSetAlertGroupItemNotification.Where(c => c.AlertGroupItemId == alertGroupItemId);

            while (index < count)
            {
                item = _list[index++];

                // Items whose IsActive is false get no association query.
                if (item.IsActive)
                {
                    alertGroupItemId = item.Id;

                    foreach (AlertGroupItemNotification entity in query)
                    {
                        // Stops reading rows for this item as soon as AddNotificationGroupId
                        // returns false; the counter counts only accepted rows.
                        if (!item.AddNotificationGroupId(entity.NotificationGroupId))
                            break;

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        // Since this method is called while the main query is active, a second connection is utilized
        private void DoQueryAlertGroupItemFilters()
        {
            // Attaches filters to each active item, one query per item, using the same
            // captured-variable pattern as the notification query.
            LoggerTimer t = new LoggerTimer(Log);

            IHawkDataContext hawkDataContext = Connection.GetHawkDataContextEF(ConnectionTimeoutSec);

            IQueryable<AlertGroupItemFilter> dbSetAlertGroupItemFilter = hawkDataContext.AlertGroupItemFilter;

            int alertGroupItemId = 0;
            int count = _list.Count;

            int index = 0;

            FeederAlertGroupItem item;

            IQueryable<AlertGroupItemFilter> query = dbSetAlertGroupItemFilter.Where(c => c.AlertGroupItemId == alertGroupItemId);

            while (index < count)
            {
                item = _list[index++];

                if (item.IsActive)
                {
                    alertGroupItemId = item.Id;

                    foreach (AlertGroupItemFilter entity in query)
                    {
                        if (!item.AddFilter(new FeederAlertGroupItemFilter(entity)))
                            break;

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        // Since this method is called while the main query is active, a second connection is utilized
        private void DoQueryAlertGroupItemEndpoints()
        {
            // Attaches push-endpoint ids per active item, with the shorter endpoint timeout.
            LoggerTimer t = new LoggerTimer(Log);

            IHawkDataContext hawkDataContext = Connection.GetHawkDataContextEF(EndpointsConnectionTimeoutSec);

            IQueryable<PushApiEndpointAssociation> dbSetgciep = hawkDataContext.PushApiEndpointAssociation;

            int alertGroupItemId = 0;
            int count = _list.Count;

            int index = 0;

            FeederAlertGroupItem item;

            // Matches both the item id and the alert-group-item object type, because the
            // association table holds rows for other object types too.
            var query = dbSetgciep.Where(gciep => gciep.ObjectId == alertGroupItemId && gciep.ObjectTypeId == ObjectTypeAlertGroupItem);

            while (index < count)
            {
                item = _list[index++];

                if (item.IsActive)
                {
                    alertGroupItemId = item.Id;

                    foreach (PushApiEndpointAssociation entity in query)
                    {
                        if (!item.AddEndpointId(entity.PushApiEndpointId))
                            break;

                        t.Counter++;
                    }
                }
            }

            t.Stop();
        }

        // Since this method is called while the main query is active, a second connection is utilized
        private void DoQueryAlertGroupItemInstructions()
        {
            // Copies instruction text onto each active item that has an instructions id, with one
            // FirstOrDefault query per item.
            LoggerTimer t = new LoggerTimer(Log);

            IHawkDataContext hawkDataContext = Connection.GetHawkDataContextEF(ConnectionTimeoutSec);

            IQueryable<AlertInstructions> dbSetAlertInstructions = hawkDataContext.AlertInstructions;

            int alertInstructionsId = 0;
            int? alertGroupItemAits;
            int count = _list.Count;

            int index = 0;

            FeederAlertGroupItem item;
            AlertInstructions entity;

            IQueryable<AlertInstructions> query = dbSetAlertInstructions.Where(c => c.Id == alertInstructionsId);

            while (index < count)
            {
                item = _list[index++];

                if (item.IsActive)
                {
                    alertGroupItemAits = item.AlertInstructionsId;

                    // Items with a null instructions id are skipped; when no row is found,
                    // AlertInstructionsInfo keeps its earlier value.
                    if (alertGroupItemAits != null)
                    {
                        alertInstructionsId = (int)alertGroupItemAits;

                        entity = query.FirstOrDefault();

                        if (entity != null)
                        {
                            item.AlertInstructionsInfo = entity.Instructions;
                            t.Counter++;
                        }
                    }
                }
            }

            t.Stop();
        }

        /// <summary>
        /// Loads all four association types with one query each instead of one per item. Does
        /// nothing when the list is null or empty.
        /// </summary>
        private void DoOptimizedQueryAlertGroupItemAssociatedObjects(IHawkDataContext hawkDataContext)
        {
            int count = _list?.Count ?? 0;

            if (count == 0)
                return;

            // Only active items are looked up. ToDictionary throws ArgumentException if two active
            // items share an Id.
            Dictionary<int, FeederAlertGroupItem> dictionaryAlertGroupItems = _list.Where(x => x.IsActive).ToDictionary(f => f.Id);

            // One timer is shared by all four batched queries. Each query calls Start and Stop on
            // it, and the counter adds up across them.
            LoggerTimer tFilters = new LoggerTimer(Log);

            DoQueryAlertGroupItemFilters(hawkDataContext, dictionaryAlertGroupItems, tFilters);
            DoQueryAlertGroupItemNotifications(hawkDataContext, dictionaryAlertGroupItems, tFilters);
            DoQueryAlertGroupItemEndpoints(hawkDataContext, dictionaryAlertGroupItems, tFilters);
            DoQueryAlertGroupItemInstructions(hawkDataContext, tFilters);
        }

        /// <summary>
        /// Items are grouped by instructions id, so one instructions row can fill the text of
        /// several items.
        /// </summary>
        private void DoQueryAlertGroupItemInstructions(IHawkDataContext hawkDataContext, LoggerTimer t)
        {
            IQueryable<AlertInstructions> alertInstructions = hawkDataContext.AlertInstructions.Select(c => c);

            Dictionary<int, List<FeederAlertGroupItem>> alertInstructionsDict = _list.Where(x => x.IsActive && x.AlertInstructionsId != null)
                                                                                     .GroupBy(x => (int)x.AlertInstructionsId)
                                                                                     .ToDictionary(g => g.Key, g => g.ToList());

            // At or below FeederJob.MaxItemsForFullScan, the key list goes into the query as a
            // Contains filter. Above it, the whole table is read and rows are matched in memory by
            // TryGetValue.
            if (alertInstructionsDict.Count <= FeederJob.MaxItemsForFullScan)
                alertInstructions = alertInstructions.Where(instruction => alertInstructionsDict.Keys.Contains(instruction.Id));

            t.Start();

            foreach (AlertInstructions alertInstruction in alertInstructions)
            {
                if(alertInstructionsDict.TryGetValue(alertInstruction.Id, out var feederAlertGroups))
                {
                    foreach(FeederAlertGroupItem feederAlertGroupItem in feederAlertGroups)
                        feederAlertGroupItem.AlertInstructionsInfo = alertInstruction.Instructions;
                }

                // Counts every row read, including rows that match no item when the whole table is
                // scanned.
                t.Counter++;
            }

            t.Stop();
        }

        /// <summary>
        /// Adds endpoint ids to active items; only rows of the alert-group-item object type are
        /// read.
        /// </summary>
        private static void DoQueryAlertGroupItemEndpoints(IHawkDataContext hawkDataContext, Dictionary<int, FeederAlertGroupItem> dictionaryAlertGroupItems, LoggerTimer t)
        {
            IQueryable<PushApiEndpointAssociation> associations = hawkDataContext.PushApiEndpointAssociation.Where(gciep => gciep.ObjectTypeId == ObjectTypeAlertGroupItem);

            if (dictionaryAlertGroupItems.Count <= FeederJob.MaxItemsForFullScan)
                associations = associations.Where(endpoint => dictionaryAlertGroupItems.Keys.Contains((int)endpoint.ObjectId));

            t.Start();

            foreach (PushApiEndpointAssociation groupEndpoint in associations)
            {
                // ObjectId is cast to int to match the dictionary key type.
                if(dictionaryAlertGroupItems.TryGetValue((int)groupEndpoint.ObjectId, out var feederAlertGroupItem))
                    feederAlertGroupItem.AddEndpointId(groupEndpoint.PushApiEndpointId);

                t.Counter++;
            }

            t.Stop();
        }

        /// <summary>
        /// Adds notification group ids to active items, with the same size threshold between a
        /// key-list filter and a full read.
        /// </summary>
        private static void DoQueryAlertGroupItemNotifications(IHawkDataContext hawkDataContext, Dictionary<int, FeederAlertGroupItem> dictionaryAlertGroupItems, LoggerTimer t)
        {
            IQueryable<AlertGroupItemNotification> gc = hawkDataContext.AlertGroupItemNotification.Select(c => c);

            if (dictionaryAlertGroupItems.Count <= FeederJob.MaxItemsForFullScan)
                gc = gc.Where(filter => dictionaryAlertGroupItems.Keys.Contains(filter.AlertGroupItemId));

            t.Start();

            foreach (AlertGroupItemNotification entity in gc)
            {
                if(dictionaryAlertGroupItems.TryGetValue(entity.AlertGroupItemId, out var feederAlertGroupItem))
                    feederAlertGroupItem.AddNotificationGroupId(entity.NotificationGroupId);

                t.Counter++;
            }

            t.Stop();
        }

        /// <summary>
        /// Adds filters to active items, wrapping each row in a new FeederAlertGroupItemFilter.
        /// </summary>
        private static void DoQueryAlertGroupItemFilters(IHawkDataContext hawkDataContext, Dictionary<int, FeederAlertGroupItem> dictionaryAlertGroupItems, LoggerTimer t)
        {
            IQueryable<AlertGroupItemFilter> filters = hawkDataContext.AlertGroupItemFilter.Select(c => c);

            if (dictionaryAlertGroupItems.Count <= FeederJob.MaxItemsForFullScan)
                filters = filters.Where(filter => dictionaryAlertGroupItems.Keys.Contains(filter.AlertGroupItemId));

            t.Start();

            foreach (AlertGroupItemFilter filter in filters)
            {
                if (dictionaryAlertGroupItems.TryGetValue(filter.AlertGroupItemId, out var feederAlertGroupItem))
                    feederAlertGroupItem.AddFilter(new FeederAlertGroupItemFilter(filter));

                t.Counter++;
            }

            t.Stop();
        }

        /// <summary>
        /// Stores CurrentFeedTimeUtc under the delta or the full timestamp parameter, depending on
        /// the run kind.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Sets both the in-memory resume point used by the next delta run and the configuration
        /// parameter, so the two agree.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Rebuilds the alert-group index from a snapshot of the base dictionary, then swaps it in
        /// as a whole.
        /// </summary>
        private void CacheAlertGroupDictionary()
        {
            List<FeederAlertGroupItem> listItems;
            lock (_lockDictionary)
            {
                // Only the copy of the values happens under the lock; the grouping below runs
                // outside it, so other users of the lock wait only for the copy.
                listItems = _dictionary?.Values.ToList();
            }

            Dictionary<int, List<FeederAlertGroupItem>> dictionaryAlertGroupItems = null;

            if (listItems != null)
            {
                // Capacity is the larger of 25000 and the previous group count. For example, with
                // 40000 groups before, the new index starts at 40000; with 100 groups, it starts
                // at 25000.
                dictionaryAlertGroupItems = new Dictionary<int, List<FeederAlertGroupItem>>(Math.Max(MinCapacityCachedAlertGroups, _dictionaryAlertGroupToAlertGroupItems?.Count ?? 0));

                foreach (FeederAlertGroupItem item in listItems)
                {
                    if (!dictionaryAlertGroupItems.TryGetValue(item.AlertGroupId, out List<FeederAlertGroupItem> list))
                    {
                        list = new List<FeederAlertGroupItem>();
                        dictionaryAlertGroupItems.Add(item.AlertGroupId, list);
                    }

                    list.Add(item);
                }
            }

            // Single reference assignment, so readers see either the old index or the complete new
            // one. It becomes null when the base dictionary was null.
            _dictionaryAlertGroupToAlertGroupItems = dictionaryAlertGroupItems;

            // When FeederAlertGroupJob has an instance, it is called with null after every
            // rebuild.
            FeederAlertGroupJob.Instance?.AddAlertGroupItems(null);
        }

        /// <summary>
        /// Returns a new outer dictionary, so callers can add or remove keys without touching the
        /// index, but the item lists are the same objects the index holds. Returns null while the
        /// index is null.
        /// </summary>
        internal Dictionary<int, List<FeederAlertGroupItem>> GetAlertGroupItemsByAlertGroup()
        {
            Dictionary<int, List<FeederAlertGroupItem>> alertGroupsByAlertGroup = _dictionaryAlertGroupToAlertGroupItems;
            return alertGroupsByAlertGroup == null ? null : new Dictionary<int, List<FeederAlertGroupItem>>(alertGroupsByAlertGroup);
        }
        #endregion
    }
}
