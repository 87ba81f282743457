/*
 * Feeds instant-test items from the Hawk database into a compressed feeder file and sends that
 * file to other servers. Each run is either a delta pass over recently changed and deleted items
 * or a full pass over every item younger than the instant-test maximum age. Init makes the single
 * instance and registers it for monitor queries. AddParameters registers configuration parameters
 * whose change handlers copy values into static fields, and Initialize later copies those statics
 * onto the base job's properties, so parameters must be loaded before Initialize. Each query run
 * moves the change-date watermark and last-feed time forward and writes both back into the
 * parameters, so the next delta resumes from there.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.FileSystem;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Keyed by long item ids, which GetMonitorItem uses to look rows up through the indexer.
    /// </summary>
    public class FeederInstantTestItemJob : DictionaryDeltaFullFeederJob<long, FeederInstantTestItem>
    {
        #region Public Fields

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init runs a second time.
        /// </summary>
        public const string ClassName = "FeederInstantTestItemJob";

        /// <summary>
        /// Job type token built into every parameter name and description below and into the
        /// monitor description.
        /// </summary>
        private const string FeederJobType = "InstantTestItem";
        /// <summary>
        /// The name ends in gzip, and the constructor sets IsCompressed to match.
        /// </summary>
        private const string FeederFileName = "feeder_instant_test_item.dat.gz";

        #endregion Public Fields

        #region Private Fields

        /// <summary>
        /// Formatted once when the type loads, so this name becomes
        /// LastDeltaFeedInstantTestItemUtc. AddParameters registers parameters under these names,
        /// and UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc write back through the same names.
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
        /// These start at the limit defaults and are overwritten by the OnSetValue handlers added
        /// in AddParameters. Initialize reads them once, so a value set after Initialize only
        /// changes the static field and not the job's properties.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Guards creation of _instance in Init so concurrent callers cannot both construct the
        /// job.
        /// </summary>
        private static object _lockInstantTestItemJob = new object();

        private static FeederInstantTestItemJob _instance;

        /// <summary>
        /// Taken from FeederMachineJob.Instance during Initialize. When it is null, DoWorkWriting
        /// still writes the file but does not send it.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion Private Fields

        #region Private Properties

        /// <summary>
        /// Container handed to AddParameters. UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc
        /// write through it, so AddParameters must run before any feed query finishes.
        /// </summary>
        private static ConfigParameterContainer _parameters { get; set; }
        /// <summary>
        /// Last feed times and the change-date watermark, filled from configuration by the
        /// AddParameters handlers and clamped in Initialize.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic { get; set; }
        private static DateTime _lastFullFeedUtcStatic { get; set; }
        private static DateTime _maxChangeDatePrevUtcStatic { get; set; }

        #endregion Private Properties

        #region Public Properties

        /// <summary>
        /// Null until Init succeeds.
        /// </summary>
        public static FeederInstantTestItemJob Instance
        {
            get
            {
                return _instance;
            }
        }

        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name " +
                    "via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                    "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType);
            }
        }

        public override string MonitorName
        {
            get
            {
                return "instant-test-item";
            }
        }

        #endregion Public Properties

        #region Protected Constructors

        /// <summary>
        /// Protected, so outside callers create the job through Init, which keeps it to a single
        /// instance.
        /// </summary>
        protected FeederInstantTestItemJob(bool useConnection): base(useConnection, FeederFileName)
        {
            IsCompressed = true;
        }

        #endregion Protected Constructors

        #region Public Methods

        /// <summary>
        /// Creates and registers the instance under the lock. Any second call throws
        /// SingletonAlreadyInitializedException instead of returning the existing instance,
        /// whatever useConnection is.
        /// </summary>
        public static FeederInstantTestItemJob Init(bool useConnection)
        {
            lock (_lockInstantTestItemJob)
            {
                if (null == _instance)
                {
                    _instance = new FeederInstantTestItemJob(useConnection);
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
        /// Stores the container and registers parameters. With isHost true, the default, only the
        /// max-cached-metrics parameter is added; with false, the two run frequencies and the three
        /// timestamps are added as well. Each handler copies the new value into its static field.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;

            ConfigParameter parameter;

            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta,
                    ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits);

                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };

                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull,
                    ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits);

                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };

                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc,
                    ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);

                parameter.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };

                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc,
                    ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);

                parameter.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };

                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                    ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue,
                    ConfigParameter.InputTypes.DateTime);

                parameter.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };

                parameters.Add(parameter);
            }

            // Registered for hosts and non-hosts alike.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics,
                ParameterMaxCachedMetricsDescription,
                MaxCachedMetricLimits);

            parameter.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };

            parameters.Add(parameter);
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Always applies the cached-metrics limit. Feed times, watermark and run frequencies are
        /// applied only when the job uses a connection, and the dates are first clamped with
        /// ChangeDateLimits.Validate and stored back into the statics.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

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

            // Read before base.Initialize, so the machine job singleton must already exist for
            // files to be sent later.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(26);
        }

        /// <summary>
        /// Returns false without writing when MachineJobUtility rejects the job. Otherwise it
        /// writes through the base class and, only on success with a machine job present, sends the
        /// output file to the synthetic partition-updater services.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            bool results = base.DoWorkWriting();

            if ((results) && (null != _feederMachineJob))
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic);
            }

            return results;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once and then used for the query, the deleted-item lookup and the watermark
            // update alike.
            bool currentIsDelta = CurrentIsDelta;
            var loggerTimer = new LoggerTimer(Log, string.Format("({0})", currentIsDelta ? "delta" : "full"));
            IDbConnection connection = Connection;
            IHawkDataContext dataContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);

            var instantTestItemsEF = dataContextEF.InstantTestItem;

            FeederInstantTestItem row;
            IQueryable<InstantTestItem> instantTestItems;

            DateTime utcQueryStart = loggerTimer.UtcStartTime;
            // Older items are never fed: the full pass filters on this date and the delta pass
            // clamps its start to it.
            DateTime minAgeDate = utcQueryStart.AddSeconds(-FeederInstantTestJob.MaxAgeSec);
            // The delta window reaches DeltaFeedFutureBufferSec past the start, so items stamped
            // slightly ahead of now are included.
            DateTime utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDateCurrentUtc = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
#pragma warning disable S1854 // Dead stores should be removed
            DateTime maxChangeDateDeletedPrevUtc = DateTime.MinValue;
#pragma warning restore S1854 // Dead stores should be removed

            List<long> ids = null;
            bool isDeletedFound = false;

            // If the stored watermark is older than the age cutoff, for example MinValue on a
            // first run, the delta starts at the cutoff instead.
            if ((currentIsDelta) && (maxChangeDatePrevUtc < minAgeDate))
            {
                maxChangeDatePrevUtc = minAgeDate;
            }

            // The window start moves back by DeltaFeedBackwardsBufferSec so items changed just
            // before the watermark are read again. With a watermark of 10:00:00 and a 60-second
            // buffer, the window starts at 09:59:00.
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // The delta window is half-open, start included and end excluded, while the full pass
            // has no upper bound.
            if (currentIsDelta)
            {
                instantTestItems = from b in instantTestItemsEF
                                   where (maxChangeDatePrevUtcPlusBuffer <= b.ChangeDate) &&
                                   (b.ChangeDate < utcQueryEnd)
                                   select b;
            }
            else
            {
                instantTestItems = from b in instantTestItemsEF
                                   where minAgeDate <= b.ChangeDate
                                   select b;
            }

            // Enumerating runs the query. Every row is added to the job, and the largest
            // ChangeDate seen becomes the candidate watermark.
            foreach (InstantTestItem instantTestItem in instantTestItems)
            {
                // In delta mode any returned row marks the run as having found changes; deleted
                // ids alone do not set this flag.
                if (currentIsDelta)
                {
                    isDeletedFound = true;
                }

                row = new FeederInstantTestItem(instantTestItem);

                Add(row);

                if (maxChangeDateCurrentUtc < row.ChangeDate)
                {
                    maxChangeDateCurrentUtc = row.ChangeDate;
                }
            }

            if (currentIsDelta)
            {
                // Deleted objects are read from the change log over the same window, and each
                // returned id becomes a row built from the id alone and added like any other.
                ids = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.InstantTestItem, connection, Log, ref maxChangeDateDeletedPrevUtc, true);

                if (null != ids)
                {
                    foreach (var id in ids)
                    {
                        row = new FeederInstantTestItem((int) id);

                        Add(row);
                    }
                }
            }

            // The watermark and last-feed time move only when something was added and, for a
            // delta, only when the query itself returned rows. A delta that yields only deleted
            // ids leaves both unchanged.
            if (0 < CountList)
            {
                if ((!currentIsDelta) || (isDeletedFound))
                {
                    if (!maxChangeDateCurrentUtc.Equals(DateTime.MinValue))
                    {
                        // Clamped to the query start. If the newest row is stamped 12:00:20 and
                        // the query began at 12:00:00, the stored watermark is 12:00:00, so
                        // future-dated rows are read again on the next run.
                        UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDateCurrentUtc));
                    }

                    UpdateLastFeedUtc(currentIsDelta);

                    loggerTimer.Counter = CountList;
                }
            }

            loggerTimer.Stop();
        }

        /// <summary>
        /// Supplies each row's change date to the base job.
        /// </summary>
        protected override DateTime GetChangeDate(FeederInstantTestItem value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor lookups resolve an id through the job's indexer.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[id];
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Records CurrentFeedTimeUtc in the delta or full last-feed parameter, matching the mode
        /// just run.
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
        /// Sets the in-memory watermark read by the next query and also stores it in the parameter
        /// container.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion Private Methods
    }
}
