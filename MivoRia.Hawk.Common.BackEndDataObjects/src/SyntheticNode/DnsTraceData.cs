using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// A DNS trace of one host: the levels walked from the root to the answer (each level may
    /// hold the trace of a CNAME target, so traces nest), the trace error code, the timing and
    /// the DNSSEC capture. A trace made for a CNAME knows the level above it, so the first trace
    /// of a chain can count the CNAMEs and stop runaway nesting.
    /// </summary>
    [Serializable]
    [DataContract]
    [CPDataContract(49)]
    public class DnsTraceData : BaseVersionedData, ICloneable, IEquatable<DnsTraceData>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "DnsTraceData";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeHostKey = ClassName + ".Host";
        public const string RandomizeCountLevelsKey = ClassName + ".CountLevels";
        public const string RandomizeErrorCodeKey = ClassName + ".ErrorCode";
        public const string RandomizeSpanMSecKey = ClassName + ".SpanMSec";

        private const int MaxLevels = 32;
        private const int JsonSizeV1 = 8;
        private const string JsonKeyHost = "H";
        private const string JsonKeyErrorCode = "E";
        private const string JsonKeySpanMSec = "S";
        private const string JsonKeyTimestampUtc = "TS";
        private const string JsonKeyIsTcp = "TCP";
        private const string JsonKeyDnssecData = "DS";
        private const string JsonKeyLevels = "LS";
        private const string JsonKeyDirectInnerResolveErrorCode = "DE";
        private const string JsonSubKeyHost = "Host";
        private const string JsonSubKeyErrorCode = "ErrorCode";
        private const string JsonSubKeySpanMSec = "SpanMSec";
        private const string JsonSubKeyLevels = "Levels";
        private const string JsonSubKeyLevel = "Level";
        private const string JsonSubKeyDnssecData = "DnssecData";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        private static readonly RandomizeParameter RandomizeHost = new EnglishStringRandomizeParameter(RandomizeHostKey, RandomizeStringCase.Lower, 6, 12);
        private static readonly RandomizeParameter RandomizeCountLevels = new RandomizeParameter(RandomizeCountLevelsKey, 1L, 1L, 2L, 3L);
        private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(RandomizeErrorCodeKey, 0L, 0L, 0L, 1L, 103L);
        private static readonly RandomizeParameter RandomizeSpanMSec = new RandomizeParameter(RandomizeSpanMSecKey, 1L, 5000L);

        private readonly DnsTraceDataLevel _parentLevel;
        private List<DnsTraceDataLevel> _listLevels = new List<DnsTraceDataLevel>();
        private int _countCNames;

        public DnsTraceData()
        {
        }

        /// <summary>A CNAME trace hanging off parentLevel; counts itself on the first trace of the chain.</summary>
        public DnsTraceData(DnsTraceDataLevel parentLevel)
        {
            _parentLevel = parentLevel;
            // _parentLevel must be set before this line: FirstDnsTrace climbs through it, so the
            // count lands on the first trace of the chain. When the parent level has no DnsTrace
            // yet, FirstDnsTrace falls back to this trace and the count lands here.
            FirstDnsTrace._countCNames++;
        }

        /// <summary>
        /// A copy has no parent level, so it is the first trace of its own chain. Its CNAME count
        /// is not copied.
        /// </summary>
        public DnsTraceData(DnsTraceData copyFrom) : base(copyFrom)
        {
            Host = copyFrom.Host;
            ErrorCode = copyFrom.ErrorCode;
            SpanMSec = copyFrom.SpanMSec;
            TimestampUtc = copyFrom.TimestampUtc;
            IsTcp = copyFrom.IsTcp;
            DirectInnerResolveErrorCode = copyFrom.DirectInnerResolveErrorCode;
            DirectInnerResolveTimeMSec = copyFrom.DirectInnerResolveTimeMSec;
            ClientSubnetAddress = copyFrom.ClientSubnetAddress;
            ClientSubnetMask = copyFrom.ClientSubnetMask;
            DnssecData = copyFrom.DnssecData;
            IsDnssecDataAvailable = copyFrom.IsDnssecDataAvailable;
            IsFromDebugOnFailure = copyFrom.IsFromDebugOnFailure;
            foreach (DnsTraceDataLevel level in copyFrom._listLevels)
            {
                // Add points each copied level at the new trace, not at the source.
                Add(new DnsTraceDataLevel(level));
            }
            Ping = copyFrom.Ping == null ? null : new PingData(copyFrom.Ping);
            TraceRoute = copyFrom.TraceRoute == null ? null : new TraceRouteData(copyFrom.TraceRoute);
        }

        [DataMember]
        [CPMember(1, JsonKey = JsonKeyHost)]
        public string Host { get; set; }

        [DataMember]
        [CPMember(2, JsonKey = JsonKeyErrorCode)]
        public AvailableDnsTraceErrorCode ErrorCode { get; set; }

        [DataMember]
        [CPMember(3, JsonKey = JsonKeySpanMSec)]
        public int SpanMSec { get; set; }

        [DataMember]
        [CPMember(4, JsonKey = JsonKeyTimestampUtc)]
        public DateTime TimestampUtc { get; set; }

        [DataMember]
        [CPMember(5, JsonKey = JsonKeyIsTcp)]
        public bool IsTcp { get; set; }

        /// <summary>The DNSSEC capture (JSON text) of the test.</summary>
        [DataMember]
        [CPMember(6, JsonKey = JsonKeyDnssecData)]
        public string DnssecData { get; set; }

        public bool IsDnssecDataAvailable { get; set; }

        /// <summary>Set when the trace was run as the debug-on-failure data of another test's results (kept in memory only).</summary>
        public bool IsFromDebugOnFailure { get; set; }

        [DataMember]
        [CPMember(7, JsonKey = JsonKeyLevels, Max = MaxLevels)]
        public List<DnsTraceDataLevel> ListLevels
        {
            get { return _listLevels; }
            set
            {
                _listLevels = new List<DnsTraceDataLevel>();
                // Levels are re-added through Add so each one points back at this trace and the
                // MaxLevels cap holds. Entries past 32 are dropped silently, and null gives an
                // empty list.
                value?.ForEach(level => Add(level));
            }
        }

        [DataMember]
        [CPMember(8, JsonKey = JsonKeyDirectInnerResolveErrorCode)]
        public AvailableDnsTraceErrorCode DirectInnerResolveErrorCode { get; set; }

        public ushort? DirectInnerResolveTimeMSec { get; set; }
        public IPAddress ClientSubnetAddress { get; set; }
        public byte ClientSubnetMask { get; set; }

        /// <summary>Ping and trace route taken (debug on error) towards the answer of this trace.</summary>
        public PingData Ping { get; set; }
        public TraceRouteData TraceRoute { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;
        public virtual int JsonSize => JsonSizeV1;

        public int CountLevels => _listLevels.Count;
        public int CountCNames => _countCNames;
        /// <summary>
        /// FirstLevel and LastLevel are null when there are no levels.
        /// </summary>
        public DnsTraceDataLevel FirstLevel => 0 < CountLevels ? _listLevels[0] : null;
        public DnsTraceDataLevel LastLevel => 0 < CountLevels ? _listLevels[CountLevels - 1] : null;
        public DnsTraceData LastLevelCNameDnsTrace => LastLevel?.CNameDnsTrace;

        /// <summary>The first trace of a CNAME chain (this one when it hangs off no level).</summary>
        public DnsTraceData FirstDnsTrace => _parentLevel?.DnsTrace?.FirstDnsTrace ?? this;

        /// <summary>
        /// This reads the final trace of the CNAME chain, not this trace's own Ping.
        /// </summary>
        public PingData LastLevelPing => GetFinalDnsTrace().Ping;
        public TraceRouteData LastLevelTraceRoute => GetFinalDnsTrace().TraceRoute;

        /// <summary>The error of this trace, else the first error down its CNAME chain.</summary>
        public AvailableDnsTraceErrorCode ErrorCodeAny
        {
            get
            {
                DnsTraceData trace = this;
                // The depth bound stops a cyclic CNAME chain; at most 65 traces are checked.
                for (int depth = 0; trace != null && depth <= 64; depth++)
                {
                    if (trace.ErrorCode != AvailableDnsTraceErrorCode.None) return trace.ErrorCode;
                    trace = trace.LastLevelCNameDnsTrace;
                }
                return AvailableDnsTraceErrorCode.None;
            }
        }

        public bool HasError => ErrorCode != AvailableDnsTraceErrorCode.None;
        public bool HasErrorAny => ErrorCodeAny != AvailableDnsTraceErrorCode.None;
        public bool HasDnsFailure => IsErrorDns((int)ErrorCode);
        public bool HasTimeoutFailure => IsErrorTimeout((int)ErrorCode);
        public bool HasSslFailure => IsErrorSsl((int)ErrorCode);
        public bool HasPageContentFailure => IsErrorPageContent((int)ErrorCode);
        public bool HasObjectContentSystemFailure => IsErrorObjectContentSystem((int)ErrorCode);

        /// <summary>Levels of this trace in order, each followed by the levels of its CNAME trace.</summary>
        public List<DnsTraceDataLevel> ListLevelsAll
        {
            get
            {
                var list = new List<DnsTraceDataLevel>();
                AddLevelsAll(list, 0);
                return list;
            }
        }

        private void AddLevelsAll(List<DnsTraceDataLevel> list, int depth)
        {
            foreach (DnsTraceDataLevel level in _listLevels)
            {
                list.Add(level);
                // Depth is capped at 64 so a cyclic chain cannot recurse without end.
                if (depth < 64) level.CNameDnsTrace?.AddLevelsAll(list, depth + 1);
            }
        }

        // Times summed over the levels, each including the time of its CNAME trace.
        public int TotalLookupTimeMSecNormalized => _listLevels.Sum(level => level.TotalLookupTimeMSecNormalizedFull);
        public int TotalDnssecTimeMSecNormalized => _listLevels.Sum(level => level.TotalDnssecTimeMSecNormalizedFull);
        public int TotalSpanMSecNormalized => _listLevels.Sum(level => level.TotalSpanMSecNormalizedFull);

        #region Error classes

        public static bool IsErrorTimeout(int errorCode)
        {
            switch ((AvailableDnsTraceErrorCode)errorCode)
            {
                case AvailableDnsTraceErrorCode.Timeout:
                case AvailableDnsTraceErrorCode.NameServerResolutionTimeout:
                case AvailableDnsTraceErrorCode.ReturnCodeTimeout:
                case AvailableDnsTraceErrorCode.SocketErrorTimedOut:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>Custom record and server-address checks the alert turned into failures.</summary>
        public static bool IsErrorPageContent(int errorCode)
        {
            var code = (AvailableDnsTraceErrorCode)errorCode;
            return code == AvailableDnsTraceErrorCode.ContentRegexFailure || code == AvailableDnsTraceErrorCode.CustomDnsTraceServerAddress || code == AvailableDnsTraceErrorCode.CustomServerRecord;
        }

        /// <summary>DNSSEC validation failures (signature/trust chain).</summary>
        public static bool IsErrorSsl(int errorCode)
        {
            var code = (AvailableDnsTraceErrorCode)errorCode;
            return code == AvailableDnsTraceErrorCode.DnssecAnswerUnsigned || code == AvailableDnsTraceErrorCode.DnssecResolutionFailure || code == AvailableDnsTraceErrorCode.DnssecUnknown;
        }

        /// <summary>Socket errors of the agent itself (not of the DNS servers).</summary>
        public static bool IsErrorObjectContentSystem(int errorCode)
        {
            // This takes every code above ReturnCodeNotZone except timeouts and content checks.
            return errorCode > (int)AvailableDnsTraceErrorCode.ReturnCodeNotZone && !IsErrorTimeout(errorCode) && !IsErrorPageContent(errorCode);
        }

        /// <summary>Every other failure is a DNS failure (resolution, return codes, CNAME and level limits).</summary>
        public static bool IsErrorDns(int errorCode)
        {
            // The DNS class is whatever no other class claims. A code added to another class
            // leaves it automatically, and 0 (None) is never a DNS failure.
            return errorCode != 0 && !IsErrorTimeout(errorCode) && !IsErrorPageContent(errorCode) && !IsErrorSsl(errorCode) && !IsErrorObjectContentSystem(errorCode);
        }

        #endregion

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        public static string FilterTrailingDot(string name)
        {
            // Only one trailing dot is removed: "a.com." gives "a.com", "." gives "", and null or
            // empty is returned unchanged.
            return string.IsNullOrEmpty(name) || name[name.Length - 1] != '.' ? name : name.Substring(0, name.Length - 1);
        }

        /// <summary>An address a query can be sent to: not any/none/broadcast, and IPv6 only when allowed.</summary>
        public static bool IsValidAddress(IPAddress address, bool allowIPv6)
        {
            if (address == null) return false;
            if (address.AddressFamily == AddressFamily.InterNetworkV6)
                return allowIPv6 && !address.Equals(IPAddress.IPv6Any) && !address.Equals(IPAddress.IPv6None);
            return address.AddressFamily == AddressFamily.InterNetwork && !address.Equals(IPAddress.Any) && !address.Equals(IPAddress.Broadcast);
        }

        /// <summary>
        /// Resolves a name server given as address or host name. The lookup time is returned only
        /// when a lookup was made; the error code tells why no valid address was found.
        /// </summary>
        public static bool ValidateNameServerAddress(string nameServer, bool allowIPv6, out IPAddress address, out double? timeMSec, out AvailableDnsTraceErrorCode errorCode)
        {
            timeMSec = null;
            errorCode = AvailableDnsTraceErrorCode.None;
            // The name is trimmed before the dot is removed, so " ns1.example. " becomes
            // "ns1.example". Empty input returns InvalidHost with no lookup and no time.
            nameServer = FilterTrailingDot(nameServer?.Trim());
            if (string.IsNullOrEmpty(nameServer))
            {
                address = null;
                errorCode = AvailableDnsTraceErrorCode.InvalidHost;
                return false;
            }
            // A literal address needs no lookup, so timeMSec stays null on this path. A failed
            // TryParse leaves address null for the lookup path.
            if (IPAddress.TryParse(nameServer, out address))
            {
                if (IsValidAddress(address, allowIPv6)) return true;
                errorCode = AvailableDnsTraceErrorCode.DirectNoIPAddressFailure;
                return false;
            }
            var watch = Stopwatch.StartNew();
            try
            {
                // The first valid address wins, in the order the resolver returns them. An empty
                // result is reported like a result with no valid address.
                address = Dns.GetHostAddresses(nameServer).FirstOrDefault(a => IsValidAddress(a, allowIPv6));
                if (address == null) errorCode = AvailableDnsTraceErrorCode.DirectNoIPAddressFailure;
            }
            catch (SocketException)
            {
                errorCode = AvailableDnsTraceErrorCode.NameServerResolutionFailure;
            }
            catch (ArgumentException)
            {
                errorCode = AvailableDnsTraceErrorCode.InvalidHost;
            }
            // The time is set after every lookup attempt, failed ones included.
            timeMSec = watch.Elapsed.TotalMilliseconds;
            return address != null;
        }

        public bool Add(DnsTraceDataLevel level)
        {
            // This is the only place a level joins a trace. It rejects null, enforces MaxLevels
            // and sets the back-reference.
            if (level == null || MaxLevels <= _listLevels.Count) return false;
            level.DnsTrace = this;
            _listLevels.Add(level);
            return true;
        }

        /// <summary>The last trace of the CNAME chain (this one when the last level has no CNAME trace).</summary>
        public DnsTraceData GetFinalDnsTrace()
        {
            DnsTraceData trace = this;
            // At most 64 hops are taken, so a cyclic chain ends on some trace of the cycle instead
            // of looping.
            for (int depth = 0; trace.LastLevelCNameDnsTrace != null && depth < 64; depth++)
            {
                trace = trace.LastLevelCNameDnsTrace;
            }
            return trace;
        }

        /// <summary>The stack-map services the name servers at address were found to use, over all levels.</summary>
        public IEnumerable<int> GetStackMapServicesForAdditionalMonitor(IPAddress address)
        {
            var services = new HashSet<int>();
            foreach (DnsTraceDataLevel level in ListLevelsAll)
            {
                foreach (DnsTraceDataLevelGroup group in level.ListGroups)
                {
                    foreach (DnsTraceDataLevelGroupStats stats in group.ListStats)
                    {
                        // A null address collects the services of every server on every level,
                        // CNAME levels included.
                        if (stats.SetStackMapServicesUsed != null && (address == null || address.Equals(stats.Address)))
                            services.UnionWith(stats.SetStackMapServicesUsed);
                    }
                }
            }
            return services;
        }

        public void CreateItemsFromResponseData(bool allowIPv6)
        {
            foreach (DnsTraceDataLevel level in _listLevels)
            {
                level.CreateItemsFromResponseData(allowIPv6);
            }
        }

        public object Clone()
        {
            return new DnsTraceData(this);
        }

        /// <summary>
        /// _countCNames, _parentLevel and IsFromDebugOnFailure are not reset.
        /// </summary>
        public void Clear()
        {
            Host = null;
            ErrorCode = AvailableDnsTraceErrorCode.None;
            SpanMSec = 0;
            TimestampUtc = default(DateTime);
            IsTcp = false;
            DnssecData = null;
            IsDnssecDataAvailable = false;
            DirectInnerResolveErrorCode = AvailableDnsTraceErrorCode.None;
            DirectInnerResolveTimeMSec = null;
            ClientSubnetAddress = null;
            ClientSubnetMask = 0;
            Ping = null;
            TraceRoute = null;
            _listLevels.Clear();
        }

        /// <summary>
        /// The base version is checked first, then each level's.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateListVersion(_listLevels);
        }

        #region IO<->BinaryReader/BinaryWriter

        /// <summary>
        /// The field order here must match Read exactly. IsFromDebugOnFailure is not written, so it
        /// does not survive a binary round trip.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            BinaryFileUtility.WriteVarString1(writer, Host);
            writer.Write((byte)ErrorCode);
            writer.Write(SpanMSec);
            writer.Write(TimestampUtc.Ticks);
            writer.Write(IsTcp);
            writer.Write((byte)DirectInnerResolveErrorCode);
            writer.Write(DirectInnerResolveTimeMSec.HasValue);
            // Two bytes are always written, with 0 when there is no value. The record keeps a
            // fixed layout, and Read consumes the ushort whether or not the flag before it is set.
            writer.Write(DirectInnerResolveTimeMSec ?? 0);
            BinaryFileUtility.WriteVarString1(writer, ClientSubnetAddress?.ToString());
            writer.Write(ClientSubnetMask);
            writer.Write(IsDnssecDataAvailable);
            BinaryFileUtility.WriteVarString2(writer, DnssecData);
            // The count goes out as one byte. Add caps the list at MaxLevels (32), so the count
            // always fits.
            writer.Write((byte)CountLevels);
            foreach (DnsTraceDataLevel level in _listLevels)
            {
                level.Write(writer);
            }
            // Ping and TraceRoute follow the levels, so Read must consume every level before
            // reading them.
            BinaryFileUtility.WriteObject(writer, Ping);
            BinaryFileUtility.WriteObject(writer, TraceRoute);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            string stringRead = null;
            BinaryFileUtility.ReadVarString1(reader, ref stringRead);
            Host = stringRead;
            ErrorCode = (AvailableDnsTraceErrorCode)reader.ReadByte();
            SpanMSec = reader.ReadInt32();
            // Only the ticks are stored, so Kind is forced to Utc on the way back in.
            TimestampUtc = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
            IsTcp = reader.ReadBoolean();
            DirectInnerResolveErrorCode = (AvailableDnsTraceErrorCode)reader.ReadByte();
            bool hasInnerTime = reader.ReadBoolean();
            ushort innerTime = reader.ReadUInt16();
            DirectInnerResolveTimeMSec = hasInnerTime ? innerTime : (ushort?)null;
            stringRead = null;
            BinaryFileUtility.ReadVarString1(reader, ref stringRead);
            // An absent address is written as a null or empty string and comes back as null. Any
            // other text must parse, or IPAddress.Parse throws.
            ClientSubnetAddress = string.IsNullOrEmpty(stringRead) ? null : IPAddress.Parse(stringRead);
            ClientSubnetMask = reader.ReadByte();
            IsDnssecDataAvailable = reader.ReadBoolean();
            stringRead = null;
            BinaryFileUtility.ReadVarString2(reader, ref stringRead);
            DnssecData = stringRead;
            _listLevels.Clear();
            int count = reader.ReadByte();
            for (int i = 0; i < count; i++)
            {
                // The level gets this trace as its parent before it is read, so CNAME traces built
                // inside it during Read can reach FirstDnsTrace and count themselves.
                var level = new DnsTraceDataLevel(this);
                level.Read(reader);
                // Add drops levels past MaxLevels, but each level is still read in full, so the
                // stream stays aligned for Ping, TraceRoute and the end-of-record marker even when
                // the count byte is above 32.
                Add(level);
            }
            PingData ping = null;
            BinaryFileUtility.ReadObject(reader, ref ping, false);
            Ping = ping;
            TraceRouteData traceRoute = null;
            BinaryFileUtility.ReadObject(reader, ref traceRoute, false);
            TraceRoute = traceRoute;
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IO<->JSON

        public void Write(out JsonObject writer)
        {
            var levels = new List<JsonObject>(CountLevels);
            foreach (DnsTraceDataLevel level in _listLevels)
            {
                level.Write(out JsonObject json);
                levels.Add(json);
            }
            // The array form carries only these eight entries, in this order. JsonSizeV1 must stay
            // equal to their number, and fields such as DirectInnerResolveErrorCode, Ping and
            // TraceRoute are not part of it.
            var list = new List<JsonObject>(JsonSize)
            {
                new JsonObject((long)Version),
                new JsonObject(Host),
                new JsonObject((long)ErrorCode),
                new JsonObject((long)SpanMSec),
                new JsonObject(TimestampUtc.Ticks),
                new JsonObject(IsTcp ? 1L : 0L),
                new JsonObject(DnssecData),
                new JsonObject((IList<JsonObject>)levels),
            };
            writer = new JsonObject((IList<JsonObject>)list);
        }

        public void Read(JsonObject reader)
        {
            // The V1 size is checked before Version is read. The second check uses the virtual
            // JsonSize, so a subclass that writes a longer array is held to its own length.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            int index = 0;
            Version = (byte)list[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            Host = list[index++].StringObject;
            ErrorCode = (AvailableDnsTraceErrorCode)(byte)list[index++].IntegerObject;
            SpanMSec = (int)list[index++].IntegerObject;
            TimestampUtc = new DateTime(list[index++].IntegerObject, DateTimeKind.Utc);
            // Only the value 1 reads as true; any other integer gives false.
            IsTcp = 1 == list[index++].IntegerObject;
            DnssecData = list[index++].StringObject;
            // This flag is derived from whether DnssecData is present rather than stored. The same
            // holds in every JSON reader here.
            IsDnssecDataAvailable = DnssecData != null;
            _listLevels.Clear();
            JsonObject levels = list[index++];
            // A levels entry that is not an array leaves the trace with no levels instead of
            // failing.
            if (levels.IsArray)
            {
                foreach (JsonObject json in levels.ArrayObject.Take(MaxLevels))
                {
                    var level = new DnsTraceDataLevel(this);
                    level.Read(json);
                    Add(level);
                }
            }
        }

        /// <summary>Long-key dictionary form (the one nested in a level under "CNameDnsTrace").</summary>
        public void WriteDictionary(IDictionary<string, JsonObject> writer)
        {
            base.Write(writer);
            writer[JsonSubKeyHost] = new JsonObject(Host);
            // ErrorCode is left out when it is None. ReadDictionary clears first, so an absent key
            // reads back as None.
            if (HasError) writer[JsonSubKeyErrorCode] = new JsonObject((long)ErrorCode);
            writer[JsonSubKeySpanMSec] = new JsonObject((long)SpanMSec);
            if (DnssecData != null) writer[JsonSubKeyDnssecData] = new JsonObject(DnssecData);
            if (0 < CountLevels)
            {
                IList<JsonObject> levels = JsonObject.GetJsonArrayForWriting(writer, JsonSubKeyLevels);
                foreach (DnsTraceDataLevel level in _listLevels)
                {
                    var dictionary = new Dictionary<string, JsonObject>();
                    level.WriteDictionary(dictionary);
                    levels.Add(new JsonObject(dictionary));
                }
            }
        }

        public void ReadDictionary(IDictionary<string, JsonObject> reader)
        {
            // Clear runs before the null check, so a null reader leaves an emptied trace, not the
            // old values.
            Clear();
            if (reader == null) return;
            base.Read(reader);
            JsonObject json;
            if (reader.TryGetValue(JsonSubKeyHost, out json)) Host = json.StringObject;
            // The value passes through MathUtility.ValidateByte before the cast to the error code.
            if (reader.TryGetValue(JsonSubKeyErrorCode, out json)) ErrorCode = (AvailableDnsTraceErrorCode)MathUtility.ValidateByte(json.IntegerObject, byte.MaxValue, 0);
            if (reader.TryGetValue(JsonSubKeySpanMSec, out json)) SpanMSec = (int)json.IntegerObject;
            if (reader.TryGetValue(JsonSubKeyDnssecData, out json)) DnssecData = json.StringObject;
            IsDnssecDataAvailable = DnssecData != null;
            if (reader.TryGetValue(JsonSubKeyLevels, out json) && json.IsArray)
            {
                foreach (JsonObject item in json.ArrayObject.Take(MaxLevels))
                {
                    var level = new DnsTraceDataLevel(this);
                    level.ReadDictionary(item.DictionaryObject);
                    Add(level);
                }
            }
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // AddEntry is given each field's default value, the same default the matching Get call
            // in Read falls back to.
            base.Write(writer);
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyHost, Host, null)
                .AddEntry(JsonKeyErrorCode, (long)ErrorCode, 0L)
                .AddEntry(JsonKeySpanMSec, (long)SpanMSec, 0L)
                .AddEntry(JsonKeyTimestampUtc, TimestampUtc.Ticks, 0L)
                .AddEntry(JsonKeyIsTcp, IsTcp)
                .AddEntry(JsonKeyDnssecData, DnssecData, null)
                .AddEntry(JsonKeyDirectInnerResolveErrorCode, (long)DirectInnerResolveErrorCode, 0L)
                .AddEntry(JsonKeyLevels, _listLevels);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Clear();
            if (reader == null) return;
            base.Read(reader);
            var deserializer = new JsonDeserializer(reader);
            Host = deserializer.GetString(JsonKeyHost, null);
            ErrorCode = (AvailableDnsTraceErrorCode)deserializer.GetByte(JsonKeyErrorCode);
            SpanMSec = deserializer.GetInt(JsonKeySpanMSec);
            TimestampUtc = new DateTime(deserializer.GetLong(JsonKeyTimestampUtc), DateTimeKind.Utc);
            IsTcp = deserializer.GetBool(JsonKeyIsTcp);
            DnssecData = deserializer.GetString(JsonKeyDnssecData, null);
            IsDnssecDataAvailable = DnssecData != null;
            DirectInnerResolveErrorCode = (AvailableDnsTraceErrorCode)deserializer.GetByte(JsonKeyDirectInnerResolveErrorCode);
            // The level list is capped at MaxLevels when read. Add then sets each level's DnsTrace
            // to this trace.
            deserializer.GetListWithObjects(JsonKeyLevels, out List<DnsTraceDataLevel> levels, null, MaxLevels);
            levels?.ForEach(level => Add(level));
        }

        #endregion

        #region IO<->XML

        public override void Write(XmlNode parent, XmlDocument document)
        {
            base.Write(parent, document);
            // A null Host is written as empty text. The XML form carries only host, error code,
            // span and levels.
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyHost, Host ?? string.Empty);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeyErrorCode, (byte)ErrorCode);
            XmlUtility.GetXmlNodeForWritingValue(parent, document, JsonSubKeySpanMSec, SpanMSec);
            if (0 < CountLevels)
            {
                XmlNode levels = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyLevels);
                foreach (DnsTraceDataLevel level in _listLevels)
                {
                    XmlNode node = document.CreateElement(JsonSubKeyLevel);
                    levels.AppendChild(node);
                    level.Write(node, document);
                }
            }
        }

        public override void Read(XmlNode parent)
        {
            Clear();
            base.Read(parent);
            XmlNode node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyHost);
            if (node != null) Host = XmlUtility.GetXmlNodeString(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyErrorCode);
            if (node != null) ErrorCode = (AvailableDnsTraceErrorCode)XmlUtility.GetXmlNodeByte(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeySpanMSec);
            if (node != null) SpanMSec = XmlUtility.GetXmlNodeInt(node);
            node = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyLevels);
            if (node != null)
            {
                // Extra level nodes beyond MaxLevels are ignored.
                foreach (XmlNode levelNode in node.SelectNodes(JsonSubKeyLevel).Cast<XmlNode>().Take(MaxLevels))
                {
                    var level = new DnsTraceDataLevel(this);
                    level.Read(levelNode);
                    Add(level);
                }
            }
        }

        #endregion

        #region IO<->Monitor

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table();
            writer.TableKeyValueRecord("Host", Host);
            writer.TableKeyValueRecord("Error-Code", ErrorCode);
            writer.TableKeyValueRecord("Span-MSec", SpanMSec);
            writer.TableEnd();
            // The header opens the level table and writes its heading row; GetMonitorContent
            // supplies the rows that go under it.
            writer.Table().Tr().Th("Level", "left").Th().Nobr("Level-Data").ThEnd().TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            for (int i = 0; i < CountLevels; i++)
            {
                writer.Tr().Td(i + 1).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listLevels[i])).TrEnd();
            }
            return writer.ToString();
        }

        #endregion

        /// <summary>
        /// Counts are compared before Zip, because Zip stops at the shorter list. Client subnet,
        /// inner resolve fields and the two flags are not compared.
        /// </summary>
        public bool Equals(DnsTraceData other)
        {
            return other != null && base.Equals(other)
                && string.Equals(Host, other.Host)
                && ErrorCode == other.ErrorCode
                && SpanMSec == other.SpanMSec
                && TimestampUtc == other.TimestampUtc
                && IsTcp == other.IsTcp
                && string.Equals(DnssecData, other.DnssecData)
                && CountLevels == other.CountLevels
                && _listLevels.Zip(other._listLevels, (a, b) => a.Equals(b)).All(equal => equal)
                && ObjectUtility.Equals(Ping, other.Ping)
                && ObjectUtility.Equals(TraceRoute, other.TraceRoute);
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // The random host gets ".com" appended, so it always reads as a host name.
            Host = string.Format(CultureInfo.InvariantCulture, "{0}.com", RandomizeUtility.RandomString(parameters, RandomizeHost));
            ErrorCode = (AvailableDnsTraceErrorCode)RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            SpanMSec = RandomizeUtility.RandomInt(parameters, RandomizeSpanMSec);
            // The timestamp is a fixed base instant plus SpanMSec, so a SpanMSec of 1500 puts it
            // 1.5 seconds after that base.
            TimestampUtc = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(SpanMSec);
            int count = RandomizeUtility.RandomInt(parameters, RandomizeCountLevels);
            for (int i = 0; i < count; i++)
            {
                var level = new DnsTraceDataLevel(this);
                level.Randomize(parameters);
                Add(level);
            }
        }

        public override string ToString()
        {
            return ToStringTabbed(0);
        }

        public string ToStringTabbed(int countTabs)
        {
            var sb = new StringBuilder();
            // Each tab level is two spaces, so countTabs 2 gives four spaces. Levels are printed
            // one tab level deeper.
            string tabs = 0 < countTabs ? new string(' ', 2 * countTabs) : string.Empty;
            sb.AppendFormat(CultureInfo.InvariantCulture, "{0}<< HOST={1} ERROR={2} SPAN={3}ms >>\r\n", tabs, Host, ErrorCode, SpanMSec);
            for (int i = 0; i < CountLevels; i++)
            {
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0}<< LEVEL #{1} >>\r\n{2}\r\n", tabs, i + 1, _listLevels[i].ToStringTabbed(countTabs + 1));
            }
            return sb.ToString();
        }
    }

    /// <summary>Names the success value of a DNS trace error code.</summary>
    public static class DnsTraceDataErrorCode
    {
        public const AvailableDnsTraceErrorCode Success = AvailableDnsTraceErrorCode.None;
    }
}
