/*
 * Runs the singleton feeder job that loads GlimpseEvent rows from the Hawk database into an
 * int-keyed dictionary, writes them to a compressed file and sends that file to other servers. It
 * also keeps a second index keyed by lower-cased alias. AddParameters registers configuration
 * parameters whose change handlers copy values into static fields; Init then creates the single
 * instance, and Initialize copies those statics onto the base job before base initialization runs.
 * Each write run executes DoWorkWritingQuery, which does either a full load of rows with status 0
 * or a delta load of recently changed rows plus change-log deletions, and then stores new
 * timestamps back into the parameters. After a successful read, or a write when a dictionary is
 * kept, the alias index is rebuilt and swapped in under its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Core.Monitor;
using System.Globalization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// This class manages the Glimpse Event feeding.
    /// </summary>
    public class FeederGlimpseEventJob : DictionaryDeltaFullFeederJob<int, FeederGlimpseEvent>
    {
        public const string ClassName = "FeederGlimpseEventJob";

        private const string FeederJobType = "GlimpseEvent";
        private const string FeederFileName = "feeder_glimpse_event.dat.gz";

        private const string MonitorParameterAlias = "alias";

        /// <summary>
        /// Parameter names embed the job type, for example LastDeltaFeedGlimpseEventUtc;
        /// UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc look parameters up by these names.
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

        #region Fields & Properties
        /// <summary>
        /// Static copies of the configuration values, written by the OnSetValue handlers from
        /// AddParameters and read in Initialize; they start at the limits' defaults, or at
        /// DateTime.MinValue for the dates.
        /// </summary>
        private static int _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;

        private static int _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
        private static int _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;

        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Guards only the creation of the singleton in Init.
        /// </summary>
        private static readonly object _lock = new object();
        private static FeederGlimpseEventJob _instance;

        /// <summary>
        /// Container saved by AddParameters; the Update helpers write new values into it, so
        /// AddParameters must run before a feed records timestamps.
        /// </summary>
        private static ConfigParameterContainer _parameters;

        /// <summary>
        /// Guards reads and replacement of _dictionaryAlias, which stays null until the first
        /// rebuild and is also null whenever the main dictionary is empty.
        /// </summary>
        private object _lockDictionaryAlias = new object();
        private Dictionary<string, FeederGlimpseEvent> _dictionaryAlias;

        public static FeederGlimpseEventJob Instance { get { return _instance; } }
        /// <summary>
        /// Taken from FeederMachineJob.Instance in Initialize; DoWorkWriting checks it for null
        /// before sending the file.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        public override string MonitorDescription
        {
            get
            {
                // The alias hint is appended only when UseConnection is false or
                // UseConnectionWithDictionary is true; with a connection, DoWorkWriting rebuilds
                // the alias index only in the second case.
                return String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip{1}",
                    FeederJobType, !UseConnection || UseConnectionWithDictionary ? "\nUse the 'alias' parameter to retrieve the 'GlimpseEvent' by its alias." : String.Empty);
            }
        }

        public override string MonitorName { get { return "glimpse-event"; } }

        #endregion

        #region Constructor & Intiailzation

        /// <summary>
        /// Protected, so instances come only through Init; the output name is the gzip file above,
        /// and IsCompressed is set to match.
        /// </summary>
        protected FeederGlimpseEventJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary,
                    FeederFileName
                ) { IsCompressed = true; }

        /// <summary>
        /// Host processes register only the metrics-cache limit; other processes also register the
        /// run frequencies and the three feed timestamps, which the Update helpers later look up by
        /// name. Each handler copies the new value into its static field, so values set before Init
        /// still reach the job through Initialize.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            _parameters = parameters;
            ConfigParameter p;

            if (!isHost)
            {
                p = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, RunFreqSecDeltaLimits);
                p.OnSetValue += (sender, e) => { _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(p);

                p = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, RunFreqSecFullLimits);
                p.OnSetValue += (sender, e) => { _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt; };
                parameters.Add(p);

                p = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Pattern);
                p.OnSetValue += (sender, e) => { _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(p);

                p = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Pattern);
                p.OnSetValue += (sender, e) => { _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(p);

                p = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Pattern);
                p.OnSetValue += (sender, e) => { _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime; };
                parameters.Add(p);
            }

            p = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, MaxCachedMetricLimits); 
            p.OnSetValue += (sender, e) => { _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(p);
        }

        public static FeederGlimpseEventJob Init(bool useConnection) { return Init(useConnection, false); }

        /// <summary>
        /// Throws on a second call, so at most one job exists per process; inside the same lock,
        /// the new instance is also registered with the monitor query singleton.
        /// </summary>
        public static FeederGlimpseEventJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lock)
            {
                if (_instance != null)
                    throw new SingletonAlreadyInitializedException(ClassName);

                _instance = new FeederGlimpseEventJob(useConnection, useConnectionWithDictionary);
                MonitorQuerySingleton.Instance.Add(_instance);
            }

            return _instance;
        }

        /// <summary>
        /// Lookup is case-insensitive, because the key is lower-cased here and UpdateDictionaryAlias
        /// stores Alias lower-cased. A null or empty alias,
        /// or an alias index not yet built, returns null.
        /// </summary>
        public FeederGlimpseEvent this[string alias]
        {
            get
            {
                FeederGlimpseEvent result = null;

                if (!String.IsNullOrEmpty(alias))
                {
                    lock (_lockDictionaryAlias)
                    {
                        // it is possible that the .dictionaryAlias is null, because it is set when data is read from disk (either from Hawk or ReplicaDashboard)
                        // and those sequences happen later in the InitializeAndWork process (also done these access are before the monitor starts).
                        // lets not throw an exception and instead just keep the result == null then

                        if (_dictionaryAlias != null)
                            _dictionaryAlias.TryGetValue(alias.ToLowerInvariant(), out result);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Without a connection, only the metrics cap is applied. With one, the stored dates go
        /// through ChangeDateLimits.Validate, are written back to the statics, and are then copied
        /// onto the base job along with the run frequencies; all of this happens before
        /// base.Initialize runs.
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

            _feederMachineJob = FeederMachineJob.Instance;

            base.Initialize();
        }

        #endregion

        #region File Write & Read

        protected override IBinaryReaderWriter CreateHeader()
        { return new DeltaFullFeederFileHeader(1); }

        /// <summary>
        /// The alias index is rebuilt only when the base read succeeded, so a failed read keeps the
        /// previous index.
        /// </summary>
        protected override bool DoWorkReading()
        {
            var result = base.DoWorkReading();
            if (result)
                UpdateDictionaryAlias();
            return result;
        }

        /// <summary>
        /// Returns false without writing when MachineJobUtility rejects this job for the machine
        /// job. After a successful write, the alias index is rebuilt only when a dictionary is
        /// kept, and the output file is sent with the LogServersRealUser and
        /// PartitionUpdaterServicesRealUser flags.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;
            else
            {
                var result = base.DoWorkWriting();
                if (result)
                {
                    if (UseConnectionWithDictionary)
                        UpdateDictionaryAlias();

                    if (_feederMachineJob != null)
                        _feederMachineJob.SendFileToServers(DirectoryOutputFileName,
                            FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                                FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);
                }

                return result;
            }
        }

        /// <summary>
        /// Fills the job through Add from the database, and advances the change-date and last-feed
        /// parameters only when the run loaded something.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;

            var timer = new LoggerTimer(log, "(" + (isDelta ? "delta" : "full") + ")");

            var connection = Connection;

            var hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection);

            var data = hawkDataContext.GlimpseEvent;
            
            FeederGlimpseEvent value;

            // The query end is the timer's start time; delta rows may be dated up to
            // DeltaFeedFutureBufferSec past it, but the saved change date is capped at this time
            // further down.
            var queryEnd = timer.UtcStartTime;
            var utcQueryEnd = queryEnd.AddSeconds(DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;

            var maxChangeDatePrev = MaxChangeDatePrevUtc;
            var maxChangeDateDeleted = DateTime.MinValue;
            List<long> deletedItems = null;
            var find = false;

            // The delta window starts DeltaFeedBackwardsBufferSec before the saved change date, so
            // rows dated just before it are fetched again; for example, a saved 10:00:00 with a
            // 60-second buffer starts the window at 09:59:00.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrev.AddSeconds(-DeltaFeedBackwardsBufferSec);

            // A delta run selects rows whose change date is at or after the window start and
            // before the query end plus the future buffer; a full run selects every row with
            // StatusTypeId 0, whatever its date.
            var cursor = isDelta ?
                data.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd) :
                data.Where(c => c.StatusTypeId == 0);

            foreach (var detail in cursor)
            {
                // Set only by rows from the delta query itself; deletions found later don't set
                // it.
                if (isDelta)
                    find = true;

                value = new FeederGlimpseEvent(detail);

                Add(value);

                if (value.ChangeDate > maxChangeDate)
                    maxChangeDate = value.ChangeDate;
            }

            // Ids deleted within the same window are read from the change log, narrowed from long
            // to int, and added as FeederGlimpseEvent objects built from the id alone.
            if (isDelta)
            {
                deletedItems = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GlimpseEvent, connection, log, ref maxChangeDateDeleted);

                if (deletedItems != null)
                {
                    foreach (var deletedItemId in deletedItems)
                    {
                        value = new FeederGlimpseEvent((int)deletedItemId);

                        Add(value);
                    }
                }
            }

            // A full run with data, or a delta run whose query returned rows, advances the
            // timestamps; a delta that found only deletions leaves them, so the next delta starts
            // from the same window. The stored change date is the smaller of the query end and the
            // newest row date: a row dated 10:05:30 with the query end at 10:05:00 stores
            // 10:05:00.
            if (CountList > 0 && (!isDelta || find))
            {
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(queryEnd, maxChangeDate));

                UpdateLastFeedUtc(isDelta);
                timer.Counter = CountList;
            }

            timer.Stop();
        }

        #endregion
        
        #region Item Methods

        protected override DateTime GetChangeDate(FeederGlimpseEvent value) { return value.ChangeDate; }

        /// <summary>
        /// Monitor ids arrive as long and are narrowed to int to match the job's keys.
        /// </summary>
        protected override object GetMonitorItem(long id) { return this[(int)id]; }

        #endregion

        #region Monitor

        /// <summary>
        /// Adds the alias field to the monitor's search form as a string parameter.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterAlias, "Alias", MonitorParameter.DataType.String);
        }

        /// <summary>
        /// When the alias parameter matches an event, the list is replaced by that single item and
        /// the title gains alias=value, prefixed with | if the title already has text and with :
        /// otherwise; for example, an empty title and alias Foo give :alias=Foo. Without a match,
        /// both ref arguments stay unchanged.
        /// </summary>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters,
            ref List<FeederGlimpseEvent> listItems, ref string extraTitleInfo)
        {
            string value;
            if (parameters.TryGetValue(MonitorParameterAlias, out value) && !String.IsNullOrEmpty(value))
            {
                var item = this[value];
                if (item != null)
                {
                    if (listItems == null)
                        listItems = new List<FeederGlimpseEvent>();
                    else
                        listItems.Clear();

                    listItems.Add(item);
                    extraTitleInfo = String.Format(CultureInfo.InvariantCulture, "{0}{1}alias={2}",
                        extraTitleInfo, !String.IsNullOrEmpty(extraTitleInfo) ? "|" : ":", value);
                }
            }
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Writes CurrentFeedTimeUtc into the parameter for the run type; these names are
        /// registered only when AddParameters ran with isHost false.
        /// </summary>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }

        /// <summary>
        /// Sets the base property and the configuration parameter together, so both hold the same
        /// value for the next run.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Builds the new index outside the alias lock, copying from _dictionary under
        /// _lockDictionary, then swaps it in so readers see either the whole old index or the whole
        /// new one. Capacity is 1 + 2 × count, for example 201 for 100 events. Entries with a null
        /// alias are skipped, and aliases that differ only in case share one key, keeping the later
        /// one in enumeration order.
        /// </summary>
        private void UpdateDictionaryAlias()
        {
            var timer = new LoggerTimer(Log);
            var count = CountDictionary;
            var result = 0 < count ? new Dictionary<string, FeederGlimpseEvent>(1 + 2 * count) : null;

            if (result != null)
            {
                lock (_lockDictionary)
                {
                    foreach (var o in _dictionary.Values)
                        if (o.Alias != null)
                            result[o.Alias.ToLowerInvariant()] = o;
                }
            }

            lock (_lockDictionaryAlias)
            {
                _dictionaryAlias = result;
                timer.Counter = result != null ? result.Count : 0;
            }

            timer.Stop();
        }
        #endregion
    }
}
