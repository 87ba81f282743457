/*
 * Provides the abstract feeder job that loads Model entities into a dictionary keyed by short and
 * writes them to the compressed "feeder_model.dat.gz" file. `AddParameters` registers
 * configuration parameters whose `OnSetValue` handlers copy values into static fields.
 * `Initialize` then moves those statics onto the instance, so it must run after the parameters are
 * set. On the writing side, `DoWorkWritingQuery` fills the dictionary from a full query or a delta
 * window (including deleted ids), then stores the new resume point and the feed time back into the
 * parameters. `DoWorkWriting` then sends the output file through the machine job. On the reading
 * side, without a connection, the loaded keys are passed to `FeederAssociatedModelJob`.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{

    public abstract class FeederModelJobBase<T> : DictionaryDeltaFullFeederJob<short, T>
        where T : FeederModel, new()
    {

        public const string ClassName = "FeederModelJobBase";

        /// <summary>
        /// "Model" is inserted into each parameter name and description below. For example,
        /// `ParameterLastDeltaFeedUtc` becomes "LastDeltaFeedModelUtc".
        /// </summary>
        private const string FeederJobType = "Model";
        private const string FeederFileName = "feeder_model.dat.gz";


        private static readonly string ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        /// <summary>
        /// Gives "MaxCachedFeederMetricsModel".
        /// </summary>
        private static readonly string ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        /// <summary>
        /// Gives "RunFreqSecDeltaModel" and, below, "RunFreqSecFullModel".
        /// </summary>
        private static readonly string ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// Set by `AddParameters`. `UpdateLastFeedUtc` and `UpdateMaxChangeDatePrevUtc` look up
        /// entries in this container that `AddParameters` adds only when `isHost` is false.
        /// </summary>
        private static ConfigParameterContainer _parameters;


        /// <summary>
        /// Statics in a generic class exist once per closed type, so every
        /// `FeederModelJobBase&lt;T&gt;` with the same `T` shares these values. They start at the
        /// limit defaults and are replaced by the `OnSetValue` handlers.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// These start as `DateTime.MinValue` and hold the configured timestamps until `Initialize`
        /// validates them.
        /// </summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private FeederMachineJob _feederMachineJob;


        public override string MonitorDescription
        {
            get
            {
                return string.Format(CultureInfo.InvariantCulture,
                                     "Displays either the {0} totals or a specific {0}'s detailed information " +
                                     " via the parameter 'id', provided that the process is not a feeder process." +
                                     "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name'," +
                                     " provided the class type possesses an 'IName' interface." +
                                     "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip",
                                     FeederJobType);
            }
        }

        public override string MonitorName
        {
            get { return "model"; }
        }


        protected FeederModelJobBase(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Compression matches the ".gz" file name passed to the base constructor.
            IsCompressed = true;
        }


        /// <summary>
        /// With `isHost` true (the default), only the max-cached-metrics parameter is registered.
        /// With false, the two run frequencies and the three UTC timestamps are also registered.
        /// The timestamps default to `DateTime.MinValue` and are entered as strings.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            ConfigParameter param;

            _parameters = parameters;

            if (!isHost)
            {
                param = new ConfigParameter(ParameterRunFreqSecDelta,
                                            ParameterRunFreqSecDeltaDescription,
                                            RunFreqSecDeltaLimits);
                // Each handler casts `sender` back to the parameter and copies its new value into
                // the matching static. The instance only picks the value up in `Initialize`.
                param.OnSetValue += (sender, e) =>
                {
                    ConfigParameter parameter = (ConfigParameter) sender;
                    _runFreqSecDeltaStatic = parameter.ValueInt;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterRunFreqSecFull,
                                            ParameterRunFreqSecFullDescription,
                                            RunFreqSecFullLimits);
                param.OnSetValue += (sender, e) =>
                {
                    ConfigParameter parameter = (ConfigParameter) sender;
                    _runFreqSecFullStatic = parameter.ValueInt;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastDeltaFeedUtc,
                                            ParameterLastDeltaFeedUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.String);
                param.OnSetValue += (sender, e) =>
                {
                    ConfigParameter parameter = (ConfigParameter) sender;
                    _lastDeltaFeedUtcStatic = parameter.ValueDateTime;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterLastFullFeedUtc,
                                            ParameterLastFullFeedUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.String);
                param.OnSetValue += (sender, e) =>
                {
                    ConfigParameter parameter = (ConfigParameter) sender;
                    _lastFullFeedUtcStatic = parameter.ValueDateTime;
                };
                parameters.Add(param);

                param = new ConfigParameter(ParameterMaxChangeDatePrevUtc,
                                            ParameterMaxChangeDatePrevUtcDescription,
                                            DateTime.MinValue,
                                            ConfigParameter.InputTypes.String);
                param.OnSetValue += (sender, e) =>
                {
                    ConfigParameter parameter = (ConfigParameter) sender;
                    _maxChangeDatePrevUtcStatic = parameter.ValueDateTime;
                };
                parameters.Add(param);
            }

            param = new ConfigParameter(ParameterMaxCachedMetrics,
                                        ParameterMaxCachedMetricsDescription,
                                        MaxCachedMetricLimits);
            param.OnSetValue += (sender, e) =>
            {
                ConfigParameter parameter = (ConfigParameter) sender;
                _maxCachedMetricsStatic = parameter.ValueInt;
            };
            parameters.Add(param);
        }


        protected override void Initialize()
        {
            // The metrics limit is applied in every case. The feed timestamps and run frequencies
            // are applied only when the job uses a connection.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Each stored timestamp is passed through `ChangeDateLimits.Validate` and written
                // back to its static before being applied to the instance.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // Captured before `base.Initialize()`. It can be null, which is why `DoWorkWriting`
            // checks it before sending.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }


        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(2);
        }


        protected override bool DoWorkWriting()
        {
            // When `ValidateFeederJob` rejects this job, nothing is written and false is returned.
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var result = base.DoWorkWriting();
            // The output file is sent only after a successful base write, and only when a machine
            // job instance exists.
            if (result && _feederMachineJob != null)
            {
                /* Pass the file created by this job to all the appropriate machines. */
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return result;
        }

        protected override void DoWorkWritingQuery()
        {
            var currentIsDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, "(" + (currentIsDelta ? "delta" : "full") + ")");
            var connection = Connection;
            // Every query below runs through this data context on the job's connection.
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            var query = dataContext.Model;

            /* Initialize some variables. */
            var utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            // Tracks the largest `ChangeDate` among the queried rows. It stays `DateTime.MinValue`
            // when no row comes back, and in that case the resume point is not moved.
            var maxChangeDateUtc = DateTime.MinValue;

            /* Used for delta feed only. */
            var maxChangeDatePrevUtcPlusBuffer = MaxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            // The delta window starts `DeltaFeedBackwardsBufferSec` before the previous max change
            // date. For example, 10:00:00 with a 60-second buffer starts at 09:59:00. The window
            // ends `DeltaFeedFutureBufferSec` after the timer start.
            var deletedMostRecentChangeDate = DateTime.MinValue;
            var deletedList = (IList<long>)null;

            // Set only by rows returned from the delta query. Deletions alone never set it.
            var hasChanges = false;

            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.Model> queryDelta;
            // Delta mode keeps rows with the window start ≤ `ChangeDate` < the window end. Full
            // mode takes every row.
            if (currentIsDelta)
                queryDelta = query.Where(w => w.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && w.ChangeDate < utcQueryEnd);
            else
                queryDelta = query.Select(c => c);

            // Enumerating the query runs it against the database. Each row becomes a `T` through
            // the subclass and is added to the dictionary.
            foreach (var item in queryDelta)
            {
                if (currentIsDelta)
                    hasChanges = true;

                var value = CreateFeederModel(item);

                Add(value);
                
                if (maxChangeDateUtc < value.ChangeDate)
                    maxChangeDateUtc = value.ChangeDate;
            }


            /* Get the deleted items. */
            if (currentIsDelta)
            {
                // Deleted Model ids in the same window are fetched from the change log. Each one
                // is added as an object built from its id alone.
                deletedList = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, 
                    utcQueryEnd, AvailableObjectType.Model, connection, log, 
                    ref deletedMostRecentChangeDate, true);
                if (deletedList != null)
                {
                    foreach (var id in deletedList)
                    {
                        var value = CreateFeederModel((short)id);

                        Add(value);
                    }
                }
            }


            /* Update the global vars. */
            if (0 < CountList && (!currentIsDelta || hasChanges))
            {
                // This block runs only when items were added, and only for a full feed or a delta
                // feed with changed rows. A delta run that found only deletions does not move the
                // resume point. The new value is the smaller of the timer start and the max change
                // date. For example, with a start of 12:00, a row at 11:58 gives 11:58, while a
                // row at 12:05 gives 12:00.
                if (!maxChangeDateUtc.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDateUtc));

                // Stores `CurrentFeedTimeUtc` under the delta or the full parameter, depending on
                // this run.
                UpdateLastFeedUtc(currentIsDelta);

                // The timer's counter is set only when the update block ran.
                timer.Counter = CountList;
            }

            timer.Stop();
        }


        protected override bool DoWorkReading()
        {
            // Runs only in a process without a connection, and only after a successful read. The
            // loaded dictionary keys are then passed to `FeederAssociatedModelJob` when its
            // instance exists.
            var result = base.DoWorkReading();

            if (result && !UseConnection)
            {
                var models = FeederAssociatedModelJob.Instance;
                models?.SetDefaultModels(GetDictionaryKeys());
            }

            return result;
        }


        /// <summary>
        /// The base job reads each item's change date through this method.
        /// </summary>
        protected override DateTime GetChangeDate(T value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are cast to short for the dictionary indexer.
            return this[(short)id];
        }


        /// <summary>
        /// Writes `CurrentFeedTimeUtc` into the persisted parameter for either delta or full runs.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates both the live property and the parameter, so the next delta window starts from
        /// the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }


        /// <summary>
        /// Subclasses build `T` from an entity row for inserted or changed data. The overload below
        /// builds `T` from an id alone for deletions.
        /// </summary>
        protected abstract T CreateFeederModel(MivoRia.Hawk.Common.DataObjectsEF.Model item);

        protected abstract T CreateFeederModel(short id);

    }
}
