/*
 * Builds and publishes the glimpse provider type feed file, a dictionary keyed by Int32 id that is
 * filled either fully or by delta from the database. AddParameters must run first: it registers
 * configuration entries whose OnSetValue handlers copy values into static fields, and it keeps the
 * container for later write-backs. Init then creates the single instance and registers it for
 * monitor queries, and Initialize copies the static values onto that instance. On each run
 * DoWorkWritingQuery loads rows into the dictionary and records the new resume point, and
 * DoWorkWriting sends the written file to other servers through the machine job.
 */
using System;

using System.Collections.Generic;
using System.Globalization;
using System.Linq;


using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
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
    /// <summary>
    /// Job monitor object to track the stats of the feeder job
    /// </summary>
    public class FeederGlimpseProviderTypeJob : DictionaryDeltaFullFeederJob<Int32, FeederGlimpseProviderType>
    {
        /// <summary>
        /// The class name of this feeder monitor job
        /// </summary>
        public const String ClassName = "FeederGlimpseProviderTypeJob";

        /// <summary>
        /// Inserted into each parameter name and description below, so for example the last-delta
        /// parameter is named LastDeltaFeedGlimpseProviderTypeUtc.
        /// </summary>
        private const string FeederJobType = "GlimpseProviderType";


        /// <summary>
        /// Output file name passed to the base constructor; the .gz suffix goes with IsCompressed
        /// being set in the constructor.
        /// </summary>
        private const String FeederFileName = "feeder_glimpse_provider_type.dat.gz";
        private static readonly String ParameterLastDeltaFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly String ParameterLastDeltaFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly String ParameterLastFullFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly String ParameterLastFullFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly String ParameterMaxCachedMetrics =
            String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly String ParameterMaxCachedMetricsDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        /// <summary>
        /// Persisted resume point for delta feeds; DoWorkWritingQuery reads it through
        /// MaxChangeDatePrevUtc and writes it back through UpdateMaxChangeDatePrevUtc.
        /// </summary>
        private static readonly String ParameterMaxChangeDatePrevUtc =
            String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly String ParameterMaxChangeDatePrevUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly String ParameterRunFreqSecDelta =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly String ParameterRunFreqSecDeltaDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly String ParameterRunFreqSecFull =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly String ParameterRunFreqSecFullDescription =
            String.Format(CultureInfo.InvariantCulture,"Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Staging values filled by the configuration handlers in AddParameters, which can run
        /// before any instance exists; Initialize copies them onto the instance. Until a parameter
        /// sets them, the integers hold the limit defaults and the DateTime fields hold
        /// DateTime.MinValue.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Serializes Init so two concurrent callers cannot both create an instance.
        /// </summary>
        private static object
            _lock = new object();

        private static FeederGlimpseProviderTypeJob _instance;


        /// <summary>
        /// Kept by AddParameters so UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write new
        /// values back through the same container; those methods index it by name directly, so
        /// AddParameters must have run and registered those entries.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Captured from FeederMachineJob.Instance in Initialize; DoWorkWriting checks it for null
        /// before sending files.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// The single session object
        /// </summary>
        public static FeederGlimpseProviderTypeJob Instance => _instance;

        #region MonitorQueryQuery virtual functions

        /// <inheritdoc/>
        public override String MonitorDescription =>
            String.Format(CultureInfo.InvariantCulture,
                $"Displays either the {FeederJobType} totals or a specific {FeederJobType}'s detailed information "
                + " via the parameter 'id', provided that the process is not a feeder process.\n" +
                "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip");

        #endregion

        /// <inheritdoc/>
        public override String MonitorName => "glimpse-provider-type";

        /// <summary>
        /// Add parameters to be used by this feeder job
        /// </summary>
        /// <param name="parameters">The parameter container</param>
        /// <param name="isHost">If this monitor is being run by host</param>
        public static void AddParameters
            (ConfigParameterContainer
                parameters,
                bool isHost = true)
        {
            // Stored before any registration, so the update helpers use the same container that
            // receives the entries below.
            _parameters = parameters;

            ConfigParameter param;

            // Run-frequency and feed-timestamp entries are registered only when not hosted; the
            // cached-metrics entry further down is registered in both cases.
            if (!isHost)
            {
                param = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);
                // Each handler casts the sender back to ConfigParameter and copies its typed value
                // into the matching static field.
                param.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(param);

                // The three timestamp entries default to DateTime.MinValue and take UTC date-time
                // input.
                param = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                param.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                param.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.DateTimeUtc);
                param.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(param);
            }

            param = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits);
            param.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);

        }

        /// <summary>
        /// Starts this process as a singleton
        /// </summary>
        /// <param name="useConnection">Whether to use a persistent database connection</param>
        /// <returns>The static instance of the singleton</returns>
        public static FeederGlimpseProviderTypeJob Init(Boolean useConnection)
        {
            // Delegates with the dictionary connection flag set to false.
            return Init(useConnection, false);
        }

        

        /// <summary>
        /// Starts this process as a singleton
        /// </summary>
        /// <param name="useConnection">Whether to use a persistent database connection</param>
        /// <param name="useConnectionWithDictionary">Whether to use a persistent database connection for handling dictionary entries</param>
        /// <returns>The static instance of the singleton</returns>
        public static FeederGlimpseProviderTypeJob Init(Boolean useConnection, Boolean useConnectionWithDictionary)
        {
            // The null check and the assignment happen under the lock, so exactly one instance is
            // created and added to the monitor registry.
            lock (_lock)
            {
                if (null == _instance)
                {
                    _instance = new FeederGlimpseProviderTypeJob(useConnection, useConnectionWithDictionary);

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    // A second call throws instead of returning the existing instance, so callers
                    // must call Init once and use Instance afterwards.
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        /// <inheritdoc/>
        protected override void Initialize()
        {
            // MaxCachedMetrics is applied whether or not a connection is used.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Stored timestamps pass through ChangeDateLimits.Validate and are written back to
                // the statics before being copied to the instance, so both hold the same checked
                // values.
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

        #region DictionaryDeltaFullFeederJob Overrides

        /// <inheritdoc/>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The file header carries FeederModel's current version.
            return new DeltaFullFeederFileHeader(FeederModel.CurrentVersionValue);
        }

        /// <inheritdoc />
        protected override bool DoWorkWriting()
        {
            // When the machine job check fails, nothing is written or sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var ret = base.DoWorkWriting();

            // The file is sent only when the base write succeeded and a machine job is available.
            if (ret && null != _feederMachineJob)
            {
                _feederMachineJob.SendFileToServers(
                    DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return ret;
        }

        /// <inheritdoc/>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;
            // The timer label shows which mode ran, such as "(delta)", and its start time anchors
            // the query window below.
            var timer = new LoggerTimer(log, $@"({(isDelta ? "delta" : "full")})");
            var connection = this.Connection;
            var hawkDbFactory = FeederUtilityEF.GetHawkDataContextEF(this.Connection, 300);
            var hawkDataSource = hawkDbFactory.GlimpseProviderType;
            FeederGlimpseProviderType f;

            var utcStart=timer.UtcStartTime;
            // The upper end of the window lies DeltaFeedFutureBufferSec past the start, so rows
            // dated slightly ahead of this clock are still read.
            var utcQueryEnd =
                utcStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var max = DateTime.MinValue;
            var maxChangeDatePrevUtc = this.MaxChangeDatePrevUtc;
            var maxChangeLocal = DateTime.MinValue;
            List<long> deletedIds = null;
            var idConstraint = AvailableObjectType.GlimpseProviderType;
            var hasMoreResults = false;

            // The lower end reaches DeltaFeedBackwardsBufferSec before the last resume point, so
            // rows near that boundary are read again rather than missed; with a resume point of
            // 12:00:00 and a 30-second buffer, the delta reads rows changed from 11:59:30 up to
            // the upper end.
            var maxChangeDatePrevUtcPlusBuffer =
                maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            

            IQueryable<GlimpseProviderType> query;

            if (isDelta)
            {
               // A delta reads only rows whose ChangeDate lies in the half-open window from the
               // lower end up to but not including the upper end; a full feed reads every row.
               query = from e in hawkDataSource
                    where
                        e.ChangeDate >=
                        maxChangeDatePrevUtcPlusBuffer
                        &&
                        e.ChangeDate < utcQueryEnd
                    select e;
            }
            else
            {
                query = from e in hawkDataSource
                        select e;

            }

            // Each row is wrapped and added to the dictionary while the latest ChangeDate seen is
            // tracked for the resume point.
            foreach (var data in query)
            {
                    if (isDelta)
                    {
                        // Marks that the delta returned at least one live row; deletions found
                        // later do not set it.
                        hasMoreResults = true;
                    }

                    f = new FeederGlimpseProviderType(data);
                    Add(f);
                    if (f.ChangeDate > max)
                    {
                        max = f.ChangeDate;
                    }
                }

            if (isDelta)
            {
                // Objects of this type deleted within the same window come from the change log,
                // and each is added as a record built from its id alone, so the delta also carries
                // the removals.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd, idConstraint, connection, log, ref maxChangeLocal);

                if (null != deletedIds)
                {
                    foreach (var id in deletedIds)
                    {
                        f = new FeederGlimpseProviderType((int)id);
                        Add(f);
                    }
                }
            }

            // The resume point and the last-feed time move only when something was added and, for
            // a delta, at least one live row came back; a delta holding only deletions leaves both
            // unchanged, so the same window is read again on the next run.
            if (0 < CountList && (!isDelta || hasMoreResults))
            {
                // max stays MinValue when no row was read, and that value would otherwise be
                // stored as the resume point.
                if (!max.Equals(DateTime.MinValue))
                {
                    // Capping at the run start keeps a future-dated row from pushing the resume
                    // point ahead; with a start of 10:00:00 and a newest row at 10:00:05, 10:00:00
                    // is stored.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStart, max));
                }
                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <inheritdoc/>
        protected override DateTime GetChangeDate(FeederGlimpseProviderType value)
        {
            return value.ChangeDate;
        }

        /// <inheritdoc/>
        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed to the Int32 dictionary key.
            return this[(Int32)id];
        }

        #endregion

        /// <summary>
        /// Constructor with job configuration settings
        /// </summary>
        /// <param name="useConnection">To use a persistent database connection</param>
        /// <param name="useConnectionWithDictionary">To use a persistent database connection for the dictionary processing</param>
        protected FeederGlimpseProviderTypeJob(Boolean useConnection, Boolean useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Output is written compressed.
            IsCompressed = true;
        }

        /// <summary>
        /// Records the current feed time under the delta or full timestamp entry of the stored
        /// container.
        /// </summary>
        private void UpdateLastFeedUtc(Boolean isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the instance's resume point and its persisted configuration entry together, so
        /// the next delta query starts from this value.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
