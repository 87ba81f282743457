/*
 * Keeps the lookup data that maps a request to a FeederRouterHost: router hosts keyed by id, a
 * host-string-to-router-id map, an IP range list sorted for binary search, and an ordered list of
 * host patterns. UpdateRouterHosts takes a router host dictionary and rebuilds the host map and IP
 * range list from it, while UpdateRouterHostPatterns copies patterns out of the
 * FeederRouterHostPatternJob singleton, so Init on that job must run before patterns can be
 * loaded. Lookup tries the host patterns first and falls back to the IP ranges. Write and Read
 * round-trip the whole state through a JsonObject, and Equals compares it.
 * FeederRouterHostPatternJob reloads active patterns from the database in OrderNumber order
 * whenever a full feed is due or any row changed, then writes its file and asks the feeder machine
 * job to send it to servers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Every collection may be null, and each Count property reports zero for null, so callers
    /// check the counts rather than the fields.
    /// </summary>
    [Serializable]
    public class FeederRouterHostContainer : IEquatable<FeederRouterHostContainer>, IJsonReaderWriter, IDataContractBackingType, IMonitorHeaderContentFooter, IRandomize
    {
        #region Constants

        public const string ClassName = "FeederRouterHostContainer";

        /// <summary>
        /// Pattern and host counts are drawn from 100 to 200 when Randomize builds test data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountRouterHostPatterns = new RandomizeParameter("FeederRouterHostContainer.CountRouterHostPatterns", 100, 200);
        private static readonly RandomizeParameter RandomizeCountRouterHosts = new RandomizeParameter("FeederRouterHostContainer.CountRouterHosts", 100, 200);
        private static readonly RandomizeParameter RandomizeMaxChangeDate = new RandomizeParameter("FeederRouterHostContainer.MaxChangeDate", 1, 100);

        /// <summary>
        /// These strings match the names given to the RandomizeParameter instances above.
        /// </summary>
        public const string RandomizeCountRouterHostPatternsKey = "FeederRouterHostContainer.CountRouterHostPatterns";
        public const string RandomizeCountRouterHostsKey = "FeederRouterHostContainer.CountRouterHosts";
        public const string RandomizeMaxChangeDateKey = "FeederRouterHostContainer.MaxChangeDate";

        /// <summary>
        /// Write omits each collection that is empty, and Read leaves a collection null when its
        /// key is absent.
        /// </summary>
        private const string JsonKeyHostMappings = "host_mappings";
        private const string JsonKeyIpRangeMappings = "ip_range_mappings";
        private const string JsonKeyRouterHostPatterns = "router_host_patterns";
        private const string JsonKeyRouterHosts = "router_hosts";
        private const string JsonKeyMaxChangeDate = "max_change_date";

        #endregion

        #region Private Objects

        private DateTime _maxChangeDate;
        /// <summary>
        /// Keyed by each host's own Id, because Read ignores the JSON key and stores every host
        /// under result.Id.
        /// </summary>
        private Dictionary<Int32, FeederRouterHost> _dictionaryRouterHosts;
        /// <summary>
        /// Maps the string captured by a host pattern to a router host id; it is filled by
        /// UpdateRouterHosts or by Read.
        /// </summary>
        private Dictionary<string, Int32> _dictionaryHostToRouterHostId;
        /// <summary>
        /// Tried in list order by LookupViaHost, so the order decides which pattern wins when
        /// several match; UpdateRouterHostPatterns sorts it.
        /// </summary>
        private List<FeederRouterHostPattern> _listRouterHostPatterns;
        /// <summary>
        /// LookupViaIPAddress runs a binary search on this list, so it must be sorted ascending by
        /// range start; UpdateRouterHosts sorts it, and Read keeps whatever order the JSON holds.
        /// </summary>
        private List<FeederRouterHost.IpRangeRouterHostIndex> _listRouterHostIpRanges;

        #endregion

        #region Public Object Properties

        /// <summary>
        /// Always reports false, and the setter discards the value.
        /// </summary>
        public bool WasReadViaDataContract
        {
            get => false;
            set { }
        }

        public int CountHostToRouterHostIds => (null == _dictionaryHostToRouterHostId)
            ? 0
            : _dictionaryHostToRouterHostId.Count;

        public Dictionary<string, Int32> DictionaryHostToRouterHostId
        {
            get => _dictionaryHostToRouterHostId;
            set => _dictionaryHostToRouterHostId = value;
        }

        public int CountRouterHostIpRanges => (null == _listRouterHostIpRanges)
            ? 0
            : _listRouterHostIpRanges.Count;

        /// <summary>
        /// The setter does not sort, so a list assigned here must already be ordered for IP lookups
        /// to work.
        /// </summary>
        public List<FeederRouterHost.IpRangeRouterHostIndex> ListRouterHostIpRanges
        {
            get => _listRouterHostIpRanges;
            set => _listRouterHostIpRanges = value;
        }

        public int CountRouterHostPatterns => (null == _listRouterHostPatterns)
            ? 0
            : _listRouterHostPatterns.Count;

        public List<FeederRouterHostPattern> ListRouterHostPatterns
        {
            get => _listRouterHostPatterns;
            set => _listRouterHostPatterns = value;
        }

        public int CountRouterHosts => (null == _dictionaryRouterHosts)
            ? 0
            : _dictionaryRouterHosts.Count;

        /// <summary>
        /// Assigning here replaces only the hosts; the host map and IP range list are rebuilt only
        /// through UpdateRouterHosts.
        /// </summary>
        public Dictionary<int, FeederRouterHost> DictionaryRouterHosts
        {
            get => _dictionaryRouterHosts;
            set => _dictionaryRouterHosts = value;
        }

        public DateTime MaxChangeDate
        {
            get => _maxChangeDate;
            set => _maxChangeDate = value;
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Leaves every collection null and the change date at default(DateTime), which equals
        /// DateTime.MinValue, so the object looks the same as after Clear.
        /// </summary>
        public FeederRouterHostContainer( )
        {
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        ///     Allow for randomize
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters( byte version, IDictionary<string, RandomizeParameter> parameters )
        {
            // Make sure the data contract version is the right number
            return RandomizeUtility.GetVersionParameters( version, parameters, (byte) 1, null );
        }

        #endregion

        #region Public Methods

        #region JSON Channel

        /// <summary>
        ///     Turn into a JSON object
        /// </summary>
        public void Write( out JsonObject writer )
        {
            // First handle the dateTime of creation
            var values = new Dictionary<string, JsonObject>( 11 );
            // The change date is always written, even when no collection is, so an empty container
            // still produces a one-key object.
            values[ JsonKeyMaxChangeDate ] = new JsonObject( _maxChangeDate );

            // Empty collections are skipped, and Read then leaves those fields null.
            if( 0 < CountRouterHostPatterns )
                values[ JsonKeyRouterHostPatterns ] = JsonObject.ConvertListToJsonObject( _listRouterHostPatterns );

            var count = CountHostToRouterHostIds;
            if( 0 < count )
            {
                // Sized at 1 + 2 * count, so 10 mappings give a capacity of 21.
                var childValues = new Dictionary<string, JsonObject>( 1 + 2 * count );
                foreach( var kvp in _dictionaryHostToRouterHostId )
                    childValues[ kvp.Key ] = new JsonObject( (long) kvp.Value );

                // Host mappings are written as a nested JSON object whose values are the router
                // ids widened to long.
                values[ JsonKeyHostMappings ] = new JsonObject( childValues );
            }

            if( 0 < CountRouterHostIpRanges )
                values[ JsonKeyIpRangeMappings ] = JsonObject.ConvertListToJsonObject( _listRouterHostIpRanges );

            count = CountRouterHosts;
            if( 0 < count )
            {
                // Keys are the ids as invariant strings; on Read the keys are ignored, and each
                // host is stored under the Id it reads from its own value.
                var childValues = new Dictionary<string, JsonObject>( 1 + 2 * count );
                foreach( var kvp in _dictionaryRouterHosts )
                    childValues[ kvp.Key.ToString( CultureInfo.InvariantCulture ) ] = JsonObject.ConvertObjectToJsonObject( kvp.Value );

                values[ JsonKeyRouterHosts ] = new JsonObject( childValues );
            }
            // Wrap everything into a root
            writer = new JsonObject( values );
        }

        /// <summary>
        ///     convert the Json object into local variables
        /// </summary>
        public void Read( JsonObject reader )
        {
            // The root must be a JSON dictionary before DictionaryObject is read.
            reader.ValidateDictionary();
            var values = reader.DictionaryObject;

            // Erase our internal state
            Clear();

            // Process the internal values
            if( values.TryGetValue( JsonKeyMaxChangeDate, out var value ) )
                _maxChangeDate = value.DateTimeObject;

            // The list is filled through the ref argument; the field is null after Clear and stays
            // null if the key is missing.
            if( values.TryGetValue( JsonKeyRouterHostPatterns, out value ) )
                JsonObject.ConvertJsonObjectToList( value, ref _listRouterHostPatterns );

            // Process the dictionaries
            if( values.TryGetValue( JsonKeyHostMappings, out value ) && value.IsDictionary )
            {
                // Entries that are not dictionaries are ignored, and the map then stays null.
                var childValues = value.DictionaryObject;
                var count = childValues.Count;
                // The integer values are cast to Int32; in the default unchecked context a value
                // outside the Int32 range wraps instead of failing.
                _dictionaryHostToRouterHostId = new Dictionary<string, Int32>( 1 + 2 * count );
                foreach( var kvp in childValues )
                    _dictionaryHostToRouterHostId[ kvp.Key ] = (Int32) kvp.Value.IntegerObject;
            }

            // No sort happens here; because Write stores the list in its current order, a list
            // that was sorted before writing is still sorted after reading.
            if( values.TryGetValue( JsonKeyIpRangeMappings, out value ) )
                JsonObject.ConvertJsonObjectToList( value, ref _listRouterHostIpRanges );

            if( values.TryGetValue( JsonKeyRouterHosts, out value ) && value.IsDictionary )
            {
                var childValues = value.DictionaryObject;
                var count = childValues.Count;
                // When two entries carry the same Id, the later one overwrites the earlier.
                _dictionaryRouterHosts = new Dictionary<Int32, FeederRouterHost>( 1 + 2 * count );
                foreach( var kvp in childValues )
                {
                    var result = new FeederRouterHost();
                    result.Read( kvp.Value );
                    _dictionaryRouterHosts[ result.Id ] = result;
                }
            }
        }

        #endregion

        #region Monitor methods

        /// <summary>
        /// Together the header, content and footer make one HTML key/value table for the monitor
        /// page.
        /// </summary>
        public string GetMonitorHeader( MonitorFormat format ) => MonitorQuerySingleton.GetMonitorHeaderKeyValue( format );

        public string GetMonitorContent( MonitorFormat format )
        {
            var sb = new HtmlWriter();
            // The change date is shown in ISO UTC form, and the rows after it show only the
            // collection counts.
            sb.TableKeyValueRecord( "Max-Change-Date (UTC)", DateTimeUtility.GetString( _maxChangeDate, DateTimeUtility.Format.IsoDateTimeUTC ) );
            sb.TableKeyValueRecord( "Count-Host-to-Host-Range-Ids", CountHostToRouterHostIds );
            sb.TableKeyValueRecord( "Count-Router-IP-Ranges", CountRouterHostIpRanges );
            sb.TableKeyValueRecord( "Count-Router-Host-Patterns", CountRouterHostPatterns );
            sb.TableKeyValueRecord( "Count-Router-Hosts", CountRouterHosts );
            return sb.ToString();
        }

        public string GetMonitorFooter( MonitorFormat format ) => HtmlUtility.TableEnd();

        #endregion

        #region IEquatable Methods

        /// <summary>
        /// other must not be null, because its fields are read directly. Lists are compared
        /// position by position, and dictionaries are compared by key lookup, so dictionary order
        /// does not matter.
        /// </summary>
        public bool Equals( FeederRouterHostContainer other )
        {
            // All counts are compared first; once they match, the index loops below can read
            // other's lists without going out of range.
            var result = _maxChangeDate.Equals( other._maxChangeDate ) && CountHostToRouterHostIds.Equals( other.CountHostToRouterHostIds )
                         && CountRouterHostIpRanges.Equals( other.CountRouterHostIpRanges ) && CountRouterHostPatterns.Equals( other.CountRouterHostPatterns )
                         && CountRouterHosts.Equals( other.CountRouterHosts );

            var count = CountHostToRouterHostIds;
            int j;
            if( result && 0 < count )
            {
                // Iterate over the dictionaries easier than simple sequence list because we removed the sort
                foreach( var kvp in _dictionaryHostToRouterHostId )
                {
                    // A key missing from other, or present with a different id, ends the
                    // comparison with false.
                    result = other._dictionaryHostToRouterHostId.TryGetValue( kvp.Key, out j ) && kvp.Value.Equals( j );
                    if( !result )
                        break;
                }
            }

            count = CountRouterHostIpRanges;
            if( result && 0 < count )
                for( var i = 0; i < count; ++i )
                {
                    // Position matters here: two range lists with the same entries in a different
                    // order are unequal.
                    result = _listRouterHostIpRanges[ i ].Equals( other._listRouterHostIpRanges[ i ] );
                    if( !result )
                        break;
                }

            count = CountRouterHostPatterns;
            if( result && 0 < count )
                for( var i = 0; i < count; ++i )
                {
                    result = _listRouterHostPatterns[ i ].Equals( other._listRouterHostPatterns[ i ] );
                    if( !result )
                        break;
                }

            count = CountRouterHosts;
            if( result && 0 < count )
            {
                // Iterate over the dictionaries easier than simple sequence list because we removed the sort
                FeederRouterHost feederRouterHost;
                foreach( var kvp in _dictionaryRouterHosts )
                {
                    // Each host is compared with the host under the same id in other, using
                    // FeederRouterHost.Equals.
                    result = other._dictionaryRouterHosts.TryGetValue( kvp.Key, out feederRouterHost ) && kvp.Value.Equals( feederRouterHost );
                    if( !result )
                        break;
                }
            }

            return result;
        }

        #endregion

        /// <summary>
        /// Builds random patterns and hosts, then calls UpdateRouterHosts, so the host map and IP
        /// ranges are derived from the random hosts and stay consistent with them.
        /// </summary>
        public void Randomize( IDictionary<string, RandomizeParameter> parameters )
        {
            var countHostPatterns = RandomizeUtility.RandomInt( parameters, RandomizeCountRouterHostPatterns );
            var countHosts = RandomizeUtility.RandomInt( parameters, RandomizeCountRouterHosts );
            _maxChangeDate = RandomizeUtility.RandomDateTime( parameters, RandomizeMaxChangeDate );
            _listRouterHostPatterns = new List<FeederRouterHostPattern>( countHostPatterns );
            RandomizeUtility.RandomizeList( ref _listRouterHostPatterns, countHostPatterns, true );
            // Capacity is 1 + 2 * countHosts, so 150 hosts give 301.
            var oldHosts = new Dictionary<Int32, FeederRouterHost>( 1 + 2 * countHosts );
            RandomizeUtility.RandomizeDictionary( ref oldHosts, parameters, countHosts );
            UpdateRouterHosts( oldHosts );
        }

        /// <summary>
        /// Returns null at once when no router hosts are loaded. A non-empty host is tried first,
        /// and the IP address is used only when that host lookup returns null, so a host match
        /// always wins over an IP match.
        /// </summary>
        public FeederRouterHost Lookup( string host, IPAddress addr )
        {
            FeederRouterHost result = null;

            // If there are no hosts or ranges available, we have nothing to look up
            if( 0 >= CountRouterHosts )
                return null;

            // Make sure we have a host to lookup by, and then try to map the router by host name, via the patterns
            if( !string.IsNullOrEmpty( host ) )
                result = LookupViaHost( host );

            // If the host lookup failed, try again with the IPAddress and IP range mapping
            if( null == result && null != addr )
                result = LookupViaIPAddress( addr );

            return result;
        }

        /// <summary>
        /// Every pattern is tried in list order. The first pattern that matches, whose captured
        /// string is in the host map and whose id is in the router host dictionary, gives the
        /// result; a match that fails either lookup moves on to the next pattern. It relies on the
        /// router host dictionary being non-null, which Lookup checks first.
        /// </summary>
        internal FeederRouterHost LookupViaHost( string host )
        {
            FeederRouterHost result = null;
            int countHostRouterPattern = CountRouterHostPatterns;
            int countHostIdsMaps = CountHostToRouterHostIds;

            // If there are some router host patterns loaded and host-to-routerId mappings, then do the host-to-routerId lookup
            string groupedMatch = null;
            int routerId;
            if( 0 < countHostRouterPattern && 0 < countHostIdsMaps )
            {
                for( int i = 0; i < countHostRouterPattern; i++ )
                {
                    FeederRouterHostPattern hostPattern = _listRouterHostPatterns[ i ];
                    // IsMatch writes the captured string into groupedMatch, and that value is the
                    // key for the host map.
                    if( hostPattern.IsMatch( host, ref groupedMatch ) && _dictionaryHostToRouterHostId.TryGetValue( groupedMatch, out routerId )
                        && _dictionaryRouterHosts.TryGetValue( routerId, out result ) )
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Takes an already captured string and skips pattern matching; when the string is mapped,
        /// the router host dictionary must be non-null.
        /// </summary>
        internal FeederRouterHost LookupViaHostMatch( string groupedMatch )
        {
            FeederRouterHost result = null;
            int routerId;
            if( null != _dictionaryHostToRouterHostId && _dictionaryHostToRouterHostId.TryGetValue( groupedMatch, out routerId ) )
                _dictionaryRouterHosts.TryGetValue( routerId, out result );
            return result;
        }

        /// <summary>
        /// Binary search over the range list sorted by Start. The midpoint rounds up: for 4 ranges
        /// it probes 2, then 1, then 0 while each Start is above the address. An empty or null list
        /// gives a high index of -1, so the loop never runs and the result is null.
        /// </summary>
        internal FeederRouterHost LookupViaIPAddress( IPAddress addr )
        {
            FeederRouterHost result = null;
            var addressNumber = FeederGeographyIpRangeJob.ConvertIPAddressToNumber( addr );
            FeederRouterHost.IpRangeRouterHostIndex range;

            // Do a quick sort search in the list
            var count = CountRouterHostIpRanges;
            int lowIndex = 0, highIndex = count - 1, currentIndex = -1;
            while( lowIndex <= highIndex )
            {
                var lastIndex = currentIndex;
                // Ceiling biases the probe upward; with low 0 and high 1 it probes index 1, not 0.
                currentIndex = lowIndex + (int) Math.Ceiling( ( highIndex - lowIndex ) / 2.0 );
                // If the same index would be probed twice, the search stops without a result
                // instead of looping.
                if( currentIndex == lastIndex || 0 > currentIndex || currentIndex >= count )
                    break;

                range = _listRouterHostIpRanges[ currentIndex ];
                if( range.IsMatch( addressNumber ) )
                {
                    // A matching range whose router id is not in the dictionary ends the search
                    // with null; the remaining ranges are not searched.
                    _dictionaryRouterHosts.TryGetValue( range.RouterHostId, out result );
                    break;
                }

                // A range starting above the address moves the search to lower indexes, and any
                // other miss moves it to higher ones.
                if( range.Start > addressNumber )
                    highIndex = currentIndex - 1;
                else
                    lowIndex = currentIndex + 1;
            }

            return result;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Read calls this first, so keys absent from the JSON leave the matching collections null
        /// rather than holding stale data.
        /// </summary>
        public void Clear( )
        {
            // Map hosts & FeederGeographyIpRange to a RouterHostIds
            _dictionaryHostToRouterHostId = null;
            _listRouterHostIpRanges = null;
            _listRouterHostPatterns = null;
            _dictionaryRouterHosts = null;
            _maxChangeDate = DateTime.MinValue;
        }

        /// <summary>
        /// Stores the caller's dictionary itself as the router host collection. On null or empty
        /// input it stores that and returns, leaving the host map and IP range list as they were.
        /// </summary>
        public void UpdateRouterHosts( Dictionary<Int32, FeederRouterHost> dictionaryRouterHosts )
        {
            _dictionaryRouterHosts = dictionaryRouterHosts;

            // Now auto-generate the members that assist in look-up, i.e. dictionaryRouterHosts, listRouterHostIpRange, and listRouterHostPatterns,
            // which are a combination of those methods, so that the caller can easily get ready for the next update
            int countHosts = ( null == _dictionaryRouterHosts ) ? 0 : _dictionaryRouterHosts.Count;
            if( 0 == countHosts )
                return;
            // swag the initial capacities
            _dictionaryHostToRouterHostId = new Dictionary<string, Int32>( 1 + 10 * countHosts );
            _listRouterHostIpRanges = new List<FeederRouterHost.IpRangeRouterHostIndex>( 1 + 10 * countHosts );
            // Each router host adds its own host mappings and IP ranges to the two new
            // collections. The range list is then sorted so LookupViaIPAddress can binary search
            // it.
            foreach( var kvp in _dictionaryRouterHosts ) kvp.Value.AddToHostOrIpRangeContainer( _dictionaryHostToRouterHostId, _listRouterHostIpRanges );

            // Sort the IP range list by the ranges of IP addresses to allow for a quick IP Router binary search during look-up methods
            _listRouterHostIpRanges.Sort();
        }

        /// <summary>
        /// Returns without change when the pattern job has not been initialized. Otherwise it
        /// replaces the list with every non-null pattern held by the job and sorts it by the
        /// pattern's own ordering.
        /// </summary>
        public void UpdateRouterHostPatterns( )
        {
            var patterns = FeederRouterHostPatternJob.Instance;
            if( null == patterns )
                return;

            FeederRouterHostPattern pattern;
            var keys = patterns.GetDictionaryKeys();
            var count = null != keys ? keys.Length : 0;
            // The list is replaced even when the job has no keys, which leaves an empty list
            // rather than null.
            _listRouterHostPatterns = new List<FeederRouterHostPattern>( count );
            {
                int key;
                for( var i = 0; i < count; ++i )
                {
                    key = keys[ i ];
                    // Keys come from the job's dictionary; an entry that reads back null is
                    // skipped.
                    pattern = patterns[ key ];
                    if( null != pattern )
                        _listRouterHostPatterns.Add( pattern );
                }
            }

            if( 0 < count )
                _listRouterHostPatterns.Sort();
        }
        #endregion
    }

    /// <summary>
    /// Singleton feeder job that loads router host patterns keyed by int, writes them to a
    /// compressed file and ships that file through the feeder machine job.
    /// </summary>
    public class FeederRouterHostPatternJob : DictionaryFeederJob<int, FeederRouterHostPattern>
    {
        #region Constants

        /// <summary>
        /// The .gz name matches the compression turned on in the constructor.
        /// </summary>
        private const string FeederFileName = "feeder_router_host_pattern.dat.gz";

        public const string ClassName = "FeederRouterHostPatternJob";

        #endregion

        #region Private Objects

        /// <summary>
        /// Set once by Init under the shared lock; null until then, which UpdateRouterHostPatterns
        /// treats as having no patterns.
        /// </summary>
        private static FeederRouterHostPatternJob _instance;
        /// <summary>
        /// Cached in Initialize; it can be null, and DoWorkWriting checks for that before sending.
        /// </summary>
        private FeederMachineJob _feederMachineJob;

        #endregion

        #region Public Properties

        public static FeederRouterHostPatternJob Instance => _instance;

        public override string MonitorName => "router-host-pattern";

        public override string MonitorDescription =>
            string.Format( CultureInfo.InvariantCulture,
                           "Displays either the {0} totals or a specific {0}'s detailed information  via the parameter 'id', provided that the process is not a feeder process." +
                           "\nAlternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses an 'IName' interface." +
                           "\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: json, csv, binary, binarygzip", "RouterHostPattern" );

        #endregion

        #region Constructor

        /// <summary>
        ///     Error checking arguments
        /// </summary>
        protected FeederRouterHostPatternJob( bool useConnection, bool useConnectionWithDictionary )
            : base( useConnection, useConnectionWithDictionary, FeederFileName )
        {
            // Explicitly enable compression
            IsCompressed = true;
            // 24 * 60 * 60 = 86400 seconds, one run a day.
            RunFrequencySec = 24 * 60 * 60; // once a day
        }

        /// <summary>
        /// Uses false for useConnectionWithDictionary.
        /// </summary>
        public static FeederRouterHostPatternJob Init( bool useConnection )
        {
            return Init( useConnection, false );
        }

        public static FeederRouterHostPatternJob Init( bool useConnection, bool useConnectionWithDictionary )
        {
            // The lock makes the null check and the assignment one step, so two threads cannot
            // both create an instance.
            lock( _lockSynthetic )
            {
                // A second Init throws, so the job is created and registered with the monitor only
                // once.
                if( null != _instance )

                    throw new SingletonAlreadyInitializedException( ClassName );
                else
                {
                    _instance = new FeederRouterHostPatternJob( useConnection, useConnectionWithDictionary );
                    MonitorQuerySingleton.Instance.Add( _instance );
                }
            }

            return _instance;
        }

        protected override void Initialize( )
        {
            // The machine job singleton is read before base initialization; if it has not been
            // created yet, the field stays null and no file is sent.
            _feederMachineJob = FeederMachineJob.Instance;
            base.Initialize();
        }

        protected override IBinaryReaderWriter CreateHeader( )
        {
            // Supplies the header object written at the start of the feeder file.
            return new BaseFileHeader( 3 );
        }
        #endregion

        protected override bool DoWorkWriting( )
        {
            // When validation fails, nothing is written and nothing is sent.
            if( !MachineJobUtility.ValidateFeederJob( this, _feederMachineJob ) )
                return false;

            // The file is sent only after the base write succeeds.
            var result = base.DoWorkWriting();

            // Ask feeder-machine-job to start the send
            if( result && null != _feederMachineJob )
                _feederMachineJob.SendFileToServers( DirectoryOutputFileName, FileName, FeederMachineJob.SendToMachineFlags.ScheduleServers );

            return result;
        }

        /// <summary>
        /// Rebuilds the patterns only when a full feed is due or the database shows changes;
        /// otherwise the data loaded earlier stays as it is.
        /// </summary>
        protected override void DoWorkWritingQuery( )
        {
            #region Setup variables

            // Setup the timer
            var timer = new LoggerTimer( Log );
            FeederRouterHostPattern feederRouterHostPattern;

            #endregion

            // Get the new items from the foreign database with linq
            var dataContext = FeederUtilityEF.GetHawkDataContextEF( Connection, 300 );

            // Get all router host patterns
            var routerHostPattern = dataContext.RouterHostPattern;

            // Check if the time since last feeder write has exceeded the full feed period, if it has, reset MaxChangeDateUtc beforehand
            bool doFullFeed = IsTimeToDoFullFeed() || ( UseConnectionWithDictionary && 0 == CountDictionary );
            // A full feed is due when IsTimeToDoFullFeed says so, or when the dictionary is in use
            // and still empty. If neither holds and MaxChangeDateUtc is still MinValue, no change
            // check runs and nothing is loaded.
            var maxChangeDate = DateTime.MinValue;
            if( !doFullFeed )
            {
                // First check to see if there are any changes in the DB
                if( !MaxChangeDateUtc.Equals( DateTime.MinValue ) )
                {
                    // Counts rows of any status changed after the last loaded date, so a row that
                    // was deactivated also triggers a full reload.
                    var dbModifiedSet =
                        routerHostPattern.Where( c => c.ChangeDate > MaxChangeDateUtc );
                    doFullFeed = 0 < dbModifiedSet.Count();
                }
            }

            // If a full feed is needed, do a fill job, and build the dictionary from scratch from the DB
            if( doFullFeed )
            {
                // Get all 'active' router host patterns sorted ascending (lowest first) by its order number
                var activeSet = routerHostPattern.Where( c => 0 == c.StatusTypeId ).OrderBy( c => c.OrderNumber );

                // Only rows with StatusTypeId 0 are loaded, and they are added in ascending
                // OrderNumber order.
                foreach( var item in activeSet )
                {
                    // The newest ChangeDate among the loaded rows becomes the next
                    // MaxChangeDateUtc. If no rows are active, the date resets to MinValue.
                    if( item.ChangeDate > maxChangeDate )
                        maxChangeDate = (DateTime) item.ChangeDate;
                    // Convert results to feeder items
                    feederRouterHostPattern = new FeederRouterHostPattern( item );
                    // Each database row becomes one FeederRouterHostPattern, which is added to the
                    // job's collection.
                    Add( feederRouterHostPattern );
                }

                MaxChangeDateUtc = maxChangeDate;

                // Assign the counter to the number of items found by query
                timer.Counter = CountList;
            }

            // Finally stop the logger
            timer.Stop();
        }

        /// <summary>
        /// The monitor id is narrowed to int to match the dictionary key type.
        /// </summary>
        protected override object GetMonitorItem( long id )
        {
            return this[ (int) id ];
        }

        #region Instance Objects
        /// <summary>
        /// Shared by every Init call to guard creation of the singleton.
        /// </summary>
        private static object _lockSynthetic = new object();
        #endregion
    }
}
