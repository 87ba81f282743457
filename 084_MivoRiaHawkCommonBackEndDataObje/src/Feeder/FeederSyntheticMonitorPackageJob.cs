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
    /// DeltaFull feeder-job that produces <seealso cref="FeederSyntheticMonitorPackage"/>.
    /// </summary>
    public class FeederSyntheticMonitorPackageJob : DictionaryDeltaFullFeederJob<int, FeederSyntheticMonitorPackage>
    {
        #region ---- PUBLIC ----

        #region ---- STATICS ----

        /// <summary>
        /// Name of the class.
        /// </summary>
        public const string ClassName = "FeederSyntheticMonitorPackageJob";

        /// <summary>
        /// Type of feeder.
        /// </summary>
        private const string FeederJobType = "SyntheticMonitorPackage";

        /// <summary>
        /// Name of the feeder file.
        /// </summary>
        private const string FeederFileName = "feeder_synthetic_monitor_package.dat.gz";

        #endregion

        #region ---- INSTANCED READONLY ----

        /// <summary>
        /// Parameter: LastDeltaFeeditemUtc.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Parameter: LastDeltaFeeditemUtcDescription.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Parameter: LastFullFeeditemUtc.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        /// <summary>
        /// Parameter: LastFullFeeditemUtcDescription.
        /// </summary>
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        /// <summary>
        /// Parameter: MaxCachedFeederMetricsSyntheticMonitorPackage.
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        /// <summary>
        /// Parameter: MaxCachedFeederMetricsSyntheticMonitorPackageDescription.
        /// </summary>
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        /// <summary>
        /// Parameter: MaxChangeDatePrevUtc.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        /// <summary>
        /// Parameter: MaxChangeDatePrevUtcDescription.
        /// </summary>
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        /// <summary>
        /// Parameter: RunFreqSecDelta.
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        /// <summary>
        /// Parameter: RunFreqSecDeltaDescription.
        /// </summary>
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        /// <summary>
        /// Parameter: RunFreqSecFull.
        /// </summary>
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        /// <summary>
        /// Parameter: RunFreqSecFullDescription.
        /// </summary>
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        #endregion

        #region ---- PROPERTIES ----

        /// <summary>
        /// Holds the singleton actual instance of the object - static.
        /// </summary>
        public static FeederSyntheticMonitorPackageJob Instance
        {
            get { return _instance; }
        }

        #endregion

        #region ---- FUNCTIONS ----

        /// <summary>
        /// Adds the configuration parameters of this job to the given container.
        /// </summary>
        /// <param name="parameters">Parameters to update for the singleton.</param>
        /// <param name="isHost">When true, indicates this object is being hosted.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter p;

            // some parameters are not specified when hosted
            if (!isHost)
            {
                p = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                // Each handler copies the new value into a static field. Initialize reads those
                // fields later, so the parameters must be added and set before Init creates the
                // instance.
                p.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(p);

                p = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                p.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(p);

                // Timestamps default to DateTime.MinValue, so a first delta has no lower bound
                // beyond what ChangeDateLimits.Validate imposes.
                p = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.ReadWrite);
                p.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(p);

                p = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.ReadWrite);
                p.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(p);

                p = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.ReadWrite);
                p.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(p);
            }

            p = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits);
            p.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(p);
        }

        /// <summary>
        /// Initializes the Singleton object if it has not already been done, otherwise
        /// throws an exception.
        /// </summary>
        /// <param name="useConnection">When true, use SQL to retrieve list and store to feeder-cache.
        /// When false, this can be Web, Server...</param>
        /// <returns>The instance.</returns>
        public static FeederSyntheticMonitorPackageJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initializes the Singleton object if it has not already been done, otherwise
        /// throws an exception.
        /// </summary>
        /// <param name="useConnection">When true, use SQL to retrieve list and store to feeder-cache.
        /// When false, this can be Web, Server...</param>
        /// <param name="useConnectionWithDictionary">When true, the object will be loaded via connection,
        /// but the object is also accessible from a dictionary (will be created by framework).</param>
        /// <returns>The instance.</returns>
        public static FeederSyntheticMonitorPackageJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes creation and registration with the monitor query singleton atomic. A
            // second Init call throws instead of replacing the instance.
            lock (_lockSyntheticMonitorPackage)
            {
                if (_instance == null)
                {
                    _instance = new FeederSyntheticMonitorPackageJob(useConnection, useConnectionWithDictionary);
                    // Registration happens only once, inside the lock, so the monitor query list
                    // never holds two instances of this job.
                    MonitorQuerySingleton.Instance.Add(_instance); // add this monitor component to the singleton (so users can query)
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        #endregion

        #region ---- METHODS ----

        /// <summary>
        /// Initializes the job from the configured parameters.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            // Only a connected job owns the schedule and resume state. A job without a connection
            // keeps the base defaults for these.
            if (UseConnection)
            {
                // The persisted dates are passed through ChangeDateLimits.Validate before they
                // become instance state. The validated values are also written back to the static
                // fields.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            // The machine job is looked up here rather than in the constructor, so
            // FeederMachineJob should be initialized before this job starts.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        /// <summary>
        /// Does the querying (if needed), then writes feeder (if needed).
        /// </summary>
        protected override bool DoWorkWriting()
        {
            // Writing is skipped entirely when the machine-job check fails, and the file is not
            // sent.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;
            bool result = base.DoWorkWriting();
            // The file is sent only after a successful write. The flags choose the schedule,
            // capture and partition-updater server groups that receive it.
            if (result && _feederMachineJob != null)
            {
                _feederMachineJob.SendFileToServers(
                    DirectoryOutputFileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly
                        | FeederMachineJob.SendToMachineFlags.CaptureServersBgp
                        | FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic
                        | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic
                        | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }
            return result;
        }

        /// <summary>
        /// Performs the SQL query to fill the list.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            #region VARIABLES

            IDbConnection conn = Connection;
            LoggerTimer t = new LoggerTimer(Log, "(" + (CurrentIsDelta ? "delta" : "full") + ")");

            // query vars
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            IQueryable<SyntheticMonitorPackage> objs = context.SyntheticMonitorPackage;

            // other
            FeederSyntheticMonitorPackage o;
            IQueryable<SyntheticMonitorPackage> syntheticMonitorPackges;
            DateTime utcStart = t.UtcStartTime;
            // The upper bound runs DeltaFeedFutureBufferSec past the job start. It is applied to
            // the change-date query and to the deleted-object query alike, so both share one
            // window.
            DateTime utcQueryEnd = utcStart.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDateNew = DateTime.MinValue;
            DateTime maxChangeDatePrev = MaxChangeDatePrevUtc;
            DateTime maxDeletedDateNew = DateTime.MinValue;
            List<long> ids = null;
            bool isDelta;
            bool found = false;

            // The delta window starts DeltaFeedBackwardsBufferSec before the last recorded change
            // date, so rows written late with an older change date are still picked up. For
            // example, with a previous max of 10:00:00 and a 30 second buffer, the query starts at
            // 09:59:30. Rows inside the overlap are read again, and Add receives the same key a
            // second time.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec); // start back... delta only
            isDelta = CurrentIsDelta;
            #endregion
            
            #region QUERY

            if (isDelta)
            {
                // In a delta pass, only rows whose change date falls in [start minus buffer, now
                // plus buffer) are read. A full pass reads every package.
                syntheticMonitorPackges =
                    objs.Where(
                        c =>
                        c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                syntheticMonitorPackges = objs.Select(c => c);
            }

            foreach (var so in syntheticMonitorPackges)
            {
                
                if (isDelta)
                {
                    // In a delta pass, found is set only by changed rows, never by deletions. A
                    // pass whose window holds only deletions therefore skips the save block below,
                    // and its state is not advanced.
                    found = true;
                }
                o = new FeederSyntheticMonitorPackage(so);
                Add(o);
                // This tracks the newest change date among the rows read, not the deleted ids. It
                // stays MinValue when no row was read.
                if (o.ChangeDate > maxChangeDateNew)
                   maxChangeDateNew = o.ChangeDate;

            }
            
            

            // query deletes
            if (isDelta)
            {
                // -------- Deleted Packages --------
                ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer,
                    utcQueryEnd, AvailableObjectType.SyntheticMonitorPackage,
                    conn, Log, ref maxDeletedDateNew, true);
                if (ids != null)
                {
                    foreach (long id in ids)
                    {
                        // Deleted packages are added as id-only entries, which count as inactive,
                        // so that consumers of the feed drop them. The cast to int assumes that
                        // change-log ids fit the int key of this dictionary.
                        o = new FeederSyntheticMonitorPackage((int)id); // object was deleted so item assumed NOT active
                        Add(o);
                    }
                }
            }

            // if anything, save...
            if (0 < CountList && (!isDelta || found))
            {
                // get synthetic monitor set ids...
                DoQuerySyntheticMonitorPackageSetAssociations();
                // update state
                if (!maxChangeDateNew.Equals(DateTime.MinValue)) // will only be Min if no rows; so don't track
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcStart, maxChangeDateNew));
                // The last-feed time is written only after the change date, and only when the save
                // block runs. A pass that finds nothing leaves both settings unchanged, so the
                // next delta covers the same window again.
                UpdateLastFeedUtc(isDelta);
                t.Counter = CountList;
            }
            t.Stop();
            #endregion
        }

        /// <summary>
        /// Gets the change date for the given value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The datetime associated with the input value.</returns>
        protected override DateTime GetChangeDate(FeederSyntheticMonitorPackage value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Gets the monitor item behind the id.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns>The object.</returns>
        protected override object GetMonitorItem(long id)
        {
            // The long monitor id is narrowed to the int dictionary key.
            return base[(int)id];
        }

        /// <summary>
        /// Creates the header.
        /// </summary>
        /// <returns>The object that represents the file header.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header is built with the value 3, which the header type takes as given.
            return new DeltaFullFeederFileHeader(3);
        }

        /// <summary>
        /// Query <seealso cref="SyntheticMonitorPackageSetAssociation"/> objects after <seealso cref="SyntheticMonitorPackage"/>
        /// objects have been queried.  This is so the monitor set ids of each active package can be added.
        /// </summary>
        private void DoQuerySyntheticMonitorPackageSetAssociations()
        {
            LoggerTimer t = new LoggerTimer(Log);

            // query the associations of each active package by its id
            IHawkDataContext context = FeederUtilityEF.GetHawkDataContextEF(Connection, 60);
            IQueryable<SyntheticMonitorPackageSetAssociation> objs = context.SyntheticMonitorPackageSetAssociation;

            int syntheticMonitorPackageId = 0;
            int countList = _list.Count;
            int index = 0;
            FeederSyntheticMonitorPackage o;
            // The Where clause captures the local syntheticMonitorPackageId rather than its
            // current value, and the query runs again each time the foreach below enumerates it.
            // So assigning a new id before each loop re-targets the same query to that package's
            // associations without building a new query per package.
            IQueryable<SyntheticMonitorPackageSetAssociation> syntheticMonitorPackageSetAssociation = objs.Where(c => c.SyntheticMonitorPackageId == syntheticMonitorPackageId);

            while (index < countList)
            {
                o = _list[index++];
                // Inactive entries include the ids added for deleted packages, so no association
                // query is issued for them.
                if (!o.IsActive) // no need to query and add relation
                    continue;
                // This must be set before enumerating the captured query, otherwise the
                // associations of the previous package, or of id 0, would be read.
                syntheticMonitorPackageId = o.Id;

                foreach (var obj in syntheticMonitorPackageSetAssociation)
                {
                    // When AddMonitorSetId returns false, no further set ids are read for this
                    // package. The loop moves on to the next package, and the counter only counts
                    // ids that were accepted.
                    if (o.AddMonitorSetId(obj.SyntheticMonitorSetId))
                        t.Counter++;
                    else
                        break;
                }
            }
            t.Stop();
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // The in-memory value and the persisted parameter are updated together, so a restart
            // resumes from the same point.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #region CONSTRUCTOR

        /// <summary>
        /// Constructs a new object.
        /// </summary>
        /// <param name="useConnection">When true, use SQL to retrieve list and store to feeder-cache.
        /// When false, this can be Web, Server...</param>
        /// <param name="useConnectionWithDictionary">When true, the object will be loaded via connection,
        /// but the object is also accessible from a dictionary (will be created by framework).</param>
        protected FeederSyntheticMonitorPackageJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The feed file is written compressed, matching the .gz file name.
            IsCompressed = true;
        }

        #endregion

        #endregion

        #endregion

        #region ---- INSTANCED READONLY ----

        #region ---- TYPE: Object ----

        /// <summary>
        /// Monitor description property.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                return
                    string.Format(
                        CultureInfo.InvariantCulture,
"Displays either the {0} totals or a specific {0}'s detailed information "
+ " via the parameter 'id', provided that the process is not a feeder process.\n"
+ "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n"
+ "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        #endregion

        #region ---- TYPE: Singleton Object ----

        /// <summary>
        /// Monitor name property.
        /// </summary>
        public override string MonitorName
        {
            get
            {
                return "synthetic-monitor-package";
            }
        }

        #endregion

        #endregion

        #region ---- INSTANCED STATIC ----

        #region ---- TYPE: Singleton Object ----

        /// <summary>
        /// The maximum-no-of-cached-metrics.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// The runFreqSecDelta.
        /// </summary>
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;

        /// <summary>
        /// The runFreqSecFull.
        /// </summary>
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        #endregion

        #endregion

        #region ---- PRIVATE ----

        #region ---- INSTANCED READONLY ----

        /// <summary>
        /// Object lock when synchronizing singleton creation.
        /// </summary>
        private static readonly object _lockSyntheticMonitorPackage = new object();

        #endregion

        #region ---- INSTANCED ----

        /// <summary>
        /// The job that routes message off to servers...
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #region ---- INSTANCED STATIC ----

        #region ---- TYPE: Singleton Object ----

        /// <summary>
        /// The configuration parameters of this job.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Last delta feed (UTC) time, this is used as a parameter.
        /// This is retained in this object.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;

        /// <summary>
        /// Last full feed (UTC) time, this is used as a parameter.
        /// This is retained in this object.
        /// </summary>
        private static DateTime _lastFullFeedUtcStatic;

        /// <summary>
        /// Holds the maximum previous change date (UTC) for delta-feeds - static,
        /// this is used as a parameter.
        /// This is retained in this object.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Holds the singleton actual instance of the object - static.
        /// </summary>
        private static FeederSyntheticMonitorPackageJob _instance;

        #endregion

        #endregion

        #endregion
    }
}
