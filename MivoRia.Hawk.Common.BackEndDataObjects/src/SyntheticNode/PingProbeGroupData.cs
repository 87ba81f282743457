/*
 * Holds one group of ping probes sent to a single address. Alongside the probes it keeps the
 * address's country, state and city ids, a list of ASNs, a host name and a matched prefix, and
 * moves all of this through binary, JSON (full or abbreviated keys) and XML forms and into HTML
 * monitor rows. The host name and prefix setters also store a 64-bit DJB2 hash of each string. The
 * binary form always writes the hash, and writes the string only for version 3 or when the hash is
 * nonzero. PrepareForCache drops any string that has a hash, leaving only the hash. A binary Read
 * sets IsReadFromBinary, which makes Equals compare hashes instead of strings; the JSON and XML
 * reads clear it.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Versioned data object whose current version is 3. Read and Write branch on the stored
    /// Version to keep the layouts of versions 1 and 2 readable and writable.
    /// </summary>
    [CPDataContract(76)]
    [System.Runtime.Serialization.DataContract]
    public class PingProbeGroupData : BaseVersionedDataAutoMember, IEquatable<PingProbeGroupData>, IJsonReaderWriter
    {
        public const byte CurrentVersionValue = 3;

        public const string ClassName = @"PingProbeGroupData";

        /// <summary>
        /// Cap applied only by the ListProbeData setter. AddProbe and the XML reader allow up to
        /// short.MaxValue (32767) probes.
        /// </summary>
        public const int MaxProbes = 6000;

        /// <summary>
        /// Full names are used by Read/Write on dictionaries, as XML element names and in the
        /// monitor header. The abbreviated names are used by the WithKeyCasing variants after
        /// GetJsonKey applies the casing, and by the CPMember attributes.
        /// </summary>
        private const string JsonKeyAddress          = @"Address";
        private const string JsonKeyAddressAbbr      = @"AD";
        private const string JsonKeyAsnValues        = @"Asn";
        private const string JsonKeyAsnValuesAbbr    = @"AS";
        private const string JsonKeyCityId           = @"CityId";
        private const string JsonKeyCityIdAbbr       = @"CI";
        private const string JsonKeyCountryId        = @"CountryId";
        private const string JsonKeyCountryIdAbbr    = @"CO";
        private const string JsonKeyHostName         = @"Host";
        private const string JsonKeyHostNameAbbr     = @"H";
        private const string JsonKeyListProbes       = @"Probes";
        private const string JsonKeyListProbesAbbr   = @"LP";
        private const string JsonSubKeyProbe         = @"Probe";
        private const string JsonKeyMatchedPrefix    = @"MatchedPrefix";
        private const string JsonKeyMatchedPrefixAbbr= @"MP";
        private const string JsonKeyStateId          = @"StateId";
        private const string JsonKeyStateIdAbbr      = @"ST";

        /// <summary>
        /// Member ids referenced only by the CPMember attributes below; the hand-written binary
        /// Read/Write use a fixed field order instead.
        /// </summary>
        private const byte ByteKeyAddress       = 1;
        private const byte ByteKeyAsnValues     = 2;
        private const byte ByteKeyCityId        = 3;
        private const byte ByteKeyCountryId     = 4;
        private const byte ByteKeyHostName      = 5;
        private const byte ByteKeyListProbes    = 6;
        private const byte ByteKeyMatchedPrefix = 7;
        private const byte ByteKeyStateId       = 8;

        /// <summary>
        /// Cap applied by the ListAsnValues setter and the randomizer count. AddAsn allows up to
        /// byte.MaxValue, the largest count the binary format's one-byte length can hold.
        /// </summary>
        private const int MaxAsnValues = 10;

        /// <summary>
        /// Null means no address. Binary Write records this through WriteNullableIPAddress, and XML
        /// Write omits the element.
        /// </summary>
        private IPAddressStruct?   _address;
        private List<PingProbeData> _listProbeData;
        private List<uint>          _listAsnValues;
        private string              _hostName;
        private string              _matchedPrefix;

        [CPMember(ByteKeyAddress, JsonKey = JsonKeyAddressAbbr, RndHasValuePercentage = 100)]
        [System.Runtime.Serialization.DataMember]
        public IPAddressStruct? Address
        {
            get => _address;
            set => _address = value;
        }

        [CPMember(ByteKeyCityId, JsonKey = JsonKeyCityIdAbbr)]
        [System.Runtime.Serialization.DataMember]
        public int CityId { get; set; }

        /// <summary>
        /// Zero when the list is null. Binary Write uses this byte as the ASN count prefix, and
        /// Equals and the copy constructor compare and check it rather than the list itself.
        /// </summary>
        public byte CountAsnValues
            => (byte)(_listAsnValues?.Count ?? 0);

        /// <summary>
        /// Zero when the list is null; serves as the loop bound for copying, XML writing and the
        /// Dscp/Ecn scans.
        /// </summary>
        public short CountProbes
            => (short)(_listProbeData?.Count ?? 0);

        [CPMember(ByteKeyCountryId, JsonKey = JsonKeyCountryIdAbbr)]
        [System.Runtime.Serialization.DataMember]
        public byte CountryId { get; set; }

        /// <summary>
        /// Returns the first non-null Dscp in list order, or null when no probe has one or the list
        /// is null or empty. Example: probes with Dscp null, 46, 0 yield 46.
        /// </summary>
        public byte? Dscp
        {
            get
            {
                byte? valueDscp = null;

                int              count = CountProbes;
                PingProbeData data;

                for (int i = 0; i < count; i++)
                {
                    data     = _listProbeData[i];
                    valueDscp = data.Dscp;
                    if (valueDscp.HasValue)
                    {
                        break;
                    }
                }

                return valueDscp;
            }
        }

        /// <summary>
        /// Same scan as Dscp: the first probe with a non-null Ecn decides the result, otherwise
        /// null.
        /// </summary>
        public byte? Ecn
        {
            get
            {
                byte? valueEcn = null;

                int              count = CountProbes;
                PingProbeData data;

                for (int i = 0; i < count; i++)
                {
                    data     = _listProbeData[i];
                    valueEcn = data.Ecn;
                    if (valueEcn.HasValue)
                    {
                        break;
                    }
                }

                return valueEcn;
            }
        }

        [CPMember(ByteKeyHostName, JsonKey = JsonKeyHostNameAbbr, RndHasValuePercentage = 50)]
        [System.Runtime.Serialization.DataMember]
        public string HostName
        {
            get => _hostName;
            set
            {
                ConfigParameter.SetMember(ref _hostName, value, 255, nameof(PingProbeGroupData) + "." + nameof(HostName));
                // The hash is computed from the field as stored by SetMember rather than from the
                // raw value, so the hash and the kept string stay in step.
                HostNameHashDJB2 = HashUtility.DJB2_64(_hostName);
            }
        }

        /// <summary>
        /// True only after the binary Read. ReadPrivate, Read(JsonObject) and Read(XmlNode) reset
        /// it, and the copy constructor leaves it false, so a clone always compares strings.
        /// </summary>
        private bool IsReadFromBinary { get; set; }

        /// <summary>
        /// The hashed value of <see cref="HostName"/> or 0 if not hashed.
        /// </summary>
        public ulong HostNameHashDJB2 { get; private set; }

        /// <summary>
        /// The hashed value of <see cref="HostName"/> (or the <see cref="HostName"/> hashed "on-demand" if not currently hashed).
        /// </summary>
        public ulong HostNameHashDJB2OrComputed
        {
            get
            {
                // The stored hash is zero after ForceHostNameSerialization or when a binary read
                // found zero. The value computed here is returned but not stored, so
                // HostNameHashDJB2 stays zero.
                ulong value = HostNameHashDJB2;
                if (value == 0 && !string.IsNullOrEmpty(_hostName))
                {
                    value = HashUtility.DJB2_64(_hostName);
                }
                return value;
            }
        }

        [CPMember(ByteKeyAsnValues, JsonKey = JsonKeyAsnValuesAbbr, RndMinCount = 0, RndMaxCount = MaxAsnValues, RndMinValue = 1, RndMaxValue = 0x1FFFE)]
        [System.Runtime.Serialization.DataMember]
        public List<uint> ListAsnValues
        {
            get => _listAsnValues;
            set
            {
                // A list over the cap is copied into a new list holding its first 10 items;
                // example: 12 values keep indexes 0 to 9. A shorter list or null is stored by
                // reference, so later changes by the caller show up here.
                if (value?.Count > MaxAsnValues)
                {
                    _listAsnValues = new List<uint>(MaxAsnValues);
                    for (int i = 0; i < MaxAsnValues; i++)
                    {
                        _listAsnValues.Add(value[i]);
                    }
                }
                else
                {
                    _listAsnValues = value;
                }
            }
        }

        [CPMember(ByteKeyListProbes, JsonKey = JsonKeyListProbesAbbr, RndHasValuePercentage = 100, RndName = "$Value")]
        [System.Runtime.Serialization.DataMember]
        public List<PingProbeData> ListProbeData
        {
            get => _listProbeData;
            set
            {
                // Same rule as the ASN setter with the 6000 cap: only an oversized list is copied
                // and truncated, otherwise the caller's list instance is kept.
                if (value?.Count > MaxProbes)
                {
                    _listProbeData = new List<PingProbeData>(MaxProbes);
                    for (int i = 0; i < MaxProbes; i++)
                    {
                        _listProbeData.Add(value[i]);
                    }
                }
                else
                {
                    _listProbeData = value;
                }
            }
        }

        [CPMember(ByteKeyMatchedPrefix, JsonKey = JsonKeyMatchedPrefixAbbr, RndHasValuePercentage = 50)]
        [System.Runtime.Serialization.DataMember]
        public string MatchedPrefix
        {
            get => _matchedPrefix;
            set
            {
                ConfigParameter.SetMember(ref _matchedPrefix, value, 255, nameof(PingProbeGroupData) + "." + nameof(MatchedPrefix));
                // Hashed after SetMember for the same reason as HostName, so the hash matches the
                // stored prefix.
                MatchedPrefixHashDJB2 = HashUtility.DJB2_64(_matchedPrefix);
            }
        }

        /// <summary>
        /// The hashed value of <see cref="MatchedPrefix"/> or 0 if not hashed.
        /// </summary>
        public ulong MatchedPrefixHashDJB2 { get; private set; }

        /// <summary>
        /// The hashed value of <see cref="MatchedPrefix"/> (or the <see cref="MatchedPrefix"/> hashed "on-demand" if not currently hashed).
        /// </summary>
        public ulong MatchedPrefixHashDJB2OrComputed
        {
            get
            {
                ulong value = MatchedPrefixHashDJB2;
                // Zero means ForceBgpPrefixSerialization ran or a binary read stored zero. The
                // on-demand hash is not cached.
                if (value == 0 && !string.IsNullOrEmpty(_matchedPrefix))
                {
                    value = HashUtility.DJB2_64(_matchedPrefix);
                }
                return value;
            }
        }

        [CPMember(ByteKeyStateId, JsonKey = JsonKeyStateIdAbbr)]
        [System.Runtime.Serialization.DataMember]
        public short StateId { get; set; }

        /// <summary>
        /// Reported to the base class as the newest layout; Write follows Version, which may hold
        /// an older value.
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        public PingProbeGroupData() { }

        /// <summary>
        /// This is a deep copy: the address, the ASN list and every probe are duplicated. Strings
        /// and their hashes are copied as stored in the source.
        /// </summary>
        public PingProbeGroupData(PingProbeGroupData copyFrom)
        {
            // Version is copied so a clone writes the same binary layout as its source.
            Version = copyFrom.Version;
            if (copyFrom._address.HasValue)
            {
                _address = new IPAddressStruct(copyFrom._address.Value);
            }
            CountryId = copyFrom.CountryId;
            CityId = copyFrom.CityId;
            _hostName = copyFrom._hostName;
            HostNameHashDJB2 = copyFrom.HostNameHashDJB2;
            _matchedPrefix = copyFrom._matchedPrefix;
            MatchedPrefixHashDJB2 = copyFrom.MatchedPrefixHashDJB2;
            StateId = copyFrom.StateId;
            // An empty source list leaves this list null rather than empty. Equals still treats
            // both as equal because it checks CountAsnValues first.
            if (0 < copyFrom.CountAsnValues)
            {
                _listAsnValues = new List<uint>(copyFrom._listAsnValues);
            }

            // Each probe is duplicated through its own copy constructor, so changes to the clone's
            // probes do not reach the source.
            short countGroups = copyFrom.CountProbes;
            if (0 < countGroups)
            {
                _listProbeData = new List<PingProbeData>(countGroups);
                for (short i = 0; i < countGroups; i++)
                {
                    _listProbeData.Add(new PingProbeData(copyFrom._listProbeData[i]));
                }
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and a parameter key
            // built as "PingProbeGroupData.Version".
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, $@"{ClassName}.{nameof(Version)}");
        }

        public override object Clone()
        {
            return new PingProbeGroupData(this);
        }

        /// <summary>
        /// When IsReadFromBinary is set, the base data and the hashes must match, and strings are
        /// compared only where the hash is zero. Note that other must not be null.
        /// </summary>
        public bool Equals(PingProbeGroupData other)
        {
            // As we write the Hash Values when they are valid, we can compare those. As two Hash Values might match
            // for two different values, we should only use those values if we read them from the same binary source,
            // if they are not equal, we infer the values really not equal, else we infer the Hash Values are accurate.
            return (!IsReadFromBinary || base.Equals(other))
                && _address.Equals(other._address)
                && CountryId.Equals(other.CountryId) && CityId.Equals(other.CityId) 
                && StateId.Equals(other.StateId)
                && CountAsnValues.Equals(other.CountAsnValues)
                && (CountAsnValues == 0 || _listAsnValues.SequenceEqual(other._listAsnValues))
                && (!IsReadFromBinary || HostNameHashDJB2.Equals(other.HostNameHashDJB2))
                && ((IsReadFromBinary && HostNameHashDJB2 != 0) || String.Equals(_hostName, other._hostName))
                && (!IsReadFromBinary || MatchedPrefixHashDJB2.Equals(other.MatchedPrefixHashDJB2))
                && ((IsReadFromBinary && MatchedPrefixHashDJB2 != 0) || String.Equals(_matchedPrefix, other._matchedPrefix))
                && CountProbes.Equals(other.CountProbes)
                && (CountProbes == 0 || _listProbeData.SequenceEqual(other._listProbeData));
        }

        /// <summary>
        /// Eight header cells in the same order as the cells written by GetMonitorContentPivoted.
        /// </summary>
        public override string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter sb = new HtmlWriter();

            sb.Table().Tr().Th(JsonKeyAddress).Th(@"Country-ID").Th("State-ID").Th("City-Id").Th("ASN-Values").Th("Host-Name").Th("Matched-Prefix").Th(JsonKeyListProbes).TrEnd();

            return sb.ToString();
        }

        public override string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter sb = new HtmlWriter();

            // Zero ids show as a blank cell and nonzero ids as anchors to the matching feeder job.
            // When a string was dropped by PrepareForCache, its cell shows "hash=" plus the stored
            // hash instead. Probes render as a nested header/content/footer table.
            sb.Tr()
                .Td(_address)
                .Td(0 < CountryId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryJob.Instance, CountryId) : @"&nbsp;")
                .Td(0 < StateId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateJob.Instance, StateId) : @"&nbsp;")
                .Td(0 < CityId ? MonitorQuerySingleton.GetMonitorAnchor(FeederCountryStateCityJob.Instance, CityId) : @"&nbsp;")
                .Td(0 < CountAsnValues ? string.Join("|", _listAsnValues) : @"&nbsp;")
                .Td(!string.IsNullOrEmpty(_hostName)
                ? _hostName : (0UL < HostNameHashDJB2 ? $@"hash={HostNameHashDJB2}" : @"&nbsp;"))
                .Td(!string.IsNullOrEmpty(_matchedPrefix)
                ? _matchedPrefix : (0UL < MatchedPrefixHashDJB2 ? $@"hash={MatchedPrefixHashDJB2}" : @"&nbsp;"))
                .Td(0 < CountProbes ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listProbeData) : @"&nbsp;")
                .TrEnd();

            return sb.ToString();
        }

        /// <summary>
        /// Field order must mirror Write: address, country byte, state int16, city int32, ASN count
        /// byte and values, host hash and optional string, prefix hash and optional string, then
        /// the probe list.
        /// </summary>
        public override void Read(BinaryReader r)
        {
            // A binary read enables hash-based equality in Equals.
            IsReadFromBinary = true;
            base.Read(r);

            // Taken after base.Read, and every version branch below depends on it.
            byte readVersion = Version;

            BinaryFileUtility.ReadNullableIPAddress(r, ref _address);
            CountryId = r.ReadByte();
            StateId = r.ReadInt16();
            CityId = r.ReadInt32();
            // Reset first so a zero count leaves null instead of values from an earlier read into
            // this instance.
            _listAsnValues = null;
            byte count = r.ReadByte();
            if (0 < count)
            {
                _listAsnValues = new List<uint>(count);
                for (byte i = 0; i < count; i++)
                {
                    _listAsnValues.Add(r.ReadUInt32());
                }
            }
            _hostName = null;
            // The stored hash is kept as read and not recomputed. Example: a version 2 record with
            // hash 0 consumes no string bytes and _hostName stays null, while version 3 always
            // reads the string.
            HostNameHashDJB2 = r.ReadUInt64();
            // The "HashDJB2 64" of the "hostname" might be not present in legacy data, but should be present in new v3 data.
            // We can only trust that it is not present if the version is older (at least 1) and the stored hash is zero.
            if (readVersion > 2 || 0UL < HostNameHashDJB2)
            {
                BinaryFileUtility.ReadVarString1(r, ref _hostName);
            }
            _matchedPrefix = null;
            // Same hash-then-optional-string layout as the host name.
            MatchedPrefixHashDJB2 = r.ReadUInt64();
            // The "HashDJB2 64" of the "matchedprefix" might be not present in legacy data, but should be present in new v3 data.
            // We can only trust that it is not present if the version is older (at least 1) and the stored hash is zero.
            if (readVersion > 2 || 0UL < MatchedPrefixHashDJB2)
            {
                BinaryFileUtility.ReadVarString1(r, ref _matchedPrefix);
            }
            // Version 1 records use the first list layout; versions 2 and 3 use ReadList2,
            // matching the branch in Write.
            if (1 < readVersion)
            {
                BinaryFileUtility.ReadList2(r, ref _listProbeData);
            }
            else
            {
                BinaryFileUtility.ReadList1(r, ref _listProbeData);
            }
        }

        /// <summary>
        /// Reads the full key names; true is passed as the casing to the base read.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> r)
        {
            ReadPrivate(r, true, false);
        }

        /// <summary>
        /// Reads the abbreviated keys with the requested casing applied by GetJsonKey.
        /// </summary>
        public override void ReadWithKeyCasing(IDictionary<string, JsonObject> r, bool upperCase)
        {
            ReadPrivate(r, upperCase, true);
        }

        private void ReadPrivate(IDictionary<string, JsonObject> r, bool upperCase, bool useAbbreviationKeys)
        {
            // A null dictionary resets the object to defaults instead of throwing.
            if (r == null)
            {
                Clear();
                IsReadFromBinary = false;
                return;
            }

            IsReadFromBinary = false;
            // The base fields are read before this class's members.
            base.ReadWithKeyCasing(r, upperCase);

            JsonDeserializer jds = new JsonDeserializer(r);

            _address = jds.GetIPAddressStructNullable(useAbbreviationKeys
                ? GetJsonKey(JsonKeyAddressAbbr, upperCase) : JsonKeyAddress);
            CountryId = jds.GetByte(useAbbreviationKeys
                ? GetJsonKey(JsonKeyCountryIdAbbr, upperCase) : JsonKeyCountryId);
            StateId = jds.GetShort(useAbbreviationKeys
                ? GetJsonKey(JsonKeyStateIdAbbr, upperCase) : JsonKeyStateId);
            CityId = jds.GetInt(useAbbreviationKeys
                ? GetJsonKey(JsonKeyCityIdAbbr, upperCase) : JsonKeyCityId);
            _listAsnValues = null;
            // Each array item's integer is cast to uint. This path fills the field directly, so
            // the MaxAsnValues cap of the setter is not applied. A missing key or an empty array
            // leaves null.
            if (r.TryGetValue(useAbbreviationKeys
                ? GetJsonKey(JsonKeyAsnValuesAbbr, upperCase) : JsonKeyAsnValues, out JsonObject value))
            {
                IList<JsonObject> lv = value.ArrayObject;
                int count = lv?.Count ?? 0;
                if (0 < count)
                {
                    _listAsnValues = new List<uint>();
                    for (int i = 0; i < count; i++)
                    {
                        _listAsnValues.Add((uint)lv[i].IntegerObject);
                    }
                }
            }

            // Going through the setters recomputes both hashes from the JSON strings, unlike the
            // binary read, which takes the stored hashes.
            HostName = jds.GetString(useAbbreviationKeys
                ? GetJsonKey(JsonKeyHostNameAbbr, upperCase) : JsonKeyHostName);
            MatchedPrefix = jds.GetString(useAbbreviationKeys
                ? GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase) : JsonKeyMatchedPrefix);
            // In abbreviated mode the casing is passed on to the nested probe objects. A missing
            // key sets the list to null.
            if (r.TryGetValue(useAbbreviationKeys
                ? GetJsonKey(JsonKeyListProbesAbbr, upperCase) : JsonKeyListProbes, out value))
            {
                if (useAbbreviationKeys)
                {
                    JsonObject.ConvertJsonObjectToList(value, ref _listProbeData, upperCase);
                }
                else
                {
                    JsonObject.ConvertJsonObjectToList(value, ref _listProbeData);
                }
            }
            else
            {
                _listProbeData = null;
            }
        }

        public void Read(JsonObject r)
        {
            // Cleared first, so a JsonObject that is not a dictionary leaves an all-default
            // instance.
            Clear();
            IsReadFromBinary = false;
            if (r.IsDictionary)
            {
                Read(r.DictionaryObject);
            }
        }

        public override void Read(XmlNode parent)
        {
            // Cleared first because each element below is optional; a missing element keeps its
            // default value.
            Clear();
            IsReadFromBinary = false;
            base.Read(parent);

		    XmlNode node;

            node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAddress);
		    if (node != null)
		    {
			    IPAddressStruct.TryParse(XmlUtility.GetXmlNodeString(node), out _address);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyAsnValues);
		    if (node != null)
		    {
			    string parse = XmlUtility.GetXmlNodeString(node);
			    // Entries split on '|' that fail uint parsing are skipped. Example: "100|x|200"
			    // gives [100, 200]. If every entry fails, the list is empty rather than null.
			    string[] split = parse?.Split('|');
			    int count = split?.Length ?? 0;

			    if (0 < count)
			    {
				    _listAsnValues = new List<uint>(count);

				    for (int i = 0; i < count; i++)
				    {
					    if (uint.TryParse(split[i], out uint parsedValue))
					    {
						    _listAsnValues.Add(parsedValue);
					    }
				    }
			    }
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCountryId);
		    if (node != null)
		    {
			    CountryId = XmlUtility.GetXmlNodeByte(node);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyStateId);
		    if (node != null)
		    {
			    StateId = XmlUtility.GetXmlNodeShort(node);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyCityId);
		    if (node != null)
		    {
			    CityId = XmlUtility.GetXmlNodeInt(node);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHostName);
		    if (node != null)
		    {
                // Assigned through the setters, so the hashes are recomputed from the XML text.
                HostName = XmlUtility.GetXmlNodeString(node);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyMatchedPrefix);
		    if (node != null)
		    {
			    MatchedPrefix = XmlUtility.GetXmlNodeString(node);
		    }

		    node = XmlUtility.GetXmlNodeForReading(parent, JsonKeyListProbes);
		    if (node != null)
		    {
			    PingProbeData            data;
                XmlNodeList nodeList = node.SelectNodes(JsonSubKeyProbe);
                // Capped at short.MaxValue to fit the short counter, not at MaxProbes. Each child
                // element named Probe under Probes is read as one probe.
                short      countGroups = (short)Math.Min(short.MaxValue, nodeList.Count);
                if (0 < countGroups)
                {
                    _listProbeData = new List<PingProbeData>(countGroups);
                    for (short i = 0; i < countGroups; i++)
                    {
                        data = new PingProbeData();
                        data.Read(nodeList[i]);
                        _listProbeData.Add(data);
                    }
                }
            }
        }

        public override void Write(BinaryWriter w)
        {
            base.Write(w);
            // The current Version selects the layout; it must match what Read will see after
            // base.Read.
            byte version = Version;
            BinaryFileUtility.WriteNullableIPAddress(w, _address);
            w.Write(CountryId);
            w.Write(StateId);
            w.Write(CityId);
            byte count = CountAsnValues;
            w.Write(count);
            for (byte i = 0; i < count; i++)
            {
                w.Write(_listAsnValues[i]);
            }
            // The hash is always written, even when zero, so Read can decide from it whether a
            // string follows in pre-3 data.
            w.Write(HostNameHashDJB2);
            // Serialize the string value if the version is newer than 2 or if the hash is not zero.
            if (version > 2 || 0UL < HostNameHashDJB2)
            {
                BinaryFileUtility.WriteVarString1(w, _hostName);
            }
            w.Write(MatchedPrefixHashDJB2);
            // Serialize the string value if the version is newer than 2 or if the hash is not zero.
            if (version > 2 || 0UL < MatchedPrefixHashDJB2)
            {
                BinaryFileUtility.WriteVarString1(w, _matchedPrefix);
            }
            // Must mirror Read: version 1 uses the first collection layout, later versions use
            // WriteCollection2.
            if (1 < version)
            {
                BinaryFileUtility.WriteCollection2(w, _listProbeData);
            }
            else
            {
                BinaryFileUtility.WriteCollection1(w, _listProbeData);
            }
        }

        /// <summary>
        /// Writes the full key names.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> w)
        {
            WritePrivate(w, true, false);
        }

        /// <summary>
        /// Writes the abbreviated keys in the requested casing.
        /// </summary>
        public override void WriteWithKeyCasing(IDictionary<string, JsonObject> w, bool upperCase)
        {
            WritePrivate(w, upperCase, true);
        }

        private void WritePrivate(IDictionary<string, JsonObject> w, bool upperCase, bool useAbbreviationKeys)
        {
            // The base fields are written before this class's members.
            base.WriteWithKeyCasing(w, upperCase);

            JsonSerializationBuilder jsonBuilder = new JsonSerializationBuilder(w);

            jsonBuilder
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyAddressAbbr, upperCase) : JsonKeyAddress, _address)
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyCountryIdAbbr, upperCase) : JsonKeyCountryId, CountryId)
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyStateIdAbbr, upperCase) : JsonKeyStateId, StateId)
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyCityIdAbbr, upperCase) : JsonKeyCityId, CityId);
            // ASNs are written as long-valued JSON numbers, and only when the list is non-empty.
            // Otherwise the key is omitted and ReadPrivate restores null.
            byte count = CountAsnValues;
            if (0 < count)
            {
                List<JsonObject> list = new List<JsonObject>(count);

                for (int i = 0; i < count; i++)
                {
                    list.Add(new JsonObject((long)_listAsnValues[i]));
                }
                w[useAbbreviationKeys ? GetJsonKey(JsonKeyAsnValuesAbbr, upperCase) 
                    : JsonKeyAsnValues] = new JsonObject(list);
            }
            jsonBuilder
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyHostNameAbbr, upperCase) : JsonKeyHostName, _hostName)
                .AddEntry(useAbbreviationKeys ? GetJsonKey(JsonKeyMatchedPrefixAbbr, upperCase) : JsonKeyMatchedPrefix, _matchedPrefix);
            // The probe key is always set, whatever the list holds. ReadPrivate sets the list to
            // null only when this key is absent.
            w[useAbbreviationKeys ? GetJsonKey(JsonKeyListProbesAbbr, upperCase) 
                : JsonKeyListProbes] = useAbbreviationKeys
                ? JsonObject.ConvertListToJsonObject(_listProbeData, upperCase)
                : JsonObject.ConvertListToJsonObject(_listProbeData);
        }

        public void Write(out JsonObject w)
        {
            // Uses the full key names, because Write(IDictionary) passes useAbbreviationKeys
            // false.
            Dictionary<string, JsonObject> parent = new Dictionary<string, JsonObject>();
            Write(parent);
            w = new JsonObject(parent);
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Zero, null and empty values below are omitted. Read(XmlNode) then leaves them at
            // their cleared defaults.
            base.Write(parent, document);

            if (_address.HasValue)
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyAddress,
                    _address.Value);
            }

            if (0 < CountAsnValues)
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyAsnValues,
                    string.Join(PingData.AsnDelimiterString, _listAsnValues));
            }

            if (0 < CountryId)
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyCountryId,
                    CountryId);
            }

            if (0 < StateId)
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyStateId,
                    StateId);
            }

            if (0 < CityId)
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyCityId,
                    CityId);
            }

            if (!string.IsNullOrEmpty(_hostName))
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyHostName,
                    _hostName);
            }

            if (!string.IsNullOrEmpty(_matchedPrefix))
            {
                XmlUtility.GetXmlNodeForWritingValue(
                    parent,
                    document,
                    JsonKeyMatchedPrefix,
                    _matchedPrefix);
            }

            short count = CountProbes;
            if (0 < count)
            {
                XmlNode nodeList = XmlUtility.GetXmlNodeForWriting(
                    parent,
                    document,
                    JsonKeyListProbes);

                // Each probe gets its own Probe element under the single Probes element, which is
                // the shape Read(XmlNode) selects.
                for (short i = 0; i < count; i++)
                {
                    XmlNode next = XmlUtility.GetXmlNodeForWriting(
                        nodeList,
                        document,
                        JsonSubKeyProbe,
                        false);
                    _listProbeData[i].Write(next, document);
                }
            }
        }

        public bool AddAsn(uint asn)
        {
            // Zero is rejected; AssignGeoIpValues relies on this when the lookup found no ASN.
            // Duplicates are not checked.
            if (asn == 0)
            {
                return false;
            }
            if (_listAsnValues == null)
            {
                _listAsnValues = new List<uint>();
            }
            // Capped at byte.MaxValue so CountAsnValues and the binary count byte stay correct.
            // Example: with 255 values already stored, it returns false and nothing is added.
            bool result = CountAsnValues < byte.MaxValue;
            if (result)
            {
                _listAsnValues.Add(asn);
            }
            return result;
        }

        public bool AddProbe(PingProbeData data)
        {
            // Null is rejected. Accepted probes are stored by reference, and the cap is
            // short.MaxValue rather than MaxProbes.
            if (data == null)
            {
                return false;
            }
            if (_listProbeData == null)
            {
                _listProbeData = new List<PingProbeData>();
            }
            bool result = CountProbes < short.MaxValue;
            if (result)
            {
                _listProbeData.Add(data);
            }
            return result;
        }

        public void AssignGeoIpValues(
            AvailableGeoIpLookupOptions geoIpLookupOption,
            int? clientId, 
            int? divisionId,
            bool needsAsn)
        {
            // Current values are passed by ref, so the lookup can keep or overwrite each one.
            int customData = CityId;
            short state = StateId;
            byte country = CountryId;
            int asn = 0;

            // The ASN lookup is requested only if PrepareAsnForAssignment allows it. That check
            // also clears the list for private addresses. A non-zero returned ASN is added to the
            // list.
            PingData.AssignGeoIpValues(
                geoIpLookupOption, 
                _address, 
                clientId,
                divisionId,
                needsAsn && PrepareAsnForAssignment(),
                ref customData, 
                ref state, 
                ref country, 
                ref asn);

            CityId = customData;
            StateId = state;
            CountryId = country;
            // The ASN is added through AddAsn, so a zero result leaves the list unchanged.
            AddAsn((uint)asn);
        }

        public void AssignRouterHostData(Feeder.FeederRouterHost routerHost)
        {
            // A null router host leaves every field unchanged. A null state or city becomes 0, and
            // the ASN list is not touched.
            if (routerHost == null)
            {
                return;
            }
            CountryId = routerHost.CountryId;
            StateId = routerHost.StateId ?? 0;
            CityId = routerHost.CityId ?? 0;
        }

        public void ForceBgpPrefixSerialization()
        {
            // A zero hash stops PrepareForCache from dropping the prefix and makes Equals compare
            // the strings. MatchedPrefixHashDJB2OrComputed still yields a hash on demand.
            MatchedPrefixHashDJB2 = 0;
        }

        public void ForceHostNameSerialization()
        {
            // A zero hash stops PrepareForCache from dropping the host name and makes Equals
            // compare the strings.
            HostNameHashDJB2 = 0;
        }

        internal bool PrepareAsnForAssignment()
        {
            // For a private address, the ASN list is cleared and no lookup is asked for. Otherwise
            // a lookup is asked for only when no ASN is stored yet, so an existing list is not
            // extended.
            if (_address.HasValue && SyntheticNodeTraceRouteRawHopReportData
                    .IsAddressPrivate(_address.Value))
            {
                _listAsnValues = null;
                return false;
            }

            return CountAsnValues == 0;
        }

        public void PrepareForCache()
        {
            // Strings that have a stored hash are dropped, so only the hash remains for writing,
            // comparing and monitor display. Strings with a zero hash are kept. Each probe is then
            // prepared the same way.
            if (0UL < HostNameHashDJB2)
            {
                _hostName = null;
            }
            if (0UL < MatchedPrefixHashDJB2)
            {
                _matchedPrefix = null;
            }
            if (0 < CountProbes)
            {
                foreach (PingProbeData data in _listProbeData)
                {
                    data.PrepareForCache();
                }
            }
        }
    }
}
