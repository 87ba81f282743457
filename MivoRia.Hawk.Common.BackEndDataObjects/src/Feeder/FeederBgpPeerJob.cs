/*
 * Keeps an in-memory set of BGP peers keyed by peer id and builds lookup caches over it for
 * synthetic-location (node) checks and capacity estimates. In a process with a database
 * connection, each run queries either changed rows (delta) or all rows with status 0 (full), adds
 * them to the base dictionary, persists resume timestamps through the shared configuration
 * parameters, and writes a compressed file that is sent on to other server groups. In a process
 * without a connection, the file is read and UpdateCache rebuilds the node-address, node-to-peer
 * and division-to-private-peer maps, which IsValidBgpPeer, GetPeerCountFromNodes, GetPeersByNode
 * and GetPrivatePeersByDivision then use. Lookups that miss are remembered with a timestamp in a
 * concurrent dictionary, and DoWork prunes old entries at most once an hour. AddParameters must
 * run before Init, because Initialize copies the static values that the configuration callbacks
 * set into the job.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Globalization;
using System.Linq;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Collections.Concurrent;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Singleton job: the constructor is protected, and the only instance is created by Init and
    /// exposed through Instance.
    /// </summary>
    public class FeederBgpPeerJob : DictionaryDeltaFullFeederJob<Int32, FeederBgpPeer>
    {
        #region Declarations

        /// <summary>
        /// Passed to SingletonAlreadyInitializedException when Init is called a second time.
        /// </summary>
        public const string ClassName = "FeederBgpPeerJob";

        /// <summary>
        /// Used to build the configuration parameter names below. For example,
        /// "LastDeltaFeed{0}Utc" formatted with this value gives "LastDeltaFeedBgpPeerUtc".
        /// </summary>
        private const string FeederJobType = "BgpPeer";

        /// <summary>
        /// Names of the persisted settings and schedule parameters. The names are registered in
        /// AddParameters and, for the three timestamp settings, written back by UpdateLastFeedUtc
        /// and UpdateMaxChangeDatePrevUtc.
        /// </summary>
        private static readonly string ParameterLastDeltaFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastDeltaFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterLastFullFeedUtc = String.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
        private static readonly string ParameterLastFullFeedUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
        private static readonly string ParameterMaxCachedMetrics = String.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
        private static readonly string ParameterMaxCachedMetricsDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtc = String.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
        private static readonly string ParameterMaxChangeDatePrevUtcDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
        private static readonly string ParameterRunFreqSecDelta = String.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecDeltaDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
        private static readonly string ParameterRunFreqSecFull = String.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
        private static readonly string ParameterRunFreqSecFullDescription = String.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

        /// <summary>
        /// This name puts the job type in front ("BgpPeerMinAgeSecToExpireInactivePeers"), not
        /// inside the name as the other parameter names do.
        /// </summary>
        private const string ParameterMinAgeSecToExpireInactivePeers = FeederJobType + "MinAgeSecToExpireInactivePeers";
        /// <summary>
        /// In seconds: default 86400, minimum 3600, maximum 2592000. ExpireInactivePeers subtracts
        /// the configured value from the current time to get its cutoff.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits ParameterMinAgeSecToExpireInactivePeersLimits = new ConfigParameterIntegerLimits(
            1 * 60 * 60 * 24,           // default: 1 day
            1 * 60 * 60,                // min: 1 hour
            1 * 60 * 60 * 24 * 30       // max: 30 days
        );
        private const string ParameterMinAgeSecToExpireInactivePeersDescription = "Specifies the min-#-of-sec to age out inactive peers that's cached in memory.\r\n" +
            "Note:  The inactive peers also expires upon restarting the application.";

        /// <summary>
        /// The ".gz" name goes with IsCompressed being set in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_bgp_peer.dat.gz";
        /// <summary>
        /// Initial capacities only. UpdateCache uses whichever is larger, this value or the size of
        /// the previous cache.
        /// </summary>
        private const int DictionaryCapacityNodeDivisionWithPrivatePeersDefault = 17;   // A-prime number bigger than the existing # (16) of DataCenters.
        private const int DictionaryCapacityNodePeersDefault = 101;         // A-prime number bigger than the existing # (74) of SyntheticLocations.
        private const int DictionaryCapacityNodePeerInactiveDefault = 1001; // A-prime number bigger than the existing # (~500) of SyntheticLocations * ((~4 (IPv4) and ~1 (IPv6)).
        private const int DictionaryCapacityNodeToListPeerIdsDefault = 101; // A-prime number bigger than the existing # (74) of SyntheticLocations.

        /// <summary>
        /// ExpireInactivePeers returns early when less than this many seconds have passed since its
        /// last pass.
        /// </summary>
        private const int RunFreqSecExpireInactivePeers = 1 * 60 * 60;  // 1 hour.

        /// <summary>
        /// One search row per entry is rendered by CreateAdditionalTableRecordsForSearchOnClick.
        /// The keys it uses are consts, so they are available even though they are declared below
        /// this initializer.
        /// </summary>
        private static readonly List<MonitorParameter> MonitorParameterObjects = new List<MonitorParameter>
        {
            new MonitorParameter(MonitorParameterShowDivisionToPrivatePeers, "Show-Division-To-Private-Peers", MonitorParameter.DataType.Int, null, 0, true, false),
            new MonitorParameter(MonitorParameterShowInactive, "Show-Inactive", MonitorParameter.DataType.Int, null, 0, true, false),
            new MonitorParameter(MonitorParameterShowNodeToPeersBasic, "Show-Node-To-Peers (Basic)", MonitorParameter.DataType.Int, null, 0, true, false),
            new MonitorParameter(MonitorParameterShowNodeToPeersStandard, "Show-Node-To-Peers (Standard)", MonitorParameter.DataType.Int, null, 0, true, false),
        };
        /// <summary>
        /// Query keys checked by GetMonitorResults. A view is selected only when the value is
        /// exactly "1". The standard node-to-peers key has no "_standard" suffix.
        /// </summary>
        private const string MonitorParameterShowDivisionToPrivatePeers = "show_division_to_private_peers";
        private const string MonitorParameterShowInactive = "show_inactive";
        private const string MonitorParameterShowNodeToPeersBasic = "show_node_to_peers_basic";
        private const string MonitorParameterShowNodeToPeersStandard = "show_node_to_peers";

        /// <summary>
        /// Static copies of the configuration values. The OnSetValue callbacks in AddParameters
        /// fill them, and Initialize copies them into the instance.
        /// </summary>
        private static Int32 _maxCachedMetricsStatic = FeederJob.MaxCachedMetricLimits.DefaultInt;
        private static Int32 _minAgeSecToExpireInactivePeers = ParameterMinAgeSecToExpireInactivePeersLimits.DefaultInt;
        private static Int32 _runFreqSecDeltaStatic = DeltaFullFeederJob.RunFreqSecDeltaLimits.DefaultInt;
        private static Int32 _runFreqSecFullStatic = DeltaFullFeederJob.RunFreqSecFullLimits.DefaultInt;

        /// <summary>
        /// Kept so that UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc can write values back.
        /// Those writes index names that are registered only in the non-host branch of
        /// AddParameters.
        /// </summary>
        private static ConfigParameterContainer _parameters;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;

        /// <summary>
        /// Set once, inside _lockBgpPeer, by Init.
        /// </summary>
        private static FeederBgpPeerJob _instance;
        private static object _lockBgpPeer = new object();

        /// <summary>
        /// DateTime.MinValue means no expiry pass has run yet, so the first pass is never
        /// throttled.
        /// </summary>
        private DateTime _timestampLastExpireInactivePeers;
        /// <summary>
        /// Maps (node id, address) to the time of the most recent failed IsValidBgpPeer lookup. It
        /// is a ConcurrentDictionary because lookups can add entries while ExpireInactivePeers
        /// enumerates it and removes entries, and its enumerator allows changes during iteration.
        /// It is never replaced, so it is never null.
        /// </summary>
        private IDictionary<ValueTuple<Int16, IPAddressStruct>, DateTime> _dictionaryNodePeerInactive = new ConcurrentDictionary<ValueTuple<Int16, IPAddressStruct>, DateTime>(Environment.ProcessorCount, DictionaryCapacityNodePeerInactiveDefault);

        /// <summary>
        /// The four caches are rebuilt by UpdateCache and swapped in by assigning the fields. All
        /// four are null until a read succeeds, and again whenever the base dictionary is empty.
        /// </summary>
        private Dictionary<Int32, List<Int32>> _dictionaryDivisionToListPrivatePeerIds;
        private Dictionary<ValueTuple<Int16, IPAddressStruct>, FeederBgpPeer> _dictionaryNodePeerToBgpPeer;
        private Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>> _dictionaryNodeToListPeerIdsBasic;      // NodeID, IPv4 Peers, IPv6 Peers
        private Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>> _dictionaryNodeToListPeerIdsStandard;  // NodeID, IPv4 Peers, IPv6 Peers

        /// <summary>
        /// Fetched in Initialize. It validates the job before writing and receives the written file
        /// for distribution.
        /// </summary>
        private FeederMachineJob _feederMachineJob;
        #endregion

        #region Properties

        /// <summary>
        /// The singleton instance of FeederBgpPeerJob.
        /// </summary>
        public static FeederBgpPeerJob Instance =>
            _instance;

        /// <summary>
        /// These counts report 0 while the matching cache is null.
        /// </summary>
        public Int32 CountDivisionToListPrivatePeerIds =>
            _dictionaryDivisionToListPrivatePeerIds?.Count ?? 0;

        public Int32 CountNodePeerToBgpPeer =>
            _dictionaryNodePeerToBgpPeer?.Count ?? 0;

        public Int32 CountNodeToListPeerIdsBasic =>
            _dictionaryNodeToListPeerIdsBasic?.Count ?? 0;

        public Int32 CountNodeToListPeerIdsStandard =>
            _dictionaryNodeToListPeerIdsStandard?.Count ?? 0;

        /// <summary>
        /// No null check is needed because _dictionaryNodePeerInactive is assigned at construction
        /// and never replaced.
        /// </summary>
        private Int32 CountNodePeerInactive =>
            _dictionaryNodePeerInactive.Count;

        public override String MonitorName =>
            "bgp-peer";

        /// <summary>
        /// The help text lists the four extra query parameters that GetMonitorResults handles
        /// before falling back to the base monitor.
        /// </summary>
        public override String MonitorDescription =>
            String.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process.\n" +
                "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface.\n" +
                "Use the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", FeederJobType) + 
                "\nSet the 'show_division_to_private_peers' parameter to 1 to view all division-to-private-peer associations." +
                "\nSet the 'show_inactive' parameter to 1 to view all inactive cached Node-Peer data." +
                "\nSet the 'show_node_to_peers' parameter to 1 to view all node-to-peer (STANDARD) associations." +
                "\nSet the 'show_node_to_peers_basic' parameter to 1 to view all node-to-peer (BASIC) associations.";

        #endregion

        #region Constructor

        /// <summary>
        /// The base class receives the feeder file name, and compression is turned on to match its
        /// ".gz" name.
        /// </summary>
        protected FeederBgpPeerJob(Boolean useConnection, Boolean useConnectionWithDictionary) : base(useConnection, useConnectionWithDictionary, FeederFileName) =>
            base.IsCompressed = true;

        #endregion

        #region AddParameters

        /// <summary>
        /// Registers this job's configuration parameters and records the container for later
        /// write-back. A non-host process registers the delta and full run frequencies and the
        /// three timestamp settings used to resume feeds. A host registers only the inactive-peer
        /// age. Both register the cached-metrics limit.
        /// </summary>
        public static void AddParameters(ConfigParameterContainer parameters, Boolean isHost = true)
        {
            _parameters = parameters;
            ConfigParameter configParameter;

            if (false == isHost)
            {
                // Each OnSetValue handler copies the new value into its static field. The static
                // fields, not the parameters, are what Initialize reads.
                configParameter = new ConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription, DeltaFullFeederJob.RunFreqSecDeltaLimits);
                configParameter.OnSetValue += (sender, e) => _runFreqSecDeltaStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription, DeltaFullFeederJob.RunFreqSecFullLimits);
                configParameter.OnSetValue += (sender, e) => _runFreqSecFullStatic = ((ConfigParameter)sender).ValueInt;
                parameters.Add(configParameter);

                // The timestamp settings default to DateTime.MinValue. Initialize passes them
                // through ChangeDateLimits.Validate before they are used.
                configParameter = new ConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Setting);
                configParameter.OnSetValue += (sender, e) => _lastDeltaFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Setting);
                configParameter.OnSetValue += (sender, e) => _lastFullFeedUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(configParameter);

                configParameter = new ConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription, DateTime.MinValue, ConfigParameter.InputTypes.Setting);
                configParameter.OnSetValue += (sender, e) => _maxChangeDatePrevUtcStatic = ((ConfigParameter)sender).ValueDateTime;
                parameters.Add(configParameter);
            }
            else
            {
                // IntConfigParameter takes the setter directly, so the value is clamped to the
                // limits defined above before it reaches the static field.
                parameters.Add(new IntConfigParameter(ParameterMinAgeSecToExpireInactivePeers, ParameterMinAgeSecToExpireInactivePeersDescription, ParameterMinAgeSecToExpireInactivePeersLimits, x => _minAgeSecToExpireInactivePeers = x));
            }

            // Registered in both branches, because Initialize applies MaxCachedMetrics whether or
            // not a connection is used.
            configParameter = new ConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription, FeederJob.MaxCachedMetricLimits);
            configParameter.OnSetValue += (sender, e) => _maxCachedMetricsStatic = ((ConfigParameter)sender).ValueInt;
            parameters.Add(configParameter);
        }

        #endregion

        #region Init

        /// <summary>
        /// Convenience overload that passes false for useConnectionWithDictionary.
        /// </summary>
        public static FeederBgpPeerJob Init(Boolean useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Creates the singleton under the lock and registers it with MonitorQuerySingleton so the
        /// monitor pages can reach it. A second call throws rather than returning the existing
        /// instance.
        /// </summary>
        public static FeederBgpPeerJob Init(Boolean useConnection, Boolean useConnectionWithDictionary)
        {
            lock (_lockBgpPeer)
            {
                if (null == _instance)
                {
                    _instance = new FeederBgpPeerJob(useConnection, useConnectionWithDictionary);
                    MonitorQuerySingleton.Instance.Add(_instance);
                }
                else
                {
                    throw new SingletonAlreadyInitializedException(ClassName);
                }
            }

            return _instance;
        }

        #endregion

        #region IsValidBgpPeerByMonitorType

        /// <summary>
        /// Returns false when there is no instance or the id yields no FeederBgpPeer. BGPBasic
        /// checks the basic flag, and every other monitor type checks the standard flag.
        /// </summary>
        public static Boolean IsValidBgpPeerByMonitorType(Int32 peerId, AvailableMonitorType monitorType)
        {
            if (_instance?[peerId] is FeederBgpPeer bgpPeer)
            {
                return AvailableMonitorType.BGPBasic != monitorType ? bgpPeer.IsPeerStandardEnabled : bgpPeer.IsPeerBasicEnabled;
            }

            return false;
        }

        #endregion

        #region DoWork

        /// <summary>
        /// The first-iteration flag is captured before base.DoWork runs. Inactive peers are expired
        /// only in processes without a connection, and not on the iteration that first reads the
        /// file.
        /// </summary>
        public override Boolean DoWork()
        {
            var isFirstReadIteration = IsFirstReadIteration;
            var success = base.DoWork();

            if ((false == UseConnection) && (false == isFirstReadIteration))
            {
                ExpireInactivePeers();
            }

            return success;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// When a connection is used, the persisted timestamps are checked against
        /// ChangeDateLimits, stored back into the static fields, and copied into the base-class
        /// properties along with the run frequencies. All of this happens before base.Initialize
        /// runs.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            if (UseConnection)
            {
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
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader(4);
        }

        /// <summary>
        /// The caches are rebuilt only when the read succeeds. After a failed read, the previous
        /// caches stay in use.
        /// </summary>
        protected override Boolean DoWorkReading()
        {
            var isReadStatus = base.DoWorkReading();

            if (isReadStatus)
            {
                UpdateCache();
            }

            return isReadStatus;
        }

        /// <summary>
        /// If MachineJobUtility.ValidateFeederJob rejects the job, nothing is written. A file that
        /// was written is sent only when a machine job is available.
        /// </summary>
        protected override Boolean DoWorkWriting()
        {
            if (false == MachineJobUtility.ValidateFeederJob(this, _feederMachineJob))
            {
                return false;
            }

            var isWriteStatus = base.DoWorkWriting();

            if (isWriteStatus && (null != _feederMachineJob))
            {
                // The flags are OR-ed together, so a single call sends the file to every one of
                // these server groups.
                _feederMachineJob.SendFileToServers(
                    DirectoryOutputFileName, 
                    FeederMachineJob.SendToMachineFlags.LogServersSyntheticOnly     |   // LogServer-SyntheticOnly
                        FeederMachineJob.SendToMachineFlags.CaptureServersBgp |
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                        FeederMachineJob.SendToMachineFlags.LogServersBgp |
                        FeederMachineJob.SendToMachineFlags.LogServersWpt
                );
            }

            return isWriteStatus;
        }

        /// <summary>
        /// Runs one delta or full query, adds each row to the base dictionary, and on a delta also
        /// adds markers for deleted peers. It then advances the resume timestamps when the run
        /// produced data.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isCurrentDelta = CurrentIsDelta;
            var log = Log;
            // The timer's start time becomes utcQueryStart, and its Counter is set to the number
            // of items only when the run counts as productive.
            var timerLog = new LoggerTimer(log, $"({(isCurrentDelta ? "delta" : "full")})");
            var connection = Connection;
            var dataContext = FeederUtilityEF.GetHawkDataContextEF(connection, 60 * 5);
            var query = dataContext.BgpPeer;

            FeederBgpPeer item;

            var utcQueryStart = timerLog.UtcStartTime;
            // Upper end of the delta window, pushed DeltaFeedFutureBufferSec past the start of the
            // query.
            var utcQueryEnd = utcQueryStart.AddSeconds(DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var timestampMostRecentDeletedObject = DateTime.MinValue;
            List<Int64> listMostRecentDeletedObjects = null;
            var hasDeltaData = false;

            // The delta window starts DeltaFeedBackwardsBufferSec before the last recorded maximum
            // change date. For example, with a previous value of 10:00:00 and a 60-second buffer,
            // rows with ChangeDate from 09:59:00 up to, but not including, utcQueryEnd are read
            // again.
            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFeedBackwardsBufferSec);  // Delta
            IEnumerable<BgpPeer> lbgpPeer;
            if (isCurrentDelta)
            {
                // Half-open window [maxChangeDatePrevUtcPlusBuffer, utcQueryEnd) on ChangeDate.
                lbgpPeer = query.Where(c => maxChangeDatePrevUtcPlusBuffer <= c.ChangeDate && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed ignores change dates and takes every row whose StatusTypeId is 0.
                lbgpPeer = query.Where(c => c.StatusTypeId == 0);
            }

            // The query runs when this loop enumerates it.
            foreach (var q in lbgpPeer)
            {
                if (isCurrentDelta)
                {
                    // Only rows from the main query set this flag. Deleted-object markers added
                    // below do not.
                    hasDeltaData = true;
                }

                item = new FeederBgpPeer(q);
                Add(item);

                // Tracks the newest ChangeDate seen. If no rows came back, it stays at
                // DateTime.MinValue.
                if (item.ChangeDate > maxChangeDate)
                {
                    maxChangeDate = item.ChangeDate;
                }
            }

            // Don't remove this section (grabbing most recent deleted items)...
            if (isCurrentDelta)
            {
                // Peers deleted within the same window are fetched by id. Each one is added as a
                // FeederBgpPeer built from the id alone, narrowed from Int64 to Int32.
                listMostRecentDeletedObjects = ChangeLogUtilityEF.GetMostRecentDeletedObjects(
                    maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.Peer, connection,
                    log, ref timestampMostRecentDeletedObject, true);
                if (null != listMostRecentDeletedObjects)
                {
                    foreach (var v in listMostRecentDeletedObjects)
                    {
                        item = new FeederBgpPeer((Int32)v);
                        Add(item);
                    }
                }
            }

            // Bookkeeping happens only when items were collected and either the run was full or
            // the delta query itself returned rows. A delta that found only deletions therefore
            // leaves the resume timestamps unchanged.
            if (0 < CountList && ((false == isCurrentDelta) || hasDeltaData))
            {
                if (false == maxChangeDate.Equals(DateTime.MinValue))
                {
                    // The earlier of query start and newest change date is stored, so rows dated
                    // ahead of the clock cannot move the resume point past the query start. For
                    // example, with a start of 12:00:00 and a newest change of 12:00:05, 12:00:00
                    // is stored.
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(utcQueryStart, maxChangeDate));
                }

                UpdateLastFeedUtc(isCurrentDelta);
                timerLog.Counter = CountList;
            }

            timerLog.Stop();
        }

        protected override DateTime GetChangeDate(FeederBgpPeer value)
        {
            return value.ChangeDate;
        }

        /// <summary>
        /// Monitor ids arrive as Int64 and are narrowed to the Int32 dictionary key.
        /// </summary>
        protected override Object GetMonitorItem(Int64 id)
        {
            return base[(Int32)id];
        }

        /// <summary>
        /// Builds eleven cells whose order must match the eleven headers in
        /// GetMonitorContentAdditionalHeaders. Nullable country, region and city ids produce an
        /// empty cell. The continent is shown as its enum name followed by the raw number in
        /// brackets.
        /// </summary>
        protected override String GetMonitorContentAdditionalContent(MonitorFormat format, FeederBgpPeer item)
        {
            var writer = new HtmlWriter();

            writer
                .Td(item.IsActive)
                .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, item.SyntheticLocationId))
                .Td(item.IpAddressStruct)
                .Td(item.PeerType)
                .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederAsnGlobalJob.Instance, item.Asn))
                .Td($"{(AvailableContinent)item.ContinentId} [{item.ContinentId}]")
                .Td(null == item.CountryId ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, item.CountryId.Value))
                .Td(null == item.RegionId ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, item.RegionId.Value))
                .Td(null == item.CityId ? null : MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, item.CityId.Value))
                .Td(item.CollectorId)
                .Td(item.RegistryId);

            return writer.ToString();
        }

        /// <summary>
        /// The "Node-ID" column holds the peer's SyntheticLocationId, linked to the
        /// synthetic-location monitor.
        /// </summary>
        protected override String GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer
                .Th("Is-Active?")
                .Th("Node-ID")
                .Th("IP-Address")
                .Th("Peer-Type")
                .Th("ASN")
                .Th("Continent")
                .Th("Country-ID")
                .Th("Region-ID")
                .Th("City-ID")
                .Th("Collector-ID")
                .Th("Registry-ID");

            return writer.ToString();
        }

        protected override String CreateAdditionalTableRecordsForSearchOnClick()
        {
            var writer = new HtmlWriter();

            foreach (var monitorParameter in MonitorParameterObjects)
            {
                writer.Append(monitorParameter.CreateTableRecordForSearchOnClick(false));
            }

            return writer.ToString();
        }

        /// <summary>
        /// Appends the sizes of the lookup caches and the inactive dictionary after the base
        /// records. "Count-Node-To-List-Peer-Ids" reports the standard cache.
        /// </summary>
        protected override String GetMonitorContentKeyValueRecords(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            writer.Append(base.GetMonitorContentKeyValueRecords(format));
            writer.TableKeyValueRecord("Count-Division-To-List-Private-Peer-Ids", CountDivisionToListPrivatePeerIds);
            writer.TableKeyValueRecord("Count-Node-Peer-To-Bgp-Peer", CountNodePeerToBgpPeer);
            writer.TableKeyValueRecord("Count-Node-Peer-Inactive", CountNodePeerInactive);
            writer.TableKeyValueRecord("Count-Node-To-List-Peer-Ids", CountNodeToListPeerIdsStandard);
            writer.TableKeyValueRecord("Count-Node-To-List-Peer-Ids-Basic", CountNodeToListPeerIdsBasic);

            return writer.ToString();
        }

        /// <summary>
        /// The first matching key wins, checked in this order: inactive, standard node-to-peers,
        /// basic node-to-peers, division-to-private-peers. These views are rendered as HTML
        /// regardless of any 'fmt' parameter. Anything else goes to the base monitor.
        /// </summary>
        public override String GetMonitorResults(IDictionary<String, String> parameters, IMonitorQueryResponseContext responseContext)
        {
            String value;
            var format = MonitorFormat.Html;

            if ((null != parameters) && parameters.TryGetValue(MonitorParameterShowInactive, out value) && value.Equals("1"))
            {
                return GetMonitorResultsShowInactive(format);
            }

            if ((null != parameters) && parameters.TryGetValue(MonitorParameterShowNodeToPeersStandard, out value) && value.Equals("1"))
            {
                return GetMonitorResultsShowNodeToPeers(format, _dictionaryNodeToListPeerIdsStandard);
            }

            if ((null != parameters) && parameters.TryGetValue(MonitorParameterShowNodeToPeersBasic, out value) && value.Equals("1"))
            {
                return GetMonitorResultsShowNodeToPeers(format, _dictionaryNodeToListPeerIdsBasic);
            }

            if ((null != parameters) && parameters.TryGetValue(MonitorParameterShowDivisionToPrivatePeers, out value) && value.Equals("1"))
            {
                return GetMonitorResultsShowDivisionToPrivatePeers(format);
            }

            return base.GetMonitorResults(parameters, responseContext);
        }

        /// <summary>
        /// Lists every remembered lookup miss with its node link, address and last-miss timestamp.
        /// The concurrent dictionary can be enumerated while lookups keep adding entries.
        /// </summary>
        private String GetMonitorResultsShowInactive(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Add title ...
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                String.Concat(MonitorName, ":show_inactive")));

            var dictionaryNodePeerInactive = _dictionaryNodePeerInactive;
            writer
                .Table().Tr()
                    .Th("Node-ID")
                    .Th("Address")
                    .Th("Timestamp (UTC)")
                .TrEnd();

            foreach (var kvp in dictionaryNodePeerInactive)
            {
                writer
                    .Tr()
                        .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, kvp.Key.Item1))
                        .Td(kvp.Key.Item2)
                        .Td(kvp.Value.GetString(DateTimeUtility.Format.UtcDateTimeMillisecond))
                    .TrEnd();
            }

            writer.TableEnd();
            writer.BodyEndHtmlEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Renders either node-to-peer cache, passed in by the caller. The title is
        /// ":show_node_to_peers" for both the basic and the standard cache. When the cache is null,
        /// only the title and the closing markup are written.
        /// </summary>
        private String GetMonitorResultsShowNodeToPeers(MonitorFormat format, Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>> dictionaryNodeToListPeerIdsTmp)
        {
            var writer = new HtmlWriter();

            // Add title ...
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                String.Concat(MonitorName, ":show_node_to_peers")));

            if (null != dictionaryNodeToListPeerIdsTmp)
            {
                writer
                    .Table().Tr()
                        .Th("Node-ID")
                        .Th("Peer-Count<br/>IPv4")
                        .Th("Peers<br/>IPv4")
                        .Th("Peer-Count<br/>IPv6")
                        .Th("Peers<br/>IPv6")
                    .TrEnd();

                List<Int32> listPeerIds4;
                List<Int32> listPeerIds6;
                Int32 count4;
                Int32 count6;

                foreach (var kvp in dictionaryNodeToListPeerIdsTmp)
                {
                    listPeerIds4 = kvp.Value.Item1;
                    count4 = listPeerIds4.Count;
                    listPeerIds6 = kvp.Value.Item2;
                    count6 = listPeerIds6.Count;
                    writer
                        .Tr()
                            .Td(MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, kvp.Key))
                            .Td(count4)
                            .Td();
                    
                    for (var i = 0; i < count4; i++)
                    {
                        // Separator rule, traced for i = 0: mod is 1, so nothing is written; i = 1
                        // to 8 (mod 2 to 9) get a space; i = 9 (mod 0) gets a line break before
                        // the tenth link; i = 10 (mod 1) again gets no separator.
                        var mod = (i + 1) % 10;
                        if (1 < mod)
                        {
                            writer.Append(" ");
                        }
                        else if (mod == 0)
                        {
                            writer.Br();
                        }

                        writer.Append(MonitorQuerySingleton.GetMonitorAnchor(this, listPeerIds4[i]));
                    }

                    writer
                            .TdEnd()
                            .Td(count6)
                            .Td();

                    // The same separator rule is applied to the IPv6 peer ids.
                    for (var i = 0; i < count6; i++)
                    {
                        var mod = (i + 1) % 10;
                        if (1 < mod)
                        {
                            writer.Append(" ");
                        }
                        else if (mod == 0)
                        {
                            writer.Br();
                        }

                        writer.Append(MonitorQuerySingleton.GetMonitorAnchor(this, listPeerIds6[i]));
                    }

                    writer
                            .TdEnd()
                        .TrEnd();
                }
            }

            writer.BodyEndHtmlEnd();

            return writer.ToString();
        }

        /// <summary>
        /// Renders each division with its private peers. Division links point to the report
        /// division job when it has an instance, otherwise to the feeder division job.
        /// </summary>
        private String GetMonitorResultsShowDivisionToPrivatePeers(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Add title ...
            writer.Append(MonitorQuerySingleton.GetMonitorResultsTitle(format,
                String.Concat(MonitorName, ":show_division_to_private_peers")));

            var dictionaryDivisionToListPrivatePeerIds = _dictionaryDivisionToListPrivatePeerIds;
            if (null != dictionaryDivisionToListPrivatePeerIds)
            {
                writer
                    .Table().Tr()
                        .Th("Division-ID")
                        .Th("Peer-Count")
                        .Th("Peers")
                    .TrEnd();

                List<Int32> listPeerIds;
                Int32 count;
                // The cast to IMonitorQuery gives both operands of ?? a common type.
                var feederDivisionJob = (IMonitorQuery)ReportFeederDivisionJob.Instance ?? FeederDivisionJob.Instance;

                foreach (var kvp in dictionaryDivisionToListPrivatePeerIds)
                {
                    listPeerIds = kvp.Value;
                    count = listPeerIds.Count;
                    writer
                        .Tr()
                            .Td(MonitorQuerySingleton.GetMonitorAnchor(feederDivisionJob, kvp.Key))
                            .Td(count)
                            .Td();

                    // The same ten-per-line separator rule as in the node-to-peers view.
                    for (var i = 0; i < count; i++)
                    {
                        var mod = (i + 1) % 10;
                        if (1 < mod)
                        {
                            writer.Append(" ");
                        }
                        else if (mod == 0)
                        {
                            writer.Br();
                        }

                        writer.Append(MonitorQuerySingleton.GetMonitorAnchor(this, listPeerIds[i]));
                    }

                    writer
                        .TdEnd()
                    .TrEnd();
                }
            }

            writer.BodyEndHtmlEnd();

            return writer.ToString();
        }

        /// <summary>
        /// After the test dictionary is installed, the caches are rebuilt so the lookup methods see
        /// the test data.
        /// </summary>
        public override void SetDictionaryForUnitTest(Dictionary<Int32, FeederBgpPeer> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);
            UpdateCache();
        }
        #endregion

        #region IsValidBgpPeer

        /// <summary>
        /// Returns true only when addr has a value, the (node, address) key is cached, and either
        /// no monitor type is given or the peer is enabled for it. A null address returns false and
        /// records nothing. A key missing from the cache, including when the cache is null, is
        /// recorded as inactive. A found peer that is disabled for the type returns false with peer
        /// set, and is not recorded.
        /// </summary>
        public Boolean IsValidBgpPeer(Int16 syntheticLocationId, IPAddressStruct? addr,
            DateTime timestampUtc, 
            out FeederBgpPeer peer, AvailableMonitorType? monitorType = null)
        {
            var isValid = false;
            peer = null;

            if (addr.HasValue)
            {
                // The key is built the same way as NodeAddressKey, which UpdateCache uses to fill
                // the cache.
                var key = FeederBgpPeer.GetNodeAddressKey(syntheticLocationId, addr.Value);

                if (_dictionaryNodePeerToBgpPeer?.TryGetValue(key, out peer) == true)
                {
                    if ((false == monitorType.HasValue) || peer.IsEnabledByMonitorType(monitorType.Value))
                    {
                        isValid = true;
                    }
                }
                else
                {
                    // The indexer adds or overwrites, so repeated misses for the same key only
                    // move its timestamp forward and never create duplicates.
                    _dictionaryNodePeerInactive[key] = timestampUtc;
                }
            }

            return isValid;
        }

        #endregion

        #region Utilities

        /// <summary>
        /// Stores CurrentFeedTimeUtc in the persisted setting for the feed type that just ran.
        /// </summary>
        private void UpdateLastFeedUtc(Boolean isDelta)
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
        /// Updates both the base-class property used for the next delta window and the persisted
        /// setting, so that a restart resumes from the same point.
        /// </summary>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }

        /// <summary>
        /// Builds all four caches in new dictionaries, with _lockDictionary held while the base
        /// dictionary is enumerated. The new dictionaries are then assigned to the fields, so
        /// readers never see a half-filled map, although the four fields are swapped one after
        /// another. When the base dictionary is empty, every cache becomes null.
        /// </summary>
        private void UpdateCache()
        {
            var countDictionary = CountDictionary;
            var countListPrivatePeer = CountDivisionToListPrivatePeerIds;
            var countBgpPeer = CountNodePeerToBgpPeer;
            // The capacity is the larger of the default and the previous cache's size. For
            // example, if the previous division cache held 20 divisions, the capacity is
            // Math.Max(17, 20) = 20.
            var dictionaryDivisionToListPrivatePeerIds = 0 < countDictionary ? new Dictionary<Int32, List<Int32>>(Math.Max(DictionaryCapacityNodeDivisionWithPrivatePeersDefault, countListPrivatePeer)) : null;
            var dictionaryNodePeerToBgpPeer = 0 < countDictionary ? new Dictionary<ValueTuple<Int16, IPAddressStruct>, FeederBgpPeer>(Math.Max(DictionaryCapacityNodePeersDefault, countBgpPeer)) : null;
            var dictionaryNodeToListPeerIdsBasic = 0 < countDictionary ? new Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>>(Math.Max(DictionaryCapacityNodeToListPeerIdsDefault, CountNodeToListPeerIdsBasic)) : null;
            var dictionaryNodeToListPeerIdsStandard = 0 < countDictionary ? new Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>>(Math.Max(DictionaryCapacityNodeToListPeerIdsDefault, CountNodeToListPeerIdsStandard)) : null;

            if (0 < countDictionary)
            {
                lock (_lockDictionary)
                {
                    foreach (var bgpPeer in _dictionary.Values)
                    {
                        // When two peers share a NodeAddressKey, the one enumerated last replaces
                        // the earlier one.
                        dictionaryNodePeerToBgpPeer[bgpPeer.NodeAddressKey] = bgpPeer;

                        var nodeId = bgpPeer.SyntheticLocationId;
                        var peerId = bgpPeer.Id;
                        // A null DivisionId becomes 0, and the check below treats 0 or less as
                        // "not a private peer".
                        var divisionId = bgpPeer.DivisionId.GetValueOrDefault();

                        // The standard and basic checks are independent, so one peer can appear in
                        // both node caches.
                        if (bgpPeer.IsEnabledByMonitorType(AvailableMonitorType.BGPStandard))
                        {
                            ApplyNodeToListPeerIds(dictionaryNodeToListPeerIdsStandard, bgpPeer, nodeId, peerId);
                        }

                        if (bgpPeer.IsEnabledByMonitorType(AvailableMonitorType.BGPBasic))
                        {
                            ApplyNodeToListPeerIds(dictionaryNodeToListPeerIdsBasic, bgpPeer, nodeId, peerId);
                        }

                        if (0 < divisionId)
                        {
                            if (false == dictionaryDivisionToListPrivatePeerIds.TryGetValue(divisionId, out var listPeerIds))
                            {
                                listPeerIds = new List<Int32>();
                                dictionaryDivisionToListPrivatePeerIds.Add(divisionId, listPeerIds);
                            }

                            listPeerIds.Add(peerId);
                        }
                    }
                }
            }

            _dictionaryDivisionToListPrivatePeerIds = dictionaryDivisionToListPrivatePeerIds;
            _dictionaryNodePeerToBgpPeer = dictionaryNodePeerToBgpPeer;
            _dictionaryNodeToListPeerIdsBasic = dictionaryNodeToListPeerIdsBasic;
            _dictionaryNodeToListPeerIdsStandard = dictionaryNodeToListPeerIdsStandard;
        }

        /// <summary>
        /// Adds peerId to the node's IPv4 list, IPv6 list, both, or neither. The node's entry is
        /// created even when neither flag is set. The tuple is a struct, but it holds references to
        /// the lists, so adding to tuple.Item1 or tuple.Item2 changes the lists stored in the
        /// dictionary.
        /// </summary>
        private static void ApplyNodeToListPeerIds(Dictionary<Int16, ValueTuple<List<Int32>, List<Int32>>> dictionaryNodeToListPeerIdsNew, FeederBgpPeer peer, Int16 nodeId, Int32 peerId)
        {
            if (false == dictionaryNodeToListPeerIdsNew.TryGetValue(nodeId, out var tuple))
            {
                tuple = new ValueTuple<List<Int32>, List<Int32>>(new List<Int32>(), new List<Int32>());
                dictionaryNodeToListPeerIdsNew.Add(nodeId, tuple);
            }

            if (peer.IsPeerIPv4Enabled)
            {
                tuple.Item1.Add(peerId);
            }

            if (peer.IsPeerIPv6Enabled)
            {
                tuple.Item2.Add(peerId);
            }
        }

        /// <summary>
        /// Removes lookup-miss entries whose last timestamp is at or before now minus the
        /// configured minimum age. With the default of 86400 seconds, a pass at 12:00 on day 2
        /// removes entries stamped at or before 12:00 on day 1. The number of removals goes into
        /// the timer's counter.
        /// </summary>
        private void ExpireInactivePeers()
        {
            var loggerTimer = new LoggerTimer(Log);

            // Ran already?
            var timestampUtcCur = loggerTimer.UtcStartTime;
            // Skips the pass when one has already run and fewer than RunFreqSecExpireInactivePeers
            // (3600) seconds have passed since it did.
            if ((false == _timestampLastExpireInactivePeers.Equals(DateTime.MinValue)) && ((timestampUtcCur - _timestampLastExpireInactivePeers).TotalSeconds < RunFreqSecExpireInactivePeers))
            {
                // No need to run yet, because it's not time.
                return;
            }

            var timestampPreviousUtc = timestampUtcCur.AddSeconds(-_minAgeSecToExpireInactivePeers);
            foreach (var kvp in _dictionaryNodePeerInactive)
            {
                if (kvp.Value <= timestampPreviousUtc)
                {
                    // Removing while enumerating is allowed because the underlying object is a
                    // ConcurrentDictionary.
                    _dictionaryNodePeerInactive.Remove(kvp.Key);
                    ++loggerTimer.Counter;
                }
            }

            // Mark last date ran.
            _timestampLastExpireInactivePeers = timestampUtcCur;
            loggerTimer.Stop();
        }

        /// <summary>
        /// Gets the peer count for the provided node(s), which can be used for capacity calculations.
        /// </summary>
        /// <remarks>
        /// NOTE:  This function generates false positives and as such, it must be used as rough estimates!
        /// </remarks>
        /// <param name="nodeIds">The target node(s).</param>
        /// <param name="useIPv6">Flag to use IPv6.</param>
        /// <param name="isBgpStandard">Flag to use "Standard" BGP if turned on, otherwise, use "Basic" BGP.</param>
        /// <returns>The peer count for the provided node(s) or 0 if not found.</returns>
        public Int32 GetPeerCountFromNodes(ICollection<Int16> nodeIds, Boolean useIPv6 = false, Boolean isBgpStandard = true)
        {
            // A null or empty collection returns 0 without touching the cache.
            var nodeIdCount = nodeIds?.Count ?? 0;
            if (0 == nodeIdCount)
            {
                // No data to scan.
                return 0;
            }

            var count = 0;
            // Uses the standard cache by default and the basic cache when isBgpStandard is false.
            // If that cache is null, the result is 0.
            var dictionaryNodeToListPeerIds = isBgpStandard ? _dictionaryNodeToListPeerIdsStandard : _dictionaryNodeToListPeerIdsBasic;

            if (null != dictionaryNodeToListPeerIds)
            {
                foreach (var nodeId in nodeIds)
                {
                    // Counts are summed per entry in nodeIds, so a node id that appears twice is
                    // counted twice. For example, node 5 with 3 IPv4 peers, passed twice, adds 6.
                    if (dictionaryNodeToListPeerIds.TryGetValue(nodeId, out var peerIds))
                    {
                        // NOTE:  We only include IPv6 Peers if true (isIPv6).  Could potentially count up to 2x
                        // the actual # of peers for this node if true, but is relatively safe to avoid over-allocating.
                        count += useIPv6 ? peerIds.Item2.Count : peerIds.Item1.Count;
                    }
                }
            }

            return count;
        }

        /// <summary>
        /// Uses only the standard cache and merges the IPv4 and IPv6 lists through a HashSet, so a
        /// peer enabled for both is returned once. Returns null when the cache is missing, the node
        /// is unknown, or the node has no peers. Otherwise it returns a newly built list.
        /// </summary>
        public List<Int32> GetPeersByNode(Int16 nodeId)
        {
            List<Int32> listPeers = null;
            var dictionaryNodeToListPeerIds = _dictionaryNodeToListPeerIdsStandard;
            var peerIds = default(ValueTuple<List<Int32>, List<Int32>>);

            if ((dictionaryNodeToListPeerIds?.TryGetValue(nodeId, out peerIds) == true))
            {
                var peerIpv4Count = peerIds.Item1.Count;
                var peerIpv6Count = peerIds.Item2.Count;
                var hashSetPeers = new HashSet<Int32>();

                // IPv4...
                if (0 < peerIpv4Count)
                {
                    // NOTE:  Since HashSets are unordered, the below won't ordered ascending.
                    foreach (var peerId in peerIds.Item1)
                    {
                        hashSetPeers.Add(peerId);
                    }
                }

                // IPv6...
                if (0 < peerIpv6Count)
                {
                    foreach (var peerId in peerIds.Item2)
                    {
                        hashSetPeers.Add(peerId);
                    }
                }

                if (0 < hashSetPeers.Count)
                {
                    listPeers = hashSetPeers.ToList();
                }
            }

            return listPeers;
        }

        /// <summary>
        /// Returns the list held in the division cache itself rather than a copy. Returns null when
        /// the cache is null or the division has no private peers.
        /// </summary>
        public List<Int32> GetPrivatePeersByDivision(Int32 divisionId)
        {
            List<Int32> listPeers = null;

            _dictionaryDivisionToListPrivatePeerIds?.TryGetValue(divisionId, out listPeers);

            return listPeers;
        }
        #endregion
    }
}
