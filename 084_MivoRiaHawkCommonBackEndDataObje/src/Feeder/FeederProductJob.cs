/*
 * Loads product records from the Hawk database into a dictionary-backed feeder job that writes
 * them to a compressed feeder file and sends that file to other server machines. AddParameters
 * registers config parameters whose OnSetValue handlers fill static fields. Init then creates the
 * single instance, and Initialize copies those statics into the base job's run settings. Each
 * write pass runs DoWorkWritingQuery: it queries products (a change-date window for delta feeds,
 * active rows for full feeds), adds deleted ids from the change log, attaches associated data, and
 * stores the new resume point and feed time back into the parameters. The monitor side can also
 * filter products by a division id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;
using Microsoft.Data.SqlClient;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder job keyed by the int product id and holding FeederProduct values. The explicit
    /// synthetic-test interface members forward to the base list and logger.
    /// </summary>
    public class FeederProductJob : DictionaryDeltaFullFeederJob<int, FeederProduct>, IFeederSyntheticTestJob<FeederProduct>
    {
        public const string ClassName = "FeederProductJob";
        /// <summary>
        /// FeederJobType is a const, so it is already available here even though it is declared
        /// further down. With "Product" this gives the parameter name "LastDeltaFeedProductUtc".
        /// </summary>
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
            string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.",
                FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            string.Format(CultureInfo.InvariantCulture,
                "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.",
                FeederJobType);
        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.",
                FeederJobType);
        private static readonly string ParameterRunFreqSecRead =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecRead{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecReadDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the read feed for the {0}.",
                FeederJobType);
        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.",
                FeederJobType);
        /// <summary>
        /// Defaults used until a registered config parameter's OnSetValue handler overwrites them.
        /// Initialize reads these statics and copies them into the job instance.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority.DefaultInt;
        private static int _runFreqSecReadStatic = DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        private const string FeederJobType = "Product";
        private const string FeederFileName = "feeder_product.dat.gz";
        /// <summary>
        /// Query-string key for the division filter, used both when registering the monitor
        /// parameter and when reading it in GetCustomMonitorResults.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        /// <summary>
        ///     Server config parameters
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// These three timestamps stay DateTime.MinValue unless their parameters were registered
        /// (isHost false) and a value was set. Initialize passes them through
        /// ChangeDateLimits.Validate before use.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Singleton instance, guarded by _lockProduct during creation in Init.
        /// </summary>
        private static FeederProductJob _instance;
        private static object _lockProduct = new object();

        /// <summary>
        /// Captured in Initialize. It is used by DoWorkWriting both to validate the job and to
        /// distribute the written file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        private bool _loadSyntheticLocationData;

        /// <summary>
        /// Explicit interface members that expose the base job's list of pending items and its
        /// logger to synthetic-test callers.
        /// </summary>
        List<FeederProduct> IFeederSyntheticTestJob<FeederProduct>.ListItemsToBeFed
        {
            get { return ListItemsToBeFed; }
        }
        ILogger IFeederSyntheticTestJob<FeederProduct>.Log
        {
            get { return Log; }
        }

        /// <summary>
        /// Stays null until Init has been called once.
        /// </summary>
        public static FeederProductJob Instance
        {
            get { return _instance; }
        }

        public bool LoadSyntheticLocationData
        {
            get { return _loadSyntheticLocationData; }
            set { _loadSyntheticLocationData = value; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(
                    CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip\n" +
                    "Furthermore, you can also search by division via the 'd' parameter.",
                    FeederJobType);
            }
        }

        public override string MonitorName
        {
            get { return "product"; }
        }
        /// <summary>
        /// Used as the object-type filter for associated-data tables and the change-log lookup of
        /// deleted objects.
        /// </summary>
        public AvailableObjectType ObjectType => AvailableObjectType.Product;

        /// <summary>
        /// Protected so that instances come from Init. IsCompressed is set to true to match the
        /// ".gz" feeder file name passed to the base.
        /// </summary>
        protected FeederProductJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Registers a different set of parameters by role. When isHost is true, only the read
        /// frequency is registered. Otherwise the delta and full frequencies plus the three feed
        /// timestamps are registered. Both cases add the max-cached-metrics parameter. Each handler
        /// copies the parsed value from the sender into its matching static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameterTemp;
            if (!isHost)
            {
                parameterTemp = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimitsHighPriority);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameterTemp);

                parameterTemp = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameterTemp);

                parameterTemp = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);

                parameterTemp = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);

                parameterTemp = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameterTemp);
            }
            else
            {
                parameterTemp = new ConfigParameter(ParameterRunFreqSecRead, ParameterRunFreqSecReadDescription, DeltaFullFeederJob.RunFreqSecReadLimitsHighPriority);
                parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecReadStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameterTemp);
            }

            parameterTemp = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            parameterTemp.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameterTemp);
        }

        /// <summary>
        /// Convenience overload that passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederProductJob Init(bool useConnection)
        { return Init(useConnection, false); }

        /// <summary>
        /// Creates the singleton under a lock and registers it with MonitorQuerySingleton so that
        /// monitor queries can reach it. A second call throws SingletonAlreadyInitializedException
        /// instead of replacing the instance.
        /// </summary>
        public static FeederProductJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockProduct)
            {
                if (_instance == null)
                {
                    _instance = new FeederProductJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        /// <summary>
        /// Returns a new context with a 300-second timeout. The associated-data queries below
        /// override this on their own context where needed.
        /// </summary>
        public virtual IHawkDataContext GetHawkDataContext()
            => FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

        public virtual IHawkDataContext GetHawkDataContext(int timeoutSec)
            => FeederUtilityEF.GetHawkDataContextEF(Connection, timeoutSec);

        /// <summary>
        /// When UseConnection is true, the job gets validated timestamps and the delta and full
        /// frequencies. Otherwise only RunFrequencySec is set from the read frequency. The
        /// validated dates are also written back into the statics. All settings and the machine job
        /// are assigned before base.Initialize runs.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Validate the dates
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
            {
                RunFrequencySec = _runFreqSecReadStatic;
            }

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// The file header records the EventBus schema version as a single byte.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        { return (new DeltaFullFeederFileHeader((byte)FeedSchemaVersion.EventBus)); }
        
        /// <summary>
        /// Returns false without writing when machine-job validation fails. After a successful
        /// write, the output file is sent to the server groups selected by the flags. If no machine
        /// job instance exists, the file is still written but not sent.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                { return false; }

            bool isSuccess = base.DoWorkWriting();

            if (isSuccess
                && (_feederMachineJob != null))
            {
                // Duplicate the full/delta feed file to the capture server machines
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.CaptureServersBgp
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.LogServersBgp
                    | FeederMachineJob.SendToMachineFlags.LogServersWpt
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return isSuccess;
        }
        
        /// <summary>
        /// Builds the feed contents for one pass. CurrentIsDelta selects between a change-date
        /// window query and a query for all active rows. The resulting list, once post-processed,
        /// gets its associated data and updates the resume timestamps.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;
            var logPostFix = string.Concat("(", isDelta ? "delta" : "full", ")");
            var timer = new LoggerTimer(log, logPostFix);

            var connection = Connection;
            var context = GetHawkDataContext();
            IQueryable<Product> query = context.Product;

            // The window is widened on both sides. Suppose the previous max change date is
            // 10:00:00, the backwards buffer is 60 s, and the run starts at 10:05:00 with a future
            // buffer of 30 s. The delta query then covers 09:59:00 up to but excluding 10:05:30.
            var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            DateTime localMaxChangeDate = DateTime.MinValue;
            DateTime localMaxChangeDatePrevTest = MaxChangeDatePrevUtc;
            DateTime mostRecentChangeDatePrevAnything = DateTime.MinValue;
            List<long> mostRecentDeletedObjects = null;
            DateTime maxChangeDatePrevUtcPlusBuffer = localMaxChangeDatePrevTest.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
            bool processedValidItem = false;
            // Products can be numerous, so this query context gets a 300-second command timeout.
            context.CommandTimeout = 300;

            Product[] listProduct;
            if (isDelta)
            {
                // The window is half-open: ChangeDate is at least the buffered start and strictly
                // less than utcQueryEnd.
                query = query.Where(c => ((c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer)
                    && (c.ChangeDate < utcQueryEnd)));
            }
            else
            {
                // Full feeds take only rows whose status is Active, whatever their change date.
                query = query.Where(c => (c.StatusTypeId == (byte)RecordStatusType.Active));
            }
            listProduct = query.ToArray();

            FeederProduct product;
            foreach (Product productEf in listProduct)
            {
                // Only product rows set this flag. A delta pass that finds deletions but no
                // changed rows skips the processing block below, so neither timestamp is updated.
                if (isDelta)
                { processedValidItem = true; }

                product = new FeederProduct(productEf);
                Add(product);

                // Tracks the highest change date among the queried rows. Deleted ids added later
                // do not affect it.
                if (product.ChangeDate > localMaxChangeDate)
                    { localMaxChangeDate = product.ChangeDate; }
            }

            if (isDelta)
            {
                // Uses the same buffered window as the product query. Each returned id becomes a
                // FeederProduct built from the id alone and is added to the list.
                mostRecentDeletedObjects =
                    ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, ObjectType, connection, log,
                        ref mostRecentChangeDatePrevAnything, true);
                if (mostRecentDeletedObjects != null)
                {
                    foreach (long productId in mostRecentDeletedObjects)
                    {
                        product = new FeederProduct((int)productId);
                        Add(product);
                    }
                }
            }

            // Process the list after the query is done so multiple result sets aren't open at the same time,
            // which could affect reading large datasets and cause timeouts. This also doesn't mix the query time
            // and readding time into one to make it simpler to evaluate performance.
            var countList = CountList;
            // Processing runs for any non-empty full feed, or for a delta feed that returned at
            // least one product row.
            if ((0 < countList)
                && (!isDelta || processedValidItem))
            {
                // Process the list by removing all items that are dependencies of the products, which will be queried later
                if (DeltaFullFeederJob.AssociatedObjectsOptimizedQueryEnabled)
                {
                    // ProcessList can shrink the list, so the count is reassigned. The next block
                    // is skipped if nothing remains.
                    countList = ProcessList(countList, isDelta);
                }

                if (countList > 0)
                {
                    // Use optimized query for associated parameters
                    if (DeltaFullFeederJob.AssociatedObjectsOptimizedQueryEnabled)
                    {
                        FeederUtilityEF.DoOptimizedQueryFolderProductOrTestAssociatedObjects(log, context, _list, AvailableObjectType.Product, FeederJob.MaxItemsForFullScan);
                    }
                    else
                    {
                        // The order matters here. DoQueryAssociatedRegularExpression reads
                        // AssociatedAdvancedSettings, which DoQueryAssociatedAdvancedSettings
                        // sets, so it must come after it. Otherwise every product would be skipped
                        // by the regex pass.
                        DoQueryAssociatedAdvancedSettings();
                        DoQueryAssociatedRegularExpression();
                        DoQueryAssociatedRequestHeaders();
                        DoQueryAssociatedCustomTestDataElements();
                        DoQueryAssociatedSyntheticLocationGroups();
                        DoQueryAssociatedSyntheticLocations();
                    }

                    // Certificate, authentication and proxy data are attached on both the
                    // optimized and non-optimized paths.
                    FeederUtilityEF.DoQueryAssociatedCertificateData(this);                    
                    // Authentications
                    FeederAuthenticationJob.DoQueryAssociatedAuthentications(this);
                    // Proxy Configs
                    FeederProxyConfigJob.DoQueryAssociatedProxyConfigs(this);
                }


                // The resume point is the smaller of the run start and the newest change date, and
                // it is only updated when some row had a change date. For example, with a start of
                // 12:00 and a newest change of 12:05, 12:00 is stored.
                if (!localMaxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, localMaxChangeDate));

                // Records CurrentFeedTimeUtc under the delta or full parameter, depending on the
                // pass type.
                UpdateLastFeedUtc(isDelta);

                // Logs the count after ProcessList and after deleted ids were added.
                timer.Counter = CountList;
            }

            // Runs on every path, including when the processing block was skipped.
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederProduct value)
        { return value.ChangeDate; }

        /// <summary>
        /// Monitor ids arrive as long and are cast to int for the dictionary indexer.
        /// </summary>
        protected override object GetMonitorItem(long id)
        { return base[(int)id]; }

        /// <summary>
        /// Registers "d" as an Int32 monitor search parameter labelled Division-ID, and adds no
        /// extra table records.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            ApplyAdditionalMonitorParameterToDefaultMonitorParameters(
                new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int32));
            return null;
        }

        /// <summary>
        /// A missing or non-numeric "d" leaves divisionId at 0, and no filtering is done. A
        /// positive id is appended to the title: "name=x" with d=5 becomes "name=x|division=5", and
        /// an empty title becomes ":division=5".
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, 
            ref List<FeederProduct> listItems, ref string extraTitleInfo)
        {
            int divisionId = 0;
            
            string valueDivisionId;
            if (parameters.TryGetValue(MonitorParameterDivisionId, out valueDivisionId))
                int.TryParse(valueDivisionId, out divisionId);

            if (0 < divisionId)
            {
                extraTitleInfo = string.Format(CultureInfo.InvariantCulture,
                    "{0}{1}division={2}",
                    extraTitleInfo,
                    (!string.IsNullOrEmpty(extraTitleInfo)) ? "|" : ":",
                    divisionId);

	            if (listItems == null)
					listItems = new List<FeederProduct>();

				int countList = listItems.Count;
	            FeederProduct featureFlagUpdate;

	            // An empty incoming list is filled by scanning the whole dictionary under its
	            // lock. A non-empty list is filtered in place instead.
	            if (countList == 0)
	            {
		            lock (_lockDictionary)
		            {
			            foreach (var keyValuePair in _dictionary)
			            {
				            featureFlagUpdate = keyValuePair.Value;
				            if (divisionId == featureFlagUpdate.DivisionId)
					            listItems.Add(featureFlagUpdate);
			            }
		            }
	            }
	            else
	            {
		            for (int i = 0; i < countList; ++i)
		            {
			            featureFlagUpdate = listItems[i];
			            if (divisionId != featureFlagUpdate.DivisionId)
			            {
				            // After RemoveAt, the next item shifts into index i. Decrementing i
				            // rechecks that slot, and decrementing countList keeps the bound in
				            // step with the shortened list.
				            listItems.RemoveAt(i--);
				            --countList;
			            }
		            }
	            }
			}
        }

        /// <summary>
        /// The query is built once and captures the local productId. Entity Framework reads the
        /// captured value each time the query is enumerated, so every foreach issues a fresh query
        /// for the current product. Inactive products are skipped. Each active product costs one
        /// round trip with a 60-second timeout.
        /// </summary>
        private void DoQueryAssociatedRequestHeaders()
        {
            var timer = new LoggerTimer(Log);
            var productId = 0;
            var totalProducts = _list.Count;
            var productIndex = 0;
            FeederProduct product;
            var context = GetHawkDataContext();
            IQueryable<AssociatedRequestHeader> query = context.AssociatedRequestHeader;
            context.CommandTimeout = 60;
            query = query.Where(c => (c.ObjectTypeId == (byte)ObjectType)
                                     && (c.ObjectId == productId));

            while (productIndex < totalProducts)
            {
                product = _list[productIndex++];
                if (!product.IsActive)
                    continue;
                productId = product.Id;
                foreach (var record in query)
                {
                    // When AddRequestHeader returns false, the rest of that product's rows are not
                    // read and the loop moves to the next product.
                    if (product.AddRequestHeader(new FeederAssociatedRequestHeaderFlyweight(record)))
                        timer.Counter++;
                    else
                    {
                        // don't add duplicates
                        break;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Uses the same per-product captured-id pattern as the request-header pass, here
        /// collecting synthetic location ids. Enumeration for a product stops at the first id that
        /// AddSyntheticLocationId rejects.
        /// </summary>
        private void DoQueryAssociatedSyntheticLocations()
        {
            var timer = new LoggerTimer(Log);
            var productId = 0;
            var totalProducts = _list.Count;
            var productIndex = 0;
            FeederProduct product;
            var context = GetHawkDataContext();
            IQueryable<AssociatedSyntheticLocation> query = context.AssociatedSyntheticLocation;
            context.CommandTimeout = 60;
            query = query.Where(c => (c.ObjectTypeId == (byte)ObjectType)
                                     && (c.ObjectId == productId));

            while (productIndex < totalProducts)
            {
                product = _list[productIndex++];
                if (!product.IsActive)
                    continue;
                productId = product.Id;
                foreach (var record in query)
                {
                    if (product.AddSyntheticLocationId(record.SyntheticLocationId))
                        timer.Counter++;
                    else
                    {
                        // don't add duplicates
                        break;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Uses the same per-product pattern, collecting synthetic location group ids. A rejected
        /// add ends that product's loop.
        /// </summary>
        private void DoQueryAssociatedSyntheticLocationGroups()
        {
            var timer = new LoggerTimer(Log);
            var productId = 0;
            var totalProducts = _list.Count;
            var productIndex = 0;
            FeederProduct product;
            var context = GetHawkDataContext();
            IQueryable<AssociatedSyntheticLocationGroup> query = context.AssociatedSyntheticLocationGroup;
            context.CommandTimeout = 60;
            query = query.Where(c => (c.ObjectTypeId == (byte)ObjectType)
                                     && (c.ObjectId == productId));

            while (productIndex < totalProducts)
            {
                product = _list[productIndex++];
                if (!product.IsActive)
                    continue;
                productId = product.Id;
                foreach (var record in query)
                {
                    if (product.AddSyntheticLocationGroupId(record.SyntheticLocationGroupId))
                        timer.Counter++;
                    else
                    {
                        // don't add duplicates
                        break;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Uses the same per-product pattern, with a long-typed productId captured to match the
        /// association's ObjectId, collecting custom test data element ids.
        /// </summary>
        private void DoQueryAssociatedCustomTestDataElements()
        {
            var timer = new LoggerTimer(Log);
            long productId = 0;
            var totalProducts = _list.Count;
            var productIndex = 0;
            FeederProduct product;
            var context = GetHawkDataContext();
            IQueryable<CustomTestDataElementAssociation> query = context.CustomTestDataElementAssociation;
            context.CommandTimeout = 60;
            query = query.Where(c => (c.ObjectTypeId == (byte)ObjectType)
                                     && (c.ObjectId == productId));

            while (productIndex < totalProducts)
            {
                product = _list[productIndex++];
                if (!product.IsActive)
                    continue;
                productId = product.Id;
                foreach (var record in query)
                {
                    if (product.AddCustomTestDataElementId(record.CustomTestDataElementId))
                        timer.Counter++;
                    else
                    {
                        // don't add duplicates
                        break;
                    }
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Runs one FirstOrDefault query per active product with a 20-second timeout. Only the
        /// first matching row is used to build the product's AssociatedAdvancedSettings.
        /// </summary>
        private void DoQueryAssociatedAdvancedSettings()
        {
            LoggerTimer timer = new LoggerTimer(Log);
            int productId = 0;
            var context = GetHawkDataContext();
            context.CommandTimeout = 20;
            var query = FeederUtilityEF.BuildAssociatedAdvancedSettingsQuery(context, ObjectType);
            query = query.Where(x => x.ObjectId == productId);

            foreach (FeederProduct product in _list.Where(x => x.IsActive))
            {                
                productId = product.Id;
                var first = query.FirstOrDefault();
                if (first != null)
                {
                    product.AssociatedAdvancedSettings = new FeederAssociatedAdvancedSettings(first);
                    timer.Counter++;
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Keeps the timeout from GetHawkDataContext. A query is only issued for active products
        /// whose advanced settings exist and carry the ApplyRegEx flag. The first match is attached
        /// to those settings.
        /// </summary>
        private void DoQueryAssociatedRegularExpression()
        {
            var timer = new LoggerTimer(Log);
            long productId = 0;
            var context = GetHawkDataContext();
            var query = FeederUtilityEF.BuildAssociatedRegularExpressionQuery(context, ObjectType);
            query = query.Where(x => x.ObjectId == productId);


            foreach (FeederProduct product in _list.Where(x => x.IsActive))
            {
                productId = product.Id;

                FeederAssociatedAdvancedSettings aas = product.AssociatedAdvancedSettings;
                if (aas == null)
                    continue;

                if (!aas.HasTestFlag(AvailableTestFlag.ApplyRegEx))
                    continue;
                
                var first = query.FirstOrDefault();
                if (first != null)
                {
                    aas.AssignRegexAssociation(first);
                    timer.Counter++;
                }
            }

            timer.Stop();
        }

        /// <summary>
        /// Stores the feed time in the config parameter named for the pass type.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Sets the job's property and the config parameter together, so the next delta pass
        /// resumes from the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// If the location group job exists, group ids are merged into the product's location-id
        /// dictionary; otherwise the direct ids are used. Returns null when there are no ids.
        /// Otherwise returns the distinct population ids of locations that are found in the
        /// location job and are active.
        /// </summary>
        private HashSet<short> GetSyntheticPopulationIds(FeederProduct product)
        {
            var locationJob = FeederSyntheticLocationJob.Instance;
            IDictionary<short, bool> dictionarySyntheticLocationIds = product.DictionarySyntheticLocationIds;
            var listSyntheticLocationGroupIds = product.ListSyntheticLocationGroupIds;
            var dictionaryMergedSyntheticLocationIds =
                FeederSyntheticLocationGroupJob.Instance?.MergeNodeGroupsToNodeDictionary(listSyntheticLocationGroupIds, dictionarySyntheticLocationIds) 
                ?? dictionarySyntheticLocationIds;

            if (dictionaryMergedSyntheticLocationIds.SafeCount() == 0)
                return null;

            var hashSetSyntheticPopulationIds = new HashSet<short>();
            FeederSyntheticLocation location;
            foreach (var pair in dictionaryMergedSyntheticLocationIds)
            {
                location = locationJob[pair.Key];
                if (location != null && location.IsActive)
                    hashSetSyntheticPopulationIds.Add(location.SyntheticPopulationId);
            }

            return hashSetSyntheticPopulationIds;
        }

        /// <summary>
        /// Copies only id, division, active flag, version and change date. The name is replaced
        /// with a fixed mask, and all other fields keep their defaults.
        /// </summary>
        private FeederProduct CreateLightRecord(FeederProduct original)
        {
            return new FeederProduct()
            {
                DivisionId = original.DivisionId,
                Id = original.Id,
                IsActive = original.IsActive,
                Name = "*****",
                Version = original.Version,
                ChangeDate = original.ChangeDate
            };
        }
    }
}
