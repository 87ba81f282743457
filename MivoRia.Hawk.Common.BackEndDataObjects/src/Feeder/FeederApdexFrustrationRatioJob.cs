using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Shared;
using MivoRia.Hawk.Common.DataObjects;
using System.Data;
using System.Data.Linq;
using MivoRia.Hawk.Common.CaptureServer.Library;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Globalization;


namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// This singleton job is responsible for loading, delta (and optionally full) feeding,
    /// and writing out merged apdex-frustration-ratio items.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public class FeederApdexFrustrationRatioJob : DictionaryDeltaFullFeederJob<int, FeederApdexFrustrationRatio>
    {
        /// <summary>
        /// Defines the class name for this object.
        /// </summary>
        public const string ClassName = "FeederApdexFrustrationRatioJob";


        /// <summary>
        /// The feeder job type
        /// </summary>
        private const string FeederJobType = "ApdexFrustrationRatio";

        /// <summary>
        /// The feeder file name.
        /// </summary>
        private const string FeederFileName = "feeder_apdex_frustration_ratio.dat.gz";

        /// <summary>
        /// Gets the Client-ID monitor parameter name.
        /// </summary>
        private const string MonitorParameterClientId = "c";

        /// <summary>
        /// Gets the Division-ID monitor parameter name.
        /// </summary>
        private const string MonitorParameterDivisionId = "d";

        /// <summary>
        /// Gets the Site-ID monitor parameter name.
        /// </summary>
        private const string MonitorParameterSiteId = "s";

        /// <summary>
        /// Gets the Test-ID monitor parameter name.
        /// </summary>
        private const string MonitorParameterTestId = "t";

        /// <summary>
        /// The minimum initial capacity of the threshold dictionaries.
        /// </summary>
        private const int DictionaryCapacityMin = 101;


        /// <summary>
        /// Gets the last delta feed (utc) configuration parameter name.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = 
            string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Gets the last delta feed (utc) configuration parameter description.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Gets the last full feed (utc) configuration parameter name.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc =
            string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Gets the last full feed (utc) configuration parameter description.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtcDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Gets the max-#-cached-items feeder-metric configuration parameter name.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics =
            string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// Gets the max-#-cached-items feeder-metric configuration parameter description.
        /// </summary>
        private static readonly string ParameterMaxCachedMetricsDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Gets the max change-date configuration parameter name.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc =
            string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        /// <summary>
        /// Gets the max change-date configuration parameter description.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Gets the run-frequency (delta) configuration parameter name.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        /// <summary>
        /// Gets the run-frequency (delta) configuration parameter description.
        /// </summary>
        private static readonly string ParameterRunFreqSecDeltaDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        /// <summary>
        /// Gets the run-frequency (full) configuration parameter name.
        /// </summary>
        private static readonly string ParameterRunFreqSecFull =
            string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        /// <summary>
        /// Gets the run-frequency (full) configuration parameter description.
        /// </summary>
        private static readonly string ParameterRunFreqSecFullDescription =
            string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Gets the list of monitor parameters supported by this container object.
        /// </summary>
        private static readonly List<MonitorParameter> ListMonitorParameters =
            new List<MonitorParameter>(4)
            {
                new MonitorParameter(MonitorParameterClientId, "Client-ID", MonitorParameter.DataType.Int32),
                new MonitorParameter(MonitorParameterDivisionId, "Division-ID", MonitorParameter.DataType.Int32),
                new MonitorParameter(MonitorParameterSiteId, "Site-ID", MonitorParameter.DataType.Int32),
                new MonitorParameter(MonitorParameterTestId, "Test-ID", MonitorParameter.DataType.Int32)
            };

        /// <summary>
        /// The lock object guarding the frustration-ratio items and dictionaries.
        /// </summary>
        private static object _lockApdexFrustrationRatio = new object();


        /// <summary>
        /// The current configuration parameter container that was used for parameter registrations
        /// for this object.
        /// </summary>
        private static ConfigParameterContainer _parameters = null;

        /// <summary>
        /// The max-cached-item feeder-job configuration parameter value that was last read.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// The delta run-frequency configuration parameter value that was last read.
        /// </summary>
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;

        /// <summary>
        /// The full run-frequency configuration parameter value that was last read.
        /// </summary>
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;


        /// <summary>
        /// The last delta feed (utc) configuration parameter value that was last read.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic = DateTime.MinValue;
        
        /// <summary>
        /// The last full feed (utc) configuration parameter value that was last read.
        /// </summary>
        private static DateTime _lastFullFeedUtcStatic = DateTime.MinValue;

        /// <summary>
        /// The max change date (utc) configuration parameter value that was last read.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic = DateTime.MinValue;

        /// <summary>
        /// The singleton instance of this object.
        /// </summary>
        private static FeederApdexFrustrationRatioJob _instance;

        /// <summary>
        /// Gets the singleton instance of this object.
        /// </summary>
        public static FeederApdexFrustrationRatioJob Instance { get { return _instance; } }


        /// <summary>
        /// Gets the #-of-client-specific-apdex-frustration-ratio items held by the optional <see cref="IConnectionFactory"/> dictionary
        /// object.  This will be zero if not applicable.
        /// </summary>
        public int CountClientFrustrationRatios
        {
            // The null check covers a state with no dictionary. In the shown code the field is
            // always assigned to a new dictionary.
            get
            {
                lock (_lockApdexFrustrationRatio)
                {
                    return _dictionaryClientFrustrationRatios?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// Gets the #-of-division-specific-apdex-frustration-ratio items held by the optional <see cref="IConnectionFactory"/> dictionary
        /// object.  This will be zero if not applicable.
        /// </summary>
        public int CountDivisionFrustrationRatios
        {
            get
            {
                lock (_lockApdexFrustrationRatio)
                {
                    return _dictionaryDivisionFrustrationRatios?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// Gets the #-of-site-specific-apdex-frustration-ratio items held by the optional <see cref="IConnectionFactory"/> dictionary
        /// object.  This will be zero if not applicable.
        /// </summary>
        public int CountSiteFrustrationRatios
        {
            get
            {
                lock (_lockApdexFrustrationRatio)
                {
                    return _dictionarySiteFrustrationRatios?.Count ?? 0;
                }
            }
        }

        /// <summary>
        /// Gets the #-of-test-specific-apdex-frustration-ratio items held by the optional <see cref="IConnectionFactory"/> dictionary
        /// object.  This will be zero if not applicable.
        /// </summary>
        public int CountTestFrustrationRatios
        {
            get
            {
                lock (_lockApdexFrustrationRatio)
                {
                    return _dictionaryTestFrustrationRatios?.Count ?? 0;
                }
            }
        }


        /// <summary>
        /// Gets a unique name that can be used to identify this monitor query object. 
        /// This name is single-worded and only uses CamelCase or lower-case characters.
        /// </summary>
        public override string MonitorName
        {
            get
            {
                return "apdex-frustration-ratio";
            }
        }

        /// <summary>
        /// Gets a description of the monitor query object and its expected data return.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return
                    string.Format(CultureInfo.InvariantCulture,
                        "{0}\n" +
                        "Use the following parameters to lookup a specific apdex-frustration-ratio:\n" +
                        "\t> {1} = Client-ID\n" +
                        "\t> {2} = Division-ID\n" +
                        "\t> {3} = Site-ID (if set, overrides the Test-ID value)\n" +
                        "\t> {4} = Test-ID\n",
                        string.Format(CultureInfo.InvariantCulture,
                            "Displays either the {0} totals or a specific {0}'s detailed information " +
                            " via the parameter 'id', provided that the process is not a feeder process.\n" +
                            "Alternatively, you can also search by name via the case-insensitive, " +
                            "regular-expression parameter 'name', provided the class type possesses " +
                            "an 'IName' interface.\n" +
                            "Use the format parameter 'fmt' to return the matched results in another format besides HTML (like 'json').",
                                        FeederJobType),
                        MonitorParameterClientId, MonitorParameterDivisionId,
                        MonitorParameterSiteId, MonitorParameterTestId);
            }
        }


        /// <summary>
        /// The dictionary of client-specific-apdex-frustration-ratio items parsed from the latest feed files.  
        /// The reference to this dictionary never changes throughout the object's lifetime; however,
        /// it is treated as a copy-on-write object, so if it needs to be updated, we 
        /// make a copy, update the copy, and then reassign this value to the copy.
        /// Key=Client-ID, Value=Frustration Ratio Item.
        /// </summary>
        private Dictionary<long, FeederApdexFrustrationRatio> _dictionaryClientFrustrationRatios = new Dictionary<long, FeederApdexFrustrationRatio>();

        /// <summary>
        /// The dictionary of division-specific-apdex-frustration-ratio items parsed from the latest feed files.  
        /// The reference to this dictionary never changes throughout the object's lifetime; however,
        /// it is treated as a copy-on-write object, so if it needs to be updated, we 
        /// make a copy, update the copy, and then reassign this value to the copy.
        /// Key=Division-ID, Value=Apdex Ratio.
        /// </summary>
        private Dictionary<long, FeederApdexFrustrationRatio> _dictionaryDivisionFrustrationRatios = new Dictionary<long, FeederApdexFrustrationRatio>();

        /// <summary>
        /// The dictionary of site-specific-apdex-frustration-ratio items parsed from the latest feed files.  
        /// The reference to this dictionary never changes throughout the object's lifetime; however,
        /// it is treated as a copy-on-write object, so if it needs to be updated, we 
        /// make a copy, update the copy, and then reassign this value to the copy.
        /// Key=Site-ID, Value=Apdex Ratio.
        /// </summary>
        private Dictionary<long, FeederApdexFrustrationRatio> _dictionarySiteFrustrationRatios = new Dictionary<long, FeederApdexFrustrationRatio>();

        /// <summary>
        /// The dictionary of test-specific-apdex-frustration-ratio items parsed from the latest feed files.  
        /// The reference to this dictionary never changes throughout the object's lifetime; however,
        /// it is treated as a copy-on-write object, so if it needs to be updated, we 
        /// make a copy, update the copy, and then reassign this value to the copy.
        /// Key=Test-ID, Value=Apdex Ratio.
        /// </summary>
        private Dictionary<long, FeederApdexFrustrationRatio> _dictionaryTestFrustrationRatios = new Dictionary<long, FeederApdexFrustrationRatio>();

        /// <summary>
        /// True if the last writing query found new data to write.
        /// </summary>
        private bool _hasNewDataToWrite;

        /// <summary>
        /// The machine job object used to send files to the appropriate servers for updating.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// The system-wide frustration ratio item parsed from the latest feed files.  On the server side, this item is located
        /// in the first record of the DB table.
        /// </summary>
        private FeederApdexFrustrationRatio _systemFrustrationRatio;


        /// <summary>
        /// Class constructor.
        /// </summary>
        /// <param name="useConnection">
        /// True if the <see cref="IConnectionFactory"/> connection object is to be used.
        /// </param>
        /// <param name="useConnectionWithDictionary">
        /// True if the <see cref="IConnectionFactory"/> connection object with dictionary is to be used.
        /// </param>
        protected FeederApdexFrustrationRatioJob(bool useConnection, bool useConnectionWithDictionary) : 
            base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }


        /// <summary>
        /// Adds the necessary configuration container object parameters for use by this singleton object.  
        /// This static method should be called just once when the <see cref="Init"/> method
        /// is called.
        /// </summary>
        /// <param name="parameters">
        /// The parameters to add to when adding to this object's needs.
        /// </param>
        /// <param name="isHost">The host server flag</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into this container.
            // AddParameters must run, and with isHost false, before any writing run. Otherwise
            // those keys are not registered.
            _parameters = parameters;

            // Only a non-host process registers the run-frequency and feed-time parameters. On a
            // host, the related statics keep their defaults or last values.
            ConfigParameter runFreqSecDelta = null;
            ConfigParameter runFreqSecFull = null;
            if (!isHost)
            {
                runFreqSecDelta = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                // These handlers copy each parameter into a static field, which Initialize later
                // pushes into the instance.
                runFreqSecDelta.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(runFreqSecDelta);

                runFreqSecFull = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                runFreqSecFull.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(runFreqSecFull);

                ConfigParameter lastDeltaFeedUtc = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.Both);
                lastDeltaFeedUtc.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(lastDeltaFeedUtc);

                ConfigParameter lastFullFeedUtc = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.Both);
                lastFullFeedUtc.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(lastFullFeedUtc);

                ConfigParameter maxChangeDatePrevUtc = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.Both);
                maxChangeDatePrevUtc.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(maxChangeDatePrevUtc);

            }

            ConfigParameter maxCachedMetrics = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            maxCachedMetrics.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(maxCachedMetrics);
        }

        /// <summary>
        /// Initializes the singleton object if it hasn't been initialized.  Throws a <see cref="SingletonAlreadyInitializedException"/>
        /// if it has been initialized already.
        /// </summary>
        /// <exception cref="SingletonAlreadyInitializedException"></exception>
        public static FeederApdexFrustrationRatioJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initializes the singleton object if it hasn't been initialized.  Throws a <see cref="SingletonAlreadyInitializedException"/>
        /// if it has been initialized already.
        /// </summary>
        /// <param name="useConnection">Indicates if connection use.</param>
        /// <param name="useConnectionWithDictionary">Indicates if connection-with-dictionary use.</param>
        public static FeederApdexFrustrationRatioJob Init(bool useConnection,
            bool useConnectionWithDictionary)
        {
            // Creation and registration with the monitor happen under the same lock. A second Init
            // always throws, even with different flags.
            lock (_lockApdexFrustrationRatio)
            {
                if (_instance == null)
                {
                    _instance = new FeederApdexFrustrationRatioJob(useConnection, useConnectionWithDictionary);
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
        /// Initializes the object.
        /// </summary>
        protected override void Initialize()
        {
            // Copies the static configuration values before base.Initialize, which presumably uses
            // them.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Stored feed times are passed through ChangeDateLimits.Validate before use. A
                // default of DateTime.MinValue is therefore brought into that range before it
                // becomes a delta resume point.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // Reads the machine singleton at this point. If it is not yet created,
            // _feederMachineJob stays null, and files are then not sent.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Creates the appropriate header object for this file.
        /// </summary>
        /// <returns>
        /// The header object to use in reading/writing header information.  May return null if
        /// this job does not support headers.
        /// </returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header version argument 2 must agree with what readers of this file expect.
            return new DeltaFullFeederFileHeader(2);
        }


        /// <summary>
        /// Performs the job (writing).
        /// </summary>
        /// <returns>
        /// True if there is no additional delta run time on the next run, false otherwise.
        /// </returns>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // Reset before the base writing run, because DoWorkWritingQuery sets it only when it
            // found data.
            _hasNewDataToWrite = false;

            bool ret = base.DoWorkWriting();

            // The output file is sent only after a successful write, and only if the machine job
            // was available at Initialize.
            if (ret && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, 
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServices);
            }

            //immediately after writing (not reading), send the threshold to the dictionaries
            if (ret && _hasNewDataToWrite && UseConnectionWithDictionary)
            {
                UpdateThresholdContainers();
            }

            return ret;
        }

        /// <summary>
        /// Performs the writing part of the job by querying the database for new/updated items.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            bool isDelta = CurrentIsDelta;

            ILogger log = Log;
            LoggerTimer timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection connection = Connection;
            HawkDataContext context = new HawkDataContext(connection);
            ITable<ApdexFrustrationRatio> table = context.ApdexFrustrationRatio;

            FeederApdexFrustrationRatio feederItem;

            IQueryable<ApdexFrustrationRatio> query = null;


            DateTime utcQueryStart = timer.UtcStartTime;
            // Ends the window DeltaFeedFutureBufferSec past the query start. Rows stamped slightly
            // ahead of this server's clock are then still included.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);

            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime minTouchDate = DateTime.MinValue;
            List<long> deletedIds = null;

            bool hasResultsFromQuery = false;

            // Starts the delta window DeltaFeedBackwardsBufferSec before the last resume point.
            // Rows whose change date was written late are then picked up again. Re-adding an
            // already fed row is expected here. For example, with a resume point of 12:00:00 and a
            // 60 second buffer, the window starts at 11:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // Sets a 300 second command timeout because a full feed scans the whole table.
            context.CommandTimeout = 300;

            if (isDelta)
            {
                query = table.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // The full feed takes only rows with status 0 and does not use the change-date
                // window. Rows with other statuses are simply absent from a full file.
                query = table.Where(c => c.StatusTypeId == 0);
            }

            foreach (var item in query)
            {
                if (isDelta)
                {
                    hasResultsFromQuery = true;
                }

                feederItem = new FeederApdexFrustrationRatio(item);

                Add(feederItem);

                if (feederItem.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = feederItem.ChangeDate;
                }
            }

            if (isDelta)
            {
                // In a delta run, rows deleted within the same window are fed as id-only items.
                // The id is narrowed to int, so receivers can drop them. Deletions do not set
                // hasResultsFromQuery, so a window holding only deletions does not move the resume
                // point or the last-feed time.
                deletedIds = ChangeLogUtility.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.ApdexFrustrationRatio,
                    connection, log, ref minTouchDate);

                if (deletedIds != null)
                {
                    foreach (long id in deletedIds)
                    {
                        feederItem = new FeederApdexFrustrationRatio((int)id);
                        Add(feederItem);
                    }
                }
            }

            // Bookkeeping moves only when something was added. For a delta run, the database query
            // itself must also have returned rows. _hasNewDataToWrite gates the threshold rebuild
            // in DoWorkWriting.
            if (0 < CountList && ((!isDelta) || hasResultsFromQuery))
            {
                // Resumes from the newest change date seen, but never later than the query start.
                // Rows dated into the future buffer are then queried again on the next delta. For
                // example, a query start of 10:00 and a max change date of 10:00:20 stores 10:00.
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    //for the full, we still need to update this for the delta resumption location
                    //for the delta, it also can be used to backup the future delta buffer time
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDate));
                }

                UpdateLastFeedUtc(isDelta);

                timer.Counter = CountList;

                _hasNewDataToWrite = true;
            }

            timer.Stop();
        }

        /// <summary>
        /// Performs the job (reading).
        /// </summary>
        /// <returns>
        /// True if there is no additional delta run time on the next run, false otherwise.
        /// </returns>
        protected override bool DoWorkReading()
        {
            bool ret = base.DoWorkReading();

            // The rebuild must follow the base read, because it enumerates the dictionary that the
            // read fills.
            if (ret)
            {
                //update this *after* the reading is complete
                UpdateThresholdContainers();
            }

            return ret;
        }

        /// <summary>
        /// Gets the change date for the specified value.
        /// </summary>
        /// <param name="value">
        /// The value to get the change date for.
        /// </param>
        /// <returns>
        /// The change date value.
        /// </returns>
        protected override DateTime GetChangeDate(FeederApdexFrustrationRatio value)
        {
            return value.ChangeDate;
        }


        /// <summary>
        /// Gets the monitor item for the specified id.
        /// </summary>
        /// <param name="id">The id to get an item for.</param>
        /// <returns>The monitor item.</returns>
        protected override object GetMonitorItem(long id)
        {
            // A monitor id outside the int range is narrowed by the cast before the lookup.
            return this[(int)id];
        }

        /// <summary>
        /// Creates additional table records for search links used for monitor searches and
        /// returns the result.
        /// </summary>
        /// <returns>
        /// The created search table records.
        /// </returns>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordsForSearchOnClick(ListMonitorParameters,
                false);
        }

        /// <summary>
        /// Gets the monitor content key/value record contents specific to this class in addition to
        /// the base class content.
        /// </summary>
        /// <param name="format">Specifies the format that the content should be returned in</param>
        /// <returns>
        /// The monitor content key/value records.
        /// </returns>
        protected override string GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.Append(base.GetMonitorContentKeyValueRecords(format));

            lock (_lockApdexFrustrationRatio)
            {
                // Lock is re-entrant, so the Count properties called inside it reacquire the same
                // lock. All five values shown come from one consistent snapshot.
                writer.TableKeyValueRecord("System-Frustration-Ratio", 
                    _systemFrustrationRatio != null? 
                        MonitorQuerySingleton.GetMonitorHeaderContentFooter<FeederApdexFrustrationRatio>(format, _systemFrustrationRatio) :
                            "&nbsp;");
                writer.TableKeyValueRecord("Count-Client-Frustration-Ratios", CountClientFrustrationRatios);
                writer.TableKeyValueRecord("Count-Division-Frustration-Ratios", CountDivisionFrustrationRatios);
                writer.TableKeyValueRecord("Count-Test-Frustration-Ratios", CountTestFrustrationRatios);
                writer.TableKeyValueRecord("Count-Site-Frustration-Ratios", CountSiteFrustrationRatios);
            }

            return writer.ToString();
        }

        /// <summary>
        /// Performs the query-string and/or from-file parameter processing and then returns
        /// this object's content.
        /// </summary>
        /// <param name="format">The requested monitor format to return the content.</param>
        /// <param name="parameters">The query-string/from-file passed arguments.</param>
        /// <param name="extraTitleInfo">An output parameter for extra title information.</param>
        /// <returns>
        /// String containing the monitor content for this item.
        /// </returns>
        public override string GetMonitorContentWithParameters(MonitorFormat format, IDictionary<string, string> parameters, 
            ref string extraTitleInfo)
        {
            //these variables can have their values changed based on http query var parameters
            int clientId = 0;
            int divisionId = 0;
            int siteId = 0;
            long testId = 0;

            string strTemp;

            //look for client-id in the http query string parameters
            if (parameters.TryGetValue(MonitorParameterClientId, out strTemp))
            {
                int.TryParse(strTemp, out clientId);
            }

            //look for division-id in the http query string parameters
            if (clientId == 0 && parameters.TryGetValue(MonitorParameterDivisionId, out strTemp))
            {
                int.TryParse(strTemp, out divisionId);
            }

            //look for site-id in the http query string parameters
            if (clientId == 0 && divisionId == 0 && parameters.TryGetValue(MonitorParameterSiteId, out strTemp))
            {
                int.TryParse(strTemp, out siteId);
            }

            //look for test-id in the http query string parameters
            if (clientId == 0 && divisionId == 0 && siteId == 0 && parameters.TryGetValue(MonitorParameterTestId, out strTemp))
            {
                long.TryParse(strTemp, out testId);
            }

            // With no positive id, the base monitor page handles the request, including the id and
            // name searches.
            if (0 < clientId || 0 < divisionId ||
                0 < siteId || 0 < testId)
            {
                HtmlWriter writer = new HtmlWriter();

                bool siteSearch = 0 < siteId;
                long apdexId = siteSearch ? siteId : testId;

                writer.Table().TableKeyValueHeader();

                writer.Append(GetMonitorContentKeyValueRecords(format));

                if (0 < clientId)
                {
                    extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "client:{0}", clientId);
                    writer.TableKeyValueRecord("Client-ID", clientId);
                }
                else if (0 < divisionId)
                {
                    extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "division:{0}", divisionId);
                    writer.TableKeyValueRecord("Division-ID", divisionId);
                }
                else
                {
                    extraTitleInfo = string.Format(CultureInfo.InvariantCulture, "{0}:{1}", (siteSearch ? "site" : "test"), apdexId);
                    writer.TableKeyValueRecord((siteSearch ? "Site" : "Test") + "-ID", apdexId);
                }

                writer.TableEnd().Hr();

                // The division id is passed only when no client id was given. A client-only search
                // therefore finds no division and returns the client entry, else the system ratio
                // or the default. The client id is never combined with a division.
                FeederApdexFrustrationRatio fr = GetFrustrationRatio(clientId, divisionId, 
                    apdexId, siteId > 0);

                if (fr !=  null)
                {
                    writer.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, fr));
                }
                else
                {
                    writer.Bold("No Match");
                }

                return writer.ToString();
            }

            return base.GetMonitorContentWithParameters(format, parameters, ref extraTitleInfo);
        }

        /// <summary>
        /// Gets the frustration-ratio for the specified parameters, defaulting out any non-matching parameters 
        /// up through the hierarchy.
        /// </summary>
        /// <param name="clientId">The client-ID.</param>
        /// <param name="divisionId">The division-ID.</param>
        /// <param name="testOrSiteId">The site-ID or test-ID.</param>
        /// <param name="isGlimpse">True to indicate the site search.</param>
        /// <returns>
        /// The apdex frustration ratio item.  If there are no dictionaries or no item is set, the system frustration ratio 
        /// is returned and if that's null, a new default object is returned.
        /// </returns>
        public FeederApdexFrustrationRatio GetFrustrationRatio(int clientId, int divisionId, long testOrSiteId, bool isGlimpse = false)
        {
            FeederApdexFrustrationRatio ret = null;

            lock (_lockApdexFrustrationRatio)
            {
                //check test/site
                if (0 < testOrSiteId)
                {
                    // isGlimpse picks the site dictionary instead of the test dictionary. The same
                    // id value is looked up in only one of them.
                    if (!isGlimpse)
                    {
                        _dictionaryTestFrustrationRatios?.TryGetValue(testOrSiteId, out ret);
                    }
                    else
                    {
                        _dictionarySiteFrustrationRatios?.TryGetValue(testOrSiteId, out ret);
                    }
                }

                if (ret == null)
                {
                    //check division ratio
                    if (0 < divisionId)
                    {
                        _dictionaryDivisionFrustrationRatios?.TryGetValue(divisionId, out ret);
                    }
                    //check client ratio
                    if (ret == null && 0 < clientId)
                    {
                        _dictionaryClientFrustrationRatios?.TryGetValue(clientId, out ret);
                    }
                    if (ret == null)
                    {
                        //check system ratio
                        ret = _systemFrustrationRatio;
                    }
                }

                // Never returns null. When no level matched and there is no system item, the
                // shared default item is returned.
                if (ret == null)
                {
                    ret = FeederApdexFrustrationRatio.DefaultFrustrationRatio;
                }
            }

            return ret;
        }

        /// <summary>
        /// Updates the last feed (delta or full) in utc.
        /// </summary>
        /// <param name="isDelta">
        /// True if setting the most recent delta feed, false otherwise.
        /// </param>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Storing through the parameter container also fires OnSetValue, which updates the
                // matching static field. This assumes the container persists set values, which is
                // not shown here.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates the max change date (utc).
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates both the live instance value and the stored parameter, so a restart resumes
            // from the same point.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Updates this object's optional dictionary with the latest information, if it has been configured to use one.
        /// </summary>
        private void UpdateThresholdContainers()
        {
            LoggerTimer timer = new LoggerTimer(Log);

            FeederApdexFrustrationRatio newSystemRatio = null;

            FeederApdexFrustrationRatio fr;

            int clientCount = 0;
            int clientDictCount = 0;
            int divisionCount = 0;
            int divisionDictCount = 0;
            int siteCount = 0;
            int siteDictCount = 0;
            int testCount = 0;
            int testDictCount = 0;

            lock (_lockApdexFrustrationRatio)
            {
                clientDictCount = _dictionaryClientFrustrationRatios?.Count ?? 0;
                divisionDictCount = _dictionaryDivisionFrustrationRatios?.Count ?? 0;
                siteDictCount = _dictionarySiteFrustrationRatios?.Count ?? 0;
                testDictCount = _dictionaryTestFrustrationRatios?.Count ?? 0;
            }

            // Presizes each new dictionary to twice the previous count plus one, with a floor of
            // 101. For example, 40 earlier client items gives max(101, 81) = 101, and 500 gives
            // 1001. The previous counts serve only as a size hint, so a stale count just costs a
            // resize.
            Dictionary<long, FeederApdexFrustrationRatio> newClientDict =
                new Dictionary<long, FeederApdexFrustrationRatio>(Math.Max(DictionaryCapacityMin, 1 + 2 * clientDictCount));
            Dictionary<long, FeederApdexFrustrationRatio> newDivisionDict =
                new Dictionary<long, FeederApdexFrustrationRatio>(Math.Max(DictionaryCapacityMin, 1 + 2 * divisionDictCount));
            Dictionary<long, FeederApdexFrustrationRatio> newSiteDict =
                new Dictionary<long, FeederApdexFrustrationRatio>(Math.Max(DictionaryCapacityMin, 1 + 2 * siteDictCount));
            Dictionary<long, FeederApdexFrustrationRatio> newTestDict =
                new Dictionary<long, FeederApdexFrustrationRatio>(Math.Max(DictionaryCapacityMin, 1 + 2 * testDictCount));

            // Reads the base feeder dictionary under its own lock, while this class's lock is held
            // only briefly before and after. The two locks are never held together here, so
            // monitor readers are not blocked during the rebuild. The new dictionaries are built
            // privately and published only at the end.
            lock (_lockDictionary)
            {
                if (_dictionary != null)
                {
                    foreach (KeyValuePair<int, FeederApdexFrustrationRatio> kvp in _dictionary)
                    {
                        fr = kvp.Value;
                        ++timer.Counter;
                        // Sorts each item by its object type into the matching lookup. Items of
                        // any other type are counted by the timer but not stored. Several
                        // system-level items in the base dictionary leave the last one enumerated
                        // as the system ratio. Items for the same type and id overwrite each
                        // other, so the count can exceed the dictionary size.
                        switch ((AvailableObjectType)fr.ObjectTypeId)
                        {
                            //system
                            case AvailableObjectType.Hawk:
                                newSystemRatio = fr;
                                break;
                            //client
                            case AvailableObjectType.Client:
                                newClientDict[fr.ObjectId] = fr;
                                ++clientCount;
                                break;
                            //division
                            case AvailableObjectType.Division:
                                newDivisionDict[fr.ObjectId] = fr;
                                ++divisionCount;
                                break;
                            //test
                            case AvailableObjectType.Test:
                                newTestDict[fr.ObjectId] = fr;
                                ++testCount;
                                break;
                            //site
                            case AvailableObjectType.Site:
                                newSiteDict[fr.ObjectId] = fr;
                                ++siteCount ;
                                break;
                        }
                    }
                }
            }

            //atomic assignment
            lock (_lockApdexFrustrationRatio)
            {
                _systemFrustrationRatio = newSystemRatio;
                _dictionaryClientFrustrationRatios = newClientDict;
                _dictionaryDivisionFrustrationRatios = newDivisionDict;
                _dictionarySiteFrustrationRatios = newSiteDict;
                _dictionaryTestFrustrationRatios = newTestDict;
            }

            timer.Suffix =
                "has_system_item=" + (newSystemRatio != null? "y" : "n") + ", " +
                string.Format(CultureInfo.InvariantCulture,"clients={0}, ", clientCount) +
                string.Format(CultureInfo.InvariantCulture, "divisions={0}, ", divisionCount) +
                string.Format(CultureInfo.InvariantCulture, "sites={0}, ", siteCount) +
                string.Format(CultureInfo.InvariantCulture, "tests={0}", testCount);

            timer.Stop();
        }
    }
}
