/*
 * Feeds GlimpseSonarGroup rows from the database into a compressed feeder file and, when reading
 * that file, keeps an extra index so a group can be found by its division ID and license key.
 * Configuration values reach static fields through OnSetValue handlers registered in
 * AddParameters, and Initialize copies them into the job's properties. On the writing side,
 * DoWorkWritingQuery fills the base dictionary with either a change-date window (delta) or all
 * status-zero rows (full). It also stores the new watermark and the run time back through the
 * parameter container. After a successful read or write, UpdateDictionaryDivisionLicenseKey
 * rebuilds the index that Lookup and the monitor's 'd'/'lic' query depend on.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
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
    /// <summary>
    /// Singleton job keyed by int group ID; create it only through Init, because a second Init
    /// throws.
    /// </summary>
    public class FeederGlimpseSonarGroupJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseSonarGroup>
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init runs twice.
        /// </summary>
        public const string ClassName = "FeederGlimpseSonarGroupJob";

        #region Private Constants

        /// <summary>
        /// Gets spliced into every configuration parameter name below, so renaming it changes every
        /// stored key, e.g. "RunFreqSecDelta{0}" becomes "RunFreqSecDeltaGlimpseSonarGroup".
        /// </summary>
        private const string FeederJobType = "GlimpseSonarGroup";
        private const string FeederFileName = "feeder_glimpse_sonar_group.dat.gz";
        /// <summary>
        /// Query-string keys read by GetCustomMonitorResults and advertised through
        /// ListMonitorParameters; both places must agree.
        /// </summary>
        private const string MonitorParameterDivisionIdKey = "d";
        private const string MonitorParameterLicenseKey = "lic";

        // monitored parameters
        private const string ParameterBillingCustomReportFrequency = "SonarBillingCustomReportGenerationFrequency";
        private const string ParameterBillingCustomReportFrequencyDescription =
            "Specifies the frequency in seconds that the Feeder should wait between attempting to generate reports " +
            "for new Sonar Groups";

        #endregion

        #region Static Variables

        /// <summary>
        /// Defined here but not read anywhere in this class.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterBillingCustomReportFrequencyLimits =
            new ConfigParameterIntegerLimits(3600, 600, 86400);

        // monitored parameters
        private static readonly string ParameterLastDeltaFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.",
                FeederJobType);

        private static readonly string ParameterLastFullFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.",
                FeederJobType);

        private static readonly string ParameterMaxCachedMetrics =
            string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the max-#-of-cached {0} feeder-metric items.",
                FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, " +
                "which is used for delta-feeds to resume from the last time processing occurred.",
                FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the delta feed for the {0}.",
                FeederJobType);
        
        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the frequency for running the full feed for the {0}.",
                FeederJobType);

        // monitor parameters ... in case bump-strategy requested
        private static readonly List<MonitorParameter> ListMonitorParameters =
            new List<MonitorParameter>(2)
            {
                new MonitorParameter(
                    MonitorParameterDivisionIdKey,
                    "Division-ID",
                    MonitorParameter.DataType.Integer),
                new MonitorParameter(
                    MonitorParameterLicenseKey,
                    "License-Key",
                    MonitorParameter.DataType.String)
            };

        /// <summary>
        /// Last values pushed in by the OnSetValue handlers from AddParameters; Initialize reads
        /// them only when UseConnection is true.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Kept from AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write
        /// results back, which also fires the handlers that refresh the statics.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        // monitored parameters
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        /// <summary>
        /// Start at the limits' defaults and keep them unless a configured value arrives through
        /// AddParameters' handlers.
        /// </summary>
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        // singleton
        private static readonly object _lock = new object();

        #endregion

        #region Private Parameters

        /// <summary>
        /// Secondary index from the division/license pair string to a group. It is null until first
        /// built or when the base dictionary is empty, and it is always replaced whole, never
        /// edited in place.
        /// </summary>
        private Dictionary<string, FeederGlimpseSonarGroup> _dictionaryDivisionLicenseKey;
        private readonly object _lockDictionaryDivisionLicenseKey = new object();

        /// <summary>
        /// Captured in Initialize; DoWorkWriting validates against it and uses it to ship the
        /// written file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #region Properties

        /// <summary>
        /// Set once by Init, under _lock.
        /// </summary>
        public static FeederGlimpseSonarGroupJob Instance { get; private set; }


        /// <summary>
        /// The 'd'/'lic' hint is appended only when the job reads files or writes with the
        /// dictionary, the two cases in which the division/license index is built.
        /// </summary>
        public override string MonitorDescription =>
            string.Format(CultureInfo.InvariantCulture,
                "Displays either the {0} totals or a specific {0}'s detailed information " +
                " via the parameter 'id', provided that the process is not a feeder process." +
                "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', " +
                "provided the class type possesses an 'IName' interface." +
                "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " +
                "json, csv, binary, binarygzip" +
                ((!UseConnection || UseConnectionWithDictionary) ?
                    ("\nUse the 'd' and 'lic' parameters to retrieve a specific 'GlimpseSonarGroup' object, " +
                     "just like how it's done for 'Sonar-App' configuration requests to the 'LogServers' " +
                     "via division-ID and license-key pair.") :
                    string.Empty),
                FeederJobType);


        public override string MonitorName => "glimpse-sonar-group";

        #endregion

        #region Constructor(s)

        // ReSharper disable once UnusedParameter.Local
        protected FeederGlimpseSonarGroupJob(bool useConnection, bool useConnectionWithDictionary) :
            base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The output file name ends in .gz, so the file is written and read compressed.
            IsCompressed = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers configuration parameters, each with a handler that copies the new value into
        /// its static field. With isHost true (the default) only the cached-metrics limit is
        /// registered; otherwise the run frequencies and the three feed dates are registered too.
        /// Call it before Initialize so the statics hold configured values.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(
                    ParameterRunFreqSecDelta,
                    ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                parameter.OnSetValue +=
                    (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(
                    ParameterRunFreqSecFull,
                    ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                parameter.OnSetValue +=
                    (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(
                    ParameterLastDeltaFeedUtc,
                    ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue +=
                    (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(
                    ParameterLastFullFeedUtc,
                    ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue +=
                    (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(
                    ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue +=
                    (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }


            parameter = new ConfigParameter(
                ParameterMaxCachedMetrics,
                ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);
            parameter.OnSetValue +=
                (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Shortcut that never builds the division/license index during writing.
        /// </summary>
        public static FeederGlimpseSonarGroupJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederGlimpseSonarGroupJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lock)
            {
                if (Instance == null)
                {
                    // Registering with MonitorQuerySingleton makes the instance reachable by
                    // monitor queries under MonitorName.
                    Instance = new FeederGlimpseSonarGroupJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(Instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return Instance;
        }

        /// <summary>
        /// Returns null when the index has not been built yet or the pair is absent. The key is
        /// built by FeederGlimpseSonarGroup.GetDivisionLicenseKeyPair, the same form
        /// UpdateDictionaryDivisionLicenseKey indexes by.
        /// </summary>
        public FeederGlimpseSonarGroup Lookup (int divisionId, string licenseKey)
        {
            FeederGlimpseSonarGroup item = null;

            // Taken so a concurrent rebuild cannot swap the index mid-lookup; the swap and this
            // read use the same lock.
            lock (_lockDictionaryDivisionLicenseKey)
            {
                _dictionaryDivisionLicenseKey?.TryGetValue(
                    FeederGlimpseSonarGroup.GetDivisionLicenseKeyPair (
                        divisionId,
                        licenseKey),
                    out item);
            }

            return item;
        }


        #endregion

        /// <summary>
        /// Moves configured statics into the instance before base.Initialize runs. Only jobs with a
        /// connection take the dates and run frequencies, and each date passes through
        /// ChangeDateLimits.Validate first. MaxCachedMetrics is applied in every case.
        /// </summary>
        protected override void Initialize ()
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

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader ()
        {
            // The header object handed to the base class for the feeder file.
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// After a successful base read, rebuilds the division/license index from the loaded
        /// dictionary. A failed read leaves the previous index in place.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool success = base.DoWorkReading();

            if (success)
            {
                UpdateDictionaryDivisionLicenseKey();
            }

            return success;
        }

        /// <summary>
        /// Writes nothing and returns false if MachineJobUtility rejects this job for the captured
        /// machine job.
        /// </summary>
        protected override bool DoWorkWriting ()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // write file
            bool success = base.DoWorkWriting();

            if (success)
            {
                // Writers build the index only when asked, matching the condition used in
                // MonitorDescription.
                if (UseConnectionWithDictionary)
                {
                    UpdateDictionaryDivisionLicenseKey();
                }

                // Skipped when no machine job was captured. The flags are OR-ed so the single file
                // goes to all four server groups.
                _feederMachineJob?.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                    FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return success;
        }

        /// <summary>
        /// Loads the rows for one run into the base collection and then advances the feed
        /// bookkeeping. A delta reads from the previous watermark, less a backwards buffer, up to
        /// the run start plus a future buffer, so late or slightly-ahead change dates are not
        /// missed. A full run reads every row with StatusTypeId zero.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;

            var log = Log;

            var stopwatch =
                new LoggerTimer(log, String.Format(CultureInfo.InvariantCulture,
                    "FeederGlimpseSonarGroupJob.DoWorkWritingQuery ({0})", isDelta ? "delta" : "full"));

            IDbConnection connection = Connection;
            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<GlimpseSonarGroup> glimpseSonarGroups = dataContext.GlimpseSonarGroup;

            DateTime utcQueryStart = stopwatch.UtcStartTime;
            // Upper bound of the delta window. With a future buffer of 30 s, a run starting at
            // 12:00:00 reads change dates before 12:00:30.
            DateTime utcQueryEnd =
                utcQueryStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime utcMaxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
            // Lower bound of the delta window. With a backwards buffer of 60 s and a stored
            // watermark of 10:00:00, rows changed at 09:59:00 or later are re-read.
            DateTime maxChangeDatePrevMinChangeDate =
                maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            // a delta-feed resumes from the prior max change-date, less a configured buffer
            IQueryable<GlimpseSonarGroup> query = glimpseSonarGroups;
            query = isDelta ? 
                query.Where(c => c.ChangeDate >= maxChangeDatePrevMinChangeDate && c.ChangeDate < utcQueryEnd) :
                query.Where(c => c.StatusTypeId == 0);

            bool foundSomething = false;

            // foundSomething becomes true only for delta rows returned by this query. Deleted IDs
            // found afterwards do not set it, so a delta containing only deletions does not
            // advance the watermark or the last-feed time.
            foreach (var queryItem in query)
            {
                if (isDelta)
                {
                    foundSomething = true;
                }

                var glimpseSonarGroup = new FeederGlimpseSonarGroup(queryItem);
                Add(glimpseSonarGroup);

                // Tracks the newest change date among the returned rows; deleted IDs do not count.
                if (glimpseSonarGroup.ChangeDate > utcMaxChangeDate)
                {
                    utcMaxChangeDate = glimpseSonarGroup.ChangeDate;
                }
            }

            // if it's a delta-feed, add the items which were soft-deleted
            DateTime lastRun = DateTime.MinValue;
            List<long> deletedIds = null;

            if (isDelta)
            {
                // Gets IDs deleted within the same window as the row query, so deletions and
                // changes share one range.
                deletedIds =
                    ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                        maxChangeDatePrevMinChangeDate,
                        utcQueryEnd,
                        AvailableObjectType.GlimpseSonarGroup,
                        connection, log, ref lastRun, true);
                if (deletedIds != null)
                {
                    foreach (long id in deletedIds)
                    {
                        // An item built from the ID alone; the long ID is narrowed to the int key
                        // type.
                        var glimpseSonarGroup = new FeederGlimpseSonarGroup((int)id);
                        Add(glimpseSonarGroup);
                    }
                }
            }

            // update max change-date
            if ((CountList > 0) && ((!isDelta) || foundSomething))
            {
                // If the max is still MinValue, no row carried a later change date, so the
                // watermark is left untouched.
                if (!utcMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // ReSharper disable once ArgumentsStyleLiteral
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, utcMaxChangeDate));
                }

                UpdateLastFeedUtc(isDelta);

                // Records the item count on the timing log entry.
                stopwatch.Counter = CountList;
            }

            stopwatch.Stop();
        }

        protected override DateTime GetChangeDate (FeederGlimpseSonarGroup value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// The monitor passes a long ID, which is cast to the int key before indexing.
        /// </summary>
        protected override object GetMonitorItem (long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Adds the 'd' and 'lic' inputs from ListMonitorParameters to the monitor's search table
        /// under a fixed title.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick ()
        {
            string tableRecord =
                MonitorParameter.CreateTableRecordForSearchOnClick(
                    ListMonitorParameters,
                    "Sonar-Group Configuration");

            return tableRecord;
        }

        #region Private Methods

        /// <summary>
        /// Answers a monitor query for one group by division and license. It acts only when 'd'
        /// parses to a positive int and 'lic' is non-empty, and only when Lookup finds a match;
        /// otherwise listItems and extraTitleInfo are left as they came.
        /// </summary>
        protected override void GetCustomMonitorResults(
            IDictionary<String, String> parameters, 
            ref List<FeederGlimpseSonarGroup> listItems, ref string extraTitleInfo)
        {
            if (parameters.TryGetValue(
                    MonitorParameterDivisionIdKey,
                    out string divisionIdString) &&
                int.TryParse(divisionIdString, out int divisionId) &&
                (0 < divisionId) &&
                parameters.TryGetValue(
                    MonitorParameterLicenseKey,
                    out string licenseKey) &&
                !string.IsNullOrEmpty(licenseKey))
            {
                var glimpseSonarGroup = Lookup(divisionId, licenseKey);

                if (glimpseSonarGroup != null)
                {
                    // Appends to the existing title, using "|" after existing text or ":" after an
                    // empty one. For example, "" gives ":division=12&license=abc" and "x" gives
                    // "x|division=12&license=abc".
                    extraTitleInfo =
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0}{1}division={2}&license={3}",
                            extraTitleInfo,
                            !string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":",
                            divisionId,
                            licenseKey);

                    // On a hit, the results are replaced by the single match rather than added to
                    // them.
                    if (listItems == null)
                    {
                        listItems = new List<FeederGlimpseSonarGroup>();
                    }
                    else
                    {
                        listItems.Clear();
                    }

                    listItems.Add(glimpseSonarGroup);
                }
            }
        }

        /// <summary>
        /// Rebuilds the index after tests inject a dictionary, so Lookup agrees with the injected
        /// data.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGlimpseSonarGroup> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            UpdateDictionaryDivisionLicenseKey();
        }

        /// <summary>
        /// Writes the run time through the container, which also fires the handler that updates the
        /// matching static.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Sets the live property for the next delta in this process and persists the value through
        /// the parameter, whose handler updates the static used by Initialize.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;

            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Builds a fresh index from the base dictionary and swaps it in. The new dictionary is
        /// filled while only _lockDictionary is held, and the Lookup lock is held just for the
        /// reference swap, so lookups stay fast during a rebuild. An empty base dictionary installs
        /// null.
        /// </summary>
        public void UpdateDictionaryDivisionLicenseKey()
        {
            var stopwatch = new LoggerTimer(Log, "FeederGlimpseSonarGroupJob.UpdateDictionaryDivisionLicenseKey");

            int countDictionary = CountDictionary;

            Dictionary<string, FeederGlimpseSonarGroup> dictionaryDivisionLicenseKey = null;

            if (countDictionary > 0)
            {
                // The initial capacity is about twice the item count, e.g. 100 groups gives 201.
                dictionaryDivisionLicenseKey =
                    new Dictionary<string, FeederGlimpseSonarGroup>(1 + (2 * countDictionary));

                lock (_lockDictionary)
                {
                    foreach (var glimpseSonarGroup in _dictionary.Values)
                    {
                        // Indexer assignment, so when two groups share a pair the one enumerated
                        // later wins instead of throwing.
                        dictionaryDivisionLicenseKey[glimpseSonarGroup.DivisionLicenseKeyPair] = glimpseSonarGroup;
                    }
                }
            }

            lock (_lockDictionaryDivisionLicenseKey)
            {
                _dictionaryDivisionLicenseKey = dictionaryDivisionLicenseKey;

                // Records the new index size, or 0 when it is null.
                stopwatch.Counter = dictionaryDivisionLicenseKey?.Count ?? 0;
            }

            stopwatch.Stop();
        }

        #endregion
    }
}
