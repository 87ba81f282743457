/*
 * Keeps an in-memory feed of application-check records keyed by int id. With a connection, each
 * run queries the database as either a delta or a full load; otherwise the records are read back
 * from a compressed feeder file. AddParameters registers configuration parameters whose OnSetValue
 * handlers fill static fields, and Initialize copies those fields onto the singleton before base
 * initialization runs. After a successful read, or a write when UseConnectionWithDictionary is
 * set, AfterDoWorkReading builds a second dictionary keyed by object-type key and resolves the
 * current machine. GetApplicationCheck relies on both for name lookups, and Init must run exactly
 * once.
 */
using System;
using System.Collections.Generic;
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
    public class FeederApplicationCheckJob : DictionaryDeltaFullFeederJob<int, FeederApplicationCheck>
    {
        /// <summary>
        /// Each parameter name and description is formatted from the job type, so this name becomes
        /// "LastDeltaFeedApplicationCheckUtc" and the max-cached name becomes
        /// "MaxCachedFeederMetricsApplicationCheck".
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", "ApplicationCheck");
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", "ApplicationCheck");

        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", "ApplicationCheck");
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", "ApplicationCheck");

        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", "ApplicationCheck");
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", "ApplicationCheck");

        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", "ApplicationCheck");
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", "ApplicationCheck");

        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", "ApplicationCheck");
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", "ApplicationCheck");

        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", "ApplicationCheck");
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", "ApplicationCheck");

        public const string ClassName = "FeederApplicationCheckJob";
        private const string FeederJobType = "ApplicationCheck";
        private const string FeederFileName = "feeder_application_check.dat.gz";
        /// <summary>
        /// Set by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into it by
        /// name, and the keys they use are only added when AddParameters ran with isHost false.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        /// <summary>
        /// These statics hold configured values between parameter-set events and Initialize. They
        /// start at the base job's default limits, and the timestamps start at DateTime.MinValue.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Guards singleton creation in Init only. Lookups use the separate per-instance locks.
        /// </summary>
        private static object _lock = new object();
        private static FeederApplicationCheckJob _instance;

        private AvailableApplicationType _applicationType;
        /// <summary>
        /// Set in the constructor: true for Wpt, TraceRouteServer and Bgp, which makes
        /// GetApplicationCheck also try partition-specific keys.
        /// </summary>
        private bool _needsToConsiderPartitionType;
        /// <summary>
        /// Null until AfterDoWorkReading first runs, and GetApplicationCheck returns null while it
        /// is null. The whole reference is replaced on each rebuild rather than edited in place.
        /// </summary>
        private Dictionary<string, FeederApplicationCheck> _dictionaryByObjectKey;
        private FeederMachineJob _feederMachineJob;

        #region Properties

        public static FeederApplicationCheckJob Instance => _instance;
        public AvailableApplicationType ApplicationType => _applicationType;
        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
        public override string MonitorName => "application-check";

        /// <summary>
        /// Set by AfterDoWorkReading when the machine is enabled, or directly through the setter.
        /// GetApplicationCheck copies it into a local once, so a concurrent change cannot swap it
        /// mid-lookup.
        /// </summary>
        private FeederMachine _machine;
        public FeederMachine Machine
        {
            get { return _machine; }
            set { _machine = value; }
        }
        #endregion Properties



        /// <summary>
        /// Protected, so instances come only from Init. IsCompressed is set to match the .gz feeder
        /// file name passed to the base.
        /// </summary>
        protected FeederApplicationCheckJob(bool useConnection, bool useConnectionWithDictionary, AvailableApplicationType applicationType)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
            _applicationType = applicationType;
            switch (applicationType)
            {
                case AvailableApplicationType.Wpt:
                case AvailableApplicationType.TraceRouteServer:
                case AvailableApplicationType.Bgp:
                    _needsToConsiderPartitionType = true;
                    break;
                default:
                    _needsToConsiderPartitionType = false;
                    break;
            }
        }



        #region Initialization
        /// <summary>
        /// Wires each parameter's OnSetValue to its static field, so later changes to the parameter
        /// value flow into the field that Initialize reads. Run frequencies and feed timestamps are
        /// registered only when isHost is false. The max-cached-metrics parameter is registered in
        /// both cases.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                parameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                parameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(parameter);
        }

        /// <summary>
        /// Convenience overload that passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederApplicationCheckJob Init(bool useConnection, AvailableApplicationType applicationType)
        {
            return Init(useConnection, false, applicationType);
        }

        public static FeederApplicationCheckJob Init(bool useConnection, bool useConnectionWithDictionary, AvailableApplicationType applicationType)
        {
            // Creation and monitor registration happen under the lock, so concurrent callers
            // cannot both create an instance. Any call after the first throws
            // SingletonAlreadyInitializedException instead of returning the existing instance.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new FeederApplicationCheckJob(useConnection, useConnectionWithDictionary, applicationType);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }
        #endregion Initialization



        #region Getters
        /// <summary>
        /// Guards only the swap and the reads of _dictionaryByObjectKey. The primary dictionary has
        /// its own _lockDictionary.
        /// </summary>
        private object _lockDictionaryByObjectKey = new object();

        /// <summary>
        /// Lookups run in this order, stopping at the first hit: the Host key for this machine's
        /// id, then partition keys if enabled, then the HostAppPartition key for the application
        /// type without a partition, then the MachineInfo key. Returns null when there is no
        /// machine, no lookup dictionary yet, or no match.
        /// </summary>
        public FeederApplicationCheck GetApplicationCheck(string name)
        {
            var machine = _machine;
            if (machine == null)
                return null;

            FeederApplicationCheck applicationCheck;

            lock (_lockDictionaryByObjectKey)
            {
                if (_dictionaryByObjectKey == null)
                    return null;

                var isFound = _dictionaryByObjectKey.TryGetValue(FeederApplicationCheck.GetObjectTypeKey(name, AvailableObjectType.Host, machine.Id), out applicationCheck);
                if (!isFound)
                {
                    // The partition bits decide which partition keys are tried. For example, if
                    // only the Synthetic bit is set, the Real key is skipped and the Synthetic key
                    // is tried. With flags of 0, Real is tried and then Synthetic.
                    var bitFlags = machine.PartitionTypeBitFlags;

                    // check for: AppType == appType + no PartitionType == 0
                    if (_needsToConsiderPartitionType)
                    {
                        // if no BitFlags exist, then just take Real, if it exists
                        if ((bitFlags == 0) || ((bitFlags & (Int16)PartitionType.Real) > 0))
                        {
                            isFound = _dictionaryByObjectKey.TryGetValue(FeederApplicationCheck.GetObjectTypeKey(name, AvailableObjectType.HostAppPartition, (int)_applicationType, (int)PartitionType.Real), out applicationCheck);
                        }
                        if (!isFound)
                        {
                            // if no BitFlags exist, then just take Synthetic, if it exists
                            if ((bitFlags == 0) || ((bitFlags & (Int16)PartitionType.Synthetic) > 0))
                            {
                                isFound = _dictionaryByObjectKey.TryGetValue(FeederApplicationCheck.GetObjectTypeKey(name, AvailableObjectType.HostAppPartition, (int)_applicationType, (int)PartitionType.Synthetic), out applicationCheck);
                            }
                        }
                    }
                    if (!isFound)
                    {
                        isFound = _dictionaryByObjectKey.TryGetValue(FeederApplicationCheck.GetObjectTypeKey(name, AvailableObjectType.HostAppPartition, (int)_applicationType), out applicationCheck);
                    }

                    // check for: AppType == 0
                    if (!isFound)
                    {
                        isFound = _dictionaryByObjectKey.TryGetValue(FeederApplicationCheck.GetObjectTypeKey(name, AvailableObjectType.MachineInfo), out applicationCheck);
                    }
                }
            }

            return applicationCheck;
        }
        #endregion Getters



        #region Key Methods
        /// <summary>
        /// Only connected jobs take the persisted timestamps and run frequencies. The timestamps
        /// are validated against ChangeDateLimits first, and both the instance and the static
        /// copies get the validated values. base.Initialize runs last, so it sees these values
        /// already in place.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// Nothing is written unless MachineJobUtility accepts this job for the machine job. A
        /// written file is sent to the flagged server groups only when the machine job exists. With
        /// UseConnectionWithDictionary the lookup dictionary is rebuilt here, since a writing
        /// process does not go through DoWorkReading.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var hasBeenWritten = base.DoWorkWriting();
            if (hasBeenWritten && _feederMachineJob != null)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                    FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogAccumulatorServices |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);

            if (UseConnectionWithDictionary)
                AfterDoWorkReading();

            return hasBeenWritten;
        }

        /// <summary>
        /// A delta run queries rows whose ChangeDate falls in [MaxChangeDatePrevUtc minus the
        /// backwards buffer, run start plus the future buffer), while a full run reads every row.
        /// For example, with a previous max of 10:00:00 and a 60-second backwards buffer, the delta
        /// window would start at 09:59:00. The overlap lets rows that land near the boundary be
        /// picked up again.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            ILogger log = Log;
            var loggerTimer = new LoggerTimer(log, string.Format("({0})", (isDelta ? "delta" : "full")));
            var connection = Connection;
            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            var queryTemplate = hawkDataContext.ApplicationCheck;

            FeederApplicationCheck feederApplicationCheck;
            IQueryable<ApplicationCheck> enumeratable;

            var utcStart = loggerTimer.UtcStartTime;
            var utcQueryEnd = utcStart.AddSeconds(DeltaFeedFutureBufferSec);

            // this is for incrementing _maxChangeDatePrevUtc
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;

            // only needed if it's a delta-feed (as they would not exist in a full)
            var mostRecentDeletedItemTimeTicksUtc = DateTime.MinValue;
            List<long> ids = null;

            bool isDataFound = false;

            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                enumeratable = from c in queryTemplate
                               where c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd
                               select c;
            }
            else
            {
                enumeratable = from c in queryTemplate
                               select c;
            }

            foreach (var reader in enumeratable)
            {
                // Only rows from the change query mark data as found. Deletions added later do not
                // set this flag.
                if (isDelta)
                    isDataFound = true;

                feederApplicationCheck = new FeederApplicationCheck(reader);
                Add(feederApplicationCheck);

                if (feederApplicationCheck.ChangeDate > maxChangeDate)
                    maxChangeDate = feederApplicationCheck.ChangeDate;
            }

            if (isDelta)
            {
                // Deletions in the same window come from the change log. Each deleted id is added
                // as an object built from the id alone, so the feed can carry the removal.
                ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd,
                    AvailableObjectType.ApplicationCheck,
                    connection,
                    log,
                    ref mostRecentDeletedItemTimeTicksUtc,
                    true);

                if (ids != null)
                {
                    foreach (int id in ids)
                    {
                        feederApplicationCheck = new FeederApplicationCheck(id);
                        Add(feederApplicationCheck);
                    }
                }
            }

            // The batch is kept when it has items and is either a full feed or a delta that
            // returned changed rows. A delta with only deletions, or with nothing at all, is
            // cleared, and the timestamps are left unchanged.
            if (CountList > 0 && (!isDelta || isDataFound))
            {
                // The cursor is capped at the run start, so future-dated rows cannot push it
                // ahead. For example, a run starting at 12:00:00 that sees a max ChangeDate of
                // 12:00:20 stores 12:00:00.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStart, maxChangeDate));

                UpdateLastFeedUtc(isDelta);

                loggerTimer.Counter = CountList;
            }
            else
                Clear();

            loggerTimer.Stop();
        }

        /// <summary>
        /// The lookup dictionary and machine are refreshed only when the base read succeeds, so a
        /// failed read leaves the previous lookup in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool isSuccessfull = base.DoWorkReading();

            if (isSuccessfull)
                AfterDoWorkReading();

            return isSuccessfull;
        }

        private void AfterDoWorkReading()
        {
            // The new dictionary is built under the primary lock and then swapped in under the
            // lookup lock, so readers always see a complete dictionary. When several records share
            // an ObjectTypeKey, the first one enumerated wins and the rest are ignored.
            var dictionaryByName = new Dictionary<string, FeederApplicationCheck>();
            lock (_lockDictionary)
            {
                foreach (var value in _dictionary.Values)
                {
                    var name = value.ObjectTypeKey;
                    if (!dictionaryByName.ContainsKey(name))
                        dictionaryByName[name] = value;
                }
            }

            lock (_lockDictionaryByObjectKey)
            {
                _dictionaryByObjectKey = dictionaryByName;
            }

            // not worried about locking here
            if (MachineJobUtility.IsMachineEnabled)
            {
                // The machine is resolved only when machine support is enabled and the id is
                // positive. Otherwise _machine keeps its previous value, and if the machine job is
                // null it becomes null.
                var machineId = MachineJobUtility.MachineId;
                if (machineId > 0)
                    _machine = _feederMachineJob?[machineId];
            }
        }

        protected override DateTime GetChangeDate(FeederApplicationCheck value)
        {
            return value.ChangeDate;
        }
        #endregion Key Methods



        #region Monitor Support
        /// <summary>
        /// These header cells pair with the two data cells GetMonitorContentAdditionalContent
        /// writes for each item.
        /// </summary>
        protected override String GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Th("Object<br/>Type").Th("Object");
            return writer.ToString();
        }

        protected override String GetMonitorContentAdditionalContent(MonitorFormat format, FeederApplicationCheck item)
        {
            var writer = new HtmlWriter();
            writer.Td(item.ObjectTypeId).Td(item.GetMonitorContentObjectId());
            return writer.ToString();
        }

        /// <summary>
        /// The monitor passes ids as long, and this casts to the int key type to index the feed.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }
        #endregion Monitor Support



        #region Used For Unit Tests
        /// <summary>
        /// Marks the first feed complete and builds the lookup dictionary from the supplied data,
        /// so GetApplicationCheck works in tests without a feed run. A null dictionary skips the
        /// rebuild.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederApplicationCheck> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            IsFirstFeedComplete = true;

            if (dictionary != null)
                AfterDoWorkReading();
        }
        #endregion



        #region Helper Methods
        /// <summary>
        /// Assigning the parameter value fires its OnSetValue handler, which also updates the
        /// matching static field.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the instance cursor used by the next delta query and persists it through the
        /// parameter, whose handler keeps the static field in step.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        #endregion
    }
}
