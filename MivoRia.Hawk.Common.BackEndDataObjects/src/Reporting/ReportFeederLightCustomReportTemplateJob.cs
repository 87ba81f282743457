/*
 * Feeds light custom report templates, keyed by Int64 id, into a dictionary in delta or full mode,
 * and sends the resulting compressed file to partition updater services. AddParameters registers
 * config parameters whose OnSetValue handlers write static fields, and Initialize copies those
 * statics into the instance properties before base initialization, so parameters must be added and
 * loaded before Init and Initialize run. On the writing side, DoWorkWritingQuery builds items from
 * the template table, plus change-log deletions in delta mode. It then fills each active item's
 * non-date keys and fields and moves the resume date forward. On the reading side, DoWorkReading
 * raises the resume date to the newest loaded change date.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;

using MivoRia.Common.Interfaces.Core;

using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Singleton feeder job: only one instance can exist, created by Init, and the Int64 dictionary
    /// key is the template id.
    /// </summary>
    public class ReportFeederLightCustomReportTemplateJob : DictionaryDeltaFullFeederJob<Int64, ReportFeederLightCustomReportTemplate>
    {
        #region Constants and Static Variables

        public const string ClassName = "ReportFeederLightCustomReportTemplateJob";
        private const string FeederJobType = "ReportLightCustomReportTemplate";
        private const string FeederFileName = "report_feeder_light_custom_report_template.dat.gz";

        /// <summary>
        /// Each parameter name embeds FeederJobType; for example, this one becomes
        /// "LastDeltaFeedReportLightCustomReportTemplateUtc".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Container captured by AddParameters; UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
        /// look parameters up in it by name, so AddParameters must run before any feed writes.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Static values start at the library defaults, are overwritten by the OnSetValue handlers,
        /// and are copied into the instance once in Initialize.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Set once inside the lock in Init and exposed through Instance, which stays null until
        /// then.
        /// </summary>
        private static ReportFeederLightCustomReportTemplateJob _instance;
        private static readonly object _lockTest = new object();

        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize and used by DoWorkWriting to validate
        /// the job and ship the output file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #region Properties

        public static new ReportFeederLightCustomReportTemplateJob Instance => _instance;

        public override string MonitorName => "report-light-custom-report-template";
        public override string MonitorDescription =>
            string.Format(CultureInfo.InvariantCulture,
                          "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process." +
                          "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                          "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                          FeederJobType);

        #endregion

        #region Constructors

        /// <summary>
        /// Compression is switched on to match the .gz output file name.
        /// </summary>
        protected ReportFeederLightCustomReportTemplateJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName) {
            IsCompressed = true;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// With isHost true, only the max-cached-metrics parameter is registered; with isHost
        /// false, the delta and full run frequencies and the three feed-date parameters are
        /// registered as well.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true) {
            _parameters = parameters;

            if (!isHost) {
                var param = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                param.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt;
                parameters.Add(param);
                param = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt;
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(param);
                param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(param);
                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.TextBox);
                param.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime;
                parameters.Add(param);
            }

            var p = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            p.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt;
            parameters.Add(p);
        }

        /// <summary>
        /// Uses a connection both for the query and for the dictionary.
        /// </summary>
        public static new ReportFeederLightCustomReportTemplateJob Init() {
            return ReportFeederLightCustomReportTemplateJob.Init(true, true);
        }

        /// <summary>
        /// Passes the one flag for both connection settings.
        /// </summary>
        public static new ReportFeederLightCustomReportTemplateJob Init(bool useConnection) {
            return Init(useConnection, useConnection);
        }

        /// <summary>
        /// Creation and registration with MonitorQuerySingleton happen under _lockTest, so two
        /// threads cannot both create the instance, and a second call throws
        /// SingletonAlreadyInitializedException instead of returning the existing instance.
        /// </summary>
        public static new ReportFeederLightCustomReportTemplateJob Init(bool useConnection, bool useConnectionWithDictionary) {
            lock (_lockTest) {
                if (_instance == null) {
                    _instance = new ReportFeederLightCustomReportTemplateJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                } else {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        protected override void Initialize() {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // Dates are clamped through ChangeDateLimits.Validate and written back to the statics,
            // so an unset DateTime.MinValue parameter is replaced by whatever value the limits
            // allow.
            _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
            _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
            _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

            LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
            LastFullFeedUtc = _lastFullFeedUtcStatic;
            MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

            RunFreqSecDelta = _runFreqSecDeltaStatic;
            RunFreqSecFull = _runFreqSecFullStatic;

            // The instance properties and the machine job are set before base.Initialize, so the
            // base starts with configured values instead of defaults.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion

        protected override IBinaryReaderWriter CreateHeader() {
            return new DeltaFullFeederFileHeader(7);
        }

        /// <summary>
        /// The resume date is captured before the base read and then only raised, never lowered, by
        /// the ChangeDate of each loaded item. For example, a previous value of 10:00 with items at
        /// 09:00 and 10:30 becomes 10:30.
        /// </summary>
        protected override bool DoWorkReading() {
            LoggerTimer timer = new LoggerTimer(Log);

            var maxDatePrevUtc = MaxChangeDatePrevUtc;

            var result = base.DoWorkReading();

            // The dictionary is scanned under _lockDictionary so it cannot change while change
            // dates are compared.
            lock (_lockDictionary) {
                timer.Counter = CountDictionary;
                if (0 < timer.Counter) {
                    foreach (KeyValuePair<Int64, ReportFeederLightCustomReportTemplate> p in _dictionary) {
                        var item = p.Value;
                        var changeDate = item.ChangeDate;
                        if (changeDate > maxDatePrevUtc) {
                            maxDatePrevUtc = changeDate;
                        }
                    }
                }
            }

            MaxChangeDatePrevUtc = maxDatePrevUtc;

            timer.Stop();

            return result;
        }

        /// <summary>
        /// Writing stops early if the job fails validation against the machine job; the file is
        /// sent only after a successful base write.
        /// </summary>
        protected override bool DoWorkWriting() {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)) {
                return false;
            }

            var result = base.DoWorkWriting();
            if (result && _feederMachineJob != null) {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            return result;
        }

        protected override void DoWorkWritingQuery() {
            var isDelta = CurrentIsDelta;
            // The timer start time, recorded before the query, is also the ceiling used later for
            // the resume date.
            var timer = new LoggerTimer(Log, string.Format(CultureInfo.InvariantCulture, "({0})", isDelta ? "delta" : "full"));
            ReportFeederLightCustomReportTemplate item = null;
            IDbConnection connection = Connection;
            var dc = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<LightCustomReportTemplate> query = dc.LightCustomReportTemplate;
            IQueryable<LightCustomReportTemplate> queryRecent = null;

            var maxTimeUtc = timer.UtcStartTime;
            // The delta window extends DeltaFeedFutureBufferSec past the start time, so rows
            // stamped slightly ahead of this clock are still read.
            var utcQueryEnd = maxTimeUtc.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime maxDatePrevUtcUsed = DateTime.MinValue;
            DateTime maxDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime maxDeletedDateUtc = DateTime.MinValue;
            List<Int64> listRecentDeletedItems = null;
            bool foundDelta = false;
            // The delta window starts DeltaFeedBackwardsBufferSec before the saved resume date, so
            // rows committed late with earlier change dates are re-read. With a previous 10:00:00
            // and a 60-second buffer, it starts at 09:59:00.
            var maxChangeDatePrevUtcPlusBuffer = maxDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            // A delta reads rows whose change date lies in the half-open window [start, end). A
            // full feed reads every row with StatusTypeId 0, whatever its date.
            if (isDelta) {
                queryRecent = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            } else {
                queryRecent = query.Where(c => c.StatusTypeId == 0);
            }

            // Within doing one query, its more sufe to add the items all to one list then processing the items
            // twice than adding the items twice by processing them in two different queries since it
            // would be more error-prone, as it could possibly mean both selects return identical records
            // if one select is done slightly differently than the other
            foreach (LightCustomReportTemplate m in queryRecent) {
                // foundDelta is set only by template rows; deletion ids added below never set it.
                if (isDelta) {
                    foundDelta = true;
                }
                item = new ReportFeederLightCustomReportTemplate(m);
                Add(item);
                if (maxDatePrevUtcUsed < m.ChangeDate) {
                    // Never set the date past the time at which the query was created,
                    // so newer data won't be skipped.  Note how the utc-start-time is set
                    // before this class instance sent to the other servers.
                    maxDatePrevUtcUsed = m.ChangeDate;
                }
            }

            // Deleted ids come from the change log for the same window and are added as items
            // built from the id alone.
            if (isDelta) {
                var listDeltaDeletedLightCustomReportTemplateIdResult = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.ReportLightCustomReportTemplate, connection, Log, ref maxDeletedDateUtc, true);
                listRecentDeletedItems = listDeltaDeletedLightCustomReportTemplateIdResult;

                if (listRecentDeletedItems != null) {
                    foreach (var deletedItemId in listRecentDeletedItems) {
                        item = new ReportFeederLightCustomReportTemplate(deletedItemId);
                        Add(item);
                    }
                }
            }

            // Child queries and date updates run only when items exist and either the run is a
            // full feed or the delta returned template rows. A delta with only deletions therefore
            // leaves the resume date and the last-feed time unchanged.
            if ((0 < CountList) && (!isDelta || foundDelta)) {
                DoQueryLightCustomReportTemplateNonDateKeys();
                DoQueryLightCustomReportTemplateFields();

                // MinValue here means no template row was read. When rows were read and the
                // largest ChangeDate is 12:00:05 but the run started at 12:00:00, the stored
                // resume date is 12:00:00.
                if (!maxDatePrevUtcUsed.Equals(DateTime.MinValue)) {
                    // Prevent delta-query start date from being pushed-forward into the future,
                    // however far that it refers to start-time of delta feed.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(maxTimeUtc, maxDatePrevUtcUsed));
                }
                // Stores CurrentFeedTimeUtc under the delta or the full parameter, depending on
                // the mode of this run.
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <summary>
        /// Supplies the base class with each item's change date.
        /// </summary>
        protected override DateTime GetChangeDate(ReportFeederLightCustomReportTemplate value) {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor lookups by id go through the base indexer.
        /// </summary>
        protected override object GetMonitorItem(Int64 id) {
            return base[id];
        }

        /// <summary>
        /// Loads non-date keys for each active item with one query per item, skipping rows whose
        /// FilterTypeId is 0. timer.Counter counts the keys that AddNonDateKey accepted, and each
        /// item's list is sorted only when it holds two or more keys.
        /// </summary>
        private void DoQueryLightCustomReportTemplateNonDateKeys() {
            LoggerTimer timer = new LoggerTimer(Log);

            Int64 lightCustomReportTemplateId = 0;
            var listSize = _list.Count;
            var i = 0;
            ReportFeederLightCustomReportTemplate item;
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = dc.LightCustomReportTemplateNonDateKey;
            ushort filterTypeIdInt;
            // The predicate captures the local lightCustomReportTemplateId, which is read each
            // time q is enumerated. Reassigning the local before each foreach therefore reruns the
            // query for that item's id.
            var q = query.Where(c => c.TemplateId == lightCustomReportTemplateId);

            while (i < listSize) {
                item = _list[i++];
                // Inactive items, such as those built from deleted ids, get no child rows.
                if (item.IsActive) {
                    lightCustomReportTemplateId = item.Id;
                    foreach (LightCustomReportTemplateNonDateKey x in q) {
                        filterTypeIdInt = x.FilterTypeId;
                        if (0 < filterTypeIdInt) {
                            if (item.AddNonDateKey(x)) {
                                ++timer.Counter;
                            }
                        }
                    }
                    if (1 < item.CountNonDateKeys) {
                        item.ListNonDateKeys.Sort();
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Loads fields for each active item with one query per item, using the same captured-id
        /// query as the non-date keys but with no filter on the rows. timer.Counter counts the
        /// fields that AddField accepted.
        /// </summary>
        private void DoQueryLightCustomReportTemplateFields() {
            LoggerTimer timer = new LoggerTimer(Log);

            Int64 lightCustomReportTemplateId = 0;
            var listSize = _list.Count;
            var i = 0;
            ReportFeederLightCustomReportTemplate item;
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = dc.LightCustomReportTemplateField;
            // Enumerating q reads the current value of lightCustomReportTemplateId, set just
            // before each foreach.
            var q = query.Where(c => c.TemplateId == lightCustomReportTemplateId);

            while (i < listSize) {
                item = _list[i++];
                if (item.IsActive) {
                    lightCustomReportTemplateId = item.Id;
                    foreach (LightCustomReportTemplateField x in q) {
                        if (item.AddField(x)) {
                            ++timer.Counter;
                        }
                    }
                    if (1 < item.CountFields) {
                        item.ListFields.Sort();
                    }
                }
            }

            timer.Stop();
        }

        private void UpdateLastFeedUtc(bool isDelta) {
            if (isDelta) {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            } else {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates both the instance property, used by the next run, and the stored parameter, so
        /// the next run resumes from the same date.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value) {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
