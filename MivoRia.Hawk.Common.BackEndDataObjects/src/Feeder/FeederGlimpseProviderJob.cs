/*
 * Keeps an int-keyed set of glimpse provider records and, on each run, either reloads the whole
 * table (full feed) or only the rows changed in a time window (delta feed). It then writes them to
 * a compressed feeder file and sends that file to several server groups. Scheduling and resume
 * state live in configuration parameters: AddParameters registers them and routes every value
 * change into static fields, and Initialize copies those statics into the base-class properties.
 * After a delta or full feed that returned records, the job writes the new last-feed time and
 * resume change-date back through the same parameters. AddParameters therefore has to run before
 * Init and before the first feed.
 */
using MivoRia.Common.Core;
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
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// The base class supplies the dictionary, the file writing and the delta/full switching. This
    /// class supplies the database query, the configuration wiring and the distribution of the
    /// finished file.
    /// </summary>
    public class FeederGlimpseProviderJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseProvider>
    {
        public const string ClassName = "FeederGlimpseProviderJob";

        private const string FeederJobType = "GlimpseProvider";
        private const string FeederFileName = "feeder_glimpse_provider.dat.gz";

        /// <summary>
        /// Each parameter name embeds FeederJobType, giving for example
        /// "LastDeltaFeedGlimpseProviderUtc" or "RunFreqSecDeltaGlimpseProvider". These strings are
        /// the keys later used to index _parameters, so changing FeederJobType renames every stored
        /// setting.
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
        /// The static fields are filled by the OnSetValue callbacks registered in AddParameters and
        /// read once in Initialize. They are static because they can receive values before the
        /// singleton instance exists.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static FeederGlimpseProviderJob _instance;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// Captured by AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write
        /// through it, so it must be set before a feed completes.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static object _lock = new object();

        public static FeederGlimpseProviderJob Instance => _instance;

        /// <summary>
        /// Resolved in Initialize. When it is null, DoWorkWriting still builds the file but skips
        /// sending it.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information "
            + " via the parameter 'id', provided that the process is not a feeder process."
            + "\n"
            + "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface."
            + "\n"
            + "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);

        public override string MonitorName => "glimpse-provider";

        #region Constructor

        protected FeederGlimpseProviderJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        #endregion

        #region Feeders Methods

        /// <summary>
        /// With isHost true, only the cached-metrics limit is registered. Otherwise the two run
        /// frequencies and the three resume dates are registered too, and these are the parameters
        /// the writing path later updates by name.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter newParameter;
            if (!isHost)
            {
                newParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                newParameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(newParameter);

                newParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                newParameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(newParameter);

                // Date parameters default to DateTime.MinValue and are entered as strings. A fresh
                // configuration therefore starts with no recorded feed and no resume point.
                newParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.String);
                newParameter.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(newParameter);

                newParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.String);
                newParameter.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(newParameter);

                newParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.String);
                newParameter.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(newParameter);
            }

            // Registered in both modes, so readers and writers alike can cap the number of cached
            // metric items.
            newParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            newParameter.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(newParameter);
        }

        public static FeederGlimpseProviderJob Init(bool useConnection) => Init(useConnection, false);

        /// <summary>
        /// Creates the single instance under _lock. A second call throws
        /// SingletonAlreadyInitializedException, so the instance is created once per process. The
        /// instance is also registered for monitor queries under MonitorName.
        /// </summary>
        public static FeederGlimpseProviderJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lock)
            {
                if (_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new FeederGlimpseProviderJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        #endregion

        #region Overrides for Feeders

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // The resume dates and run frequencies only matter to the process that queries the
            // database. Each stored date is first passed through ChangeDateLimits.Validate, and
            // the validated value is kept in the static as well as in the base property.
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

            // The machine job and MaxCachedMetrics are assigned before base.Initialize so the base
            // setup sees them.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }

        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            // The send step runs only when the base reports new data, so an unchanged feed
            // triggers no transfer.
            var hasNewData = base.DoWorkWriting();

            if (hasNewData && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.LogServersRealUser
                    | FeederMachineJob.SendToMachineFlags.LogServersBgp
                        | FeederMachineJob.SendToMachineFlags.LogServersWpt
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }

            return hasNewData;
        }

        /// <summary>
        /// Runs the query for the current mode, adds each row to the feeder, and in delta mode also
        /// adds entries for deleted ids. It then advances the resume point and last-feed time only
        /// when rows were found.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var logger = new LoggerTimer(Log, string.Concat("(", isDelta ? "delta" : "full", ")"));
            var conn = Connection;
            FeederGlimpseProvider feederValue;

            var hawk = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var query = hawk.GlimpseProvider;
            IQueryable<GlimpseProvider> glimpseProvider;
            var utcQueryStart = logger.UtcStartTime;
            // Upper bound of the delta window: the logger start time plus
            // DeltaFeedFutureBufferSec. This admits rows whose change date runs slightly ahead of
            // this server's clock.
            var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            var chkMaxChangeDate = DateTime.MinValue;
            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var maxChangeDateDeletes = DateTime.MinValue;
            List<long> mostRecentDeletedGlimpseProviders = null;

            // Becomes true on the first row returned in delta mode, so it marks a non-empty delta
            // window.
            var issuesWithDirectChildrenOccurred = false;

            // chkMaxChangeDate is used for delta-feeds; it is a temp variable used to update the feeder's member MaxChangeDateUtc only at the end; the idea is to store it inside a temp value, which must then be stored back into the member next feed
            // when the feed is completed and there has not been an error...
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);
            // Worked example: with MaxChangeDatePrevUtc 10:00:00 and a 60-second backwards buffer,
            // the delta reads rows with ChangeDate from 09:59:00 up to, but not including, the
            // start time plus the future buffer.
            if (isDelta)
            {
                //add a buffer time on the beginning of the delta feed, in order to take into account for time anomalies between servers
                glimpseProvider = query.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed reads every row, with no date filter.
                glimpseProvider = query.Select(c => c);
            }

            foreach (var value in glimpseProvider)
            {
                if (isDelta)
                {
                    issuesWithDirectChildrenOccurred = true;
                }

                feederValue = new FeederGlimpseProvider(value);
                Add(feederValue);

                // Tracks the newest change date seen among the returned rows. It stays
                // DateTime.MinValue when no rows come back.
                if (feederValue.ChangeDate > chkMaxChangeDate)
                {
                    chkMaxChangeDate = feederValue.ChangeDate;
                }
            }


            if (isDelta)
            {
                // Deletions are read from the change log over the same buffered window, since
                // deleted rows no longer appear in the GlimpseProvider query.
                mostRecentDeletedGlimpseProviders = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GlimpseProvider, conn, Log, ref maxChangeDateDeletes);

                if (mostRecentDeletedGlimpseProviders != null)
                    foreach (var id in mostRecentDeletedGlimpseProviders)
                    {
                        // Each deleted id is added as an entry built from the id alone, narrowed
                        // to the int key.
                        feederValue = new FeederGlimpseProvider((int)id);
                        Add(feederValue);
                    }
            }

            // Because | binds tighter than &&, this reads as "CountList > 0 and (full feed or
            // delta returned rows)". A delta window that yielded only deletions therefore leaves
            // the resume point and last-feed time unchanged.
            if ((0 < CountList) && !isDelta | issuesWithDirectChildrenOccurred)
            {
                if (!chkMaxChangeDate.Equals(DateTime.MinValue))
                {
                    // The stored resume point is capped at the query start. For example, a start
                    // of 12:00:00 and a newest row at 12:00:20 stores 12:00:00, so the next delta
                    // window never begins in the future.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, chkMaxChangeDate));
                }

                // Records the feed time under the delta or the full parameter, matching the mode
                // that just ran.
                UpdateLastFeedUtc(isDelta);

                logger.Counter = CountList;
            }

            logger.Stop();
        }

        protected override DateTime GetChangeDate(FeederGlimpseProvider value) => value.ChangeDate;

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to the int key before the dictionary lookup.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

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
        /// Updates the live base property for the next delta and also persists the value through
        /// the parameter, so a restart resumes from the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
