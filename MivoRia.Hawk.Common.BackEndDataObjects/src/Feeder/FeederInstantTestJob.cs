/*
 * Keeps a compressed dictionary of instant-test records, keyed by a long id, in step with the SQL
 * database, and ships the result file to other machines. AddParameters registers the config
 * parameters, and their change handlers copy values into static fields. Init creates the
 * singleton, and Initialize moves those statics onto the instance before each feed cycle can run.
 * DoWorkWritingQuery runs either a full load of everything newer than the max age or a delta
 * window that also folds in deletions. It then saves the newest change date and the feed time back
 * into the parameters, so the next delta resumes from there.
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
    /// Singleton feeder job for instant tests. The base class provides the delta/full scheduling,
    /// the dictionary storage (Add, CountList, the indexer) and the file writing.
    /// </summary>
    public class FeederInstantTestJob : DictionaryDeltaFullFeederJob<long, FeederInstantTest>
    {
        public const string ClassName = "FeederInstantTestJob";

        /// <summary>
        /// Job-type token that is placed into the names and descriptions of the per-job parameters
        /// below.
        /// </summary>
        private const string FeederJobType = "InstantTest";
        private const string ParameterMaxAgeSecDescription = "Specifiies the max age (in seconds) any instant-test data can be read by this feeder from the SQL database.";
        /// <summary>
        /// The gzip extension matches IsCompressed being set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_instant_test.dat.gz";
        /// <summary>
        /// Header type id written into the feeder file header by CreateHeader.
        /// </summary>
        private const byte FeederFileHeaderType = 26;
        /// <summary>
        /// Applied as the command timeout of the data context before the instant-test query runs.
        /// </summary>
        private const int QueriesTimeoutSec = 300;

        /// <summary>
        /// Resolves to "LastDeltaFeedInstantTestUtc". The other per-job names are built the same
        /// way from FeederJobType.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastDeltaFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterLastFullFeedUtc =
            String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);

        private static readonly string ParameterLastFullFeedUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);

        private static readonly string ParameterMaxCachedMetrics =
            String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);

        private static readonly string ParameterMaxCachedMetricsDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtc =
            String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);

        private static readonly string ParameterMaxChangeDatePrevUtcDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);

        private static readonly string ParameterRunFreqSecDelta =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecDeltaDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);

        private static readonly string ParameterRunFreqSecFull =
            String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);

        private static readonly string ParameterRunFreqSecFullDescription =
            String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Unlike the other names, this one is fixed and not built from FeederJobType.
        /// </summary>
        private static readonly string ParameterMaxAgeSec = "InstantTestMaxAgeSec";

        /// <summary>
        /// Bounds for the max-age parameter. Their default also seeds _maxAgeSec until the
        /// parameter's handler sets it.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMaxAgeSecLimits =
            new ConfigParameterIntegerLimits(604800, 259200, 31536000); // 1 Week MIN 3 days MAX one YEAR

        /// <summary>
        /// Seconds back from the feed start that any query may read. It limits both the full load
        /// and how far a delta can reach back.
        /// </summary>
        private static int _maxAgeSec = ParameterMaxAgeSecLimits.DefaultInt;

        /// <summary>
        /// Holds the max-#-of-cached-metrics parameter's static value.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;

        /// <summary>
        /// Holds the delta-sec-run-freq parameter's static value.
        /// </summary>
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;

        /// <summary>
        /// Holds the full-sec-run-freq parameter's static value.
        /// </summary>
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Static reference to the singleton's parent configuration parameters.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Holds the last delta-feed time (utc) parameter's static value.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;

        /// <summary>
        /// Holds the last full-feed time (utc) parameter's static value.
        /// </summary>
        private static DateTime _lastFullFeedUtcStatic;

        /// <summary>
        /// Holds the maximum feed-date of the last feed-job run.
        /// </summary>
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// The singleton instance.
        /// </summary>
        private static FeederInstantTestJob _instance;

        /// <summary>
        /// Guards singleton creation in Init.
        /// </summary>
        private static object _lockInstantTestJob = new object();

        /// <summary>
        /// Captured in Initialize. When it is set, DoWorkWriting uses it to validate the job and to
        /// send the finished file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        /// <summary>
        /// Stays null until Init has run.
        /// </summary>
        public static FeederInstantTestJob Instance
        {
            get { return _instance; }
        }

        public static int MaxAgeSec
        {
            get { return _maxAgeSec; }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                    "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                    FeederJobType);
            }
        }

        public override string MonitorName
        {
            get { return "instant-test"; }
        }

        /// <summary>
        /// Protected, so instances come from Init. The file is written compressed.
        /// </summary>
        protected FeederInstantTestJob(bool useConnection)
          : base(useConnection, FeederFileName)
        {
            IsCompressed = true;
        }

        /// <summary>
        /// Must run before the job feeds, because UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
        /// write through the stored container. When isHost is true, only max-cached-metrics is
        /// registered, and the run frequencies, persisted dates and max age keep their static
        /// defaults.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter configParameter;

            if (!isHost)
            {
                configParameter =
                    new ConfigParameter(
                        ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);

                // Each handler copies the parameter's new value into its static field. Initialize
                // later reads those fields.
                configParameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);

                configParameter =
                    new ConfigParameter(
                        ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);

                configParameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);

                // Hidden date parameters default to DateTime.MinValue. Initialize passes them
                // through ChangeDateLimits.Validate before using them.
                configParameter =
                    new ConfigParameter(
                        ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                        DateTime.MinValue, ConfigParameter.InputTypes.Hidden);

                configParameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter =
                    new ConfigParameter(
                        ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                        DateTime.MinValue, ConfigParameter.InputTypes.Hidden);

                configParameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter =
                    new ConfigParameter(
                        ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                        DateTime.MinValue, ConfigParameter.InputTypes.Hidden);

                configParameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(configParameter);

                configParameter =
                     new ConfigParameter(
                         ParameterMaxAgeSec, ParameterMaxAgeSecDescription, ParameterMaxAgeSecLimits);

                configParameter.OnSetValue += (sender, e) => { _maxAgeSec = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(configParameter);
            }

            configParameter =
                new ConfigParameter(
                    ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);

            configParameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(configParameter);
        }

        /// <exception cref="SingletonAlreadyInitializedException"></exception>
        public static FeederInstantTestJob Init(bool useConnection)
        {
            lock (_lockInstantTestJob)
            {
                if (_instance == null)
                {
                    _instance = new FeederInstantTestJob(useConnection);

                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                    throw new SingletonAlreadyInitializedException(ClassName);
            }

            return _instance;
        }

        /// <summary>
        /// Moves the static parameter values onto the instance. Saved dates and run frequencies are
        /// applied only when the job uses a database connection. base.Initialize is called last,
        /// after these values are assigned.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;

            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (base.UseConnection)
            {
                // Normalizes persisted dates, including the DateTime.MinValue default, through
                // ChangeDateLimits before they become the instance's resume points.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;

                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(FeederFileHeaderType);
        }

        /// <summary>
        /// Returns false without writing if MachineJobUtility rejects the job. The file is sent to
        /// the partition-updater services only when the base write succeeds and a machine job was
        /// captured.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            bool success = base.DoWorkWriting();

            if (success)
            {
                if (_feederMachineJob != null)
                {
                    _feederMachineJob.SendFileToServers(
                        DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
                }
            }

            return success;
        }

        /// <summary>
        /// Fills the dictionary from the InstantTest table for one delta or full run. It then
        /// records the newest change date and the feed time, but only when the run produced data.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            // Read once so that every branch below agrees on the run type.
            bool isDelta = CurrentIsDelta;

            ILogger log = Log;
            LoggerTimer loggerTimer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

            IDbConnection conn = Connection;
            HawkDataContext context = new HawkDataContext(conn);

            var feederObjects = context.InstantTest;

            FeederInstantTest feederInstantTest;
            IQueryable<InstantTest> ref_feederObjects;

            // All time math uses the logger timer's start time, so the window and the saved date
            // share one reference point.
            DateTime utcNow = loggerTimer.UtcStartTime;
            DateTime minAgeDate = utcNow.AddSeconds(-_maxAgeSec);

            // A delta query reaches slightly into the future so that rows stamped ahead of the
            // clock are not skipped.
            DateTime utcQueryEnd = utcNow.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);

            DateTime maxChangeDateTimeUtcCurrent = DateTime.MinValue;
            // Working copy of the resume point. It can be clamped for a delta without changing the
            // stored property.
            DateTime maxChangeDatePrevUtcReal = MaxChangeDatePrevUtc;

            DateTime utcLastQueriedLog = DateTime.MinValue;

            List<long> deletedMachineIds = null;

            bool hasDeltaCrossedIntoLastJob = false;

            // A delta never reads further back than a full feed would. If the last run was before
            // utcNow minus _maxAgeSec, the delta starts at that age limit instead.
            if (isDelta)
            {
                if (maxChangeDatePrevUtcReal < minAgeDate)
                    maxChangeDatePrevUtcReal = minAgeDate;
            }

            // The start is shifted back to catch late-committed rows. For example, with a resume
            // point of 10:00:00 and a 60-second buffer, the query would start at 09:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer =
                maxChangeDatePrevUtcReal.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);

            context.CommandTimeout = QueriesTimeoutSec;
            if (isDelta)
            {
                // Delta window is half-open: from the buffered resume point inclusive up to
                // utcQueryEnd exclusive.
                ref_feederObjects =
                    feederObjects.Where(t => t.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && t.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed has no upper bound and takes every row at or newer than the age
                // limit.
                ref_feederObjects =
                    feederObjects.Where(t => t.ChangeDate >= minAgeDate);
            }

            // Enumerating the query runs it against the database. Each row is converted and added,
            // and the newest ChangeDate is tracked.
            foreach (InstantTest instantTest in ref_feederObjects)
            {
                // Set only by rows from this query. Deletions found later do not set it.
                if (isDelta)
                    hasDeltaCrossedIntoLastJob = true;

                feederInstantTest = new FeederInstantTest(instantTest);

                Add(feederInstantTest);

                if (feederInstantTest.ChangeDate > maxChangeDateTimeUtcCurrent)
                    maxChangeDateTimeUtcCurrent = feederInstantTest.ChangeDate;
            }

            if (isDelta)
            {
                // Deleted instant tests in the same buffered window are looked up in the change
                // log and added as id-only entries. This is how a delta carries removals.
                deletedMachineIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
                    AvailableObjectType.InstantTest, conn, log, ref utcLastQueriedLog, true);

                if (deletedMachineIds != null)
                {
                    foreach (long deletedId in deletedMachineIds)
                    {
                        feederInstantTest = new FeederInstantTest((int)deletedId);

                        Add(feederInstantTest);
                    }
                }
            }

            // The saved state advances only if the dictionary has entries and, for a delta, the
            // change-date query returned at least one row.
            if ((0 < CountList) && (!isDelta || hasDeltaCrossedIntoLastJob))
            {
                // Do NOT use static-date-limit for maxChangeDateTimeUtcCurrent check
                if (!maxChangeDateTimeUtcCurrent.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcNow, maxChangeDateTimeUtcCurrent));

                UpdateLastFeedUtc(isDelta);

                loggerTimer.Counter = CountList;
            }

            // Stopped on every path that completes, whether or not data was found.
            loggerTimer.Stop();
        }

        /// <summary>
        /// Gives the base class each record's change date.
        /// </summary>
        protected override DateTime GetChangeDate(FeederInstantTest value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Looks up a single record by id for the monitor's 'id' parameter.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }

        /// <summary>
        /// Updates the 'isDelta'-based last-feed-date.
        /// </summary>
        /// <param name="isDelta">Flag to indicate the job was a delta feed job.</param>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Dynamically updates the maximum change-date of the last processed job.
        /// </summary>
        /// <param name="value">The new maximum change-date value (utc) of this feed run (delta or full).</param>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // The instance property drives the next delta. The parameter keeps the value so it can
            // be reloaded through its handler and Initialize.
            MaxChangeDatePrevUtc = value;

            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
