/*
 * Maps keys taken from network traffic (plain values, IP addresses, host names and URLs) to
 * internet service ids, plus a small timestamped cache of service-to-details pairs. The generic
 * lookup base keeps one dictionary for system-wide entries and one per test id; Add fills them on
 * a master instance. StartLookup then builds a fresh instance of the same concrete type that
 * shares the system dictionary and holds only the one test's dictionary. LookupServicesBySystem
 * and LookupServicesByTest both hand their dictionary to the subclass's LookupServices, which may
 * receive null. The IP prefix variant needs SetIpAddress before its results are enumerated.
 */
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;
using SafeRegex = MivoRia.Common.Shared.SafeRegex.Regex;

namespace MivoRia.Hawk.Common.BackEndDataObjects.InternetWeather
{
    public class CachedInternetServiceSet
    {
        /// <summary>
        /// Maps service id to details id; stays null until the constructor gets a non-null map or
        /// AddService runs.
        /// </summary>
        private Dictionary<int, int> _dictionaryServices;
        public int Count
        {
            get
            {
                return _dictionaryServices?.Count ?? 0;
            }
        }

        public DateTime StartCacheTimestamp { get; private set; }

        public CachedInternetServiceSet() : this(null, DateTime.UtcNow)
        {
        }

        public CachedInternetServiceSet(Dictionary<int, int> services, DateTime utcNow)
        {
            // The timestamp is set even when no services are given, and AddService may reset it
            // later.
            StartCacheTimestamp = utcNow;
            if (services != null)
                _dictionaryServices = new Dictionary<int, int>(services);
        }

        public IEnumerable<KeyValuePair<int, int>> Services()
        {
            // Hands out the internal dictionary itself rather than a snapshot, or an empty array
            // while nothing has been added.
            return (IEnumerable<KeyValuePair<int, int>>)_dictionaryServices ?? Array.Empty<KeyValuePair<int, int>>();
        }

        public void AddService(int serviceId, int detailsId)
        {
            if (_dictionaryServices == null)
            {
                // The first add to an empty set restarts the timestamp, so a set built with the
                // default constructor measures its age from its first entry.
                StartCacheTimestamp = DateTime.UtcNow;
                _dictionaryServices = new Dictionary<int, int>();
            }
            // A repeated service id overwrites the earlier details id instead of adding a second
            // entry.
            _dictionaryServices[serviceId] = detailsId;
        }
    }

    /// <summary>
    /// K is the stored key type, V the value kept per key, and L the argument type that
    /// LookupServices takes.
    /// </summary>
    public abstract class InternetServiceDetailsLookupAbstract<K, V, L>
    {
        /// <summary>
        /// Test id to key to (value, referenceId) list; only Add fills it, and StartLookup does not
        /// copy it into the instances it creates.
        /// </summary>
        private Dictionary<long, Dictionary<K, List<(V value, int referenceId)>>> _allTestDictionary;
        /// <summary>
        /// System entries, shared by reference with every instance made through StartLookup or the
        /// copy constructor.
        /// </summary>
        protected Dictionary<K, List<(V value, int referenceId)>> _systemDictionary;

        /// <summary>
        /// The one test's dictionary chosen by StartLookup; null when that test has no entries.
        /// </summary>
        private Dictionary<K, List<(V value, int referenceId)>> _testDictionary;
        public int CountSystem
        {
            get
            {
                return _systemDictionary?.Count ?? 0;
            }
        }
        public bool HasTestDictionary
        {
            get
            {
                return _testDictionary != null;
            }
        }
        public bool HasAllTestDictionary
        {
            get
            {
                return _allTestDictionary != null;
            }
        }
        public bool HasData
        {
            get
            {
                return CountSystem > 0 || HasTestDictionary || HasAllTestDictionary;
            }
        }

        /// <summary>
        /// Shares all three dictionary references with the other instance rather than copying their
        /// contents.
        /// </summary>
        protected InternetServiceDetailsLookupAbstract(InternetServiceDetailsLookupAbstract<K, V, L> other)
        {
            _allTestDictionary = other._allTestDictionary;
            _systemDictionary = other._systemDictionary;
            _testDictionary = other._testDictionary;
        }

        protected InternetServiceDetailsLookupAbstract()
        {
        }

