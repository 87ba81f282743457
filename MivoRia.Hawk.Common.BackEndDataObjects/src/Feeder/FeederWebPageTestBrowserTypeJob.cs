namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    using MivoRia.Common.Core.Configuration;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Log;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Common.Server.Feeder;
    using MivoRia.Hawk.Common.DataObjectsEF;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using System;
    using System.Data;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// This is the feeder job that maps, writes, and feeds our WebPageTestFeeders to be read by the respective proxy servers.
    /// </summary>
    public class FeederWebPageTestBrowserTypeJob : DictionaryDeltaFullFeederJob<int, FeederWebPageTestBrowserType>
    {
        /// <summary>
        /// The class name.
        /// </summary>
        public const string ClassName = "FeederWebPageTestBrowserTypeJob";

        /// <summary>
        /// The feeder job type.
        /// </summary>
        private const string FeederJobType = "WptBrowserType";

        /// <summary>
        /// The feeder filename.
        /// </summary>
        private const string FeederFileName = "feeder_wpt_browser_type.dat.gz";

        /// <summary>
        /// The parameter 'last-delta-feed-utc'.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        /// <summary>
        /// The parameter description 'last-delta-feed-utc'.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// The parameter 'last-full-feed-utc'.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        /// <summary>
        /// The parameter description 'last-full-feed-utc'.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// The parameter 'max-cached-feeder-metrics'.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// The parameter description 'max-cached-feeder-metrics'.
        /// </summary>
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// The parameter 'max-change-date-prev-utc'.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        /// <summary>
        /// The parameter description 'max-change-date-prev-utc'.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// The parameter 'run-frequency-seconds-delta'.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        /// <summary>
        /// The parameter description 'run-frequency-seconds-delta'.
        /// </summary>
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        /// <summary>
        /// The parameter 'run-frequency-seconds-full'.
        /// </summary>
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        /// <summary>
        /// The parameter description 'run-frequency-seconds-full'.
        /// </summary>
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// The configuration parameters.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// The last delta-feed feed-time processed statically.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;

        /// <summary>
        /// The last full-feed feed-time processed statically.
        /// </summary>
        private static DateTime _lastFullFeedUtcStatic;

        /// <summary>
        /// The max change-time from the previous job executed statically.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// The maximum number of cached feeder metrics.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// The delta-feed frequency in seconds, statically set.
        /// </summary>
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;

        /// <summary>
        /// The full-feed frequency in seconds, statically set.
        /// </summary>
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Lock object to be used when pseudo-synchronization is needed for multiple threads.
        /// </summary>
        protected static object _lockTest = new object();

        /// <summary>
        /// The singleton instance for the feeder wpt browser type job.
        /// </summary>
        protected static FeederWebPageTestBrowserTypeJob _instance;

        /// <summary>
        /// Gets the Singleton instance.
        /// </summary>
        public static FeederWebPageTestBrowserTypeJob Instance
        {
            get
            {
                return _instance;
            }
        }

        /// <summary>
        /// Gets the name of the monitor.
        /// </summary>
        public override string MonitorName
        {
            get
            {
                return "wpt-browser-type";
            }
        }

        /// <summary>
        /// Gets the description of the monitor.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process." +
                    "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                    "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FeederWebPageTestBrowserTypeJob" /> class.
        /// </summary>
        /// <param name="useConnection">Determines whether to use a database connection.</param>
        /// <param name="useConnectionWithDictionary">Determines whether to use a connection with dictionary.</param>
        protected FeederWebPageTestBrowserTypeJob(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The file name ends in .gz, so the output has to be written compressed for the name
            // to match the content.
            IsCompressed = true;
        }

        /// <summary>
        /// Static method that allows us to add parameters.
        /// </summary>
        /// <param name="parameters">The configuration parameters to query for.</param>
        /// <param name="isHost">Indicating whether or not it is a host feeder process.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // The container is kept so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can
            // write progress back; they throw if this was never called.
            _parameters = parameters;

            ConfigParameter parameter;

            // If not a host, then read the delta-feed and full-feed run-frequencies:
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                parameter.OnSetValue += new EventHandler((sender, e) => {
                        // The handler updates only the static; a running instance sees the new
                        // value only after Initialize runs again.
                        _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                });
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += new EventHandler((sender, e) => {
                        _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                });
                parameters.Add(parameter);

                // The default is DateTime.MinValue, and Initialize clamps it through
                // ChangeDateLimits before use.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.PermitDateTime);
                parameter.OnSetValue += new EventHandler((sender, e) => {
                        _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                });
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.PermitDateTime);
                parameter.OnSetValue += new EventHandler((sender, e) => {
                        _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                });
                parameters.Add(parameter);

                // Whatever value is persisted here is where the next delta query starts, less the
                // backwards buffer.
                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.PermitDateTime);
                parameter.OnSetValue += new EventHandler((sender, e) => {
                        _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                });
                parameters.Add(parameter);
            }

            // Add the max-cached-metric parameter:
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += new EventHandler((sender, e) => {
                    _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            });
            parameters.Add(parameter);
        }

        /// <summary>
        /// Static method that returns a singleton for this class.
        /// </summary>
        /// <param name="useConnection">To determine if we will use a connection or not.</param>
        /// <returns>The newly created instance.</returns>
        public static FeederWebPageTestBrowserTypeJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Static method that returns a singleton for this class.
        /// </summary>
        /// <param name="useConnection">To determine if we will use a connection or not.</param>
        /// <param name="useConnectionWithDictionary">Use connection with dictionary?</param>
        /// <returns>The newly created instance.</returns>
        public static FeederWebPageTestBrowserTypeJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes creation and registration with the monitor happen once; a second Init
            // throws instead of returning the existing instance.
            lock (_lockTest)
            {
                if (_instance == null)
                {
                    _instance = new FeederWebPageTestBrowserTypeJob(useConnection, useConnectionWithDictionary);

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            // The statics are clamped before they are copied, so an out-of-range value read from
            // configuration cannot reach the instance.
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

            // base.Initialize runs last so that it sees the copied times and frequencies.
            base.Initialize();
        }

        /// <summary>
        /// Creates the file header.
        /// </summary>
        /// <returns>The created file header.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The value 6 is passed to the header as it stands; readers of the file depend on the
            // header, so it must not change independently of them.
            return new DeltaFullFeederFileHeader(6);
        }

        /// <summary>
        ///   Performs the actual feeding of the data. If set to true, it writes a new one every time, 
        ///   otherwise it appends a data file.
        /// </summary>
        /// <returns>True if successful, false if not.</returns>
        protected override bool DoWorkWriting()
        {
            // The job stops when the machine job rejects it, so nothing is written or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, FeederMachineJob.Instance))
                return false;

            var success = base.DoWorkWriting();

            // Send the data files:
            if (success && FeederMachineJob.Instance != null)
            {
                // A file is sent only after a successful write and only when a machine job exists;
                // on failure the previous file on the servers stays in place.
                FeederMachineJob.Instance.SendFileToServers(DirectoryOutputFileName, FileName,
                                                            FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return success;
        }

        /// <summary>
        /// Performs the writing query of the data to be stored by the feeder singleton.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            // Read once so that the query, the metrics and the time update all follow the same
            // mode.
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;

            // The second argument, 300, is passed as it stands to the context helper.
            var context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            var objects = context
                            .WptBrowserType;

            FeederWebPageTestBrowserType buffer;

            // If a delta, use the delta-change-time; otherwise, process all active objects:
            IQueryable<WptBrowserType> query;

            var startOfTimer = timer.UtcStartTime;
            // The end of the window reaches DeltaFeedFutureBufferSec past the timer start; for
            // example, a start of 12:00:00 and a buffer of 60 give an end before 12:01:00.
            var utcQueryEnd = startOfTimer.AddSeconds(DeltaFeedFutureBufferSec);

            DateTime changeDateMax = DateTime.MinValue;

            // Taken before the query, so an update made during this run cannot move the window
            // this run uses.
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc; // Intentionally cache it beforehand
            var lastDeletedChangeDate = DateTime.MinValue;

            var isNewDeletedObjectSinceLastCycle = false;

            // The start is moved back by the backwards buffer so that rows committed late with an
            // older change time are picked up again; for example, a previous max of 12:00:00 and a
            // buffer of 30 start at 11:59:30.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if (isDelta)
            {
                // A delta reads every status in the window, so rows that became inactive are fed
                // with IsActive false.
                query = objects.Where(x =>
                    x.ChangeDate >= maxChangeDatePrevUtcPlusBuffer &&
                    x.ChangeDate < utcQueryEnd
                );
            }
            else
            { // If it isn't a delta, need to only query active browser type.
                // A full run reads active rows only, so inactive types are absent from a full file
                // rather than marked inactive.
                query = objects.Where(x => x.StatusTypeId == (sbyte)AvailableStatusType.Active);
            }

            // Read the data from the data source appropriately. If the data set is an append, then only read the latest data set:
            foreach (var row in query)
            {
                if (isDelta)
                {
                    // This is a new sign that we got new data
                    isNewDeletedObjectSinceLastCycle = true;
                }

                buffer = new FeederWebPageTestBrowserType(row);
                Add(buffer);

                // The maximum tracks ChangeDate, so an update to an older row moves the resume
                // point forward.
                if (row.ChangeDate > changeDateMax)
                {
                    changeDateMax = row.ChangeDate;
                }
            }
            
            // Const that decodes into 182, which stands for ObjectTypeCode.WptBrowserType that is the 'typecode' of this feeder.
            const AvailableObjectType oTypeId = (AvailableObjectType)182;

            // Deletions come from the change log within the same buffered window as the row query.
            if (isDelta)
            {
                // Check for deleted type codes and add to the feeder metrics.
                var mostRecentObjectsIDs = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                        maxChangeDatePrevUtcPlusBuffer,
                        utcQueryEnd,
                        oTypeId,
                        connection,
                        log,
                        ref lastDeletedChangeDate,
                        true);

                if (mostRecentObjectsIDs != null)
                {
                    // Deleted ids are added as id-only placeholders; each one replaces an entry
                    // with the same key.
                    foreach (var id in mostRecentObjectsIDs)
                    {
                        buffer = new FeederWebPageTestBrowserType((int)id);
                        Add(buffer);
                    }
                }
            }          

            // Progress is saved only when something was added; in a delta run it also needs at
            // least one changed row, so deletions alone do not advance it.
            if (CountList > 0 && (!isDelta || (isDelta && isNewDeletedObjectSinceLastCycle)))
            {                                                                
                    // MinValue means no row was read, so the resume point is left alone and is
                    // never reset to the minimum.
                    if (!changeDateMax.Equals(DateTime.MinValue))
                        UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(startOfTimer, changeDateMax));
                
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <summary>
        /// Gets the change date of the feeder object.
        /// </summary>
        /// <param name="value">The feeder object.</param>
        /// <returns>The change date.</returns>
        protected override DateTime GetChangeDate(FeederWebPageTestBrowserType value)
        {
            return value.ChangedDate;
        }

        /// <summary>
        /// Gets the desired monitor object based on the ID.
        /// </summary>
        /// <param name="id">The identifer of the monitor object to get.</param>
        /// <returns>The desire monitor object; null if none.</returns>
        protected override object GetMonitorItem(long id)
        {
            // The cast to int truncates ids beyond the int range, which then look up a different
            // key.
            return this[(int)id];
        }

        /// <summary>
        /// Updates the last feed time of utc so that we know where we last left off.
        /// </summary>
        /// <param name="isDelta">Whether it's a delta or not.</param>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Writing through the parameter raises OnSetValue and so also updates the static
                // that the next Initialize reads.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Gets the maximum previous change-date of the data held by this job run, statically.
        /// </summary>
        /// <param name="value">The maximum previous change date modified time to set.</param>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // The instance value and the persisted parameter are both set, so this run and later
            // runs agree.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
