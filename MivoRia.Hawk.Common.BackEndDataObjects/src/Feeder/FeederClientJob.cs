/*
 * Keeps a single in-memory set of clients keyed by int id and writes it to a compressed feeder
 * file, which goes out to other machines. Configuration parameters write into static fields
 * through their OnSetValue callbacks, and Initialize copies those statics into the instance before
 * base.Initialize runs. Each writing run first reads clients from the database, as a full or a
 * delta feed. It then enriches them with storage, pricing and several kinds of license contract,
 * and finally records the resume change date and the last feed time back into the parameters. The
 * expected order is AddParameters, then a single Init, then the base job's own work cycle.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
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
    public partial class FeederClientJob : DictionaryDeltaFullFeederJob<int, FeederClient>
    {
        #region Fields

        /// <summary>
        /// Used as the name in the exception Init throws when a second instance is requested.
        /// </summary>
        public const string ClassName = "FeederClientJob";

        /// <summary>
        /// Feeds every formatted parameter name and description below; for example
        /// ParameterRunFreqSecDelta becomes "RunFreqSecDeltaClient".
        /// </summary>
        private const string FeederJobType = "Client";
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private const string ParameterDefaultTestSizePriceThreshold = "ClientDefaultTestSizePriceThreshold";
        private const string ParameterDefaultTestSizePriceThresholdDescription = "Specifies the default test-size-price-threshold (in MB), for the case where the Client doesn't have the 'AllowDownloadLimitOverride' feature enabled.";
        /// <summary>
        /// The threshold is set in MB, and its DefaultInt seeds the byte field before any parameter
        /// value arrives.
        /// </summary>
        internal static readonly ConfigParameterIntegerLimits ParameterDefaultTestSizePriceThresholdLimits = new ConfigParameterIntegerLimits(12, 1, 30);
        private const string ParameterMaxWirelessTestSizePriceThreshold = "ClientMaxWirelessTestSizePriceThreshold";
        private const string ParameterMaxWirelessTestSizePriceThresholdDescription = "Specifies the max test-size-price-threshold (in MB) for Wireless nodes.  If the Client's threshold is lower, use the lower of the two values.";
        private static readonly ConfigParameterIntegerLimits ParameterMaxWirelessTestSizePriceThresholdLimits = new ConfigParameterIntegerLimits(5, 1, 15);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// The .gz name goes with the constructor setting IsCompressed to true.
        /// </summary>
        private const string FeederFileName = "feeder_client.dat.gz";
        private const int DictionaryCapacityStorage = 11;

        /// <summary>
        /// Kept so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write back into the
        /// container; while it is null, those write-backs are skipped.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// These three hold the parameter defaults until a callback overwrites them, and Initialize
        /// reads them only once.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// These start at DateTime.MinValue and are run through ChangeDateLimits.Validate in
        /// Initialize before the instance uses them.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Bytes are 1,000,000 times the MB value, so 12 MB becomes 12,000,000 bytes. Any MB value
        /// up to 2147 still fits in an int.
        /// </summary>
        private static int _defaultTestSizePriceThresholdBytes = 1000000 * ParameterDefaultTestSizePriceThresholdLimits.DefaultInt;
        private static int _maxWirelessTestSizePriceThresholdBytes = 1000000 * ParameterMaxWirelessTestSizePriceThresholdLimits.DefaultInt;

        /// <summary>
        /// Assigned once by Init while _lockClient is held; stays null until then.
        /// </summary>
        private static FeederClientJob _instance;
        private static object _lockClient = new object();

        /// <summary>
        /// Fetched in Initialize rather than in the constructor; when it is null, DoWorkWriting
        /// writes the file but sends nothing.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// The combined destination groups handed to SendFileToServers after each run that saved
        /// records.
        /// </summary>
        private FeederMachineJob.SendToMachineFlags _sendToMachineFlags = FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                                                                          FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                                                                          FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                                                                          FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                                                                          FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                                                          FeederMachineJob.SendToMachineFlags.ScheduleServersWpt |
                                                                          FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser;

        #endregion

        #region Properties

        public static FeederClientJob Instance => _instance;

        /// <summary>
        /// Reads the static field directly, so a threshold parameter change takes effect at once,
        /// with no re-initialisation.
        /// </summary>
        public static int DefaultTestSizePriceThresholdBytes => _defaultTestSizePriceThresholdBytes;

        public static int MaxWirelessTestSizePriceThresholdBytes => _maxWirelessTestSizePriceThresholdBytes;

        /// <summary>
        /// DoBusinessContractQuery attaches storage only when this count is above zero, so the
        /// storage query must run first.
        /// </summary>
        public int CountStorage => StorageQueryHelper.Instance.Count;

        public override string MonitorName => "client";

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, 
            "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
            "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" + 
            "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
        #endregion

        #region Constructors

        /// <summary>
        /// Protected so that instances come only from Init, which enforces the single instance.
        /// </summary>
        protected FeederClientJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Registers the client parameters. Callbacks that fire after Initialize reach the instance
        /// only for the two threshold properties, because the run frequencies, dates and
        /// MaxCachedMetrics are copied once in Initialize.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters; // set the static variable so that it can be used in lambda functions

            ConfigParameter parameter;

            // Only a non-host registers the schedule and timestamp parameters. A host registers
            // just the metric cache size and the two thresholds.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // The default of DateTime.MinValue means no delta feed has been recorded yet; the
                // same holds for the next two dates.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }

            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterDefaultTestSizePriceThreshold, ParameterDefaultTestSizePriceThresholdDescription, ParameterDefaultTestSizePriceThresholdLimits);
            // Converts the configured MB into bytes on every set, the same way the field
            // initialiser does.
            parameter.OnSetValue += (sender, e) => { _defaultTestSizePriceThresholdBytes = 1000000 * ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);

            parameter = new ConfigParameter(ParameterMaxWirelessTestSizePriceThreshold, ParameterMaxWirelessTestSizePriceThresholdDescription, ParameterMaxWirelessTestSizePriceThresholdLimits);
            parameter.OnSetValue += (sender, e) => { _maxWirelessTestSizePriceThresholdBytes = 1000000 * ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Shorthand for Init with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederClientJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the instance under a lock and registers it with the monitor under MonitorName
        /// "client". Any second call throws SingletonAlreadyInitializedException, even when its
        /// arguments are the same.
        /// </summary>
        public static FeederClientJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockClient)
            {
                if (_instance == null)
                {
                    _instance = new FeederClientJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        /// <summary>
        /// Lets tests mark the first feed as done without running a real feed.
        /// </summary>
        public void SetFirstFeedCompleteForUnitTest()
        {
            IsFirstFeedComplete = true;
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Moves the static parameter values into the instance. The dates and run frequencies are
        /// copied only when a connection is used; otherwise they keep the base class values.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // The validated dates are also stored back into the statics, so a second read sees
                // the same values the instance got.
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

            base.Initialize();    // do this last since files may be loaded, overwriting the parameters
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(15);
        }

        /// <summary>
        /// Skips the run when MachineJobUtility.ValidateFeederJob rejects it. Otherwise the base
        /// class queries and writes, and the file is sent only when the base reports saved records.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            var hasSavedRecords = base.DoWorkWriting();

            if (hasSavedRecords && _feederMachineJob != null)
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, _sendToMachineFlags);

            return hasSavedRecords;
        }

        protected override void DoWorkWritingQuery()   // query database for new and changed records
        {
            // Read once, so that the query, the deletion lookup and the final timestamp update all
            // use the same feed mode.
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, string.Format("({0})", isDelta ? "delta" : "full"));
            var dbConnection = Connection;
            var dc = FeederUtilityEF.GetHawkDataContextEF(dbConnection, 300);
            var query = dc.Client;

            // initial most recent change-date considered = the previous processed full/delta date minus the buffer
            var utcStartTime = timer.UtcStartTime;
            // Exclusive upper bound of the delta window, reaching past the timer start by the
            // future buffer.
            var utcQueryEnd = utcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var maxChangeDateForDeletes = DateTime.MinValue;
            List<long> deletedIds = null;
            var firstOne = false;
            // The lower bound steps back from the last saved max change date by the backwards
            // buffer, so rows stamped just before that point are read again. For example, with a
            // 60-second buffer a saved 10:00:00 gives a bound of 09:59:00.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
            IQueryable<Hawk.Common.DataObjectsEF.Client> q2;
            if (isDelta)
            {
                // A delta takes every row changed in the window, whatever its status.
                q2 = query.Where(c =>
                    c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed takes all clients with StatusTypeId 0 and ignores change dates.
                q2 = query.Where(c => c.StatusTypeId == 0);
            }

            // In a delta, firstOne becomes true as soon as any changed row is read. maxChangeDate
            // tracks the highest ChangeDate among these rows only.
            foreach (var x in q2)
            {
                if (isDelta)
                {
                    firstOne = true;
                }
                var value = new FeederClient(x);
                Add(value);
                if (value.ChangeDate > maxChangeDate)
                    maxChangeDate = value.ChangeDate;
            }

            // add deleted records for delta case only
            if (isDelta)
            {
                // Deletions are read over the same window as the changed rows. Each deleted id is
                // added through the id-only FeederClient constructor.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Client,
                    dbConnection, log, ref maxChangeDateForDeletes, true);
                if (deletedIds != null)
                {
                    foreach (var clientId in deletedIds)
                    {
                        var value = new FeederClient((int)clientId);
                        Add(value);
                    }
                }
            }

            // Enrichment runs when the list is not empty and the run is either full or a delta
            // with at least one changed row. A delta that found only deletions skips enrichment,
            // leaves both the resume date and the last feed time unchanged, and sets no counter.
            if (0 < CountList && (!isDelta | firstOne))
            {
                // Must precede DoBusinessContractQuery, which looks up storage records by type
                // through StorageQueryHelper.
                DoStorageQuery();                       // does not contain contract data, so put first
                DoBusinessContractQuery();              // contains contract data, so put after the storage query
                DoGlimpseBusinessLicenseContractQuery(true); // sonar
                DoGlimpseBusinessLicenseContractQuery(false);// web
                DoAssociatedSonarLicenseContractQuery();
                DoAssociatedInternetWeatherLicenseContractQuery();
                DoAssociatedInternetWeatherLicenseContractSelectiveQuery(); // very time consuming query

                // holds only previous max change date, and the rest are deleted ID's
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStartTime, maxChangeDate));

                // The resume date stored just above is the lesser of the run start and the newest
                // change date. For example, a start of 12:00:00 and a newest row at 12:00:05 store
                // 12:00:00, so the next delta never resumes past the time this run began.
                UpdateLastFeedUtc(isDelta);
                // The count includes the id-only records added for deletions.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederClient value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids arrive as long and are cast to the int dictionary key.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return HtmlUtility.Th("Partition-ID");
        }

        /// <summary>
        /// Each row gets a link to the FeederPartitionJob monitor entry for the client's
        /// PartitionId, matching the header column above.
        /// </summary>
        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederClient item)
        {
            return HtmlUtility.Td(MonitorQuerySingleton.GetMonitorAnchor(FeederPartitionJob.Instance, item.PartitionId));
        }

        /// <summary>
        /// Appends the storage cache summary to the base key/value records, but only when
        /// StorageQueryHelper holds data from a previous query.
        /// </summary>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            var sb = new StringBuilder();
            sb.Append(base.GetMonitorContentKeyValueRecords(format));

            var storageData = StorageQueryHelper.Instance.GetLastQueryData();

            if (storageData.HasValue)
            {
                var writer = new HtmlWriter();
                // Item1 is the time of the last storage query, and Item2 holds the cached storage
                // records, shown sorted by Id.
                writer.TableKeyValueRecord("Last-Storage-Query (UTC)", DateTimeUtility.GetString(storageData.Value.Item1, DateTimeUtility.Format.DefaultMilliseconds));
                writer.TableKeyValueRecord($"Cached Storage Records ({storageData.Value.Item2.Length})",
                    MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, storageData.Value.Item2.OrderBy(x => x.Id).ToArray()));

                sb.Append(writer);
            }

            return sb.ToString();
        }
        #endregion

        #region Helper Methods

        /// <summary>
        /// Returns the dictionary keys of clients in the given partition that are opted out of
        /// research and development. The scan runs under _lockDictionary, and the result is empty
        /// when no dictionary exists yet.
        /// </summary>
        public List<long> GetClientsOptedOutFromResearchAndDevelopment(int partitionId)
        {
            var list = new List<long>();

            lock (_lockDictionary)
            {
                // lock dictionary for updates
                if (_dictionary != null)
                {
                    foreach (var kvp in _dictionary)
                    {
                        var client = kvp.Value;
                        if (client.PartitionId == partitionId && client.IsOptedOutOfResearchAndDevelopment)
                        {
                            list.Add(kvp.Key);
                        }
                    }
                }
            }

            return list;
        }
        /// <summary>
        /// Refreshes the shared storage cache through the job's connection, stamped with this
        /// timer's start time.
        /// </summary>
        private void DoStorageQuery()
        {
            var timer = new LoggerTimer(Log);
            StorageQueryHelper.Instance.UpdateStorageData(Connection, timer.UtcStartTime);
            
            timer.Stop();
        }

        /// <summary>
        /// For each active client in the list, fetches a pricing model and a storage type from the
        /// business contracts. The storage record is attached only when a pricing model was found,
        /// the storage cache is not empty, a storage type came back and the cache holds that type.
        /// </summary>
        private void DoBusinessContractQuery()
        {
            var timer = new LoggerTimer(Log);
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var contractQuery = dc.BusinessContract;
            var entriesCountClients = _list.Count;
            var entriesIndexClients = 0;
            int counter;
            var isStorageQuery = 0 < CountStorage;
            byte? pricingModelId;
            short? storageTypeId;

            FeederClient client;
            FeederStorage storage;

            // save some memory by not instantiating a new DateTime for every client
            var utcNow = timer.UtcStartTime.Date;

            while (entriesIndexClients < entriesCountClients)
            {
                client = _list[entriesIndexClients++];
                if (!client.IsActive)
                    continue;

                // The returned count is added to the timer counter. Contracts are checked against
                // the date part of the start time, which is midnight UTC of the run day.
                pricingModelId = PricingModelUtility.GetPricingModel(contractQuery, client.Id, utcNow, out counter,
                    out storageTypeId);

                timer.Counter += counter;
                if (pricingModelId != null)
                {
                    client.PricingModelId = pricingModelId;
                        
                    if (isStorageQuery && storageTypeId != null && StorageQueryHelper.Instance.TryGetStorage(storageTypeId.Value, out storage))
                        client.Storage = storage;
                }
            }
            timer.Stop();
        }

        /// <summary>
        /// Attaches the Glimpse business-licence contracts (live, or ended within the last 7 days) with their live packages to
        /// the clients: Sonar contracts are those whose package is for an endpoint site type, web contracts the others.
        /// </summary>
        private void DoGlimpseBusinessLicenseContractQuery(bool isSonar)
        {
            var timer = new LoggerTimer(Log);
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            // Status 0 contracts always qualify, and status 1 contracts only if they ended within
            // the last 7 days. Because && binds tighter than ||, the where clause reads as status
            // 0 OR (status 1 AND a recent end).
            var minEndTime = timer.UtcStartTime.AddDays(-7);
            var query =
                from c in dc.BusinessLicenseContract
                join p in dc.GlimpseSitePackage on c.PackageId equals p.Id
                where (c.StatusTypeId == 0 || c.StatusTypeId == 1 && c.EndTime >= minEndTime) && p.StatusTypeId == 0 &&
                    c.ContractTypeId == (byte)AvailableLicenseContractType.Glimpse && c.ObjectTypeId == (byte)AvailableObjectType.Client
                orderby c.ObjectId, c.StartTime, c.EndTime, c.Id descending
                select new { Contract = c, Package = p };
            // Maps id to client; if an id appeared twice, the later list entry wins.
            var dictionaryClients = new Dictionary<int, FeederClient>(_list.Count);
            foreach (var client in _list) dictionaryClients[client.Id] = client;
            foreach (var item in query)
            {
                // The site-type test comes first, so each of the two calls, Sonar and web, handles
                // only its share of the rows, and the full query runs once per call. A null
                // ObjectId is looked up as client 0. The counter counts only the adds that return
                // true.
                if (FeederClient.IsSonarSiteType((AvailableGlimpseSiteType)item.Package.GlimpseSiteTypeId) == isSonar &&
                    dictionaryClients.TryGetValue((int)item.Contract.ObjectId.GetValueOrDefault(), out var client) &&
                    client.AddGlimpseBusinessLicenseContract(isSonar, item.Contract, item.Package))
                {
                    timer.Counter++;
                }
            }
            timer.Stop();
        }

        /// <summary>
        /// Attaches Sonar license contracts, with their live packages, to clients matched by
        /// ClientId. It uses the same status and 7-day end-time rule as the other contract queries.
        /// </summary>
        private void DoAssociatedSonarLicenseContractQuery()
        {
            var timer = new LoggerTimer(Log);
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = dc.GlimpseSonarLicenseContract;
            var sitePackages = dc.GlimpseSitePackage;
            // associate the client licenses with the one client object
            var entriesCountClients = _list.Count;

            var query1 =
                from c in query
                join p in sitePackages on c.PackageId equals p.Id
                where (c.StatusTypeId == 0 || c.StatusTypeId == 1 && c.EndTime >= timer.UtcStartTime.AddDays(-7)) && p.StatusTypeId == 0
                orderby c.ClientId, c.StartTime, c.EndTime, c.Id descending

                select new { Contract = c, Package = p };

            // Sized at twice the client count plus one, so the map rarely grows while it fills.
            var dictionaryClients = new Dictionary<int, FeederClient>(entriesCountClients * 2 + 1);
            for (var i = 0; i < entriesCountClients; i++)
            {
                var item = _list[i];
                dictionaryClients[item.Id] = item;
            }

            if (entriesCountClients <= FeederJob.MaxItemsForFullScan)
            {
                // with few clients, filter by their ids instead of scanning all contracts
                query1 = query1.Where(item => dictionaryClients.Keys.Contains(item.Contract.ClientId));
            }

            // The query is ordered by ClientId, so the map lookup happens only when the id
            // changes. Leading rows with ClientId 0 keep currentClient null and are skipped.
            var lastClientId = 0;
            FeederClient currentClient = null;
            foreach (var item in query1)
            {
                var record = item.Contract;
                var id = record.ClientId;
                if (lastClientId != id)
                {
                    lastClientId = id;
                    dictionaryClients.TryGetValue(id, out currentClient);
                }
                if (currentClient != null)
                {
                    if (currentClient.AddGlimpseSonarLicenseContract(record, item.Package))
                    {
                        timer.Counter++;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Attaches non-selective (ContractSubTypeId 0) internet weather business contracts to
        /// clients, each with its list of associated licenses. Rows are sorted by client and then
        /// contract, so each contract's rows are contiguous and can be collected before handing
        /// them over.
        /// </summary>
        private void DoAssociatedInternetWeatherLicenseContractQuery()
        {
            var timer = new LoggerTimer(Log);
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = dc.BusinessLicenseContract;
            var associations = dc.AssociatedInternetWeatherLicense;
            var entriesCountClients = _list.Count;

            var q5 =
                from c in query
                join x in associations on c.Id equals x.BusinessLicenseContractId
                where 
                    (c.StatusTypeId == 0 || c.StatusTypeId == 1 && c.EndTime >= timer.UtcStartTime.AddDays(-7)) && 
                    c.ObjectTypeId == (int)AvailableObjectType.Client && 
                    c.ContractSubTypeId == 0 && 
                    x.StatusTypeId == 0
                orderby c.ObjectId, c.StartTime, c.EndTime, c.Id descending, x.InternetServiceTypeId, x.InternetServiceRegionId

                select new { Contract = c, InternetWeatherLicense = x};

            var dictionaryClients = new Dictionary<int, FeederClient>(entriesCountClients);
            for (var i = 0; i < entriesCountClients; i++)
            {
                var item = _list[i];
                dictionaryClients[item.Id] = item;
            }

            if (entriesCountClients <= FeederJob.MaxItemsForFullScan)
            {
                // with few clients, filter by their ids instead of scanning all contracts
                q5 = q5.Where(item => dictionaryClients.Keys.Contains((int)item.Contract.ObjectId.GetValueOrDefault()));
            }

            var lastClientId = 0;
            Hawk.Common.DataObjectsEF.BusinessLicenseContract lastContractRecord = null;
            var licenses = new List<AssociatedInternetWeatherLicense>();
            FeederClient currentClient = null;
            foreach (var item in q5)
            {
                var record = item.Contract;
                var id = (int)record.ObjectId.Value;
                // A change of client or of contract ends the group collected so far.
                var firstIdInLoop = lastClientId != id;
                var isNewContract = lastContractRecord?.Id != record.Id;
                if (firstIdInLoop || isNewContract)
                {

                    // The pending group is flushed before currentClient switches, so it goes to
                    // the client it was collected for. For example, rows (client 5, contract A,
                    // L1), (5, A, L2), (5, B, L3), (7, C, L4), assuming each add succeeds: at B,
                    // client 5 gets A with [L1, L2]; at C, client 5 gets B with [L3]; after the
                    // loop, client 7 gets C with [L4].
                    if (currentClient?.AddInternetWeatherBusinessLicenseContract(lastContractRecord, licenses) == true)
                    {
                        timer.Counter++;
                        licenses.Clear();
                    }
                    lastContractRecord = record;
                }
                if (firstIdInLoop)
                {
                    lastClientId = id;
                    dictionaryClients.TryGetValue(id, out currentClient);
                }
                if (currentClient != null)
                {
                    // Licenses are collected only for clients found in the list.
                    licenses.Add(item.InternetWeatherLicense);
                }
            }
            // Flushes the last group, which no later row ends.
            if (currentClient?.AddInternetWeatherBusinessLicenseContract(lastContractRecord, licenses) == true)
            {
                timer.Counter++;
                licenses.Clear();
            }
            timer.Stop();
        }

        /// <summary>
        /// Attaches selective (ContractSubTypeId 1) internet weather contracts in two passes. The
        /// first pass, q5, attaches each contract with its license to its client and records the
        /// resulting contract by Id. The second pass, q6, adds service ids to those recorded
        /// contracts.
        /// </summary>
        private void DoAssociatedInternetWeatherLicenseContractSelectiveQuery()
        {
            var timer = new LoggerTimer(Log);
            var dc = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            var query = dc.BusinessLicenseContract;
            var licensesQuery = dc.InternetWeatherLicenseSelective;
            var servicesQuery = dc.InternetWeatherServiceSelective;
            var entriesCountClients = _list.Count;
            var q5 =
                from c in query
                join x in licensesQuery on c.Id equals x.BusinessLicenseContractId
                where 
                    (c.StatusTypeId == 0 || c.StatusTypeId == 1 && c.EndTime >= timer.UtcStartTime.AddDays(-7)) && 
                    c.ObjectTypeId == (int)AvailableObjectType.Client && 
                    c.ContractSubTypeId == 1
                orderby c.ObjectId, c.StartTime, c.EndTime, c.Id descending

                select new { Contract = c, License = x };

            var q6 =
                from c in query
                join x in servicesQuery on c.Id equals x.BusinessLicenseContractId
                where 
                    (c.StatusTypeId == 0 || c.StatusTypeId == 1 && c.EndTime >= timer.UtcStartTime.AddDays(-7)) && 
                    c.ObjectTypeId == (int)AvailableObjectType.Client && 
                    c.ContractSubTypeId == 1

                orderby c.ObjectId, c.StartTime, c.EndTime, c.Id descending, x.InternetServiceId

                select new { Contract = c, InternetServiceId = x.InternetServiceId };


            // Keyed by contract Id, so the second pass only picks up services of contracts the
            // first pass attached.
            var selectivesBusinessLicenseContracts = new Dictionary<int, FeederBusinessLicenseContract>();

            var dictionaryClients = new Dictionary<int, FeederClient>(entriesCountClients);
            for (var i = 0; i < entriesCountClients; i++)
            {
                var item = _list[i];
                dictionaryClients[item.Id] = item;
            }

            if (entriesCountClients <= FeederJob.MaxItemsForFullScan)
            {
                // with few clients, filter by their ids instead of scanning all contracts
                q5 = q5.Where(item => dictionaryClients.Keys.Contains((int)item.Contract.ObjectId.GetValueOrDefault()));
                q6 = q6.Where(item => dictionaryClients.Keys.Contains((int)item.Contract.ObjectId.GetValueOrDefault()));
            }

            var lastClientId = 0;
            Hawk.Common.DataObjectsEF.BusinessLicenseContract lastContractRecord = null;
            FeederBusinessLicenseContract feederBusinessLicenseContract = null;
            FeederClient currentClient = null;
            foreach (var item in q5)
            {
                var record = item.Contract;
                var id = (int)record.ObjectId.Value;
                // Only the first row of each contract is used; later rows for the same contract Id
                // are ignored.
                if (lastContractRecord?.Id != record.Id)
                {
                    lastContractRecord = record;
                    if (lastClientId != id)
                    {
                        lastClientId = id;
                        dictionaryClients.TryGetValue(id, out currentClient);
                    }
                    
                    if (currentClient?.AddInternetWeatherBusinessLicenseContractSelective(record, item.License, out feederBusinessLicenseContract) == true)
                    {
                        selectivesBusinessLicenseContracts[feederBusinessLicenseContract.Id] = feederBusinessLicenseContract;  // use this dictionary so that the internet weather selective services that follow doesn't do a list lookup
                        timer.Counter++;
                    }
                }
            }

            // The timer is new to this method, so its counter holds only the contracts added in
            // the first pass; the services query is skipped when there are none.
            if (0 < timer.Counter)
            {
                var servicesCount = 0;
                foreach (var item in q6)
                {
                    var record = item.Contract;
                    FeederBusinessLicenseContract businessLicenseContract;
                    if (selectivesBusinessLicenseContracts.TryGetValue(record.Id, out businessLicenseContract))
                    {
                        // Counts only the service ids that AddInternetServiceId accepts.
                        if (businessLicenseContract.InternetWeatherLicenseSelective.AddInternetServiceId(item.InternetServiceId))
                            servicesCount++;
                    }
                }

                if (0 < servicesCount)
                    timer.Suffix = $"services={servicesCount:n0}";
            }
            timer.Stop();
        }

        /// <summary>
        /// If a parameter manager was loaded, update it in case it wants to save it to disk.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (_parameters == null)
                return;

            // Stores the feed time of this run under the delta or the full parameter name,
            // whichever matches the mode.
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the instance property and, when a container exists, the persisted parameter too,
        /// so the next start resumes from the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            if (_parameters != null)
                _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
        #endregion
    }
}