        public InternetServiceDetailsLookupAbstract<K, V, L> StartLookup(InternetServiceDetailsLookupAbstract<K, V, L> customLookup, long testId)
        {
            // Activator.CreateInstance needs a public parameterless constructor on the concrete
            // type, or this call throws.
            var instance = Activator.CreateInstance(GetType()) as InternetServiceDetailsLookupAbstract<K, V, L>;
            instance._systemDictionary = _systemDictionary;
            // When customLookup is null or lacks the test id, _testDictionary stays null
            // (TryGetValue writes null on a miss), so LookupServicesByTest then passes null to
            // LookupServices.
            customLookup?._allTestDictionary?.TryGetValue(testId, out instance._testDictionary);
            return instance;
        }

        /// <summary>
        /// System entries go to the shared dictionary; otherwise the same key and value are added
        /// once for each Test association, and a non-system call with a null or empty list stores
        /// nothing.
        /// </summary>
        public void Add(bool isSystem, List<FeederInternetServiceStackMapDataAssociation> listDataAssociations, K key, V value, int referenceId)
        {
            if (isSystem)
            {
                if (_systemDictionary == null)
                    _systemDictionary = CreateDictionary();
                AddToDictionary(_systemDictionary, key, value, referenceId);
            }
            else if (listDataAssociations?.Count > 0)
            {
                if (_allTestDictionary == null)
                    _allTestDictionary = new Dictionary<long, Dictionary<K, List<(V value, int referenceId)>>> ();
                foreach (FeederInternetServiceStackMapDataAssociation association in listDataAssociations)
                {
                    // Associations of any other object type are ignored.
                    if (association.ObjectType == AvailableObjectType.Test)
                    {
                        if (!_allTestDictionary.TryGetValue(association.ObjectId, out var dicKeyToServices))
                        {
                            dicKeyToServices = CreateDictionary();
                            _allTestDictionary[association.ObjectId] = dicKeyToServices;
                        }
                        AddToDictionary(dicKeyToServices, key, value, referenceId);
                    }
                }
            }
        }

        /// <summary>
        /// A repeated key appends to its list, so one key can map to several values and identical
        /// pairs are kept twice.
        /// </summary>
        private void AddToDictionary(Dictionary<K, List<(V value, int referenceId)>> dictionary, K key, V value, int referenceId)
        {
            if (!dictionary.TryGetValue(key, out var list))
            {
                list = new List<(V value, int referenceId)>();
                dictionary[key] = list;
            }
            list.Add((value, referenceId));
        }

        /// <summary>
        /// Implementations must accept a null dictionary.
        /// </summary>
        protected abstract IEnumerable<(int serviceId, int detailsId)> LookupServices(Dictionary<K, List<(V, int)>> dictionary, L lookup);

        public IEnumerable<(int serviceId, int detailsId)> LookupServicesBySystem(L lookup)
        {
            return LookupServices(_systemDictionary, lookup);
        }

        public IEnumerable<(int serviceId, int detailsId)> LookupServicesByTest(L lookup)
        {
            return LookupServices(_testDictionary, lookup);
        }

        /// <summary>
        /// Virtual so the regex subclasses can give their dictionaries a pattern-based comparer.
        /// </summary>
        protected virtual Dictionary<K, List<(V, int)>> CreateDictionary()
        {
            return new Dictionary<K, List<(V, int)>>();
        }
    }

    /// <summary>
    /// The key type doubles as the lookup type, and each key holds (service id, details id) pairs.
    /// </summary>
    public class InternetServiceDetailsLookup<K> : InternetServiceDetailsLookupAbstract<K, int, K>
    {
        /// <summary>
        /// Writes a table of at most maxItemsToShow system keys, in dictionary enumeration order;
        /// test entries are not shown.
        /// </summary>
        public void AppendMonitorContent(HtmlWriter writer, string keyName, int maxItemsToShow)
        {
            if (CountSystem == 0)
                return;
            FeederInternetServiceJob job = FeederInternetServiceJob.Instance;
            writer.Table().Tr().Th(keyName).Th("Service-Ids").TrEnd();
            foreach (KeyValuePair<K, List<(int serviceId, int detailsId)>> kvpair in _systemDictionary.Take(maxItemsToShow))
            {
                // Each service id is cast to short before being turned into display text, and each
                // entry becomes a link built by the feeder job.
                writer.Tr().Td(kvpair.Key).Td(string.Join(",", kvpair.Value.Select(id => job.GetMonitorAnchor(id.serviceId, Hawk.Common.BackEndDataObjects.Common.DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId, true)))));
                writer.TrEnd();
            }
            writer.TableEnd();
        }

