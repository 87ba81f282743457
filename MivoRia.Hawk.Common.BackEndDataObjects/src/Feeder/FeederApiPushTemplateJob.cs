/*
 * Feeds ApiPushTemplate rows from the Hawk database into a keyed dictionary that the base class
 * writes as a compressed feeder file, and after a successful write sends that file to several
 * server groups through the feeder machine job. Init creates a single instance and registers it
 * with the monitor query singleton. AddParameters must run before Initialize, since it stores the
 * shared parameter container and wires handlers that copy configured values into static fields;
 * Initialize then moves those statics into instance properties when a connection is used. Each
 * query run adds either all active rows (full) or rows changed inside a buffered time window plus
 * deleted ids (delta), then advances the stored change-date watermark and last-feed time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    public class FeederApiPushTemplateJob : DictionaryDeltaFullFeederJob<int,FeederApiPushTemplate>
    {
        public const string ClassName = "FeederApiPushTemplateJob";
        private const string FeederJobType = "ApiPushTemplate";
        private const string FeederFileName = "feeder_api_push_template.dat.gz";
        /// <summary>
        /// Parameter names embed FeederJobType, for example "LastDeltaFeedApiPushTemplateUtc", so
        /// this job's configuration keys stay distinct from other feeder jobs.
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
        /// Static copies hold configured values between AddParameters and Initialize, because
        /// parameters can be set before the instance exists; each starts at the base limit's
        /// default.
        /// </summary>
        private static int _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static int _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;
        /// <summary>
        /// UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc index into this container, so
        /// AddParameters must have run with isHost false, which is the only case that registers
        /// those date parameters, before a feed query completes.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        /// <summary>
        /// Makes the null check and assignment in Init atomic, so concurrent calls cannot create
        /// two instances.
        /// </summary>
        private static readonly Object _lockApiPushTemplate = new Object();
        private static FeederApiPushTemplateJob _instance;
        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; DoWorkWriting checks it for null
        /// before sending files.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        public static FeederApiPushTemplateJob Instance { get { return _instance; } }
        public override string MonitorName { get { return "api-push-template"; } }
        public override string MonitorDescription { get { return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType); } }

        protected FeederApiPushTemplateJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            // Matches the .gz output file name passed to the base constructor.
            IsCompressed = true;
        }

        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // Kept so feed times and the change-date watermark can be written back after each run.
            _parameters = parameters;
			
            ConfigParameter parameter;
            // Run frequencies and the three date watermarks are registered only for non-host
            // processes; a host registers only the metrics cache limit.
            if (!isHost)
            {
                parameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                // Each OnSetValue handler copies the new value into its static field, so a
                // configured value reaches the job at the next Initialize.
                parameter.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                parameter.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(parameter);

                // Read-only inputs starting at DateTime.MinValue; the job itself writes them after
                // feed runs rather than a user.
                parameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Readonly);
                parameter.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Readonly);
                parameter.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);

                parameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Readonly);
                parameter.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(parameter);
            }
			
            parameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            parameter.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(parameter);
        }

        public static FeederApiPushTemplateJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// A second call throws SingletonAlreadyInitializedException, so Init must be called once
        /// per process.
        /// </summary>
        public static FeederApiPushTemplateJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockApiPushTemplate)
            {
                if (null == _instance)
                {
                    _instance = new FeederApiPushTemplateJob(useConnection, useConnectionWithDictionary);
                    // Registration exposes the job to monitor queries under MonitorName
                    // "api-push-template".
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }
            return _instance;
        }

        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;
            // Only connected jobs take over the stored feed times, watermark and run frequencies;
            // otherwise these properties keep whatever the base class sets.
            if (UseConnection)
            {
                // Each stored date passes through ChangeDateLimits.Validate, and the validated
                // value is written back to the static before being applied.
                _lastDeltaFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastDeltaFeedUtcStatic);
                _lastFullFeedUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_lastFullFeedUtcStatic);
                _maxChangeDatePrevUtcStatic = DeltaFullFeederJob.ChangeDateLimits.Validate(_maxChangeDatePrevUtcStatic);
				
                LastDeltaFeedUtc = _lastDeltaFeedUtcStatic;
                LastFullFeedUtc = _lastFullFeedUtcStatic;
                MaxChangeDatePrevUtc = _maxChangeDatePrevUtcStatic;
                RunFreqSecDelta = _runFreqSecDeltaStatic;
                RunFreqSecFull = _runFreqSecFullStatic;
            }
            _feederMachineJob = FeederMachineJob.Instance;
            // Base initialization runs after the properties above are set.
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(3);
        }

        protected override bool DoWorkWriting()
        {
            // tell feeder machine job about the feed, in case we are server
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                // If validation fails, nothing is written and nothing is sent.
                return false;
            }
            var valueToReturn = base.DoWorkWriting();
            if (valueToReturn && _feederMachineJob != null)
            {
                // Only a successful base write is distributed, to the synthetic and real-user
                // schedule, log, BGP and partition updater targets named by these flags.
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic | FeederMachineJob.SendToMachineFlags.LogServersRealUser | FeederMachineJob.SendToMachineFlags.LogServersBgp | FeederMachineJob.SendToMachineFlags.ScheduleServersWpt | FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
            }
            return valueToReturn;
        }

        protected override void DoWorkWritingQuery()
        {
            // Read once so the query, the deletion lookup and the watermark update all use the
            // same mode.
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");
            var connection = Connection;
            var hawk = FeederUtilityEF.GetHawkDataContextEF(connection, 300);
            IQueryable<MivoRia.Hawk.Common.DataObjectsEF.ApiPushTemplate> readItems;
            FeederApiPushTemplate item;
            // for delta , query all rows since the previous max change date
            var utcQueryStart = timer.UtcStartTime;
            // The window ends a forward buffer past the start time, so rows stamped slightly ahead
            // of the clock are still included.
            var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var queryChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var deletedMaxChangeDate = DateTime.MinValue;
            List<long> deletedItems = null;
            bool hasAtLeastOneNewItem = false;
            // The lower bound steps back DeltaFeedBackwardsBufferSec from the previous watermark
            // so rows near the last run's edge are read again; with a watermark of 10:00:00 and a
            // 60-second buffer, the query starts at 09:59:00.
            var maxChangeDatePrevUtcPlusBuffer = queryChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
            if (isDelta)
            {
                readItems = from o in hawk.ApiPushTemplate where o.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && o.ChangeDate < utcQueryEnd select o;
            }
            else
            {
                // A full feed reads every row with StatusTypeId 0 and has no date window.
                readItems = from o in hawk.ApiPushTemplate where o.StatusTypeId == 0 select o;
            }
            foreach (var readItem in readItems)
            {
                if (isDelta)
                {
                    // Only rows returned by the query mark a delta as having new data; deleted ids
                    // alone do not.
                    hasAtLeastOneNewItem = true;
                }
                item = new FeederApiPushTemplate(readItem);
                Add(item);
                // Tracks the newest ChangeDate among queried rows; deleted ids do not affect it.
                if (item.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = item.ChangeDate;
                }
            }
            if (isDelta)
            {
                // Ids deleted inside the same window come from the change log and are added as
                // id-only items.
                deletedItems = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd,
                    AvailableObjectType.ApiPushTemplate,
                    connection, log, ref deletedMaxChangeDate, true);
                if (deletedItems != null)
                {
                    foreach (var id in deletedItems)
                    {
                        item = new FeederApiPushTemplate((int)id);
                        Add(item);
                    }
                }
            }
            // Watermarks advance only when the list is non-empty and, for a delta, at least one
            // queried row arrived; a delta with only deletions leaves them unchanged, so the next
            // delta window starts from the same point.
            if (0 < CountList && (!isDelta || hasAtLeastOneNewItem))
            {
                if (!maxChangeDate.Equals(DateTime.MinValue))
                {
                    // Capping at the query start keeps a future-dated row, which the forward
                    // buffer allows, from pushing the watermark ahead of now; with a start of
                    // 10:05 and a newest row at 10:06, the watermark becomes 10:05.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDate));
                }
                UpdateLastFeedUtc(isDelta);
                // Records the item count for the timer's log entry.
                timer.Counter = CountList;
            }
            timer.Stop();
        }

        protected override DateTime GetChangeDate(FeederApiPushTemplate value)
        {
            return value.ChangeDate;
        }

        protected override object GetMonitorItem(long id)
        {
            // The unchecked cast truncates ids outside the int range instead of throwing an
            // overflow exception.
            return this[unchecked((int)id)];
        }

        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
            {
                // Stores the feed time through the shared container; the parameter exists only if
                // AddParameters ran with isHost false.
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            }
            else
            {
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
            }
        }

        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            // Updates both the property read by the next delta query and the stored parameter, so
            // the watermark survives a re-initialization.
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }
    }
}
