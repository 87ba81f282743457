using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Common.Core.Log;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Data;
using System.Globalization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Job for writing and monitoring feeder data for geo-ip-address-override information.
    /// </summary>
    /// 
    public class FeederGeographyIpAddressOverrideJob : DictionaryDeltaFullFeederJob<int, FeederGeographyIpAddressOverride>
    {
        #region .Members....................................
        public const string ClassName = "FeederGeographyIpAddressOverrideJob";
        public const string FeederFileName = "feeder_geography_ip_address_override.dat.gz";
        public const string FeederJobType = "GeographyIpAddressOverride";
        private static readonly IPAddressStruct ZeroAddress = new IPAddressStruct(0L);
        private static readonly string AdditionalHeaders;
        private bool _hasNewDataToWrite;
        private const string MonitorParameterDivisionIdKey = "d";
        private const string MonitorParameterClientIdKey = "c";

        private static readonly string ParameterLastDeltaFeedUtc;
        private static readonly string ParameterLastDeltaFeedUtcDescription;
        private static readonly string ParameterLastFullFeedUtc;
        private static readonly string ParameterLastFullFeedUtcDescription;
        private static readonly string ParameterMaxCachedMetrics;
        private static readonly string ParameterMaxCachedMetricsDescription;
        private static readonly string ParameterMaxChangeDatePrevUtc;
        private static readonly string ParameterMaxChangeDatePrevUtcDescription;
        private static readonly string ParameterRunFreqSecDelta;
        private static readonly string ParameterRunFreqSecDeltaDescription;
        private static readonly string ParameterRunFreqSecFull;
        private static readonly string ParameterRunFreqSecFullDescription;
        private static readonly List<MonitorParameter> ListMonitorParameters;
        private static DateTime _lastDeltaFeedUtcStatic;
        private static DateTime _lastFullFeedUtcStatic;
        private static DateTime _maxChangeDatePrevUtcStatic;
        private object _lockCache = new object();
        private Dictionary<(AvailableObjectType, int), Dictionary<IPAddressStruct, object>> _dictionaryCidrToIpAddressCache = new Dictionary<(AvailableObjectType, int), Dictionary<IPAddressStruct, object>>();
        private static FeederGeographyIpAddressOverrideJob _instance;
        private static int _maxCachedMetricsStatic;
        private static int _runFreqSecDeltaStatic;
        private static int _runFreqSecFullStatic;
        private static readonly object _lock;
        private static ConfigParameterContainer _parameters;
        private FeederMachineJob _feederMachineJob;

        private class IpOverrideValue : IEquatable<IpOverrideValue>
        {
            #region IEquatable<IpOverrideValue> Members
            public byte[] ipAddr;
            public int? CityId;
            public short? StateId;
            public byte? CountryId;
            public short Cidr;

            /// <summary>
            /// Two values are equal only if both have non-null address bytes. Exact-slot entries
            /// never set ipAddr, so they never compare equal, which is harmless because only list
            /// entries are compared.
            /// </summary>
            public bool Equals(IpOverrideValue other)
            {
                if ((other != null) && (ipAddr != null) && (other.ipAddr != null))
                {
                    return ((ipAddr.SequenceEqual(other.ipAddr)) && (CityId == other.CityId) && (StateId == other.StateId) && (CountryId == other.CountryId) && (Cidr == other.Cidr));
                }
                return false;
            }
            #endregion // IEquatable<IpOverrideValue> Members
        }
        #endregion // .Members....................................

        #region .Constructors....................................
        /// <summary>
        /// Hide and protect Constructor.
        /// </summary>
        /// <param name="useConnection">Use the connection property?</param>
        protected FeederGeographyIpAddressOverrideJob(bool useConnection, bool useConnectionWithDictionary)
            : base(useConnection, useConnectionWithDictionary, FeederFileName)
        {
            IsCompressed = true;
        }
        #endregion // .Constructors....................................

        #region .Properties....................................

        /// <summary>
        /// Gets the singleton instance.
        /// </summary>
        public static FeederGeographyIpAddressOverrideJob Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// Gets the description of the monitor.
        /// </summary>
        public override string MonitorDescription
        {
            get
            {
                // The client and division search hint is shown in every mode except a connected
                // writer without a dictionary.
                return string.Format(CultureInfo.InvariantCulture, "Displays either the {0} totals or a specific {0}'s detailed information " +
                    " via the parameter 'id', provided that the process is not a feeder process.\n" +
                    "Alternatively, you can also search by name via the case-insensitive, regular-expression parameter 'name', provided the class type possesses " +
                    "an 'IName' interface.\nUse the format parameter 'fmt' to return the matched results in another format besides HTML, such as: " +
                    "json, csv, binary, binarygzip" +
                    (!(UseConnection && !UseConnectionWithDictionary)
                        ? "\nFurthermore, you can also search by \"c\" and \"d\" to view client/division specific overrides"
                        : string.Empty), FeederJobType);
            }
        }

        /// <summary>
        /// Gets the name of the monitor.  This can be used as an id.
        /// </summary>
        public override string MonitorName
        {
            get { return "geography-ip-address-override"; }
        }

        #endregion // .Properties....................................

        #region. Methods ....................................................................

        #region .public.static.Methods....................................

        /// <summary>
        /// Adds the parameters and Initialize configuration parameters for the class.
        /// </summary>
        /// <param name="isHost">Includes non-host specific parameters.</param>
        public static void AddParameters(ConfigParameterContainer parameters, bool isHost = true)
        {
            // The container is kept so the last-feed and change-date parameters can be written
            // back after each run. Those keys are registered only when isHost is false, so the
            // writes in UpdateLastFeedUtc and UpdateMaxChangeDatePrevUtc depend on that
            // registration.
            _parameters = parameters;
            //This will create the key in the store if necessary
            if (!isHost)
            {
                parameters.Add(new IntConfigParameter(ParameterRunFreqSecDelta, ParameterRunFreqSecDeltaDescription,
                    RunFreqSecDeltaLimits, (x) => _runFreqSecDeltaStatic = x));

                parameters.Add(new IntConfigParameter(ParameterRunFreqSecFull, ParameterRunFreqSecFullDescription,
                    RunFreqSecFullLimits, (x) => _runFreqSecFullStatic = x));

                parameters.Add(new DateTimeConfigParameter(ParameterLastDeltaFeedUtc, ParameterLastDeltaFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Readonly, (x) => _lastDeltaFeedUtcStatic = x));

                parameters.Add(new DateTimeConfigParameter(ParameterLastFullFeedUtc, ParameterLastFullFeedUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Readonly, (x) => _lastFullFeedUtcStatic = x));

                parameters.Add(new DateTimeConfigParameter(ParameterMaxChangeDatePrevUtc, ParameterMaxChangeDatePrevUtcDescription,
                    DateTime.MinValue, ConfigParameter.InputTypes.Readonly, (x) => _maxChangeDatePrevUtcStatic = x));
            }
            //use the same code for both host and non-host
            parameters.Add(new IntConfigParameter(ParameterMaxCachedMetrics, ParameterMaxCachedMetricsDescription,
                FeederJob.MaxCachedMetricLimits, (x) => _maxCachedMetricsStatic = x));
        }// end method

        /// <summary>
        /// Initializes the singleton.
        /// </summary>
        /// <returns>The singleton instance.</returns>
        public static FeederGeographyIpAddressOverrideJob Init(bool useConnection)
        {
            return Init(useConnection, false);
        }

        /// <summary>
        /// Initializes the singleton.
        /// </summary>
        /// <returns>The singleton instance.</returns>
        public static FeederGeographyIpAddressOverrideJob Init(bool useConnection, bool useConnectionWithDictionary)
        {
            // The lock makes initialization happen once across threads. A second call throws
            // instead of returning the existing instance.
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = new FeederGeographyIpAddressOverrideJob(useConnection, useConnectionWithDictionary);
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
        /// Build the Cache Key based on division, Clinet or system
        /// </summary>
        (AvailableObjectType, int) BuildCacheKey(int? divisionId, int? clientId)
        {
            AvailableObjectType objType;
            int objId;

            if (divisionId.HasValue)
            {
                objType = AvailableObjectType.ClientDivision;
                objId = divisionId.Value;
            }
            else if(clientId.HasValue)
            {
                objType = AvailableObjectType.Client;
                objId = clientId.Value;
            }
            else
            {
                objType = AvailableObjectType.Instance;
                objId = 0;
            }
            return (objType, objId);
        }

        /// <summary>
        /// Updates the IP overrides cache.
        /// </summary>
        private void UpdateIPOverridesCache()
        {
            // The new cache is built into a separate dictionary and swapped in under _lockCache at
            // the end. Readers in Find therefore see either the complete old table or the complete
            // new one, never a half-built one.
            var dictionaryCache = new Dictionary<(AvailableObjectType, int), Dictionary<IPAddressStruct, object>>();
            lock (_lockDictionary)
            {
                foreach(var entry in _dictionary)
                {
                    var ipaddress = entry.Value.IpAddress;
                    var cidr = (short)-1;
                    bool bLogAddressParseError = false;

                    // Handle any CIDR notation prefix
                    var cidrSplit = ipaddress.LastIndexOf('/');
                    // The text after the last '/' is parsed as a short prefix length. A trailing
                    // '/' with nothing after it, or a non-numeric suffix, marks the row as
                    // invalid. The range of the prefix value itself is not checked here.
                    if (cidrSplit != -1)
                    {
                        var cidrStr = ipaddress.Substring(cidrSplit + 1);
                        if (cidrStr.Length > 0)
                        {
                            ipaddress = ipaddress.Substring(0, cidrSplit);
                            // If parsing fails, TryParse sets cidr to 0. The flag ensures the row
                            // is skipped instead of being stored as a /0 entry.
                            if (!short.TryParse(cidrStr, out cidr))
                            {
                                bLogAddressParseError = true;
                            }
                        }
                        else
                        {// Nothing after the split
                            bLogAddressParseError = true;
                        }
                    }

                    if (!IPAddressStruct.TryParse(ipaddress, out var address))
                    {
                        bLogAddressParseError = true;
                    }

                    if (address.Equals(ZeroAddress))
                    {
                        bLogAddressParseError = true;
                    }

                    if (bLogAddressParseError)
                    {
                        Log?.From()?.Warn("Skipping geo_ip override with id=" + entry.Value.Id + ". Invalid ip address :" + entry.Value.IpAddress);
                        continue;
                    }

                    // Build the cache key from the client or division ids
                    var cacheKey = BuildCacheKey(entry.Value.DivisionId, entry.Value.ClientId);

                    // Get the address dictionary
                    if (!dictionaryCache.TryGetValue(cacheKey, out var dictionaryAddress))
                    {
                        dictionaryAddress = new Dictionary<IPAddressStruct, object>();
                        dictionaryCache[cacheKey] = dictionaryAddress;
                    }

                    // Add a new Override value.
                    var newOverride = new IpOverrideValue() {CityId = entry.Value.CityId, StateId = (short?)entry.Value.StateId, CountryId = (byte?)entry.Value.CountryId, Cidr = cidr };

                    // Don't scan if the CIDR exists
                    if ((cidr == -1) && (!dictionaryAddress.TryGetValue(address, out var foundObj)))
                    {
                        dictionaryAddress[address] = newOverride;
                    }
                    else
                    {// Check for CIDR Entries or existing dictionary

                        // Add this value to a list stored at these addresses
                        newOverride.ipAddr = address.GetAddressBytes();  // Get the Byte array version

                        // Store this value at 0.0.0.0  Protect this from getting overridden.
                        if (!dictionaryAddress.TryGetValue(ZeroAddress, out foundObj))
                        {
                            List<IpOverrideValue> foundList = new List<IpOverrideValue>();
                            dictionaryAddress[ZeroAddress] = foundList;
                            foundObj = foundList;
                        }
                        else// Check for match
                        {
                            foundObj = (List<IpOverrideValue>)foundObj;
                        }

                        // Add this if it's not already added. Overrides should not result in this possibility.
                        if (!((List<IpOverrideValue>)foundObj).Contains(newOverride))
                            ((List<IpOverrideValue>)foundObj).Add(newOverride);
                    }
                }
            }
            // All is updated now sort the lists.
            foreach (var newdictionary in dictionaryCache.Values)
            {
                foreach(var newaddress in newdictionary.Values)
                {
                    if (newaddress is List<IpOverrideValue> cidrSortedList) //  Mutates list
                        cidrSortedList.Sort(delegate (IpOverrideValue o1, IpOverrideValue o2) { return o2.Cidr.CompareTo(o1.Cidr); });
                }
            }

            // Find copies this reference under the same lock and then reads the copy without
            // locking. For that reason the published dictionaries must not be mutated after the
            // swap.
            lock(_lockCache)
            {
                _dictionaryCidrToIpAddressCache = dictionaryCache;
            }
        }// end method

        /// <summary>
        /// Find the city/state/country info
        /// 
        /// </summary>
        /// <param name="addressBytes">Target IP Address in Bytes</param>
        /// <param name="address">Target IP Address</param>
        /// <param name="overridesCache">Cahce to search</param>
        /// <returns></returns>
        private IpOverrideValue FindInCache(byte[] addressBytes, IPAddressStruct address, Dictionary<IPAddressStruct, object> overridesCache)
        {
            IpOverrideValue ipOverride = null;

            // address is an exact lookup to a single IP
            if (overridesCache.TryGetValue(address, out var objOverrideAddress) && objOverrideAddress is IpOverrideValue exactOverride)
            {
                ipOverride = exactOverride;
            }
            // If that fails, look in the dictionary at 0.0.0.0, the wildcard IP which is not possible 
            else if (overridesCache.TryGetValue(ZeroAddress, out objOverrideAddress))
            {
                var overrideList = ((List<IpOverrideValue>)objOverrideAddress);

                // foreach of those CIDR entries check the IPs for matching the IP
                foreach (var ipOv in overrideList)
                {
                    if (IPAddressUtility.IsMatch(ipOv.ipAddr, ipOv.Cidr, addressBytes))
                    {
                        ipOverride = ipOv;
                        break;
                    }
                }
            }

            return ipOverride;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected override void Initialize()
        {
            MaxCachedMetrics = _maxCachedMetricsStatic;

            // The persisted feed times are clamped to ChangeDateLimits before use. Only connected
            // writers load the schedule and watermarks.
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
        }// end method

        /// <summary>
        /// Sets the dictionary in unit test. Mainly for testing purposes.
        /// </summary>
        /// <param name="dictionary">The dictionary.</param>
        public override void SetDictionaryForUnitTest(Dictionary<int, FeederGeographyIpAddressOverride> dictionary)
        {
            base.SetDictionaryForUnitTest(dictionary);

            // A null dictionary clears the currently published cache in place instead of
            // rebuilding it.
            if (dictionary != null)
            {
                UpdateIPOverridesCache();
            }
            else
            {
                lock (_lockCache)
                {
                    _dictionaryCidrToIpAddressCache.Clear();
                }
            }
        }// end method

        #endregion // .public.static.....................................

        #region .protected.(non-static).Methods....................................

        /// <summary>
        /// Creates the header.
        /// </summary>
        /// <returns>Custom feeder header.</returns>
        protected override IBinaryReaderWriter CreateHeader()
        {
            return new DeltaFullFeederFileHeader((byte)1);
        }// end method

        /// <summary>
        /// Actually does the work of reading the feed.
        /// </summary>
        /// <returns></returns>
        protected override bool DoWorkReading()
        {
            var returnValue = base.DoWorkReading();

            // Readers rebuild the lookup cache only after a successful read, so a failed read
            // keeps serving the previous table.
            if (returnValue) UpdateIPOverridesCache();

            return returnValue;
        }

        /// <summary>
        /// Actually does the work of writing the feed.
        /// Override this to setup any additional information which needs to written.
        /// </summary>
        /// <returns>True if the file was not empty, false if empty.</returns>
        protected override bool DoWorkWriting()
        {
            // Check if all relevant job objects have been created
            // Also check if all job objects have been loaded with objects.  If they have not then skip the feed.
            // All job objects must be enabled!
            if (MachineJobUtility.ValidateFeederJob(this, _feederMachineJob)
                && FeederCountryStateCityJob.Instance.HasDataLoaded                
                && FeederCountryStateJob.Instance.HasDataLoaded)
            {
                _hasNewDataToWrite = false;

                var retValue = base.DoWorkWriting();

                if (retValue)
                {
                    // The file is sent only when the base write reports a non-empty file.
                    _feederMachineJob?.SendFileToServers(DirectoryOutputFileName,
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesSynthetic |
                        FeederMachineJob.SendToMachineFlags.LogServersRealUser |
                        FeederMachineJob.SendToMachineFlags.PartitionUpdaterServicesRealUser);

                    // Update the local cache with the changes.
                    if (_hasNewDataToWrite && UseConnectionWithDictionary)
                    {
                        UpdateIPOverridesCache();
                    }
                }

                return retValue;
            }
            else
                return false;
        }// end method

        /// <summary>
        /// Actually does the work of writing the feed from query.
        /// </summary>
        protected override void DoWorkWritingQuery()
        {
            var isDelta = CurrentIsDelta;
            var log = Log;
            var timerWrite = new LoggerTimer(log, string.Format(CultureInfo.InvariantCulture, "FeederGeographyIpAddressOverrideJob.DoWorkWritingQuery ({0})",
                isDelta ? "delta" : "full"));

            var connection = Connection;
            IHawkDataContext hawkDataContext = FeederUtilityEF.GetHawkDataContextEF(Connection, 300);
            var geographyIpAddressOverride = hawkDataContext.GeographyIpAddressOverride;
            FeederGeographyIpAddressOverride value;

            IQueryable<GeographyIpAddressOverride> queryResults;

            // The query end extends past the run start by the future buffer, so rows stamped
            // slightly ahead are included in this delta.
            var utcQueryEnd = timerWrite.UtcStartTime.AddSeconds(DeltaFullFeederJob.DeltaFeedFutureBufferSec);
            var maxChangeDate = DateTime.MinValue;
            var maxChangeDatePrevUtc = MaxChangeDatePrevUtc;
            var latestChange = DateTime.MinValue;
            List<long> deletedIds = null;
            var hasModifications = false;

            var maxChangeDatePrevUtcPlusBuffer = maxChangeDatePrevUtc.AddSeconds(-DeltaFullFeederJob.DeltaFeedBackwardsBufferSec);
            if (isDelta)
            {
                // A delta query takes rows changed between the last maximum change date minus the
                // backwards buffer and the run start plus the future buffer. Re-reading the
                // overlap catches rows committed late, at the cost of re-sending some rows.
                queryResults = geographyIpAddressOverride.Where(c => c.ChangeDate >= maxChangeDatePrevUtcPlusBuffer && c.ChangeDate < utcQueryEnd);
            }
            else
            {
                // A full feed takes only rows with status 0. A delta takes every changed row
                // regardless of status, so readers see status changes too.
                queryResults = geographyIpAddressOverride.Where(c => c.StatusTypeId == 0);
            }

            foreach (var dr in queryResults)
            {
                if (isDelta)
                {
                    hasModifications = true;
                }
                value = new FeederGeographyIpAddressOverride(dr);
                value.PopulateStateAndCountry();
                Add(value);

                // Get the maximum change date
                if (value.ChangeDate > maxChangeDate)
                    maxChangeDate = value.ChangeDate;
            }

            if (isDelta)
            {
                // Get the deleted objects.
                deletedIds = ChangeLogUtilityEF.GetMostRecentDeletedObjects(maxChangeDatePrevUtcPlusBuffer, utcQueryEnd, AvailableObjectType.GeographyIpAddressOverride,
                    connection, log, ref latestChange, true);
                if (deletedIds != null)
                {
                    foreach (var id in deletedIds)
                    {
                         value = new FeederGeographyIpAddressOverride((int)id);
                        Add(value);
                    }
                }
            }

            // If there is anything to update, then persist it
            if (0 < CountList && (!isDelta || hasModifications))
            {
                if (!maxChangeDate.Equals(DateTime.MinValue))
                    UpdateMaxChangeDatePrevUtc(DateTimeUtility.Min(timerWrite.UtcStartTime, maxChangeDate));

                UpdateLastFeedUtc(isDelta);
                timerWrite.Counter = CountList;
            }

            // This is read by DoWorkWriting after base.DoWorkWriting returns, to decide whether to
            // rebuild the lookup cache: after a full run, a delta with changes or one with deletions.
            // It is reset to false before each write.
            _hasNewDataToWrite = hasModifications || !isDelta || (deletedIds != null && deletedIds.Count > 0);

            timerWrite.Stop();
        }// end method

        /// <summary>
        /// Gets the change date from the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        protected override DateTime GetChangeDate(FeederGeographyIpAddressOverride value)
        {
            return value.ChangeDate;
        }// end method

        /// <summary>
        /// Gets the monitor item.
        /// </summary>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        protected override object GetMonitorItem(long id)
        {
            return this[(int)id];
        }// end method

        /// <summary>
        /// Creates the additional table records for search on click.
        /// </summary>
        /// <returns></returns>
        protected override string CreateAdditionalTableRecordsForSearchOnClick()
        {
            return MonitorParameter.CreateTableRecordForSearchOnClick(ListMonitorParameters, "GeoIP Override Configuration");
        }// end method

        /// <summary>
        /// Get any additional header information for the formatted monitor content.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns></returns>
        protected override string GetMonitorContentAdditionalHeaders(MonitorFormat format)
        {
            return AdditionalHeaders;
        }// end method

        /// <summary>
        /// Get additional content for the formatted monitor content.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        protected override string GetMonitorContentAdditionalContent(MonitorFormat format, FeederGeographyIpAddressOverride item)
        {
            HtmlWriter htmlWriter = new HtmlWriter();
            htmlWriter.Td(item.ClientId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, item.ClientId.Value)
                : null)
                .Td(item.DivisionId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance ?? (IMonitorQuery)FeederDivisionJob.Instance, item.DivisionId.Value)
                : null)
                .Td(item.CountryId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, item.CountryId.Value)
                : null )
                .Td(item.StateId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, (item.StateId.Value))
                : null)
                .Td(item.CityId.HasValue ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, item.CityId.Value)
                : null);
            return htmlWriter.ToString();
        }// end method

        /// <summary>
        /// Gets the custom monitor results.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="listItems">The items to add to.</param>
        /// <param name="extraTitleInfo">Extra title information for the page title.</param>
        protected override void GetCustomMonitorResults(IDictionary<string, string> parameters, ref List<FeederGeographyIpAddressOverride> listItems, ref string extraTitleInfo)
        {
            // The ids are parsed as short, so a value outside the short range, or one that is not
            // numeric, is treated as 0 and does not filter. The client filter wins when both ids
            // are given.
            short divisionId = 0;
            short clientId = 0;
            string value;
            if (parameters.TryGetValue(MonitorParameterClientIdKey, out value))
                short.TryParse(value, out clientId);
            if (parameters.TryGetValue(MonitorParameterDivisionIdKey, out value))
                short.TryParse(value, out divisionId);

            Func<FeederGeographyIpAddressOverride, bool> filterFunction = null;
            string extraTitle = null;
            if (clientId > 0)
            {
                filterFunction = f => clientId == f.ClientId;
                extraTitle = string.Format("client={0}", clientId);
            }
            else if (divisionId > 0)
            {
                filterFunction = f => divisionId == f.DivisionId;
                extraTitle = string.Format("division={0}", divisionId);
            }

            if (filterFunction != null)
            {
                extraTitleInfo = extraTitleInfo + (!string.IsNullOrEmpty(extraTitleInfo) ? "|" : ":") + extraTitle;
                // With an empty list, every cached item matching the filter is collected under the
                // dictionary lock. A list that is already populated is filtered in place instead.
                if (listItems == null)
                    listItems = new List<FeederGeographyIpAddressOverride>();
                var countList = listItems.Count;
                if (countList == 0)
                {
                    lock (_lockDictionary)
                    {
                        foreach (var kvp in _dictionary)
                        {
                            FeederGeographyIpAddressOverride item = kvp.Value;
                            if (filterFunction(item))
                                listItems.Add(item);
                        }
                    }
                }
                else
                {
                    for (var i = 0; i < countList; i++)
                    {
                        var item = listItems[i];
                        if (!filterFunction(item))
                        {
                            // Decrementing i and countList keeps the loop on the element that
                            // shifts into the removed slot.
                            listItems.RemoveAt(i--);
                            countList--;
                        }
                    }
                }
            }
        }// end method

        /// <summary>
        /// Gets the geography.
        /// </summary>
        /// <param name="address">The address.</param>
        /// <param name="foundCityId">The found city id.</param>
        /// <param name="foundStateId">The state the city is in.</param>
        /// <param name="foundCountryId">The country the city is in.</param>
        /// <returns></returns>
        public bool Find(IPAddressStruct? address, int? clientId, int? divisionId, out int? foundCityId, out short? foundStateId, out byte? foundCountryId)
        {
            foundCityId = default(int?);
            foundStateId = default(short?);
            foundCountryId = default(byte?);

            // A null address returns false, leaving all three outputs as null.
            if (!address.HasValue)
                return false;

            Dictionary<(AvailableObjectType, int), Dictionary<IPAddressStruct, object>> overridesCache;
            // The reference is captured once, so all three lookup tiers read the same snapshot
            // even if a rebuild swaps the cache in the meantime.
            lock (_lockCache)
            {
                overridesCache = _dictionaryCidrToIpAddressCache;
            }

            // Lazy load. no need to load if there aren's any record in the cache
            byte[] addressBytes = null;
            Dictionary<IPAddressStruct, object> dictionaryAddress;

            var targetAddress = address.Value;

            IpOverrideValue ipOverride = null;

            // Lookup order is division, then client, then the system-wide table, and the first hit
            // wins. A division override therefore beats a client override, which beats a system
            // override. If both ids are absent, only the system table is searched.
            if (divisionId.HasValue)
            {
                var cacheKey = (AvailableObjectType.ClientDivision, divisionId.Value);

                if (overridesCache.TryGetValue(cacheKey, out dictionaryAddress ))
                {
                    addressBytes = addressBytes ?? targetAddress.GetAddressBytes();
                    ipOverride = FindInCache(addressBytes, targetAddress, dictionaryAddress);
                }
            }

            if ((ipOverride == null) && clientId.HasValue)
            {
                var cacheKey = (AvailableObjectType.Client, clientId.Value);

                if (overridesCache.TryGetValue(cacheKey, out dictionaryAddress))
                {
                    addressBytes = addressBytes ?? targetAddress.GetAddressBytes();

                    ipOverride = FindInCache(addressBytes, targetAddress, dictionaryAddress);
                }
            }

            if (ipOverride == null)
            {
                var cacheKey = (AvailableObjectType.Instance, 0);

                // Hit the cache first with ClientId (if provided) and Division (if provided) and do the same with system.
                if (overridesCache.TryGetValue(cacheKey, out dictionaryAddress))
                {
                    addressBytes = addressBytes ?? targetAddress.GetAddressBytes();

                    ipOverride = FindInCache(addressBytes, targetAddress, dictionaryAddress);
                }
            }

            var foundValue = (ipOverride != null);
            
            if (foundValue)
            {
                 foundCityId = ipOverride.CityId;
                 foundStateId = ipOverride.StateId;
                 foundCountryId = ipOverride.CountryId;
            }

            return foundValue;
        }// end method

        /// <summary>
        /// Updates the last feed.
        /// </summary>
        /// <param name="isDelta">if set to <c>true</c> [is delta].</param>
        private void UpdateLastFeedUtc(bool isDelta)
        {
            if (isDelta)
                _parameters[ParameterLastDeltaFeedUtc].Value = CurrentFeedTimeUtc;
            else
                _parameters[ParameterLastFullFeedUtc].Value = CurrentFeedTimeUtc;
        }// end method

        /// <summary>
        /// Updates the maximum change date previous.
        /// </summary>
        /// <param name="value">The value.</param>
        private void UpdateMaxChangeDatePrevUtc(DateTime value)
        {
            MaxChangeDatePrevUtc = value;
            _parameters[ParameterMaxChangeDatePrevUtc].Value = value;
        }// end method
        #endregion // .protected.(non-static).Methods....................................

        #endregion // .Methods....................................

        #region .Ctor........................................................................
        /// <summary>
        /// Initializes the <see cref="FeederGeographyIpAddressOverrideJob"/> class.
        /// </summary>
        static FeederGeographyIpAddressOverrideJob()
        {
            AdditionalHeaders = string.Concat(HtmlUtility.Th("Client-ID"), HtmlUtility.Th("Division-ID"), HtmlUtility.Th("Country-ID"), HtmlUtility.Th("State-ID"), HtmlUtility.Th("City-ID"));

            ParameterLastDeltaFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastDeltaFeed{0}Utc", FeederJobType);
            ParameterLastDeltaFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the delta feed ran for the '{0}' job.", FeederJobType);
            ParameterLastFullFeedUtc = string.Format(CultureInfo.InvariantCulture, "LastFullFeed{0}Utc", FeederJobType);
            ParameterLastFullFeedUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the most recent time (utc) in which the full feed ran for the '{0}' job.", FeederJobType);
            ParameterMaxCachedMetrics = string.Format(CultureInfo.InvariantCulture, "MaxCachedFeederMetrics{0}", FeederJobType);
            ParameterMaxCachedMetricsDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the max-#-of-cached {0} feeder-metric items.", FeederJobType);
            ParameterMaxChangeDatePrevUtc = string.Format(CultureInfo.InvariantCulture, "MaxChangeDatePrev{0}Utc", FeederJobType);
            ParameterMaxChangeDatePrevUtcDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the maximum previous change-date (utc) of the data held by the last '{0}' job run, which is used for delta-feeds to resume from the last time processing occurred.", FeederJobType);
            ParameterRunFreqSecDelta = string.Format(CultureInfo.InvariantCulture, "RunFreqSecDelta{0}", FeederJobType);
            ParameterRunFreqSecDeltaDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the delta feed for the {0}.", FeederJobType);
            ParameterRunFreqSecFull = string.Format(CultureInfo.InvariantCulture, "RunFreqSecFull{0}", FeederJobType);
            ParameterRunFreqSecFullDescription = string.Format(CultureInfo.InvariantCulture, "Specifies the frequency for running the full feed for the {0}.", FeederJobType);

            // The list order sets the order of the search fields on the monitor page, with
            // division first and then client.
            var list = new List<MonitorParameter>(2);
            list.Add(new MonitorParameter(MonitorParameterDivisionIdKey, "Division-ID", MonitorParameter.DataType.Integer) { IsRequired = false });
            list.Add(new MonitorParameter(MonitorParameterClientIdKey, "Client-ID", MonitorParameter.DataType.Integer) { IsRequired = false });
            ListMonitorParameters = list;

            _maxCachedMetricsStatic = MaxCachedMetricLimits.DefaultInt;
            _runFreqSecDeltaStatic = RunFreqSecDeltaLimits.DefaultInt;
            _runFreqSecFullStatic = RunFreqSecFullLimits.DefaultInt;
            _lock = new object();
        }// end method
        #endregion // .Ctor........................................................................
    }
}
