/*
 * Keeps an in-memory dictionary of associated-slo records, keyed by long id, loaded from the Hawk
 * database by full or delta feeds. It also keeps reverse lookup tables that map an SLO, partition,
 * division, parent client, test, product or test folder to the keys of the associated-slo entries.
 * AddParameters has to run before Init. It registers configuration callbacks that fill the static
 * fields, and the constructor and Initialize copy those fields into the single instance. When a
 * host reads the dictionary, or a unit test replaces it, each entry is first linked to its
 * FeederSlo. Then every lookup table is rebuilt and swapped in under one lock.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton feeder job: Init creates the one instance, and Instance returns it afterwards, or
    /// null before Init has run.
    /// </summary>
    public class FeederAssociatedSloJob : DictionaryDeltaFullFeederJob<long, FeederAssociatedSlo>
    {
        #region "monitor query implementation"

        /// <summary>
        /// The text is filled in with FeederJobType, so it names the same job type as the
        /// configuration parameters declared below.
        /// </summary>
        public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); } }
        public override string MonitorName { get { return "associated-slo"; } }

        #endregion "monitor query implementation"

        #region "FeederMachineJob members"

        public const string ClassName = "FeederAssociatedSloJob";

        #endregion "FeederMachineJob members"

        #region "singleton pattern"

        private const string FeederJobType = "AssociatedSlo";
        private const string FeederFileName = "feeder_associated_slo.dat.gz";
        /// <summary>
        /// Guards creation of the singleton. It also guards the swap and the reads of the lookup
        /// tables, so Init and the lookups share this one static lock.
        /// </summary>
        private static object _lockAssociatedSlos = new object();
        /// <summary>
        /// Set by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc later write the
        /// feed times back through this container by parameter name.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterMaxInactiveChangeDateAgeInDays = string.Format(CultureInfo.InvariantCulture, "{0}MaxInactiveChangeDateAgeInDays", FeederJobType);
        private const string ParameterMaxInactiveChangeDateAgeInDaysDescription = "Specifies the max-#-of-days old to keep inactive associated-slos cached, based on the max-#-of-days that have elapsed since the associated-slo's last change-date.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxInactiveChangeDateAgeInDaysLimits = new ConfigParameterIntegerLimits(434, 30, 750);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);
        /// <summary>
        /// These statics receive their values from the configuration callbacks registered in
        /// AddParameters. Initialize copies them into the instance properties only when the job
        /// uses a connection.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        ///  Max-#-of days that have elapsed since the associated-slo's change-date.
        /// </summary>
        private static int _maxInactiveChangeDateAgeInDays = ParameterMaxInactiveChangeDateAgeInDaysLimits.DefaultInt;

        /// <summary>
        /// Starts at the shared default limit and is overwritten when the MaxCachedFeederMetrics
        /// parameter for this job type is applied.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Stays null until Init succeeds, so any caller of Instance has to cope with null before
        /// that point.
        /// </summary>
        private static FeederAssociatedSloJob _instance = null;

        public static FeederAssociatedSloJob Instance { get { return _instance; } }

        /// <summary>
        /// The inactive-age span is captured once, from the static value, at construction. A later
        /// change to the parameter does not alter the span of an existing instance.
        /// </summary>
        protected FeederAssociatedSloJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            _spanMaxInactiveChangeDateAgeInDays = new TimeSpan(_maxInactiveChangeDateAgeInDays, 0, 0, 0);
        }

        /// <summary>
        /// Registers the configuration parameters, each with a callback that writes its static
        /// field. When isHost is false, the run frequencies and the three feed timestamps are
        /// registered as well. The metric cap and the inactive-age limit are registered in both
        /// cases.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            if (!isHost)
            {
                parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits,
                    (x) =>
                    {
                        _runFreqSecDeltaStatic = x;
                    }));

                parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits,
                    (x) =>
                    {
                        _runFreqSecFullStatic = x;
                    }));

                // The three date parameters default to DateTime.MinValue. Initialize passes them
                // through ChangeDateLimits.Validate before use.
                parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DATE_TIMEDOTNET_UTC,
                    (x) =>
                    {
                        _lastDeltaFeedUtcStatic = x;
                    }));

                parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.DATE_TIMEDOTNET_UTC, (x) =>
                    {
                        _lastFullFeedUtcStatic = x;
                    }));

                parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DATE_TIMEDOTNET_UTC,
                    (x) =>
                    {
                        _maxChangeDatePrevUtcStatic = x;
                    }));
            }

            parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits,
                (x) =>
                {
                    _maxCachedMetricsStatic = x;
                }));

            // This value only takes effect if it is applied before Init, because the constructor
            // turns it into a TimeSpan once.
            parameters.Add(new IntConfigParameter(ParameterMaxInactiveChangeDateAgeInDays, ParameterMaxInactiveChangeDateAgeInDaysDescription, ParameterMaxInactiveChangeDateAgeInDaysLimits,
                (x) =>
                {
                    _maxInactiveChangeDateAgeInDays = x;
                }));
        }

        /// <summary>
        /// Convenience overload that passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederAssociatedSloJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton and adds it to the monitor-query registry, both under the lock. A
        /// second call throws instead of replacing the existing instance.
        /// </summary>
        public static FeederAssociatedSloJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockAssociatedSlos)
            {
                if (_instance == null)
                {
                    _instance = new FeederAssociatedSloJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion "singleton pattern"

        #region FeederJob members

        /// <summary>
        /// Copies the configured statics into the instance before the base initialization runs, so
        /// that base.Initialize sees the configured metric cap, timestamps and frequencies.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // The feed timestamps and run frequencies only matter to a job that queries the
            // database. Without a connection the instance keeps the base-class values.
            if (UseConnection)
            {
                // Each stored date is clamped through ChangeDateLimits, and the validated value is
                // written back to the static, so the static and the instance property stay equal.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // These instances are taken at initialization time. If FeederMachineJob or
            // FeederSloJob has not been initialized yet, the fields hold null.
            _feederMachineJob = FeederMachineJob.Instance;
            _feederSloJob = FeederSloJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// The header passes the literal 1 to DeltaFullFeederFileHeader for the feeder output file.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(1);
        }

        /// <summary>
        /// Writes the feed file, and sends it to the servers only when the base write reports
        /// completion. If MachineJobUtility rejects the job, nothing is written and false is
        /// returned.
        /// </summary>
        protected override bool DoWorkWriting()
        {

            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool complete = base.DoWorkWriting();

            if (complete && _feederMachineJob != null)
            {
                // A null machine job skips the send, but the completion result is still returned.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            return complete;
        }

        /// <summary>
        /// Runs one database query pass, either delta or full. Each row found is added to the base
        /// collection, and the stored change-date and last-feed markers move forward only when rows
        /// were added.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool delta = CurrentIsDelta;
            ILogger log = Log;
            // The timer's start time serves as the query's reference instant, so the timer is
            // created before any time bounds are computed.
            LoggerTimer loggerTimer = new LoggerTimer(log, "(" + (delta ? "delta" : "full") + ")");

            IDbConnection connection = Connection;
            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);

            // LINQ query to get the most recent change-dates of associated-slos.
            IQueryable<AssociatedSlo> mostRecentAssociatedSlos = dataContext.AssociatedSlo;
            FeederAssociatedSlo current;
            IQueryable<AssociatedSlo> associatedSlos;
            DateTime utcQueryBegin = loggerTimer.UtcStartTime;
            // The upper bound lies DeltaFeedFutureBufferSec seconds past the start time, so rows
            // stamped slightly ahead of this clock still fall inside the window.
            DateTime utcQueryEnd = utcQueryBegin.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime newMaxChangeDateUtc = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime mostRecentDeletedObjectChangeDateUtc = DateTime.MinValue;
            List<long> ids = null;
            bool hasDelta = false;
            // The delta window reopens DeltaFeedBackwardsBufferSec seconds before the previous
            // maximum. For example, with a previous maximum of 10:00:00 and a 60-second buffer,
            // the query starts at 09:59:00, so rows committed late with earlier stamps are read
            // again rather than missed.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            // Cutoff for the full feed. With a 10-day span and a start at noon on day 20, inactive
            // rows changed before noon on day 10 are left out.
            DateTime minInactiveChangeDate = utcQueryBegin - _spanMaxInactiveChangeDateAgeInDays;
            if (delta)
            {
                // The lower bound is inclusive and the upper bound is exclusive, so a row stamped
                // exactly at utcQueryEnd is left for the next delta run.
                associatedSlos = mostRecentAssociatedSlos.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed keeps every active row regardless of age, and keeps inactive rows
                // only if they changed on or after minInactiveChangeDate.
                associatedSlos = mostRecentAssociatedSlos.Where(c => c.StatusTypeId == (int)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active || c.ChangeDate >= minInactiveChangeDate);
            }

            // Enumerating the IQueryable runs the database query. newMaxChangeDateUtc tracks the
            // latest ChangeDate among the rows read.
            foreach (AssociatedSlo associatedSlo in associatedSlos)
            {
                if (delta)
                {
                    // hasDelta records that at least one changed row came back. Deleted ids alone
                    // do not set it.
                    hasDelta = true;
                }

                current = new FeederAssociatedSlo(associatedSlo);
                Add(current);

                if(current.ChangeDate > newMaxChangeDateUtc)
                {
                    newMaxChangeDateUtc = current.ChangeDate;
                }
            }

            // capture most recently deleted objects (associated-slos).
            if (delta)
            {
                // For delta runs, the change log is read over the same buffered window for deleted
                // associated-slo objects. Each returned id is added through the id-only
                // constructor, alongside the changed rows.
                ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, Interfaces.DataObjects.AvailableObjectType.AssociatedSlo, connection, log, ref mostRecentDeletedObjectChangeDateUtc, true);
                if (ids != null)
                {
                    foreach (long sloId in ids)
                    {
                        current = new FeederAssociatedSlo(sloId);
                        Add(current);
                    }
                }
            }

            // The markers advance only when the collection is non-empty and, for a delta run, at
            // least one changed row was read. A delta pass that found only deletions therefore
            // leaves the timestamps as they were.
            if (0 < CountList && (!delta || hasDelta))
            {
                // MinValue means no row set a change date, and storing it would move the resume
                // point back to the start.
                if (!newMaxChangeDateUtc.Equals(DateTime.MinValue))
                {
                   // The resume point is capped at the query start time. If a row is stamped
                   // 12:00:05 and the query began at 12:00:00, 12:00:00 is stored, so a
                   // future-stamped row cannot push later delta windows past rows that are not yet
                   // committed.
                   UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryBegin, newMaxChangeDateUtc));
                }

                UpdateLastFeedUtc(delta);
                loggerTimer.Counter = CountList;
            }

            loggerTimer.Stop();
        }

        /// <summary>
        /// Work is deferred until the division, test-flyweight and SLO jobs have data. Until then
        /// the method returns true without calling the base DoWork, because the lookups built after
        /// reading depend on all three.
        /// </summary>
        public override bool DoWork()
        {
            if(!ReportFeederDivisionJob.Instance.HasDataLoaded || !ReportFeederTestFlyweightJob.Instance.HasDataLoaded || !FeederSloJob.Instance.HasDataLoaded)
            {
                return true;
            }

            return base.DoWork();
        }

        /// <summary>
        /// After the base read loads the dictionary, entries are linked to their SLOs first.
        /// CacheAssociatedSloLookups reads Objective.DivisionId, so reversing these two calls would
        /// leave the division and client tables empty.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool complete = base.DoWorkReading();
            AssociateSlos();
            CacheAssociatedSloLookups();
            return complete;
        }

        protected override DateTime GetChangeDate(FeederAssociatedSlo value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Returns the entry for the id through the indexer, so a monitor query for an unknown id
        /// gets whatever the indexer returns for a missing key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }

        /// <summary>
        /// Applies the same linking and lookup rebuild as DoWorkReading, so tests see the same
        /// derived tables as a host that has read a file.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<long, FeederAssociatedSlo> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            AssociateSlos();
            CacheAssociatedSloLookups();
        }

        #endregion FeederJob members

        #region DeltaFullFeederJob members

        /// <summary>
        /// Records CurrentFeedTimeUtc under the delta or the full timestamp parameter, depending on
        /// the kind of run that just finished.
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
        /// Updates the instance property and the configuration parameter together, so the next
        /// delta run starts from this point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion DeltaFullFeederJob members

        #region AssociatedSlos

        /// <summary>
        /// Reverse lookup tables from an attribute id to associated-slo keys.
        /// CacheAssociatedSloLookups replaces all seven together, and readers take them under
        /// _lockAssociatedSlos.
        /// </summary>
        private Dictionary<int, IList<long>> _dictionaryPartitionToAssociatedSlos = null;
        private Dictionary<int, IList<long>> _dictionaryDivisionToAssociatedSlos = null;
        private Dictionary<long, IList<long>> _dictionaryClientToAssociatedSlos = null;
        private Dictionary<int, IList<long>> _dictionaryProductToAssociatedSlos = null;
        private Dictionary<long, IList<long>> _dictionarySloObjectiveToAssociatedSlos = null;
        private Dictionary<int, IList<long>> _dictionaryTestFolderToAssociatedSlos = null;
        private Dictionary<long, IList<long>> _dictionaryTestToAssociatedSlos = null;

        private FeederMachineJob _feederMachineJob;
        private FeederSloJob _feederSloJob;
        /// <summary>
        /// Set once in the constructor from the configured day count. Only the full-feed query
        /// reads it.
        /// </summary>
        private TimeSpan _spanMaxInactiveChangeDateAgeInDays;

        /// <summary>
        /// Builds all seven reverse tables into fresh local dictionaries while holding the main
        /// dictionary lock. It then publishes them in one step under _lockAssociatedSlos, so a
        /// reader sees either the complete old set or the complete new set. For example, entry key
        /// 7 with SloId 3, an InternetTest object 50, product 2 and folder 0 is appended to the
        /// lists for SLO 3, test 50 and product 2, and to no folder list.
        /// </summary>
        private void CacheAssociatedSloLookups()
        {
            int partitionId, divisionId, productId, testFolderId;
            ReportFeederDivision reportFeederDivision;
            ReportFeederTestFlyweight reportFeederTestFlyweight;
            long parentClientId;
            long testId;
            ReportFeederDivisionJob reportFeederJob = ReportFeederDivisionJob.Instance;
            ReportFeederTestFlyweightJob reportFeederTestFlyweightJob = ReportFeederTestFlyweightJob.Instance;
            long sloId;

            Dictionary<long, IList<long>> dictionaryClientToAssociatedSlos = new Dictionary<long, IList<long>>();
            Dictionary<int, IList<long>> dictionaryDivisionToAssociatedSlos = new Dictionary<int, IList<long>>();
            Dictionary<int, IList<long>> dictionaryPartitionToAssociatedSlos = new Dictionary<int, IList<long>>();
            Dictionary<int, IList<long>> dictionaryProductToAssociatedSlos = new Dictionary<int, IList<long>>();
            Dictionary<long, IList<long>> dictionarySloObjectiveToAssociatedSlos = new Dictionary<long, IList<long>>();
            Dictionary<long, IList<long>> dictionaryTestToAssociatedSlos = new Dictionary<long, IList<long>>();
            Dictionary<int, IList<long>> dictionaryTestFolderToAssociatedSlos = new Dictionary<int, IList<long>>();

            // An empty or null dictionary skips the loop, so empty tables are swapped in and every
            // lookup then finds nothing.
            lock (_lockDictionary)
            {
                if (0 < (_dictionary?.Count ?? 0))
                {
                    foreach (KeyValuePair<long, FeederAssociatedSlo> keyValueCurrent in _dictionary)
                    {
                        // be paranoid here.

                        partitionId = divisionId = productId = testFolderId = 0;
                        // Every id is reset for each entry, so a value left over from the previous
                        // entry cannot be cached against this key when a branch below is skipped.
                        parentClientId = testId = sloId = 0;
                        reportFeederDivision = null;
                        reportFeederTestFlyweight = null;

                        long key = keyValueCurrent.Key;
                        FeederAssociatedSlo current = keyValueCurrent.Value;

                        sloId = current.SloId;
                        if (sloId != 0)
                        {
                            CacheAssociations(key, sloId, dictionarySloObjectiveToAssociatedSlos);
                        }

                        // The partition is resolved for every entry, whatever its ObjectType, by
                        // treating ObjectId as a test id. Objects without a matching test
                        // flyweight resolve to 0 and are not cached.
                        partitionId = GetTestPartition(current.ObjectId);
                        if (partitionId != 0)
                        {
                            CacheAssociations(key, partitionId, dictionaryPartitionToAssociatedSlos);
                        }

                        // other attributes from the object's details.
                        divisionId = current.Objective?.DivisionId ?? 0;
                        // Objective is set by AssociateSlos. An entry whose SLO was not found has
                        // a null Objective and gets no division or client association.
                        if (divisionId != 0)
                        {
                            CacheAssociations(key, divisionId, dictionaryDivisionToAssociatedSlos);

                            // division details.
                            reportFeederDivision = reportFeederJob?[divisionId];
                            // A client association is made only when the division is flagged as a
                            // parent client. That division's ObjectId then serves as the client
                            // id, and otherwise the id is 0.
                            parentClientId = reportFeederDivision?.IsParentClient == true ? reportFeederDivision?.ObjectId ?? 0 : 0;
                            if (parentClientId != 0)
                            {
                                CacheAssociations(key, parentClientId, dictionaryClientToAssociatedSlos);
                            }
                        }

                        // Only InternetTest objects get test, product and folder associations.
                        // Other object types fall through the switch with no case.
                        switch (current.ObjectType)
                        {
                            case Interfaces.DataObjects.AvailableObjectType.InternetTest:
                                testId = current.ObjectId;
                                if (testId != 0)
                                {
                                    CacheAssociations(key, testId, dictionaryTestToAssociatedSlos);

                                    // test details.
                                    reportFeederTestFlyweight = reportFeederTestFlyweightJob?[testId];
                                    if (reportFeederTestFlyweight != null)
                                    {
                                        productId = reportFeederTestFlyweight.ProductId;
                                        testFolderId = reportFeederTestFlyweight.TestFolderId;
                                        if (productId != 0)
                                        {
                                            CacheAssociations(key, productId, dictionaryProductToAssociatedSlos);
                                        }

                                        if (testFolderId != 0)
                                        {
                                            CacheAssociations(key, testFolderId, dictionaryTestFolderToAssociatedSlos);
                                        }
                                    }
                                }
                                break;
                        }
                    }
                }
            }

            // Publishes the new tables under the same lock that the lookup methods take, replacing
            // the references rather than editing the live dictionaries.
            lock (_lockAssociatedSlos)
            {
                _dictionaryClientToAssociatedSlos = dictionaryClientToAssociatedSlos;
                _dictionaryDivisionToAssociatedSlos = dictionaryDivisionToAssociatedSlos;
                _dictionaryPartitionToAssociatedSlos = dictionaryPartitionToAssociatedSlos;
                _dictionaryProductToAssociatedSlos = dictionaryProductToAssociatedSlos;
                _dictionarySloObjectiveToAssociatedSlos = dictionarySloObjectiveToAssociatedSlos;
                _dictionaryTestToAssociatedSlos = dictionaryTestToAssociatedSlos;
                _dictionaryTestFolderToAssociatedSlos = dictionaryTestFolderToAssociatedSlos;
            }
        }

        /// <summary>
        /// Maps a test id to its partition through test flyweight, then division, then partition.
        /// The result is 0 when the flyweight or the division is not found.
        /// </summary>
        private int GetTestPartition(long objectId)
        {
            int partitionId = 0;
            ReportFeederTestFlyweight reportFeederTestFlyweight = ReportFeederTestFlyweightJob.Instance?[objectId];
            if (reportFeederTestFlyweight != null)
            {
                int divisionId = reportFeederTestFlyweight.DivisionId;
                ReportFeederDivision reportFeederDivision = ReportFeederDivisionJob.Instance[divisionId];
                if (reportFeederDivision != null)
                {
                    partitionId = reportFeederDivision.PartitionId;
                }
            }

            return partitionId;
        }

        /// <summary>
        /// Associate the 'FeederAssociatedSlo' items with its 'FeederSlo' counterpart.
        /// </summary>
        internal void AssociateSlos()
        {
            FeederAssociatedSlo current;
            // Holds the dictionary lock while every entry's Objective is overwritten. With a null
            // dictionary the method returns at once. A missing FeederSloJob instance sets each
            // Objective to null.
            lock (_lockDictionary)
            {
                if (_dictionary == null)
                {
                    return;
                }

                foreach (KeyValuePair<long, FeederAssociatedSlo> keyValueCurrent in _dictionary)
                {
                    current = keyValueCurrent.Value;
                    current.Objective = FeederSloJob.Instance?[current.SloId];
                }
            }
        }

        /// <summary>
        /// Appends the key to the list for associationId, creating the list the first time the id
        /// is seen. The list is not checked for duplicates, so adding the same key twice stores it
        /// twice.
        /// </summary>
        public static void CacheAssociations<T>(long sloId, T associationId, Dictionary<T, IList<long>> cache)
        {
            IList<long> listAssociatedSlos;
            if (!cache.TryGetValue(associationId, out listAssociatedSlos))
            {
                listAssociatedSlos = new List<long>();
                cache[associationId] = listAssociatedSlos;
            }

            listAssociatedSlos.Add(sloId);
        }

        /// <summary>
        /// Adds every key listed for id to dictionaryTestIds with the value true. Because the
        /// target is keyed, keys gathered from several calls or tables collapse to one entry each.
        /// A null target or a null table is a no-op.
        /// </summary>
        public static void LookupAssociatedSlos<T>(T id, Dictionary<T, IList<long>> dictionaryAssociations, SortedDictionary<long, bool> dictionaryTestIds)
        {
            if (dictionaryTestIds == null)
            {
                return;
            }

            IList<long> listAssociatedSlos = null;
            // Only the TryGetValue runs under the lock. The list is iterated outside it, which
            // holds up because a rebuild replaces whole dictionaries rather than changing
            // published lists.
            lock (_lockAssociatedSlos)
            {
                dictionaryAssociations?.TryGetValue(id, out listAssociatedSlos);
            }

            int count = listAssociatedSlos?.Count ?? 0;
            for (int k = 0; k < count; k++)
            {
                dictionaryTestIds[listAssociatedSlos[k]] = true;
            }
        }

        /// <summary>
        /// Resolves each key listed for the partition through the indexer and skips keys that
        /// resolve to null. An unknown partition or an unbuilt table returns an empty list, not
        /// null.
        /// </summary>
        public List<FeederAssociatedSlo> GetPartitionReports(int partitionId)
        {
            var list = new List<FeederAssociatedSlo>();
            FeederAssociatedSlo current;
            IList<long> listSloIds = null;
            lock (_lockAssociatedSlos)
            {
                _dictionaryPartitionToAssociatedSlos?.TryGetValue(partitionId, out listSloIds);
            }

            if (listSloIds == null)
            {
                return list;
            }

            int count = listSloIds.Count;
            for (int i = 0; i < count; i++)
            {
                current = this[listSloIds[i]];
                if (current != null)
                {
                    list.Add(current);
                }
            }

            return list;
        }

        /// <summary>
        /// Each LookupAssociatedSlosBy* method forwards to LookupAssociatedSlos with the matching
        /// reverse table.
        /// </summary>
        public void LookupAssociatedSlosByClientId(long clientId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(clientId, _dictionaryClientToAssociatedSlos, dictionaryTestIds);
        }

        public void LookupAssociatedSlosByDivisionId(int divisionId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(divisionId, _dictionaryDivisionToAssociatedSlos, dictionaryTestIds);
        }

        public void LookupAssociatedSlosByPartitionId(int partitionId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(partitionId, _dictionaryPartitionToAssociatedSlos, dictionaryTestIds);
        }

        public void LookupAssociatedSlosByProductId(int productId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(productId, _dictionaryProductToAssociatedSlos, dictionaryTestIds);
        }

        /// <summary>
        /// The int argument is passed as long, because the SLO-objective table is keyed by long.
        /// </summary>
        public void LookupAssociatedSlosBySloObjectiveId(int sloObjectiveId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos<long>(sloObjectiveId, _dictionarySloObjectiveToAssociatedSlos, dictionaryTestIds);
        }

        /// <summary>
        /// Lookup the associated-slos by their test-id.
        /// </summary>
        /// <param name="testId">The test-id of the associated-slos.</param>
        /// <param name="dictionaryTestIds">The dictionary that holds the unique test-ids to add those unique test ids.</param>
        public void LookupAssociatedSlosByTestId(long testId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(testId, _dictionaryTestToAssociatedSlos, dictionaryTestIds);
        }

        public void LookupAssociatedSlosByTestFolderId(int testFolderId, SortedDictionary<long, bool> dictionaryTestIds)
        {
            LookupAssociatedSlos(testFolderId, _dictionaryTestFolderToAssociatedSlos, dictionaryTestIds);
        }

        #endregion AssociatedSlos
    }
}
