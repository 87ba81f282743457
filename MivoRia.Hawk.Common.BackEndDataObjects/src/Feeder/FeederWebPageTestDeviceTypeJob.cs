/*
 * Runs a singleton feeder that turns WptDeviceType rows into FeederWebPageTestDeviceType records
 * keyed by Id, writes them to a compressed feed file and keeps a name lookup over what it reads.
 * Call order matters: AddParameters registers config parameters whose callbacks fill static
 * fields, Init creates the one instance and adds it to the monitor, and Initialize copies those
 * statics into the instance before base setup. Each write runs one of two queries. A delta query
 * resumes from the stored maximum change date and adds Id-only stubs for deleted rows, while a
 * full query takes active rows. Afterwards the new resume point and feed time are recorded.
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
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{

    public class FeederWebPageTestDeviceTypeJob : DictionaryDeltaFullFeederJob<int, FeederWebPageTestDeviceType>
    {
        #region Constants

        public const string ClassName = "FeederWebPageTestDeviceTypeJob";
        /// <summary>
        /// Substituted into every parameter name and description below. For example,
        /// "LastDeltaFeed{0}Utc" becomes "LastDeltaFeedWptTestDeviceTypeUtc".
        /// </summary>
        private const string FeederJobType = "WptTestDeviceType";
        private const string FeederFileName = "feeder_wpt_device_type.dat.gz";

        #endregion

        #region Parameter Strings

        private static readonly string ParameterLastDeltaFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics =
            string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(
            CultureInfo.InvariantCulture,
            "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
            FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.",
                FeederJobType);

        #endregion

        #region Fields

        /// <summary>
        /// Static copies of configuration values that start at each limit's default. The OnSetValue
        /// callbacks from AddParameters update them, and Initialize copies them into the instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Guards the check-and-create of _instance in Init.
        /// </summary>
        protected static object _lockTest = new object();

        /// <summary>
        /// Kept from AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
        /// back into the registered parameters.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Name-to-record lookup, rebuilt from _dictionary after each successful read. Lookups and
        /// rebuilds both take _lockDictionary.
        /// </summary>
        private Dictionary<string, FeederWebPageTestDeviceType> _dictionaryDeviceNameToDevice =
            new Dictionary<string, FeederWebPageTestDeviceType>();

        #endregion

        #region Singleton

        /// <summary>
        /// Set once by Init, so Instance returns null before initialization.
        /// </summary>
        protected static FeederWebPageTestDeviceTypeJob _instance;

        public static FeederWebPageTestDeviceTypeJob Instance
        {
            get { return _instance; }
        }

        #endregion

        #region Monitor Name/Description

        public override string MonitorName
        {
            get { return "wpt-device-type"; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                    FeederJobType);
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Protected so that instances come only from Init. IsCompressed matches the .gz feed file
        /// name.
        /// </summary>
        protected FeederWebPageTestDeviceTypeJob(bool useConnection, bool useConnectionWithDictionary) : base(
            useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        #endregion

        #region Initialization

        /// <summary>
        /// When isHost is true, only the cached-metrics parameter is registered. The two run
        /// frequencies and the three feed timestamps are added only when isHost is false. Each
        /// callback copies the new value into its static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            ConfigParameter parameter;
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                parameter.OnSetValue += (sender, args) =>
                { _runFreqSecDeltaStatic = ((ConfigParameter) sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, args) =>
                { _runFreqSecFullStatic = ((ConfigParameter) sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.TypeDateTime);
                parameter.OnSetValue += (sender, args) =>
                { _lastDeltaFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.TypeDateTime);
                parameter.OnSetValue += (sender, args) =>
                { _lastFullFeedUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.TypeDateTime);
                parameter.OnSetValue += (sender, args) =>
                { _maxChangeDatePrevUtcStatic = ((ConfigParameter) sender).ValueDateTime; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, args) =>
            { _maxCachedMetricsStatic = ((ConfigParameter) sender).ValueInt; };
            parameters.Add(parameter);
        }

        public static FeederWebPageTestDeviceTypeJob Init(bool useConnection)
        {
            // Defaults useConnectionWithDictionary to false.
            return Init(useConnection, false);
        }

        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException instead of replacing the
        /// instance. Creation and monitor registration happen inside one lock, so two threads
        /// cannot both pass the null check.
        /// </summary>
        public static FeederWebPageTestDeviceTypeJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockTest)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);

                _instance = new FeederWebPageTestDeviceTypeJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }
            return _instance;
        }

        /// <summary>
        /// The timestamps go through ChangeDateLimits.Validate and, together with the run
        /// frequencies, are set only when a connection is used. base.Initialize runs last so that
        /// it sees these values.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            base.Initialize();
        }

        #endregion

        protected override IBinaryReaderWriter CreateHeader()
        {
            // Stamps the feed file header with the record's current version, tying the file to
            // that record layout.
            return new DeltaFullFeederFileHeader(FeederWebPageTestDeviceType.CurrentVersionValue);
        }

        /// <summary>
        /// Rebuilds the name lookup only after a successful read, so a failed read leaves the
        /// previous lookup in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var success = base.DoWorkReading();
            if (success)
            {
                CacheDeviceNameLookupDictionary();
            }

            return success;
        }

        /// <summary>
        /// Returns false without writing when the machine-job check fails. A written file is sent
        /// on only when a FeederMachineJob instance exists.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;

            var success = base.DoWorkWriting();
            if (success && FeederMachineJob.Instance != null)
            {
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersWpt |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return success;
        }

        #region Write Feed Query/Utility Methods

        protected override void DoWorkWritingQuery()
        {
            // Reads CurrentIsDelta once so the whole run uses a single mode.
            var isDelta = CurrentIsDelta;

            var log = new LoggerTimer(Log, "(" + (isDelta ? "delta" : "full") + ")");
            {
                var tempConnection = Connection;
                var ctx = FeederUtilityEF.GetHawkDataContextEF(tempConnection, 300);

                var queryable = ctx.WptDeviceType;
                FeederWebPageTestDeviceType metric;
                IQueryable<WptDeviceType> deviceTypes;
                var utcQueryStart = log.UtcStartTime;
                // The delta window runs from the resume point minus DeltaFeedBackwardsBufferSec up
                // to the query start plus DeltaFeedFutureBufferSec.
                var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
                var maxChangeDateCurrent = DateTime.MinValue;
                var maxChangeDatePrev = MaxChangeDatePrevUtc;
                var maxChangeDatePrevEndOfTime = DateTime.MinValue;
                List<long> deletedDeviceTypes = null;
                var queriedDeletedObjects = false;

                // For example, a resume point of 10:00:00 with a 60 second backwards buffer gives
                // 09:59:00, so rows changed in that last minute are fetched again.
                var maxChangeDatePrevUtcPlusBuffer =
                    maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);

                // Delta runs take rows of any status, so inactive ones arrive with IsActive false.
                // Full runs take only status 0 rows.
                if (isDelta)
                {
                    deviceTypes = queryable.Where(i =>
                        i.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
                        i.CreateDate < utcQueryEnd);
                }
                else
                {
                    deviceTypes = queryable.Where(i => i.StatusTypeId == 0);
                }

                foreach (var deviceType in deviceTypes)
                {
                    // The flag turns true only when the delta query returns at least one row, and
                    // it later gates the saving of the resume point.
                    if (isDelta)
                    {
                        queriedDeletedObjects = true;
                    }

                    metric = new FeederWebPageTestDeviceType(deviceType);
                    Add(metric);
                    // Tracks the latest ChangeDate seen so the next delta can resume from it.
                    if (metric.ChangeDate > maxChangeDateCurrent) maxChangeDateCurrent = metric.ChangeDate;
                }

                if (isDelta)
                {
                    // Deleted ids come from the change log over the same window, and a null result
                    // adds nothing.
                    deletedDeviceTypes = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
                        utcQueryEnd,
                        AvailableObjectType.WptDeviceType, tempConnection, Log, ref maxChangeDatePrevEndOfTime);
                    if (deletedDeviceTypes != null)
                    {
                        foreach (var objectId in deletedDeviceTypes)
                        {
                            // Narrows the change-log id to the int key type.
                            var id = (int) objectId;
                            //we will do a quick query insertion into the memory heap
                            metric = new FeederWebPageTestDeviceType(id);
                            Add(metric);
                        }
                    }
                }

                // The resume point and feed time are saved only when CountList is positive and the
                // run is either full or a delta that returned rows. A delta that found only
                // deletions saves nothing, so the same window is queried again next time.
                if (0 < CountList && (!isDelta || queriedDeletedObjects))
                {
                    if (!maxChangeDateCurrent.Equals(DateTime.MinValue))
                    {
                        // Takes the earlier of the query start and the latest change date, so a
                        // future-dated change cannot move the resume point past this run's start.
                        // For example, a start of 12:00 and a latest change of 12:05 stores 12:00.
                        UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateCurrent));
                    }

                    UpdateLastFeedUtc(isDelta);
                    log.Counter = CountList;
                }
            }
            // Ends the timing of the run. Counter was set only when results were saved.
            log.Stop();
        }

        #endregion
        
        /// <summary>
        /// Supplies the record's ChangeDate to the base feeder.
        /// </summary>
        protected override DateTime GetChangeDate(FeederWebPageTestDeviceType value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Narrows the monitor's long id to the int dictionary key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int) id];
        }

        /// <summary>
        /// Also rebuilds the name lookup so GetDeviceTypeByName matches the injected dictionary.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederWebPageTestDeviceType> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            CacheDeviceNameLookupDictionary();
        }


        #region Public Utility Methods

        /// <summary>
        /// Returns null for null or empty names without taking the lock, and also for names not in
        /// the lookup. Matching uses the dictionary's default ordinal, case-sensitive string
        /// comparison.
        /// </summary>
        public FeederWebPageTestDeviceType GetDeviceTypeByName(string deviceName)
        {
            if (string.IsNullOrEmpty(deviceName))
            {
                return null;
            }
            
            lock (_lockDictionary)
            {
                _dictionaryDeviceNameToDevice.TryGetValue(deviceName, out var deviceType);
                return deviceType;
            }
        }

        #endregion

        #region Reading Utility Methods

        /// <summary>
        /// Records with a null or empty Name are skipped. When two records share a Name, the one
        /// enumerated later replaces the earlier one.
        /// </summary>
        private void CacheDeviceNameLookupDictionary()
        {
            lock (_lockDictionary)
            {
                _dictionaryDeviceNameToDevice.Clear();
                // With no records, the lookup stays empty after the Clear.
                if (_dictionary.SafeCount() == 0)
                    return;

                foreach (var deviceType in _dictionary.Values)
                {
                    if (string.IsNullOrEmpty(deviceType.Name))
                    {
                        continue;
                    }

                    _dictionaryDeviceNameToDevice[deviceType.Name] = deviceType;
                }
            }
        }
        
        #endregion

        #region Utility Set Methods

        /// <summary>
        /// Stores CurrentFeedTimeUtc in the delta or full timestamp parameter, depending on the run
        /// mode.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates both the instance value used by the next delta in this process and the config
        /// parameter registered by AddParameters.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
