using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Metrics;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Provides the base class for model feeds which use FeederDictionary.
    /// </summary>
    public abstract class FeederModelJobBase<T> : DictionaryDeltaFullFeederJob<short, T> where T : FeederModel,new()
    {
        #region constants and statics
        #region constants

        /// <summary>The specific job type name.</summary>
        private const string FeederJobType = "Model";
        /// <summary>The feeder file name.</summary>
        private const string FeederFileName = "feeder_model.dat.gz";
        /// <summary>The class name.</summary>
        public const string ClassName = nameof(FeederModelJobBase<T>);

        #endregion

        #region parameter names and descriptions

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

        #endregion

        #region statics

        /// <summary>The feeder machine job.</summary>
        private FeederMachineJob _feederMachineJob;
        /// <summary>The parameters.</summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>The max cached metrics.</summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
        /// <summary>The delta frequency seconds.</summary>
        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        /// <summary>The full frequency seconds.</summary>
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
        /// <summary>The last delta feed UTC.</summary>
        private static DateTime _lastDeltaFeedUtcStatic;
        /// <summary>The last full feed UTC.</summary>
        private static DateTime _lastFullFeedUtcStatic;
        /// <summary>The maximum change date previous UTC.</summary>
        private static DateTime _maxChangeDatePrevUtcStatic;

        #endregion
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        protected FeederModelJobBase(bool useConnection, bool useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // The output is always written compressed, matching the .gz file name.
            IsCompressed = true;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Monitor Job Description
        /// </summary>
        public override string MonitorDescription => "Displays either the " + FeederJobType + " totals or a specific " + FeederJobType + "'s detailed information " +
                                                     " via the parameter 'id', provided that the process is not a feeder process.\n" +
                                                     "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                                                     "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip";

        /// <summary>
        /// Monitor Job Name
        /// </summary>
        public override string MonitorName => "model";

        #endregion

        #region Methods

        /// <summary>
        /// Adds the parameters to the specified parameters container.
        /// </summary>
        /// <param name="parameters">The parameters container to add to.</param>
        /// <param name="isHost">TRUE if the app host should own the parameter.  FALSE if the specifying app should own the parameter.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // save off the container for use if necessary:
            _parameters = parameters;

            // Parameters registered here are global to the type: the handlers write static fields,
            // so every instance of every T shares the same values.
            ConfigParameter parameter;

            // Schedule and resume timestamps are only registered when the app owns them; a host
            // registers just the metrics limit, and the statics then keep their defaults or
            // MinValue.
            if (!isHost)
            {
                // The frequency limits come from the non-generic delta/full feeder, so range and
                // default checks stay shared with other feeds.
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, MivoRia.Common.Server.Feeder.DeltaFullFeederJob.RunFreqSecDeltaLimits);
                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, MivoRia.Common.Server.Feeder.DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) =>
                {
                    _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                };
                parameters.Add(parameter);

                // Clearable dates let an operator reset a value to MinValue, which on the next
                // delta run makes the window start from the earliest valid change date.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.ClearableDate);
                parameter.OnSetValue += (sender, e) =>
                {
                    _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.ClearableDate);
                parameter.OnSetValue += (sender, e) =>
                {
                    _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue,
                    ConfigParameter.InputTypes.ClearableDate);
                parameter.OnSetValue += (sender, e) =>
                {
                    _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                };
                parameters.Add(parameter);
            }

            // The metrics limit is registered for host and app alike.
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) =>
            {
                _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            };
            parameters.Add(parameter);
        }

        /// <summary>
        /// Initializes this instance to the specified DB connection.
        /// </summary>
        protected override void Initialize()
        {
            // Settings are copied from the statics at initialization, so parameter changes made
            // later reach a running instance only through its own writes or a new Initialize.
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
                // Stored dates are clamped to the valid change-date range before use, so a cleared
                // MinValue becomes a usable lower bound for the delta query.
                _lastDeltaFeedUtcStatic = ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);

                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }

            // The machine job must be assigned before base initialization, because writing relies
            // on it for validation and sending.
            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        /// <summary>
        /// Subclasses build the feed entry either from a database row or, for deletions, from only
        /// its key.
        /// </summary>
        protected abstract T CreateFeederModel(Model item);
        protected abstract T CreateFeederModel(short id);

        /// <summary>
        /// Creates the header for the feeder writing job header.
        /// </summary>
        protected override IBinaryReaderWriter CreateHeader()
        {
            // The header version number must match what readers of this feed file expect.
            return new DeltaFullFeederFileHeader(2);
        }

        /// <summary>
        /// Does the work for the feeder writing job header.
        /// </summary>
        /// <returns>A logical indication as to whether the action succeeded.</returns>
        protected override bool DoWorkWriting()
        {
            // The file is only produced when the machine job validates this feeder; otherwise the
            // run reports failure without touching the database.
            if (MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                var result = base.DoWorkWriting();

                // send the file to the servers, if successful:
                if (result && _feederMachineJob != null)
                {
                    // The file is only sent after a successful write; a send failure does not
                    // change the returned result.
                    _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
                }

                return result;
            }

            return false;
        }

        /// <summary>
        /// Does the work for the feeder query.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, isDelta ? "(delta)" : "(full)");
            var connection = Connection;
            int timeOutSec = FeederModelJobBase<T>.QueryTimeOutFeedSec;
            var hawk = FeederUtilityEF.GetHawkDataContextEF(connection, timeOutSec);
            var iQueryable = hawk.Model;
            // The delta window is [previous max change date minus the backwards buffer, run start
            // plus the future buffer). Example: previous max 10:00:00 with a 60 s backwards buffer
            // starts the window at 09:59:00, so rows committed late with slightly older change
            // dates are picked up again rather than missed.
            T o;
            DateTime utcQueryEnd = timer.UtcStartTime.AddSeconds(DeltaFeedFutureBufferSec);
            DateTime maxChangeDate = DateTime.MinValue;
            DateTime maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            DateTime maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);
            DateTime baseDate = DateTime.MinValue;
            List<long> mostRecentDeletedObjects = null;
            var isApplicable = false;

            // compile the query specific to src and use EF data context based on pulling feederModel type
            var query =
                isDelta ?
                    from c in iQueryable
                    where
                    c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd
                    select c :
                    from c in iQueryable
                    select c;
            // The query is materialized before any model is created, so the whole result set is
            // read in one round trip under the feed timeout.
            var collection = query.ToList();

            foreach (var item in collection)
            {
                // we only need to know that something is applicable for this to matter
                // i.e., an event occurred
                if (isDelta)
                {
                    isApplicable = true;
                }
                o = CreateFeederModel(item);

                // add the model to the list:
                Add(o);

                // save off the change date if greater than the current max:
                if (o.ChangeDate > maxChangeDate) maxChangeDate = o.ChangeDate;
            }
            // add the most recently deleted items for delta feeds:
            if (isDelta)
            {
                // Deletions are read from the change log over the same window as the changed rows,
                // so a delta carries both updates and removals for the period.
                mostRecentDeletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, 
                    utcQueryEnd, 
                    AvailableObjectType.Model, 
                    connection, 
                    log, 
                    ref baseDate, 
                    true);
                if (mostRecentDeletedObjects != null)
                {
                    foreach (var val in mostRecentDeletedObjects)
                    {
                        // Deleted ids are stored as long in the change log but model keys are
                        // short; the cast keeps only the low 16 bits, so ids beyond the short
                        // range would map to a different key.
                        o = CreateFeederModel((short)val);
                        Add(o);
                    };
                };
            };
            // update lastModelFeedUtc and MaxChangeDateUtcPrev if necessary:
            if (0 < CountList && (!isDelta || isApplicable))
            {
                // The saved resume point never passes the run start time, so rows whose change
                // date lies ahead of the clock are read again next run. Example: start 12:00, max
                // change 12:00:30 saves 12:00. It stays unchanged when only deletions were found,
                // since they add no change date.
                if (!maxChangeDate.Equals(DateTime.MinValue)) UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timer.UtcStartTime, maxChangeDate));
                UpdateLastFeedUtc(isDelta);

                // The log counter includes both changed and deleted entries.
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        /// <summary>
        ///     Does the work for the feeder reading job.
        ///     READ
        /// </summary>
        /// <returns>A logical indication as to whether the action succeeded.</returns>
        protected override bool DoWorkReading()
        {
            // Without a connection this process only consumes the feed; after a successful load
            // the associated-model job receives the loaded keys as its default models, if that job
            // exists.
            var result = base.DoWorkReading();

            // when there is not a connection, set the default/root models (if/when present):
            if (result && !UseConnection) FeederAssociatedModelJob.Instance?.SetDefaultModels(GetDictionaryKeys());

            return result;
        }

        /// <summary>
        /// Gets the change date for the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns>The change date.</returns>
        protected override DateTime GetChangeDate(T value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Gets the monitor item.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>System.Object.</returns>
        protected override object GetMonitorItem(long id)
        {
            // Monitor ids arrive as long and are narrowed to the short dictionary key, with the
            // same 16-bit truncation as deleted ids.
            return this[(short)id];
        }

        /// <summary>
        /// Updates the last feed UTC.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            // The feed time is written through the parameter container, which fires the OnSetValue
            // handlers and so also updates the matching static field.
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Updates the maximum change date prev UTC.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // The instance value is set first so the current job sees the new resume point even if
            // the parameter write fails.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        #endregion
    }
}
