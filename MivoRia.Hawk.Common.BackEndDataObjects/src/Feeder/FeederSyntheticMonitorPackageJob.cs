/*
 * Loads synthetic monitor packages from the database into an int-keyed feeder dictionary and
 * writes them to a compressed feeder file, which is then sent to several server groups. A run is
 * either full, reading every row, or delta, reading rows changed in a buffered window after the
 * saved change date plus the ids the change log reports as deleted. Settings and saved timestamps
 * live in a static config container filled by AddParameters, whose setters copy values into static
 * fields that Initialize then copies into the single instance created by Init. After a successful
 * query the job writes the new timestamps back into that container, so AddParameters must have run
 * first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Items are keyed by the int package id, which both the deletion path and GetMonitorItem rely
    /// on.
    /// </summary>
    public class FeederSyntheticMonitorPackageJob : DictionaryDeltaFullFeederJob<int, FeederSyntheticMonitorPackage>
    {
        #region Constants

        public const string ClassName = nameof(FeederSyntheticMonitorPackageJob);

        /// <summary>
        /// Suffix for every parameter name and description below; for example, the delta frequency
        /// key becomes RunFreqSecDeltaSyntheticMonitorPackage.
        /// </summary>
        private const string FeederJobType = "SyntheticMonitorPackage";

        /// <summary>
        /// The .gz name matches IsCompressed being set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_synthetic_monitor_package.dat.gz";

        #endregion

        #region Parameter Names

        /// <summary>
        /// Formatted with the invariant culture so config keys are the same on every machine
        /// locale.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        /// <summary>
        /// These three hold saved state rather than settings: the job writes them back after each
        /// successful query so the next run can resume.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        #endregion

        #region Parameter Descriptions

        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        #endregion

        #region Static Variables

        /// <summary>
        /// Defaults hold until a parameter's OnSetValue handler fires. Initialize copies these into
        /// the instance, but copies the timestamps and frequencies only when a connection is used.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Shared container stored by AddParameters; UpdateLastFeedUtc and
        /// UpdateMaxChangeDatePrevUtc write through it.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Guards only the check-and-create step in Init.
        /// </summary>
        private static object _lockSyntheticMonitorPackage = new object();

        #endregion
        #region Variables
        private static FeederSyntheticMonitorPackageJob _instance;

        /// <summary>
        /// Read once in Initialize; DoWorkWriting checks it for null before sending the output
        /// file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        #endregion

        #region Constructors

        /// <summary>
        /// Protected so instances come only through Init, which enforces a single instance.
        /// </summary>
        protected FeederSyntheticMonitorPackageJob
            (
            bool useConnection,
            bool useConnectionWithDictionary
            ) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Non-host processes also register the frequency and timestamp parameters, because their
        /// config is filled by the upstream job; a host registers only the metric cache size. Each
        /// handler copies the parsed value into the matching static field, so values set before
        /// Initialize reach the instance.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if(!isHost)
            {
                // Required for downstream feed jobs where the config file is populated by the upstream feed job
                // via the FeederConnection.
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.DateTime);
                parameter.OnSetValue += delegate (object sender, EventArgs e)
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);
            }

            // Registered in both host and non-host modes.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += delegate (object sender, EventArgs e)
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }


        /// <summary>
        /// Shortcut that always passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederSyntheticMonitorPackageJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        public static FeederSyntheticMonitorPackageJob Init
            (
            bool useConnection,
            bool useConnectionWithDictionary
            )
        {
            // Checking and assigning under the lock stops two concurrent calls from both creating
            // an instance; the second call throws SingletonAlreadyInitializedException.
            lock(_lockSyntheticMonitorPackage)
            {
                if(_instance != null)
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }

                _instance = new FeederSyntheticMonitorPackageJob(useConnection, useConnectionWithDictionary);
                // Registration happens inside the lock, so it happens once, for the one instance.
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Null until Init has run.
        /// </summary>
        public static FeederSyntheticMonitorPackageJob Instance { get { return _instance; } }
        public override string MonitorName => "synthetic-monitor-package";
        public override string MonitorDescription => string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
            " via the parameter 'id', provided that the process is not a feeder process.\n" +
            "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
            "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
        #endregion
        #region Methods
        /// <summary>
        /// Copies the static settings into the instance before base.Initialize runs. Each timestamp
        /// is passed through ChangeDateLimits.Validate and written back to its static, so the
        /// static and instance values agree after validation.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if(UseConnection)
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

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        /// <summary>
        /// Returns false without writing when the machine-job validation fails. After a successful
        /// write, the output file goes to every server group named in the combined flags; the send
        /// does not change the returned result.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if(!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var isSuccess = base.DoWorkWriting();

            if(isSuccess && _feederMachineJob is object)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                    | FeederMachineJob.SendToMachineFlags.CaptureServersBgp
                    | FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic
                    | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                    | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return isSuccess;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once so the whole run, including the deletion lookup and timestamp updates,
            // uses a single mode.
            bool isDelta = CurrentIsDelta;
            ILogger logger = Log;

            LoggerTimer logTimer = new LoggerTimer(logger, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection connection = Connection;
            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300); //note: this is a huge query, so the timeout is raised from its default of 30 seconds to 300 secs.

            IQueryable<SyntheticMonitorPackage> items = dataContext.SyntheticMonitorPackage;
            FeederSyntheticMonitorPackage feederSq;
            IQueryable<SyntheticMonitorPackage> query;

            // Upper bound of the delta window is the run's start time plus a future buffer. The
            // window is half-open, so a row changed at exactly utcQueryEnd waits for the next
            // delta.
            DateTime utcQueryEnd = logTimer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);

            DateTime maxChangeDate = DateTime.MinValue;

            DateTime tableMaxChangeDatePrevUtc = MaxChangeDatePrevUtc;

            DateTime maxDeletedDateUtc = DateTime.MinValue;

            List<long> deletedIds = null;

            var queryComplete = false;

            // Lower bound steps back from the saved change date so rows committed late with
            // slightly older change dates are read again. For example, a saved date of 10:00:00
            // with a 60-second buffer gives a lower bound of 09:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = tableMaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            if(isDelta)
            {
                query = items.Where(
                            sq => sq.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && sq.ChangeDate < utcQueryEnd
                       );
            }
            else
            {
                // A full feed reads every row with no date filter.
                query = items.Select(sq => sq);
            }

            foreach(SyntheticMonitorPackage sq in query)
            {
                // queryComplete becomes true only if the delta query returned at least one row.
                if(isDelta)
                {
                    queryComplete = true;
                }

                feederSq = new FeederSyntheticMonitorPackage(sq);
                Add(feederSq);

                // Tracks the newest change date seen; it stays MinValue when no rows come back.
                if(feederSq.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = feederSq.ChangeDate;
                }
            }

            if(isDelta)
            {
                // Deleted ids for the same window come from the change log rather than the package
                // table.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.SyntheticMonitorPackage, connection, logger, ref maxDeletedDateUtc, true);

                if(deletedIds is object)
                {
                    foreach(long id in deletedIds)
                    {
                        // A deleted package is added through the id-only constructor so the feed
                        // carries its removal; the long id is narrowed to int to match the
                        // dictionary key.
                        feederSq = new FeederSyntheticMonitorPackage((int)id);
                        Add(feederSq);
                    }
                }
            }

            // Associations and timestamps are updated only when something was added and either
            // this is a full feed or the delta returned rows. A delta that found only deletions
            // therefore skips the association query and leaves both saved timestamps unchanged.
            if((0 < CountList) && (!isDelta || queryComplete))
            {
                DoQuerySyntheticMonitorPackageSetAssociations();

                if(!(maxChangeDate.Equals(DateTime.MinValue)))
                {
                    // For example, a start time of 12:00:00 and a newest change date of 12:00:05,
                    // which falls inside the future buffer, store 12:00:00.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(logTimer.UtcStartTime, maxChangeDate)); //saving the logTimer.UtcStartTime for edge cases in which the SP might have been modified during our query
                }

                // Records CurrentFeedTimeUtc under either the delta or the full parameter,
                // depending on the mode.
                UpdateLastFeedUtc(isDelta);

                logTimer.Counter = CountList;
            }

            logTimer.Stop();
        }

        /// <summary>
        /// Gives the base class each item's change date.
        /// </summary>
        protected override DateTime GetChangeDate(FeederSyntheticMonitorPackage value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Narrows to int because the dictionary is keyed by int.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }

        /// <summary>
        /// Fills each active package's monitor-set ids from the association table, issuing one
        /// query per package with a 60-second timeout.
        /// </summary>
        private void DoQuerySyntheticMonitorPackageSetAssociations()
        {
            LoggerTimer logTimer = new LoggerTimer(Log);

            IHawkDataContext dataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            IQueryable<SyntheticMonitorPackageSetAssociation> items = dataContext.SyntheticMonitorPackageSetAssociation;

            int spId = 0;
            // The count is taken once, so only items present at this point are visited.
            int count = _list.Count;

            FeederSyntheticMonitorPackage feederSp;

            // The lambda captures the variable spId rather than its current value, so the query
            // reads spId each time it is enumerated. Setting spId before each foreach re-runs the
            // query for that package.
            IQueryable<SyntheticMonitorPackageSetAssociation> query =
               items.Where(
                    spsa => spsa.SyntheticMonitorPackageId == spId
               );

            int i = 0;

            while(i < count)
            {
                feederSp = _list[i++];

                if(!feederSp.IsActive)
                {
                    continue;
                }

                spId = feederSp.Id;

                foreach(SyntheticMonitorPackageSetAssociation spsa in query)
                {
                    // Stops reading this package's associations as soon as AddMonitorSetId returns
                    // false, so the counter counts only accepted set ids.
                    if(!feederSp.AddMonitorSetId(spsa.SyntheticMonitorSetId))
                    {
                        break;
                    }

                    ++logTimer.Counter;
                }
            }

            logTimer.Stop();
        }

        /// <summary>
        /// Writes to the shared container so the feed time is kept with the config for the next
        /// run.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if(isDelta)
            {
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        /// <summary>
        /// Updates both the instance property, which sets the next delta's lower bound, and the
        /// saved container value.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;

            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
