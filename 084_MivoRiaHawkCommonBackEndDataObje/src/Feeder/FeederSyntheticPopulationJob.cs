/*
 * Loads synthetic populations and their restricted IP ranges, saves them to a compressed file,
 * sends it to other servers, and answers lookups from the loaded set. With UseConnection set,
 * DoWorkWritingQuery reads valid SyntheticPopulation rows and their restricted IP entries, and
 * DoWorkWriting saves them and passes the file to FeederMachineJob.SendFileToServers. Without a
 * connection, GetSyntheticPopulationByIpAddress maps an address to a population id and caches each
 * hit in a list and dictionary pair that both sit under the base _lockDictionary. DoWork saves
 * that cache to disk at most every 300 seconds, and Initialize reloads it. Init must create the
 * singleton once; the constructor reads the cache age and size settings only at that point.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Extension;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Common.Server.Restricted;
using MivoRia.Hawk.Common.BackEndDataObjects.Scheduler;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Net.Http;
using System.Web;
using Microsoft.Data.SqlClient;
using System.Net.Mail;
using System.Text.Json;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Synthetic-Population job to create the single ".dat" file containing the synthethic-population for Server monitoring data with "restricted-ip-address" data.
    /// </summary>
    public class FeederSyntheticPopulationJob : DictionaryFeederJob<Int16, FeederSyntheticPopulation>
    {
        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = nameof(FeederSyntheticPopulationJob);

        /// <summary>
        /// Json key used to identify a Synthetic Population's ID.
        /// </summary>
        public const string JsonKeyId = "Id";

        /// <summary>
        /// Json key used to identify a Synthetic Population's schedule servers to assign.
        /// </summary>
        public const string JsonKeySchedulers = "Schedulers";

        /// <summary>
        /// Json key used to identify a Synthetic Population's logger servers to assign.
        /// </summary>
        public const string JsonKeyLoggers = "Loggers";

        /// <summary>
        /// Json key used to identify a Synthetic Population's capture servers to assign.
        /// </summary>
        public const string JsonKeyCaptures = "Captures";

        #region MonitorParameters

        /// <summary>
        /// Monitor query parameter name; its value is a zero-based position in
        /// _listMostRecentlyUsedIPAddresses.
        /// </summary>
        private const string MonitorParameterMostRecentlyUsedIndex = "mruindex";

        #endregion MonitorParameters

        /// <summary>
        /// Output file name passed to the base constructor; the constructor also sets IsCompressed
        /// to true for it.
        /// </summary>
        private const string FeederFileName = "feeder_synthetic_population.dat.gz";

        #region MostRecentlyUsed
        /// <summary>
        /// Version number written with the cache file and checked on read, so the record layout in
        /// MostRecentlyUsedData.Write and Read must stay in step with it.
        /// </summary>
        private const byte MostRecentlyUsedDataFileVersion = 1;
        /// <summary>
        /// Saved under FileUtility.DirectoryCache by ReadWriteMostRecentlyUsedIpAddresses.
        /// </summary>
        private const string MostRecentlyUsedDataFileName = "feeder_synthetic_population_mru_ip_address_cache.dat.gz";

        /// <summary>
        /// Config key for the cache size cap; its OnSetValue handler in AddParameters updates
        /// _maxMostRecentlyUsedCacheSize.
        /// </summary>
        private const string ParameterMostRecentlyUsedMaxCacheSize = "SyntheticPopulationMostRecentlyUsedMaxCacheSize";
        /// <summary>
        /// DefaultInt of these limits is the starting value of _maxMostRecentlyUsedCacheSize until
        /// the parameter is set.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxCacheSizeLimits = new ConfigParameterIntegerLimits(1000, 10, 10000);
        private const string ParameterMostRecentlyUsedMaxCacheSizeDescription = "Specifies the max-# of most-recently used Ip-Address-to-Synthetic-Population-Id values to cache in memory.";

        /// <summary>
        /// Config key for the cache entry lifetime in seconds; its handler updates
        /// _maxMostRecentlyUsedAgeSec.
        /// </summary>
        private const string ParameterMostRecentlyUsedMaxAgeSec = "SyntheticPopulationMostRecentlyUsedMaxAgeSec";
        /// <summary>
        /// DefaultInt of these limits is the starting value of _maxMostRecentlyUsedAgeSec; the code
        /// reads the age as seconds.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMostRecentlyUsedMaxAgeSecLimits = new ConfigParameterIntegerLimits(3600, 900, 86400);
        private const string ParameterMostRecentlyUsedMaxAgeSecDescription = "Specifies the max-# of seconds for using most-recently used Ip-Address-to-Synthetic-Population-Id values.";

        /// <summary>
        /// One cached lookup result: an address string, the population id it resolved to, and when
        /// it was cached. The same object sits in both the list and the dictionary, keyed by Name.
        /// </summary>
        internal class MostRecentlyUsedData : IBinaryReaderWriter, IKey, IMonitorHeaderContentFooter
        {
            /// <summary>
            /// Compared with now minus the age span; an entry is dropped once it is at least that
            /// old.
            /// </summary>
            private DateTime _createTimeUtc;
            private string _name;
            private Int16 _syntheticPopulationId;

            public DateTime CreateTimeUtc { get { return _createTimeUtc; } set { _createTimeUtc = value; } }

            public string Name { get { return _name; } set { _name = value; } }
            public Int16 SyntheticPopulationId { get { return _syntheticPopulationId; } set { _syntheticPopulationId = value; } }
            /// <summary>
            /// The cache key is the address text as the caller passed it, so two spellings of one
            /// address get separate entries.
            /// </summary>
            public object Key { get { return _name; } }

            public MostRecentlyUsedData() { }

            public MostRecentlyUsedData(string name, Int16 syntheticPopulationId, DateTime createTimeUtc)
            {
                _name = name;
                _syntheticPopulationId = syntheticPopulationId;
                _createTimeUtc = createTimeUtc;
            }

            /// <summary>
            /// Record layout: name, the 16-bit id, the time, then an end-of-record marker; Read
            /// must consume the fields in exactly this order.
            /// </summary>
            public void Write(BinaryWriter writer)
            {
                BinaryFileUtility.WriteVarString1(writer, _name);
                writer.Write(_syntheticPopulationId);
                BinaryFileUtility.WriteDateTime(writer, _createTimeUtc);
                BinaryFileUtility.WriteEndOfRecord(writer);
            }

            /// <summary>
            /// Mirrors Write field for field; reading a record written in another order or version
            /// would misalign every field after it.
            /// </summary>
            public void Read(BinaryReader reader)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                _syntheticPopulationId = reader.ReadInt16();
                BinaryFileUtility.ReadDateTime(reader, ref _createTimeUtc);
                BinaryFileUtility.ReadEndOfRecord(reader);
            }

            public string GetMonitorHeader(MonitorFormat format)
            {
                return MonitorQuerySingleton.GetMonitorHeaderKeyValue(format);
            }

            /// <summary>
            /// Renders the three fields as key/value table rows; GetMonitorFooter closes the table.
            /// </summary>
            public string GetMonitorContent(MonitorFormat format)
            {
                HtmlWriter html = new HtmlWriter();
                html.TableKeyValueRecord("Name", _name);
                html.TableKeyValueRecord("Synthetic-Population-ID", _syntheticPopulationId);
                html.TableKeyValueRecord("Create-Time (UTC)", _createTimeUtc.GetString(DateTimeUtility.Format.DateTimeUtcFull));
                return html.ToString();
            }

            public string GetMonitorFooter(MonitorFormat format)
            {
                return HtmlUtility.TableEnd();
            }
        }

        #endregion MostRecentlyUsed

        /// <summary>
        /// Static lock that guards creating the singleton in Init and reading or clearing
        /// _hasNewDataForSynchronization.
        /// </summary>
        private static object _lockSyntheticPopulation = new object();
        /// <summary>
        /// Read once by the constructor to build _spanMostRecentlyUsedIPAddressesMaxAgeSec, so a
        /// later change does not alter the age span of an existing instance.
        /// </summary>
        private static int _maxMostRecentlyUsedAgeSec = ParameterMostRecentlyUsedMaxAgeSecLimits.DefaultInt;
        /// <summary>
        /// Read live by the eviction loop in GetSyntheticPopulationByIpAddress, so a new value
        /// takes effect on the next cached insert.
        /// </summary>
        private static int _maxMostRecentlyUsedCacheSize = ParameterMostRecentlyUsedMaxCacheSizeLimits.DefaultInt;
        private static FeederSyntheticPopulationJob _instance = null;

        /// <summary>
        /// Set by DoWorkReading after a successful read and cleared by the first
        /// GetSiblingPopulations call that sees it.
        /// </summary>
        private bool _hasNewDataForSynchronization;
        /// <summary>
        /// DateTime.MinValue until the first save, which makes DoWork save on its first pass.
        /// </summary>
        private DateTime _lastWriteToDiskUtc;
        private object _lockMostRecentlyUsedIPAddresses = new object();
        /// <summary>
        /// Maps address text to the entry also held in _listMostRecentlyUsedIPAddresses; every
        /// insert and removal updates both collections under _lockDictionary.
        /// </summary>
        private Dictionary<string, MostRecentlyUsedData> _dictionaryMostRecentlyUsedIPAddresses;
        /// <summary>
        /// Rebuilt from the dictionary keys after each successful DoWork in connection mode; null
        /// when the base dictionary is null.
        /// </summary>
        private HashSet<Int16> _setAllPopulationIds;
        private FeederMachineJob _feederMachineJob;
        /// <summary>
        /// Keeps entries in insertion order, so index 0 is the oldest; eviction removes from the
        /// front, and a cache hit does not move an entry.
        /// </summary>
        private List<MostRecentlyUsedData> _listMostRecentlyUsedIPAddresses;
        private object _lockAllSyntheticPopulationIds = new object();
        /// <summary>
        /// Fixed at construction; without a connection it holds _maxMostRecentlyUsedAgeSec as a
        /// TimeSpan, for example 3600 seconds gives one hour.
        /// </summary>
        private TimeSpan _spanMostRecentlyUsedIPAddressesMaxAgeSec;
        /// <summary>
        /// Last result of GetWebPageTestMetadata; DoWorkReading sets it to null so new data forces
        /// a rebuild.
        /// </summary>
        private JsonObject _wptPopulationMetadataCache;
        /// <summary>
        /// Copy of the id set that produced _wptPopulationMetadataCache; the cached JSON is reused
        /// only when the next request's set matches it.
        /// </summary>
        private HashSet<Int16> _wptUniquePopulationsCache;

        public static FeederSyntheticPopulationJob Instance { get { return _instance; } }

        /// <summary>
        /// Exposes the static lock to other code that needs to coordinate with Init or with the
        /// synchronization flag.
        /// </summary>
        public static object LockSyntheticPopulation { get { return _lockSyntheticPopulation; } }

        /// <summary>
        /// Returns 0 in connection mode, where the constructor never creates the list.
        /// </summary>
        public int CountMostRecentlyUsedIPAddresses
        {
            get
            {
                lock (_lockDictionary)
                {
                    // Reads the list under the dictionary lock, the same lock the disk read and
                    // write, inserts and expiry take.
                    return _listMostRecentlyUsedIPAddresses != null ? _listMostRecentlyUsedIPAddresses.Count : 0;
                }
            }
        }

        public bool HasNewDataForSynchronization { get { return _hasNewDataForSynchronization; } set { _hasNewDataForSynchronization = value; } }

        /// <summary>
        /// Get or privately set a collection of all existing in-memory cached synthetic-population IDs. Setting may be done only
        /// internally, and a 'null' signifies that the loaded 'dictionary' in-memory child data is empty.
        /// </summary>
        public HashSet<Int16> SetAllPopulationIds
        {
            // The getter returns the set reference; it does not copy it, so callers share the
            // stored set.
            get
            {
                lock (_lockAllSyntheticPopulationIds)
                {
                    return _setAllPopulationIds;
                }
            }

            private set
            {
                lock (_lockAllSyntheticPopulationIds)
                {
                    _setAllPopulationIds = value;
                }
            }
        }

        /// <summary>
        /// Name under which this job is listed in the monitor.
        /// </summary>
        public override string MonitorName
        {
            get
            {
                return "synthetic-population";
            }
        }

        public override string MonitorDescription
        {
            get
            {
                // Each {0} becomes "SyntheticPopulation"; the mruindex hint is added only while
                // the cache holds at least one entry.
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip"
                    + (0 < CountMostRecentlyUsedIPAddresses ? "\nUse the 'mruindex' parameter to retrieve cached MRU IP-Address data." : string.Empty), "SyntheticPopulation");
            }
        }

        /// <summary>
        /// Only instances without a connection build the cache collections; in connection mode they
        /// stay null. With the default cache size of 1000, the dictionary starts with room for 1 +
        /// 1500 = 1501 entries and the list for 1001.
        /// </summary>
        protected FeederSyntheticPopulationJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;

            if (!useConnection)
            {
                this._spanMostRecentlyUsedIPAddressesMaxAgeSec = new TimeSpan(0, 0, _maxMostRecentlyUsedAgeSec);
                this._dictionaryMostRecentlyUsedIPAddresses = new Dictionary<string, MostRecentlyUsedData>(1 + (int)(1.5 * _maxMostRecentlyUsedCacheSize));
                this._listMostRecentlyUsedIPAddresses = new List<MostRecentlyUsedData>(1 + _maxMostRecentlyUsedCacheSize);
            }
        }

        /// <summary>
        /// Registers the two cache settings. Their handlers write the static fields, so values set
        /// after construction reach only the size cap, not the age span or the initial capacities.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters)
        {
            ConfigParameter param = new ConfigParameter(ParameterMostRecentlyUsedMaxCacheSize, ParameterMostRecentlyUsedMaxCacheSizeDescription, ParameterMostRecentlyUsedMaxCacheSizeLimits);
            param.OnSetValue += (object sender, EventArgs e) => { _maxMostRecentlyUsedCacheSize = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);

            param = new ConfigParameter(ParameterMostRecentlyUsedMaxAgeSec, ParameterMostRecentlyUsedMaxAgeSecDescription, ParameterMostRecentlyUsedMaxAgeSecLimits);
            param.OnSetValue += (object sender, EventArgs e) => { _maxMostRecentlyUsedAgeSec = ((ConfigParameter)sender).ValueInt; };
            parameters.Add(param);
        }

        /// <summary>
        /// Shorthand for Init with useConnectionWithDictionary set to false.
        /// </summary>
        public static FeederSyntheticPopulationJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton and registers it with MonitorQuerySingleton under the static lock;
        /// a second call throws instead of replacing the instance.
        /// </summary>
        public static FeederSyntheticPopulationJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            lock (_lockSyntheticPopulation)
            {
                if (null == _instance)
                {
                    _instance = new FeederSyntheticPopulationJob(useConnection, useConnectionWithDictionary);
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
        /// Runs the base pass first. Without a connection it then saves the lookup cache when 300
        /// seconds have passed; with one, it refreshes SetAllPopulationIds only when the base pass
        /// reported true.
        /// </summary>
        public override bool DoWork()
        {
            bool result = base.DoWork();

            if (!UseConnection)
            {
                DateTime timestampUtc = DateTime.UtcNow;
                // Example: a save at 12:00:00 means the next DoWork at 12:04:59 skips writing, and
                // the first call at or after 12:05:00 writes again.
                if (_lastWriteToDiskUtc.Equals(DateTime.MinValue) || 300 <= (timestampUtc - _lastWriteToDiskUtc).TotalSeconds)
                {
                    // Stamped before the write, so a failing write still waits another 300 seconds
                    // before the next try.
                    _lastWriteToDiskUtc = timestampUtc;
                    ReadWriteMostRecentlyUsedIpAddresses(false);
                }
            }
            else if (result)
            {
                UpdateSetAllPopulationIds();
            }

            return result;
        }

        /// <summary>
        /// Handles the mruindex query itself and passes every other request to the base class.
        /// </summary>
        public override string GetMonitorResults(IDictionary<string, string> parameters, IMonitorQueryResponseContext responseContext)
        {
            HtmlWriter returnValue = new HtmlWriter();

            MonitorFormat format = MonitorFormat.HtmlString;
            int mostRecentlyUsedIndex = 0;
            MostRecentlyUsedData mostRecentlyUsed = null;
            // The index is honored only where the list can exist and only if it parses as a
            // non-negative int; anything else falls through to the base results.
            if ((!UseConnection || UseConnectionWithDictionary) &&
            parameters != null && parameters.ContainsKey(MonitorParameterMostRecentlyUsedIndex) &&
            int.TryParse(parameters[MonitorParameterMostRecentlyUsedIndex], out mostRecentlyUsedIndex) && 0 <= mostRecentlyUsedIndex)
            {
                lock (_lockDictionary)
                {
                    // An index past the end leaves mostRecentlyUsed null. For example, mruindex=5
                    // with 5 entries returns the base page, and mruindex=2 returns the third entry
                    // in list order.
                    if (null != _listMostRecentlyUsedIPAddresses && mostRecentlyUsedIndex < _listMostRecentlyUsedIPAddresses.Count)
                        mostRecentlyUsed = _listMostRecentlyUsedIPAddresses[mostRecentlyUsedIndex];
                }
            }

            if (null != mostRecentlyUsed)
            {
                returnValue.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format, $"{MonitorName}:{MonitorParameterMostRecentlyUsedIndex}={mostRecentlyUsedIndex}"));
                returnValue.Append(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, mostRecentlyUsed));
                returnValue.BodyEndHtmlEnd();
            }
            else
            {
                returnValue.Append(base.GetMonitorResults(parameters, responseContext));
            }

            return returnValue.ToString();
        }

        /// <summary>
        /// Adds a cache-count table ahead of the base monitor content.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter returnValue = new HtmlWriter();

            returnValue.Bold("most-recently-used-ip-address-data:").Br();
            returnValue.Table().TableKeyValueHeader();
            returnValue.Tr().Td("Count").Td(CountMostRecentlyUsedIPAddresses, "right").TrEnd();
            returnValue.TableEnd().Hr();
            returnValue.Append(base.GetMonitorContent(format));

            return returnValue.ToString();
        }

        /// <summary>
        /// Takes FeederMachineJob.Instance before the base initialization runs, then, without a
        /// connection, reloads the saved lookup cache and drops expired entries.
        /// </summary>
        protected override void Initialize()
        {
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();

            if (!UseConnection)
                ReadWriteMostRecentlyUsedIpAddresses(true);
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new BaseFileHeader(9);
        }

        /// <summary>
        /// Stops early if ValidateFeederJob rejects this job or the machine job. Only a successful
        /// base write is sent to the server groups named in the flags.
        /// </summary>
        protected override bool DoWorkWriting()
        {
            if (!MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
                return false;

            bool returnValue = base.DoWorkWriting();

            if (returnValue && null != _feederMachineJob)
            {
                _feederMachineJob.SendFileToServers(DirectoryOutputFileName, FileName,
                    FeederMachineJob.SendToMachineFlags.ScheduleServersSyntheticOnly |
                    FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                    FeederMachineJob.SendToMachineFlags.CaptureServersSynthetic |
                    FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                    FeederMachineJob.SendToMachineFlags.LogServersBgp |
                    FeederMachineJob.SendToMachineFlags.ScheduleServersWpt);
            }

            return returnValue;
        }

        /// <summary>
        /// Reloads populations only on the first feed, when a full feed is due, or when some row
        /// changed after MaxChangeDateUtc.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            LoggerTimer timerDoWorkWritingQuery = new LoggerTimer(Log);

            // Data-object type to process each query-result record.
            FeederSyntheticPopulation feederObject;
            var hawkContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, CommonConstants.DatabaseCommandTimeoutSec);
            var query = hawkContextEF.SyntheticPopulation;
            var queryToUse = query;
            // When neither condition holds and MaxChangeDateUtc is still MinValue, no change query
            // runs and nothing is reloaded.
            bool hasQueryChanges = !IsFirstFeedComplete || IsTimeToDoFullFeed();
            DateTime maxChangeDateUtc = DateTime.MinValue;

            // Adjust command-timeout of that session-connection.
            hawkContextEF.CommandTimeout = CommonConstants.DatabaseCommandTimeoutSec;

            if (!hasQueryChanges && !MaxChangeDateUtc.Equals(DateTime.MinValue))
            {
                // Filters on the newest change date saved by the previous load, then only counts
                // the matches to decide whether to reload.
                queryToUse = query.Where(c => c.ChangeDate > MaxChangeDateUtc);
                hasQueryChanges = 0 < queryToUse.Count();
            }

            if (hasQueryChanges)
            {
                // Once any change is found, the loop below reads every row of the table, not just
                // the changed ones.
                queryToUse = query.Select(c => c);
                foreach (var result in queryToUse)
                {
                    // Tracks the newest ChangeDate across all rows, including rows skipped for a
                    // non-valid status.
                    if (result.ChangeDate > maxChangeDateUtc)
                        maxChangeDateUtc = result.ChangeDate;

                    // Only rows whose status is Valid become feeder objects.
                    if (result.StatusTypeId == (byte)StatusType.Valid)
                    {
                        feederObject = new FeederSyntheticPopulation(result);
                        Add(feederObject);
                    }
                }

                // Saved for the next pass's incremental check.
                MaxChangeDateUtc = maxChangeDateUtc;

                // Restricted IP entries are fetched only when at least one population was added.
                if (0 < CountList)
                {
                    DoRestrictedIpAccessQuery();
                    timerDoWorkWritingQuery.Counter = CountList;
                }
            }

            timerDoWorkWritingQuery.Stop("/home/serveruser/JenkinsWorkArea/hotfix_agent_mimas_01-12/agent_ws/apps/Hawk/Common/BackEndDataObjects/Feeder/FeederSyntheticPopulationJob.cs", nameof(DoWorkWritingQuery));
        }

        /// <summary>
        /// After a successful base read, clears both metadata caches and raises the synchronization
        /// flag for GetSiblingPopulations.
        /// </summary>
        protected override bool DoWorkReading()
        {
            bool result = base.DoWorkReading();
            if (result)
            {
                // The cache fields are nulled outside any lock; GetWebPageTestMetadata reads them
                // into locals before use.
                _wptPopulationMetadataCache = null;
                _wptUniquePopulationsCache = null;

                lock (_lockSyntheticPopulation)
                {
                    _hasNewDataForSynchronization = true;
                }
            }
            return result;
        }

        /// <summary>
        /// The monitor id arrives as a long and is cast to Int16 to index the dictionary.
        /// </summary>
        protected override object GetMonitorItem(long id)
        {
            return this[(Int16)id];
        }

        /// <summary>
        /// The MRU-Index search row is offered only while the cache holds entries.
        /// </summary>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return (0 < CountMostRecentlyUsedIPAddresses ? MonitorParameter.CreateTableRecordForSearchOnClick(MonitorParameterMostRecentlyUsedIndex, "MRU-Index", MonitorParameter.DataType.Int) : string.Empty);
        }

        /// <summary>
        /// Returns the synchronization flag, clearing it under the lock, so only the first caller
        /// after new data gets true. When it returns false, the ref arguments are left unchanged.
        /// </summary>
        public bool GetSiblingPopulations(ref int indexSelf, ref int indexStartPopulations, ref List<FeederSyntheticPopulation> listSiblingPopulations, AvailableSyntheticPopulationType populationType = AvailableSyntheticPopulationType.Default)
        {
            FeederMachineJob feederMachineJob = FeederMachineJob.Instance;
            if (null == feederMachineJob)
                return false;

            bool returnValue = false;
            lock (_lockSyntheticPopulation)
            {
                returnValue = _hasNewDataForSynchronization;
                if (returnValue)
                    _hasNewDataForSynchronization = false;
            }

            if (returnValue)
            {
                FeederSyntheticPopulation feeder;
                // The id of this machine's own population; 0 or less means there are no siblings
                // to find.
                int feederId = feederMachineJob.SyntheticPopulationId;
                int listCount = this.CountDictionary;
                int i = 0;

                // Both indexes start at -1 so that any early exit leaves listSiblingPopulations
                // null through the check at the end.
                indexSelf = -1;
                indexStartPopulations = -1;

                // Siblings need at least two loaded populations, a positive own id and an enabled
                // machine.
                if (1 < listCount && 0 < feederId && MachineJobUtility.IsMachineEnabled)
                {
                    listSiblingPopulations = null;
                    lock (_lockDictionary)
                    {
                        if (null != this._dictionary)
                        {
                            // Only populations of the requested type are collected; the dictionary
                            // is read under its lock and copied into a new list.
                            listSiblingPopulations = _dictionary.Values.Where(x => x.PopulationType == populationType).ToList();
                        }
                    }

                    listCount = (null != listSiblingPopulations ? listSiblingPopulations.Count : 0);
                    if (1 < listCount)
                    {
                        // Sorted with the element type's own comparison, so positions refer to
                        // that order.
                        listSiblingPopulations.Sort();

                        for (i = 0; i < listCount; i++)
                        {
                            feeder = listSiblingPopulations[i];
                            if (feeder.Id == feederId)
                            {
                                // Removes this machine's own population; indexSelf keeps the
                                // position it had before removal.
                                listSiblingPopulations.RemoveAt(i);
                                indexSelf = i;
                                break;
                            }
                        }

                        if (0 <= indexSelf)
                        {
                            listCount = listSiblingPopulations.Count;
                            for (i = 0; i < listCount; i++)
                            {
                                feeder = listSiblingPopulations[i];
                                // Finds the first remaining entry with a larger id. For example,
                                // with self id 5 and remaining ids [3, 8], indexStartPopulations
                                // is 1; with self id 9 and remaining ids [3, 8], none is larger.
                                if (feeder.Id > feederId)
                                {
                                    indexStartPopulations = i;
                                    break;
                                }
                            }

                            // No larger id wraps the start index around to 0.
                            if (-1 == indexStartPopulations)
                                indexStartPopulations = 0;
                        }
                    }
                }

                // Still -1 means the own population was missing or there were too few siblings, so
                // the caller gets null for the list even though the method returns true.
                if (-1 == indexStartPopulations)
                    listSiblingPopulations = null;
            }
            return returnValue;
        }

        /// <summary>
        /// Builds a JSON array with one object per loaded population whose id is in the given set.
        /// Each object has Id plus Schedulers, Loggers and Captures arrays taken from the
        /// comma-separated server URL fields.
        /// </summary>
        public JsonObject GetWebPageTestMetadata(HashSet<short> populationsWithWebPageTestLocations)
        {
            // The cache fields are copied into a local and checked without a lock; a match returns
            // the earlier array object itself.
            var cachedJson = _wptPopulationMetadataCache;
            if (cachedJson != null && ObjectUtility.SafeSequenceEqual(populationsWithWebPageTestLocations, _wptUniquePopulationsCache))
            {
                return cachedJson;
            }

            var resultList = new List<JsonObject>();
            lock (_lockDictionary)
            {
                if (null != this._dictionary)
                {
                    // Entries appear in the dictionary's enumeration order; ids in the set that
                    // match no loaded population are skipped.
                    foreach (FeederSyntheticPopulation item in _dictionary.Values)
                    {
                        if (populationsWithWebPageTestLocations.Contains(item.Id))
                        {
                            var json = new Dictionary<string, JsonObject>();
                            json[JsonKeyId] = new JsonObject((long)item.Id);
                            AddPopulationServerUrls(json, item.ScheduleServerUrl, JsonKeySchedulers);
                            AddPopulationServerUrls(json, item.LogServerUrl, JsonKeyLoggers);
                            AddPopulationServerUrls(json, item.CaptureServerUrl, JsonKeyCaptures);
                            resultList.Add(new JsonObject(json));
                        }
                    }
                }
            }

            var result = new JsonObject(resultList);
            _wptPopulationMetadataCache = result;
            // Stores a new set built from the caller's set, so later changes to the caller's set
            // do not affect the cache check.
            _wptUniquePopulationsCache = new HashSet<short>(populationsWithWebPageTestLocations);

            return result;
        }

        /// <summary>
        /// Returns null when no FeederMachineJob exists or it has no schedule-server list.
        /// Otherwise returns the listed servers whose machine record belongs to the population, or
        /// to its backup too when requested.
        /// </summary>
        public List<FeederMachine> GetScheduleServerMachines(int populationId, bool includeBackupPops)
        {
            var feederMachineJob = MivoRia.Hawk.Common.BackEndDataObjects.Feeder.FeederMachineJob.Instance;

            var servers = feederMachineJob?.ListScheduleServersAll;
            if (servers == null)
            {
                return null;
            }

            var populationIds = new HashSet<int> { populationId };
            if (includeBackupPops)
            {
                // A population id that is not loaded gives a null selfPop, so only the given id is
                // matched.
                FeederSyntheticPopulation selfPop = this[(short)populationId];
                var backupPopId = selfPop?.BackupId ?? 0;

                if (backupPopId > 0)
                {
                    populationIds.Add(backupPopId);
                }
            }

            var result = new List<FeederMachine>();
            foreach (var server in servers)
            {
                // Each server is resolved through the machine job by MachineId; servers with no
                // machine record are skipped.
                FeederMachine feederMachine = feederMachineJob[server.MachineId];
                if (feederMachine != null && populationIds.Contains(feederMachine.SyntheticPopulationId))
                {
                    result.Add(feederMachine);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns null when nothing is loaded, otherwise the ids of every population whose
        /// BackupId equals the given id. The set is empty when there are none.
        /// </summary>
        public HashSet<Int16> GetBackedUpPopulations(Int16 populationId)
        {
            HashSet<Int16> backedUpPopulations = null;

            lock (_lockDictionary)
            {
                if (null != this._dictionary)
                {
                    backedUpPopulations = new HashSet<Int16>(_dictionary.Values.Where(p => p.BackupId == populationId).Select(p => p.Id));
                }
            }
            return backedUpPopulations;
        }

        /// <summary>
        /// Server-side lookup of an address. First checks the cache, then restricted ranges and
        /// schedule-server addresses of each population, then the schedule-server machine job. Only
        /// positive results are cached, so an unmatched address is searched again on every call.
        /// </summary>
        public Int16 GetSyntheticPopulationByIpAddress(string ipString)
        {
            // The cache collections exist only without a connection, so connection-mode callers
            // are refused before touching them.
            if (UseConnection)
                throw new InvalidOperationException("The 'FeederSyntheticPopulationJob.GetSyntheticLocationByIpAddress' method can only be called via a server application.");

            if (null == ipString)
                throw new ArgumentNullException("ipString");

            DateTime systemDateTimeUtc = DateTime.UtcNow;
            Int16 syntheticPopulationId = 0;
            IList<RestrictedIPData> listRestrictedIpData;
            IList<IPAddress> listIpAddresses;

            MostRecentlyUsedData mostRecentlyUsed;
            lock (_lockDictionary)
            {
                // An entry counts as expired once CreateTimeUtc is at or before now minus the age
                // span. For example, with 3600 seconds, an entry made at 10:00 expires at exactly
                // 11:00.
                if (_dictionaryMostRecentlyUsedIPAddresses.TryGetValue(ipString, out mostRecentlyUsed) && mostRecentlyUsed.CreateTimeUtc <= systemDateTimeUtc - _spanMostRecentlyUsedIPAddressesMaxAgeSec)
                {
                    // Removed from both collections so they stay paired; List.Remove finds the
                    // entry by scanning the list.
                    _dictionaryMostRecentlyUsedIPAddresses.Remove(ipString);
                    _listMostRecentlyUsedIPAddresses.Remove(mostRecentlyUsed);
                    mostRecentlyUsed = null;
                }
            }

            // A live cache hit skips the search and goes straight to the else branch.
            if (null == mostRecentlyUsed)
            {
                IPAddress ip;
                // Text that does not parse as an IP address returns 0 and is not cached.
                if (IPAddress.TryParse(ipString, out ip))
                {
                    lock (_lockDictionary)
                    {
                        if (null != this._dictionary)
                        {
                            FeederSyntheticPopulation feederSyntheticPopulation;
                            // The first population in enumeration order that matches wins, so
                            // overlapping ranges depend on that order.
                            foreach (KeyValuePair<Int16, FeederSyntheticPopulation> kvp in _dictionary)
                            {
                                feederSyntheticPopulation = kvp.Value;
                                // Restricted ranges of a population are checked before its
                                // schedule-server addresses.
                                listRestrictedIpData = feederSyntheticPopulation.ListRestrictedIPData;
                                if (null != listRestrictedIpData)
                                {
                                    foreach (RestrictedIPData restrictedip in listRestrictedIpData)
                                    {
                                        if (restrictedip.IsMatch(ip))
                                        {
                                            syntheticPopulationId = kvp.Key;
                                            break;
                                        }
                                    }
                                    // Leaves the population loop as soon as an inner match has set
                                    // a positive id.
                                    if (0 < syntheticPopulationId)
                                    {
                                        break;
                                    }
                                }

                                // Also counts a population as matched when the address is exactly
                                // one of its schedule-server addresses.
                                listIpAddresses = feederSyntheticPopulation.ListScheduleServerIPAddresses;
                                if (null != listIpAddresses)
                                {
                                    foreach (IPAddress ipAddress in listIpAddresses)
                                    {
                                        if (ipAddress.Equals(ip))
                                        {
                                            syntheticPopulationId = kvp.Key;
                                            break;
                                        }
                                    }
                                    if (0 < syntheticPopulationId)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (0 == syntheticPopulationId)
                    {
                        // Falls back to the machine job's own lookup only when it is a
                        // ScheduleServerFeederMachineJob; any other type gives 0.
                        syntheticPopulationId = ((_feederMachineJob is ScheduleServerFeederMachineJob) ? ((ScheduleServerFeederMachineJob)_feederMachineJob).GetSyntheticPopulationByIpAddress(ipString) : (Int16)0);
                    }

                    if (0 < syntheticPopulationId)
                    {
                        // The timestamp is the one taken at method entry, so the entry's age
                        // counts from the start of the lookup.
                        mostRecentlyUsed = new MostRecentlyUsedData(ipString, syntheticPopulationId, systemDateTimeUtc);
                        lock (_lockDictionary)
                        {
                            // Two threads that miss on the same address at once can both reach
                            // this line, because the lookup above runs outside this lock; the
                            // entry added first is kept.
                            if (!_dictionaryMostRecentlyUsedIPAddresses.ContainsKey(ipString))
                            {
                                // The new entry goes to the end of the list, making it the last to
                                // be evicted.
                                _dictionaryMostRecentlyUsedIPAddresses.Add(ipString, mostRecentlyUsed);
                                _listMostRecentlyUsedIPAddresses.Add(mostRecentlyUsed);
                            }
                            // Trims from the oldest end until the count fits the current cap. For
                            // example, with a cap of 10 and 11 entries, the entry at index 0 is
                            // removed from both collections.
                            while (_listMostRecentlyUsedIPAddresses.Count > _maxMostRecentlyUsedCacheSize)
                            {
                                _dictionaryMostRecentlyUsedIPAddresses.Remove(_listMostRecentlyUsedIPAddresses[0].Name);
                                _listMostRecentlyUsedIPAddresses.RemoveAt(0);
                            }
                        }
                    }
                }
            }
            else
            {
                // Returns the cached id without checking it against currently loaded populations.
                syntheticPopulationId = mostRecentlyUsed.SyntheticPopulationId;
            }

            return syntheticPopulationId;
        }

        /// <summary>
        /// Takes a snapshot of the dictionary keys under _lockDictionary and publishes it through
        /// the locked property; a null dictionary publishes null.
        /// </summary>
        private void UpdateSetAllPopulationIds()
        {
            if (!UseConnection)
                return;

            HashSet<Int16> setAllPopulationIds = null;
            lock (_lockDictionary)
            {
                if (null != _dictionary)
                    setAllPopulationIds = new HashSet<Int16>(_dictionary.Keys);
            }
            SetAllPopulationIds = setAllPopulationIds;
        }

        /// <summary>
        /// Shares one body for load and save. A load fills the list from disk first; both then drop
        /// entries at or past the age limit and rebuild the dictionary from what is left; a save
        /// writes the pruned list last.
        /// </summary>
        private void ReadWriteMostRecentlyUsedIpAddresses(bool read)
        {
            DateTime systemDateTimeUtc = DateTime.UtcNow;
            // The cutoff used below; entries created after it are kept.
            DateTime maxDateTime = systemDateTimeUtc - _spanMostRecentlyUsedIPAddressesMaxAgeSec;
            string fileName = FileUtility.ConcatenateDirectoryAndFile(FileUtility.DirectoryCache, MostRecentlyUsedDataFileName);
            lock (_lockDictionary)
            {
                if (read)
                    BinaryFile.ReadWrite<MostRecentlyUsedData>(read, MostRecentlyUsedDataFileVersion, fileName, _listMostRecentlyUsedIPAddresses, true, true, Log, _lockDictionary);

                // Rebuilt entirely from the list so the two collections match after a load.
                _dictionaryMostRecentlyUsedIPAddresses.Clear();
                for (int listCount = _listMostRecentlyUsedIPAddresses.Count, i = 0; i < listCount; i++)
                {
                    MostRecentlyUsedData mru = _listMostRecentlyUsedIPAddresses[i];
                    if (mru.CreateTimeUtc > maxDateTime)
                    {
                        // The indexer lets a later list entry with the same name overwrite an
                        // earlier one instead of throwing.
                        _dictionaryMostRecentlyUsedIPAddresses[mru.Name] = mru;
                    }
                    else
                    {
                        // Removing at i-- and shrinking listCount keeps the scan on the element
                        // that shifted into position i.
                        _listMostRecentlyUsedIPAddresses.RemoveAt(i--);
                        --listCount;
                    }
                }

                // Saving happens after pruning, so expired entries are never written to disk.
                if (!read)
                    BinaryFile.ReadWrite<MostRecentlyUsedData>(read, MostRecentlyUsedDataFileVersion, fileName, _listMostRecentlyUsedIPAddresses, true, true, Log, _lockDictionary, false);
            }
        }


        /// <summary>
        /// Performs query to get restricted ip assignment
        /// </summary>
        private void DoRestrictedIpAccessQuery()
        {
            // Called by DoWorkWritingQuery after the populations are added to _list; adds each
            // population's valid restricted IP entries to that population.
            ILogger log = Log;
            LoggerTimer timerDoWorkWritingQuery = new LoggerTimer(log);

            Int16 syntheticPopulationId = 0;
            // Taken once before the loop; each population then gets its own database query.
            int syntheticPopulationMax = _list.Count;
            int syntheticPopulationIndex = 0;
            FeederSyntheticPopulation syntheticPopulation;

            // Query-result collection type.
            var hawkContextEF = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var restrictedIPAccessQuery = hawkContextEF.RestrictedIPAccess;

            // Adjust command-timeout of that session-connection.
            hawkContextEF.CommandTimeout = 60;

            // Setup SQL-query parameter collection.
            var queryToUse = restrictedIPAccessQuery.Where(c => c.ObjectTypeId.GetValueOrDefault() == (int)RestrictedObjectType.SyntheticPopulation && c.ObjectId.GetValueOrDefault() == syntheticPopulationId && c.StatusTypeId == (byte)StatusType.Valid);

            while (syntheticPopulationIndex < syntheticPopulationMax)
            {
                syntheticPopulation = _list[syntheticPopulationIndex++];
                syntheticPopulationId = syntheticPopulation.Id;

                // The query is deferred and its filter captures the local syntheticPopulationId,
                // so each foreach runs it again with the id set just above.
                foreach (var item in queryToUse)
                {
                    // The counter counts only entries that AddRestrictedIPData accepted.
                    if (syntheticPopulation.AddRestrictedIPData(item.IpCidrOrDomain))
                        timerDoWorkWritingQuery.Counter++;
                }
            }

            timerDoWorkWritingQuery.Stop("/home/serveruser/JenkinsWorkArea/hotfix_agent_mimas_01-12/agent_ws/apps/Hawk/Common/BackEndDataObjects/Feeder/FeederSyntheticPopulationJob.cs", nameof(DoRestrictedIpAccessQuery));
        }

        /// <summary>
        /// Splits a comma-separated URL field, trims each part and stores the parts as a JSON array
        /// under the given key. For example, "a, b" becomes ["a","b"]; a null field adds no key.
        /// </summary>
        private void AddPopulationServerUrls(Dictionary<string, JsonObject> populationJsonResponseObject, string serverUrls, string jsonPropertyToSet)
        {
            var resultList = new List<JsonObject>();
            var csvIps = serverUrls?.Split(',');
            if (csvIps != null)
            {
                for (int i = 0; i < csvIps.Length; i++)
                {
                    resultList.Add(new JsonObject(csvIps[i].Trim()));
                }
            }

            if (0 < resultList.Count)
                populationJsonResponseObject[jsonPropertyToSet] = new JsonObject(resultList);
        }
    }
}
