using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeds the alert groups (alert_group table) in full and delta feeds; on the reading side the
    /// items of FeederAlertGroupItemJob are attached to their groups. GetAlertGroup resolves the
    /// group a test uses: its own, else the nearest test folder's up the folder chain, else the
    /// product's.
    /// </summary>
    public class FeederAlertGroupJob : DictionaryDeltaFullFeederJob<int, FeederAlertGroup>
    {
        public const string ClassName = "FeederAlertGroupJob";
        private const string FeederJobType = "AlertGroup";
        private const string FeederFileName = "feeder_alert_group.dat.gz";

        /// <summary>
        /// All four names are built from FeederJobType, e.g. "LastDeltaFeedAlertGroupUtc", so
        /// renaming FeederJobType renames every one of these parameters.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// The statics are filled by the parameters' OnSetValue callbacks and copied into the
        /// instance in Initialize.
        /// </summary>
        private static readonly object _lockInstance = new object();
        private static FeederAlertGroupJob _instance;
        private static ConfigParameterContainer _parameters;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        protected FeederAlertGroupJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        public static FeederAlertGroupJob Instance => _instance;

        public override string MonitorName => "alert-group";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information via the parameter 'id'; search by name via the parameter 'name'.", FeederJobType);

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            ConfigParameter configParameter;
            // The feed-state parameters are registered only when isHost is false. With isHost true
            // their statics keep the DateTime.MinValue default.
            if (!isHost)
            {
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, "Most recent time (utc) of the delta feed of the alert groups.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, "Most recent time (utc) of the full feed of the alert groups.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, "Maximum change date (utc) of the last alert-group feed; delta feeds resume from it.", DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                configParameter.OnSetValue += (sender, args) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);
            }
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, "Max number of cached alert-group feeder metrics.", MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, args) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        public static FeederAlertGroupJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederAlertGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // A second Init throws instead of replacing the instance already registered with
            // MonitorQuerySingleton.
            lock (_lockInstance)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
                _instance = new FeederAlertGroupJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// The alert group of a test: the test's own (alertGroupId), else the first test folder up
        /// the chain with one, else the product's. Folders already visited are in
        /// dictionaryTestFolderIds (a loop stops the walk). Inactive groups count only with
        /// includeInactive; without a group, defaultAlertGroup is returned.
        /// </summary>
        public FeederAlertGroup GetAlertGroup(int productId, int testFolderId, int alertGroupId, Dictionary<int, bool> dictionaryTestFolderIds, bool includeInactive, FeederAlertGroup defaultAlertGroup)
        {
            // A positive alertGroupId on the test wins. Folders are searched only when it is zero
            // or negative.
            if (alertGroupId <= 0)
            {
                // The visited set is shared by the whole walk, so a folder cycle ends the walk
                // instead of looping.
                dictionaryTestFolderIds ??= new Dictionary<int, bool>();
                while (alertGroupId <= 0 && FeederTestFolderJob.ValidateTestFolderId(testFolderId, dictionaryTestFolderIds))
                {
                    FeederTestFolder testFolder = FeederTestFolderJob.Instance?[testFolderId];
                    // A missing folder or a null FeederTestFolderJob ends the walk and leaves only
                    // the product fallback.
                    if (testFolder == null) break;
                    alertGroupId = testFolder.AlertGroupId;
                    // A folder without a group passes the search on to its parent.
                    testFolderId = testFolder.ParentId;
                }
            }
            // A non-positive productId skips the product fallback.
            if (alertGroupId <= 0 && 0 < productId)
            {
                alertGroupId = FeederProductJob.Instance?[productId]?.AlertGroupId ?? 0;
            }
            // The active check runs after the chain is resolved. An inactive group found on the
            // test or a folder yields defaultAlertGroup, not the next group up the chain.
            FeederAlertGroup alertGroup = 0 < alertGroupId ? this[alertGroupId] : null;
            if (alertGroup != null && !alertGroup.IsActive && !includeInactive)
            {
                alertGroup = null;
            }
            return alertGroup ?? defaultAlertGroup;
        }

        /// <summary>Attaches alert group items to their groups; null takes them from FeederAlertGroupItemJob.</summary>
        public void AddAlertGroupItems(Dictionary<int, List<FeederAlertGroupItem>> dictionaryAlertGroupItems)
        {
            // The items are fetched before the lock is taken.
            dictionaryAlertGroupItems ??= FeederAlertGroupItemJob.Instance?.GetAlertGroupItemsByAlertGroup();
            lock (_lockDictionary)
            {
                if (_dictionary == null) return;
                foreach (var pair in _dictionary)
                {
                    // Items are cleared first so repeated calls never duplicate them. A group with
                    // no entry in the dictionary ends up with no items.
                    pair.Value.ResetItems();
                    if (dictionaryAlertGroupItems != null && dictionaryAlertGroupItems.TryGetValue(pair.Key, out var items))
                    {
                        items.ForEach(item => pair.Value.AddGroupItem(item));
                    }
                }
            }
        }

        public override void SetDictionaryForUnitTest(Dictionary<int, FeederAlertGroup> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            AddAlertGroupItems(null);
        }

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            LastDeltaFeedUtc = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            LastFullFeedUtc = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            MaxChangeDatePrevUtc = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkReading()
        {
            bool result = base.DoWorkReading();
            // Items are attached after every read, whether or not it succeeded, so the groups
            // follow the current content of FeederAlertGroupItemJob.
            AddAlertGroupItems(null);
            return result;
        }

        protected override bool DoWorkWriting()
        {
            // Only a validated feeder machine writes; otherwise nothing is queried or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;
            bool success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            return success;
        }

        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;
            ILogger logger = Log;
            var timer = new LoggerTimer(logger, "(" + (isDelta ? "delta" : "full") + ")");
            IDbConnection connection = Connection;
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            DateTime utcStartTime = timer.UtcStartTime;
            // The delta window runs from the previous max change date minus
            // DeltaFeedBackwardsBufferSec to the start time plus DeltaFeedFutureBufferSec. With a
            // 60 s backward buffer and a previous max of T, the read starts at T-60 s, so rows
            // near the boundary are fed again.
            DateTime utcQueryEnd = utcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            DateTime utcMaxChangeDate = DateTime.MinValue;
            DateTime utcMaxSecondaryChangeDate = DateTime.MinValue;
            bool isNewDataFound = false;

            IQueryable<AlertGroup> query = isDelta
                ? context.AlertGroup.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd)
                : context.AlertGroup.Where(c => c.StatusTypeId == 0);
            foreach (AlertGroup record in query)
            {
                isNewDataFound = true;
                Add(new FeederAlertGroup(record));
                // The largest change date seen becomes the start of the next delta window.
                if (record.ChangeDate > utcMaxChangeDate)
                    utcMaxChangeDate = record.ChangeDate;
            }

            if (isDelta)
            {
                // Deleted ids come from the change log for the same window and are added as
                // id-only groups.
                List<long> deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.AlertGroup, connection, logger, ref utcMaxSecondaryChangeDate, true);
                deletedIds?.ForEach(id => Add(new FeederAlertGroup((int)id)));
            }

            // If a delta query returns no rows, the stored feed state stays unchanged, even when
            // deletions were added.
            if (0 < CountList && (!isDelta || isNewDataFound))
            {
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // The value is capped at the start time. With start S and a row dated S+30 s,
                    // the stored value is S, so the next window cannot start after changes made
                    // since S.
                    MaxChangeDatePrevUtc = DateTimeUtility.Min(utcStartTime, utcMaxChangeDate);
                    if (_parameters != null) _parameters[ParameterMaxChangeDatePrevUtc].Value = MaxChangeDatePrevUtc;
                }
                if (_parameters != null) _parameters[isDelta ? ParameterLastDeltaFeedUtc : ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederAlertGroup value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed to the int keys.
            return this[(int)id];
        }
    }
}