        protected override IEnumerable<(int serviceId, int detailsId)> LookupServices(Dictionary<K, List<(int, int)>> dictionary, K lookup)
        {
            List<(int serviceId, int detailsId)> list = null;
            // On a null dictionary or a missing key the result is null, not an empty sequence, so
            // callers must check for null.
            dictionary?.TryGetValue(lookup, out list);
            return list;
        }
    }

    /// <summary>
    /// Keys are address parts used to narrow candidates; each candidate range is then checked
    /// against the full address.
    /// </summary>
    public class InternetServiceDetailsIpPrefixLookup : InternetServiceDetailsLookupAbstract<string, InternetServiceIpRangeData, string>
    {
        /// <summary>
        /// Address to test; SetIpAddress must set it before results are enumerated.
        /// </summary>
        private IPAddressStruct _ipAddressToLookup;
        /// <summary>
        /// Address bytes computed lazily on the first key hit and cleared by SetIpAddress.
        /// </summary>
        private byte[] _ipAddressBytes;
        /// <summary>
        /// One buffer per address family is reused, so repeated lookups do not allocate a new array
        /// each time.
        /// </summary>
        private byte[] _ipV4ReuseBuffer;
        private byte[] _ipV6ReuseBuffer;
        public InternetServiceDetailsIpPrefixLookup(InternetServiceDetailsIpPrefixLookup other)
            : base(other)
        {
        }

        public InternetServiceDetailsIpPrefixLookup()
        {
        }

        protected override IEnumerable<(int serviceId, int detailsId)> LookupServices(Dictionary<string, List<(InternetServiceIpRangeData, int)>> dictionary, string ipAddressPart)
        {
            List<(InternetServiceIpRangeData data, int detailsId)> list = null;
            // As an iterator this body runs only when the result is enumerated, so it sees
            // whatever address was set last, not the one set when the method was called.
            if (dictionary?.TryGetValue(ipAddressPart, out list) == true)
            {
                if (_ipAddressBytes == null)
                {
                    bool isIpV4 = _ipAddressToLookup.IsIPv4;
                    if (isIpV4 && _ipV4ReuseBuffer == null)
                        _ipV4ReuseBuffer = new byte[4];
                    else if (!isIpV4 && _ipV6ReuseBuffer == null)
                        _ipV6ReuseBuffer = new byte[16];
                    _ipAddressBytes = _ipAddressToLookup.GetAddressBytes(isIpV4 ? _ipV4ReuseBuffer : _ipV6ReuseBuffer);
                }
                foreach (var id in list)
                {
                    var data = id.data;
                    var detailsId = id.detailsId;
                    // A probe-style range with no range bytes never matches.
                    if (data.IsMatch(_ipAddressBytes))
                        yield return (data.InternetServiceId, detailsId);
                }
            }
        }

        /// <summary>
        /// Shared instance with no data, for use where no lookup is configured.
        /// </summary>
        internal static readonly InternetServiceDetailsIpPrefixLookup Empty = new InternetServiceDetailsIpPrefixLookup();

        public void SetIpAddress(IPAddressStruct ipAddress)
        {
            _ipAddressToLookup = ipAddress;
            // Clearing the bytes makes the next key hit convert the new address.
            _ipAddressBytes = null;
        }
    }

    /// <summary>
    /// Either a range built from base bytes and a CIDR bit count, or a single-address probe used
    /// only for comparison.
    /// </summary>
    public class InternetServiceIpRangeData : IComparable<InternetServiceIpRangeData>
    {
        private byte _cidrBits;

        private byte[] _ipRangeBytes;

        private int _internetServiceId;

        public byte[] IpRangeBytes
        {
            get
            {
                return _ipRangeBytes;
            }
        }

        public byte CidrBits
        {
            get
            {
                return _cidrBits;
            }
        }

        public byte[] StartingIPAddressBytes { get; internal set; }

        public byte[] EndingIPAddressBytes { get; internal set; }

        public int InternetServiceId
        {
            get
            {
                return _internetServiceId;
            }
        }

        public InternetServiceIpRangeData(int internetServiceId, byte[] ipRangeBytes, byte cidrBits)
        {
            _internetServiceId = internetServiceId;
            _cidrBits = cidrBits;
            _ipRangeBytes = ipRangeBytes;

            IPAddressStruct startingIPAddress = new IPAddressStruct(), endingIPAddress = new IPAddressStruct();
            // The start and end of the block are computed once here so comparisons need not
            // recompute them.
            IPAddressUtility.GetIpAddressRange(new IPAddressStruct(ipRangeBytes), cidrBits, out startingIPAddress, out endingIPAddress);

            this.StartingIPAddressBytes = startingIPAddress.GetAddressBytes();
            this.EndingIPAddressBytes = endingIPAddress.GetAddressBytes();
        }

        /// <summary>
        /// Probe form: only the start bytes are set, so IsMatch returns false and CompareTo treats
        /// this object as a single address.
        /// </summary>
        public InternetServiceIpRangeData(byte[] singleIpBytes)
        {
            this.StartingIPAddressBytes = singleIpBytes;
        }


        public bool IsMatch(byte[] ipAddressBytesExternal)
        {
            if (ipAddressBytesExternal != null && _ipRangeBytes != null)
            {
                return IPAddressUtility.IsInIpRange(ipAddressBytesExternal, _ipRangeBytes, null, _cidrBits);
            }
            else
            {
                return false;
            }
        }

        internal int CompareTo(byte[] addressBytes)
        {
            var result = IPAddressUtility.CompareIPAddresses(this.EndingIPAddressBytes, addressBytes);
            if (result < 0)
            {
                return -1;
            }
            else if (result > 0)
            {
                result = IPAddressUtility.CompareIPAddresses(addressBytes, this.StartingIPAddressBytes);
                if (result < 0)
                {
                    return 1;
                }
            }
            return 0;
        }

        public int CompareTo(InternetServiceIpRangeData other)
        {
            // A single-address probe is compared by where its address falls; full ranges are
            // ordered by start address, then by end address.
            if (other.EndingIPAddressBytes == null)
                return this.CompareTo(other.StartingIPAddressBytes);
            // Both objects must have end bytes here, so this path compares two full ranges.
            var result = IPAddressUtility.CompareIPAddresses(this.StartingIPAddressBytes, other.StartingIPAddressBytes);
            if (result != 0)
                return result;
            return IPAddressUtility.CompareIPAddresses(this.EndingIPAddressBytes, other.EndingIPAddressBytes);
        }

        public override string ToString()
        {
            // Probes print an empty end address.
            return $"Start IP:{new IPAddress(this.StartingIPAddressBytes)}, End IP: {(this.EndingIPAddressBytes != null ? new IPAddress(this.EndingIPAddressBytes) : null)}, " +
                $"Cidr = {_cidrBits}";
        }
    }

    /// <summary>
    /// Host names are tested against every stored regex, and the entries of all matching patterns
    /// are returned.
    /// </summary>
    public class InternetServiceDetailsHostRegexLookup : InternetServiceDetailsLookupAbstract<Regex, int, string>
    {
        public class RegexComparer : IEqualityComparer<Regex>
        {
            public static readonly InternetServiceDetailsHostRegexLookup.RegexComparer Instance = new RegexComparer();

            /// <summary>
            /// Regex.ToString returns the pattern, so two regexes with the same pattern but
            /// different options count as one key, and the first one added stays the key.
            /// </summary>
            public bool Equals(Regex x, Regex y)
            {
                return string.Equals(x.ToString(), y.ToString());
            }

            public int GetHashCode(Regex obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        public void AppendMonitorContent(HtmlWriter writer, int maxItemsToShow)
        {
            if (CountSystem == 0)
                return;
            FeederInternetServiceJob job = FeederInternetServiceJob.Instance;
            writer.Table().Tr().Th("Host").Th("Service-Ids").TrEnd();
            foreach (KeyValuePair<Regex, List<(int serviceId, int detailsId)>> kvpair in _systemDictionary.Take(maxItemsToShow))
            {
                writer.Tr().Td(kvpair.Key).Td(string.Join(",", kvpair.Value.Select(id => job.GetMonitorAnchor(id.serviceId, Hawk.Common.BackEndDataObjects.Common.DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId, true)))));
                writer.TrEnd();
            }
            writer.TableEnd();
        }

        protected override Dictionary<Regex, List<(int, int)>> CreateDictionary()
        {
            return new Dictionary<Regex, List<(int, int)>>(RegexComparer.Instance);
        }

        /// <summary>
        /// Scans every key in turn, so the cost grows with the number of patterns, and results are
        /// produced lazily as the caller enumerates.
        /// </summary>
        protected override IEnumerable<(int serviceId, int detailsId)> LookupServices(Dictionary<Regex, List<(int, int)>> dictionary, string host)
        {
            if (dictionary != null)
            {
                foreach (KeyValuePair<Regex, List<(int serviceId, int detailsId)>> kvpair in dictionary)
                {
                    if (kvpair.Key.IsMatch(host))
                    {
                        foreach (var tuple in kvpair.Value)
                            yield return tuple;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Each key carries a pattern, optional flags and a SafeRegex; all three are handed to
    /// RegularExpressionUtility.IsMatch.
    /// </summary>
    public class InternetServiceDetailsUrlRegexLookup : InternetServiceDetailsLookupAbstract<(string Pattern, int? Flags, SafeRegex Regex), int, string>
    {
        public class UrlRegexComparer : IEqualityComparer<(string Pattern, int? Flags, SafeRegex Regex)>
        {
            public static readonly UrlRegexComparer Instance = new UrlRegexComparer();

            public bool Equals((string Pattern, int? Flags, SafeRegex Regex) x, (string Pattern, int? Flags, SafeRegex Regex) y)
            {
                // Tuple ToString formats all three items, so keys are equal only when pattern,
                // flags and the regex's text all match.
                return string.Equals(x.ToString(), y.ToString());
            }

            public int GetHashCode((string Pattern, int? Flags, SafeRegex Regex) obj)
            {
                return obj.ToString().GetHashCode();
            }
        }

        public void AppendMonitorContent(HtmlWriter writer, int maxItemsToShow)
        {
            if (CountSystem == 0)
                return;
            FeederInternetServiceJob job = FeederInternetServiceJob.Instance;
            writer.Table().Tr().Th("Host").Th("Service-Ids").TrEnd();
            foreach (KeyValuePair<(string Pattern, int? Flags, SafeRegex Regex), List<(int serviceId, int detailsId)>> kvpair in _systemDictionary.Take(maxItemsToShow))
            {
                // The flags are cast to RegularExpressionUtility.RegexFlags so they print by name,
                // next to the pattern and the regex.
                writer.Tr().Td($"{kvpair.Key.Pattern}-{(RegularExpressionUtility.RegexFlags?)kvpair.Key.Flags}-{kvpair.Key.Regex}").Td(string.Join(",", kvpair.Value.Select(id => job.GetMonitorAnchor(id.serviceId, Hawk.Common.BackEndDataObjects.Common.DataViewDimensionHelper.GetInternetServiceIdOrFullText((short)id.serviceId, true)))));
                writer.TrEnd();
            }
            writer.TableEnd();
        }

        protected override Dictionary<(string Pattern, int? Flags, SafeRegex Regex), List<(int, int)>> CreateDictionary()
        {
            return new Dictionary<(string Pattern, int? Flags, SafeRegex Regex), List<(int, int)>>(UrlRegexComparer.Instance);
        }

        protected override IEnumerable<(int serviceId, int detailsId)> LookupServices(Dictionary<(string Pattern, int? Flags, SafeRegex Regex), List<(int, int)>> dictionary, string url)
        {
            if (dictionary != null)
            {
                foreach (KeyValuePair<(string Pattern, int? Flags, SafeRegex Regex), List<(int serviceId, int detailsId)>> kvpair in dictionary)
                {
                    // The key's pattern and flags are passed along with its regex, and how they
                    // combine is left to RegularExpressionUtility.
                    if (RegularExpressionUtility.IsMatch(url, kvpair.Key.Regex, kvpair.Key.Pattern, kvpair.Key.Flags))
                    {
                        foreach (var tuple in kvpair.Value)
                            yield return tuple;
                    }
                }
            }
        }
    }
}
