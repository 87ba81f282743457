/*
 * Holds the result of one BGP query: a query prefix, an error code, a list of per-peer BgpDataItem
 * entries and a list of (peer id, prefix) pairs for peers reported as unchanged. It converts that
 * result to and from several formats: a byte-keyed JSON dictionary, a compact binary record, a
 * positional JSON array, string-keyed JSON and XML. The binary and positional-array layouts depend
 * on Version. Versions below 3 carry an extra placeholder slot, and the unchanged-peer pairs are
 * present only above version 1. After reading, copying or randomizing, items are given this object
 * as their Parent. Reading a versioned format sets _isReadWithVersion, which widens what Equals
 * compares. Report metrics and dimension keys are passed to the attached raw data when there is
 * any.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using XmlUtility = MivoRia.Common.Core.Utility.XmlUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Bgp
{
    public partial class BgpData
    {
        /// <summary>
        /// Readers and Randomize assign this field directly, without going through the ErrorCode
        /// setter. Every format stores it as a single byte value.
        /// </summary>
        private MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableBgpErrorCode _errorCode;

        /// <summary>
        /// Clear sets this to null. The count properties treat null as zero, so use CountItems
        /// instead of testing the list.
        /// </summary>
        private List<BgpDataItem> _listItems;

        /// <summary>
        /// Pairs of (peer id, prefix). They are serialized only by the binary and positional JSON
        /// forms, and only at version 2 or above.
        /// </summary>
        private List<(int, string)> _listUnchangedPeerResponses;

        private string _queryPrefix;

        /// <summary>
        /// The binary and positional JSON readers set this to true; the string-keyed JSON and XML
        /// readers set it to false. Equals compares version, prefix, error code and unchanged peers
        /// only when either side has it set.
        /// </summary>
        private bool _isReadWithVersion;

        /// <summary>
        /// Source for registered dimensions, metrics and dimension keys. It can be set only from
        /// inside the assembly.
        /// </summary>
        private SyntheticNodeBgpRawData _rawData;

        /// <summary>
        ///     This count is for the results available for this job. Depending on error code, this count may be lower than the
        ///     actual request.
        /// </summary>
        public int CountItems => _listItems?.Count ?? 0;

        /// <summary>
        /// Example: 3 items, 2 unchanged pairs and a no-path count of 1 give 6.
        /// </summary>
        public int CountTotalItems => CountItems + CountUnchangedPeerResponses + CountUnchangedPeerResponsesForNoPath;

        public int CountUnchangedPeerResponses => _listUnchangedPeerResponses?.Count ?? 0;

        /// <summary>
        /// A plain counter with no backing list. Clear and the copy constructor leave it untouched,
        /// and no format here serializes it.
        /// </summary>
        internal int CountUnchangedPeerResponsesForNoPath { get; set; }

        [System.Runtime.Serialization.DataMember]
        public MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableBgpErrorCode ErrorCode
        {
            get => _errorCode;
            set => _errorCode = 0 <= (int) value || !((int) value > 6) ? value : (AvailableBgpErrorCode) 255;
        }

        [System.Runtime.Serialization.DataMember]
        public List<BgpDataItem> ListItems
        {
            get => _listItems;
            set => _listItems = value;
        }

        /// <summary>
        ///     Use this in testing environments only!
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public List<BgpDataItem> ListUnchangedItemsForTesting { get; set; }

        /// <summary>
        ///     V2+
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public List<(int, string)> ListUnchangedPeerResponses
        {
            get => _listUnchangedPeerResponses;
            set => _listUnchangedPeerResponses = value;
        }

        [System.Runtime.Serialization.DataMember]
        public string QueryPrefix
        {
            get => _queryPrefix;
            // Goes through ConfigParameter.SetMember with the value 255 and the randomize key.
            // Read(JsonObject), the push-test reader and Randomize use this setter; the other
            // readers assign _queryPrefix directly.
            set =>
                ConfigParameter.SetMember(ref _queryPrefix, value, 255,
                    RandomizeQueryPrefixKey);
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        public SyntheticNodeBgpRawData RawData
        {
            get => _rawData;
            internal set => _rawData = value;
        }

        [System.Runtime.Serialization.IgnoreDataMember]
        [Obsolete("This was only used historically for diagnostic purposes, but it needn't persist as per RAI-to-Core communications as of 2020 Iguazu.")]
        public int ReceivedBytes { get; set; }

        public override byte CurrentVersion => CurrentVersionValue;

        public override int DictionaryCapacity => 9;

        /// <summary>
        /// Element count of the positional JSON array. Version 3 or higher gives 5 (no placeholder,
        /// with pairs), version 2 gives 6 (placeholder and pairs), and version 1 or lower gives 5
        /// (placeholder, no pairs).
        /// </summary>
        public virtual int JsonSize
        {
            get
            {
                var v = Version;
                return v > 2 ? JsonSizeV3 :
                    v > 1 ? JsonSizeV2 : JsonSizeV1;
            }
        }

#region Registration

        public List<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey> RegisteredDimensions
        {
            get
            {
                var tempList = new List<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey>();
                // The values are copied into a new list, so callers editing the result do not
                // touch the raw data. With no raw data, a fresh SyntheticNodeBgpRawData supplies
                // its default set.
                tempList.AddRange((_rawData ?? new SyntheticNodeBgpRawData()).RegisteredDimensions);
                return tempList;
            }
        }

        public List<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                var tempList =
                    new List<MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType>();
                tempList.AddRange((_rawData ?? new SyntheticNodeBgpRawData()).RegisteredMetrics);
                return tempList;
            }
        }

        public bool HasConnectionFailure => IsErrorConnection(_errorCode);


        public bool HasDnsFailure => IsErrorDns(_errorCode);

        #endregion

        public BgpData() { }

        /// <summary>
        /// Copies the base state, error code and prefix, then builds a new BgpDataItem from each
        /// source item with Parent set to the new object, so the two instances share no item
        /// objects. Unchanged pairs are copied into a new list only when copyUnchangedPeers is true
        /// and there is at least one; otherwise the list stays null. Raw data, _isReadWithVersion
        /// and the no-path counter are not copied.
        /// </summary>
        public BgpData(BgpData copyFrom, bool copyUnchangedPeers = true)
            : base(copyFrom)
        {
            _errorCode = copyFrom._errorCode;
            _queryPrefix = copyFrom._queryPrefix;
            int c = copyFrom.CountItems;
            if (0 < c)
            {
                _listItems = new List<BgpDataItem>(c);
                for (int i = 0; i < c; i++)
                {
                    var a = new BgpDataItem(copyFrom._listItems[i]) { Parent = this };
                    _listItems.Add(a);
                }
            }

            if (copyUnchangedPeers)
            {
                c = copyFrom.CountUnchangedPeerResponses;
                if (0 < c)
                    _listUnchangedPeerResponses = new List<(int, string)>(copyFrom._listUnchangedPeerResponses);
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        ///     Use this anywhere you may not have filtered for a prior error first.
        /// </summary>
        public static bool IsErrorConnection(int errorCode)
        {
            // The cast through byte keeps only the low 8 bits, so an input of 258 is tested as 2.
            return IsErrorConnection((AvailableBgpErrorCode) (byte) errorCode);
        }

        public static bool IsErrorConnection(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableBgpErrorCode errorCode)
        {
            return errorCode == AvailableBgpErrorCode.ConnectionFailure ||
                   errorCode == AvailableBgpErrorCode.ConnectionTimeout;
        }

        /// <summary>
        ///     Use this anywhere you may not have filtered for a prior error first.
        /// </summary>
        public static bool IsErrorDns(int errorCode)
        {
            // Same low-byte truncation as IsErrorConnection(int): 259 is tested as 3.
            return IsErrorDns((AvailableBgpErrorCode) (byte) errorCode);
        }

        public static bool IsErrorDns(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableBgpErrorCode errorCode)
        {
            return errorCode == AvailableBgpErrorCode.DnsLookupTimeout ||
                   errorCode == AvailableBgpErrorCode.DnsLookupError;
        }

        /// <summary>
        /// Resets only these four fields. Version, raw data, the no-path counter and
        /// _isReadWithVersion keep their values.
        /// </summary>
        public void Clear()
        {
            _errorCode = 0;
            _listItems = null;
            _listUnchangedPeerResponses = null;
            _queryPrefix = null;
        }

#region IO

        /// <summary>
        /// Reads the query prefix (default null), the error code (default 0) and the item list,
        /// then re-links item parents. The unchanged-peer list and _isReadWithVersion are left as
        /// they were.
        /// </summary>
        public void Read(IDictionary<byte, JsonObject> reader)
        {
            var d = new JsonByteDeserializer(reader);
            _queryPrefix = d.GetString(ByteKeyQueryPrefix, null);
            _errorCode = (AvailableBgpErrorCode) d.GetByte(ByteKeyError, 0);
            d.GetListWithObjects(ByteKeyListItems, out _listItems, null, null, true);
            AssignParentToListItems();
        }

        /// <summary>
        /// Writes the same three keys as the byte-keyed Read, each with the same default that Read
        /// uses.
        /// </summary>
        public void Write(IDictionary<byte, JsonObject> writer)
        {
            var w = new JsonSerializationByteBuilder(writer);
            w.AddEntry(ByteKeyQueryPrefix, _queryPrefix, null)
                .AddEntry(ByteKeyError, (byte) _errorCode, (byte)0)
                .AddEntry(ByteKeyListItems, _listItems, null);
        }

        /// <summary>
        /// For version 2 and up, fields come in a fixed order that Write(BinaryWriter) must match:
        /// prefix, error byte, a 4-byte placeholder only below version 3, the items, then a UInt16
        /// count of unchanged pairs stored as Int32 id plus string. Version 1 or lower is read as
        /// byte-keyed BSON instead. Both paths finish by reading the end-of-record marker.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadWithVersion = true;
            base.Read(reader);
            byte v = Version;
            if (1 < v)
            {
                BinaryFileUtility.ReadVarString1(reader, ref _queryPrefix);
                _errorCode = (AvailableBgpErrorCode) reader.ReadByte();
                #pragma warning disable 612
                // The placeholder is read only to keep the stream aligned, and its value is
                // discarded.
                if (3 > v)
                    #pragma warning restore 612
                    reader.ReadInt32();
                BinaryFileUtility.ReadList4(reader, ref _listItems);
                AssignParentToListItems();


                // A count of 0 sets the list to null. A nonzero count reuses and clears any
                // existing list; otherwise it allocates one with that capacity.
                ushort uc = reader.ReadUInt16();
                if (0 < uc)
                {
                    if (null == _listUnchangedPeerResponses)
                        _listUnchangedPeerResponses = new List<(int, string)>(uc);
                    else
                        _listUnchangedPeerResponses.Clear();
                    int peerId; 
                    string prefix = null;
                    for (ushort i = 0; i < uc; i++)
                    {
                        peerId = reader.ReadInt32();
                        BinaryFileUtility.ReadVarString1(reader, ref prefix);
                        _listUnchangedPeerResponses.Add((peerId, prefix));
                    }
                }
                else
                {
                    _listUnchangedPeerResponses = null;
                }
            }
            else
            {
                JsonObject.ReadByteBson(this, reader, false);
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public override void Write(BinaryWriter writer)
        {
            // Base.Write emits the version first, which Read(BinaryReader) relies on to pick the
            // layout.
            base.Write(writer);
            byte v = Version;
            if (1 < v)
            {
                BinaryFileUtility.WriteVarString1(writer, _queryPrefix);
                writer.Write((byte) _errorCode);
                #pragma warning disable 612
                // A zero Int32 fills the placeholder slot that Read expects below version 3.
                if (3 > v)
                    #pragma warning restore 612
                    writer.Write(0);
                BinaryFileUtility.WriteCollection4(writer, _listItems);
                // The count is a UInt16, so with 70000 pairs a count of 65535 and only the first
                // 65535 pairs are written.
                var cpr = (ushort) Math.Min(65535, CountUnchangedPeerResponses);
                writer.Write(cpr);
                if (0 < cpr)
                {
                    for (ushort i = 0; i < cpr; i ++)
                    {
                        var peerResponse = _listUnchangedPeerResponses[i];
                        writer.Write(peerResponse.Item1);
                        BinaryFileUtility.WriteVarString1(writer, peerResponse.Item2);
                    }
                }
            }
            else
            {
                // Version 1 or lower is written in the byte-keyed BSON form, mirroring the read
                // path.
                JsonObject.WriteByteBson(this, writer, false, ByteKeyListItems);
            }

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// The array layout is [version, prefix, error, placeholder below version 3, items, pair
        /// array above version 1]. It is first checked against JsonSizeV1 so the version slot can
        /// be read, then against JsonSize for that version.
        /// </summary>
        public void Read(JsonObject reader)
        {
            _isReadWithVersion = true;
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> ja = reader.ArrayObject;
            int i = 0;
            Version = (byte) ja[i++].IntegerObject;
            byte v = Version;
            reader.ValidateArray(JsonSize);
            QueryPrefix = ja[i++].StringObject;
            // The integer is narrowed to a byte before the enum cast, matching the binary form.
            _errorCode = (AvailableBgpErrorCode) (byte) ja[i++].IntegerObject;
            if (3 > v)
                i++;
            JsonObject.ConvertJsonObjectToList(ja[i++], ref _listItems);
            AssignParentToListItems();
            // Reset up front, so a version-1 array, or a pair slot with fewer than two elements,
            // leaves no stale pairs.
            _listUnchangedPeerResponses = null;
            if (1 < v)
            {
                // Pairs are flattened as [id0, prefix0, id1, prefix1, ...]. For example, 4
                // elements give 2 pairs, and a list with capacity 2 is allocated.
                var jl = ja[i++].ArrayObject;
                var uic = jl?.Count ?? 0;
                if (1 < uic)
                {
                    _listUnchangedPeerResponses = new List<(int, string)>(uic / 2);
                    for (int n = 0; n < uic; n += 2)
                    {
                        _listUnchangedPeerResponses.Add((
                                (int) jl[n].IntegerObject,
                                jl[n + 1].StringObject)
                            );
                    }
                }
            }
        }

        /// <summary>
        /// Builds the same positional layout that Read(JsonObject) parses, sized by JsonSize for
        /// the current Version.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            var jl = new List<JsonObject>(JsonSize);
            var v = Version;
            jl.Add(new JsonObject((long) Version));
            jl.Add(new JsonObject(_queryPrefix));
            jl.Add(new JsonObject((long) _errorCode));
            #pragma warning disable 612
            if (3 > v)
                #pragma warning restore 612
                jl.Add(new JsonObject(0L));
            jl.Add(JsonObject.ConvertListToJsonObject(_listItems));
            if (1 < v)
            {
                int cu = CountUnchangedPeerResponses;
                if (0 < cu)
                {
                    IList<JsonObject> jul = new List<JsonObject>(2 * cu);
                    for (int i = 0; i < cu; i++)
                    {
                        var ue = _listUnchangedPeerResponses[i];
                        jul.Add(new JsonObject((long) ue.Item1));
                        jul.Add(new JsonObject(ue.Item2));
                    }

                    jl.Add(new JsonObject(jul));
                }
                else
                {
                    // An empty JsonObject keeps the pair slot, so the array length still equals
                    // JsonSize.
                    jl.Add(new JsonObject());
                }
            }

            writer = new JsonObject(jl);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            Read(reader, true);
        }

        /// <summary>
        /// Takes the item array from the abbreviated key "P" if present, otherwise from "Bgps". A
        /// value that is not an array is ignored. Prefix and error code are not read in this form.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
                Clear();
            _isReadWithVersion = false;
            if ((reader.TryGetValue(JsonKeyPeersAbbrev, out var test)
                 || reader.TryGetValue(JsonKeyBgpData, out test)) && test.IsArray)
                Read(test.ArrayObject, false);
        }

        /// <summary>
        /// Same item handling as Read, plus the prefix under "Q". Both values are type-checked
        /// before use.
        /// </summary>
        public void ReadForBgpPushTestData(IDictionary<string, JsonObject> reader, bool doClear)
        {
            if (doClear)
                Clear();
            _isReadWithVersion = false;
            if (reader.TryGetValue(JsonKeyQueryAbbrev, out var prefixObj) && prefixObj.IsString)
                QueryPrefix = prefixObj.StringObject;
            if (reader.TryGetValue(JsonKeyPeersAbbrev, out var peersArrayObj) && peersArrayObj.IsArray)
                Read(peersArrayObj.ArrayObject, false);
        }

        /// <summary>
        /// Writes "Q" only for a non-empty prefix and "P" only when there are items, so an empty
        /// object adds nothing to the dictionary.
        /// </summary>
        public void WriteForBgpPushTestData(Dictionary<string, JsonObject> writer)
        {
            if (!string.IsNullOrEmpty(_queryPrefix))
                writer[JsonKeyQueryAbbrev] = new JsonObject(_queryPrefix);
            int c = CountItems;
            if (0 < c)
                writer[JsonKeyPeersAbbrev] = WriteBgpItems(c);
        }

        /// <summary>
        /// Each item writes itself into its own string-keyed dictionary, and those dictionaries are
        /// wrapped in one JSON array.
        /// </summary>
        private JsonObject WriteBgpItems(int count)
        {
            var l = new List<JsonObject>(count);
            for (int i = 0; i < count; i++)
            {
                var d = new Dictionary<string, JsonObject>(13);
                _listItems[i].Write(d);
                l.Add(new JsonObject(d));
            }

            return new JsonObject(l);
        }

        /// <summary>
        /// Entries whose DictionaryObject is null are skipped, so the list can end up shorter than
        /// the input, or empty. A null or empty input leaves _listItems as it was, which is null
        /// after Clear.
        /// </summary>
        public void Read(IList<JsonObject> list, bool doClear)
        {
            if (doClear)
                Clear();
            int c = list?.Count ?? 0;
            if (0 < c)
            {
                _listItems = new List<BgpDataItem>(c);
                for (int i = 0; i < c; i++)
                {
                    var d = list[i].DictionaryObject;
                    if (null != d)
                    {
                        var a = new BgpDataItem { Parent = this };
                        a.Read(d, false);
                        _listItems.Add(a);
                    }
                }
            }
        }

        /// <summary>
        /// Writes only the items, under "Bgps", which Read(IDictionary&lt;string, JsonObject&gt;)
        /// accepts as its fallback key.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            int c = CountItems;
            if (0 < c)
                writer[JsonKeyBgpData] = WriteBgpItems(c);
        }

        public override void Read(XmlNode parent)
        {
            Read(parent, true);
        }

        /// <summary>
        /// Finds the "Bgps" node under parent and reads each "Bgp" child into a new item whose
        /// Parent is this object. If the node is missing or has no children, the list is left as it
        /// was.
        /// </summary>
        public void Read(XmlNode parent, bool doClear)
        {
            if (doClear)
                Clear();
            _isReadWithVersion = false;
            var x = XmlUtility.GetXmlNodeForReading(parent, JsonKeyBgpData);
            if (null != x)
            {
                var xl = x.SelectNodes(JsonSubKeyBgpDataItem);
                int c = xl.Count;
                if (0 < c)
                {
                    _listItems = new List<BgpDataItem>(c);
                    for (int i = 0; i < c; i++)
                    {
                        var a = new BgpDataItem { Parent = this };
                        a.Read(xl[i]);
                        _listItems.Add(a);
                    }
                }
            }
        }

        /// <summary>
        /// The "Bgps" node is created only when there are items. Each item then writes into its own
        /// "Bgp" child.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            int c = CountItems;
            if (0 < c)
            {
                var x = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyBgpData);
                for (int i = 0; i < c; i++)
                {
                    var xi = XmlUtility.GetXmlNodeForWriting(x, document, JsonSubKeyBgpDataItem, false);
                    _listItems[i].Write(xi, document);
                }
            }
        }

#endregion

        public override void ValidateVersion()
        {
            base.ValidateVersion();
            // Items are validated after the base version check. A null list is skipped.
            _listItems?.ForEach(x => x.ValidateVersion());
        }

#region IEquatable

        /// <summary>
        /// Operator precedence groups the expression as (!w || all versioned checks) &amp;&amp;
        /// item checks. When neither side was read from a versioned format, only the item count and
        /// item sequence are compared. Unchanged pairs are compared only when this object's Version
        /// is above 1. Lists are compared element by element with SequenceEqual, so order matters.
        /// </summary>
        public bool Equals(BgpData other)
        {
            var w = _isReadWithVersion || other._isReadWithVersion;
            byte v = Version;
            int c = CountItems, uc = CountUnchangedPeerResponses;
            return (!w || base.Equals(other)
                    && (string.Equals(_queryPrefix, other._queryPrefix))
                    && (_errorCode.Equals(other._errorCode))
                    && (1 >= v || (uc.Equals(other.CountUnchangedPeerResponses)
                                   && (0 >= uc || _listUnchangedPeerResponses.SequenceEqual(other._listUnchangedPeerResponses)))))
                   && (c.Equals(other.CountItems)
                       && (0 >= c || _listItems.SequenceEqual(other._listItems)));
        }

#endregion

#region IRandomize

        /// <summary>
        /// Clears first, then draws version, prefix, error code and item count from the parameters.
        /// It builds the items, then builds the unchanged pairs only when Version is above 1.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Clear();
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            QueryPrefix = RandomizeUtility.RandomString(parameters, RandomizeQueryPrefix);
            _errorCode = (AvailableBgpErrorCode) RandomizeUtility.RandomByte(parameters, RandomizeErrorCode);
            var ma = RandomizeUtility.RandomBoolean(parameters, RandomizeHaveFirstItemMatchQueryPrefix);
            var c = RandomizeUtility.RandomByte(parameters, RandomizeCountItems);
            int peerId;
            string prefix;
            // One set spans both the items and the unchanged pairs, so no (peer id, prefix) pair
            // repeats across the two lists.
            var hsPeerIdPrefixes = new HashSet<(int, string)>();
            if (0 < c)
            {
                _listItems = new List<BgpDataItem>(c);
                for (int i = 0; i < c; i++)
                {
                    var a = RandomizeUtility.RandomizeObject<BgpDataItem>(parameters);
                    peerId = a.PeerId;
                    prefix = a.Prefix;
                    // On a collision the peer id is bumped until the pair is new. If (5, "a") is
                    // already present, a second draw of (5, "a") becomes (6, "a"), or (7, "a") if
                    // 6 is taken too.
                    while (!hsPeerIdPrefixes.Add((peerId, prefix)))
                        peerId++;
                    // The set holds exactly one entry only while the first item is being built, so
                    // at most that item takes the query prefix. The set keeps the item's original
                    // prefix, not the replacement.
                    if (1 == hsPeerIdPrefixes.Count & ma)
                        a.Prefix = _queryPrefix;
                    a.PeerId = peerId;
                    a.Parent = this;
                    _listItems.Add(a);
                }
            }
            _listUnchangedPeerResponses = null;
            if (1 < Version)
            {
                var cu = RandomizeUtility.RandomByte(parameters, RandomizeCountUnchangedPeerResponses);
                if (0 < cu)
                {
                    _listUnchangedPeerResponses = new List<(int, string)>(cu);
                    for (int i = 0; i < cu; i++)
                    {
                        peerId = RandomizeUtility.RandomInt(parameters, RandomizeUnchangedPeerId);
                        prefix = RandomizeUtility.RandomString(parameters, RandomizeUnchangedPeerPrefix);
                        while (!hsPeerIdPrefixes.Add((peerId, prefix)))
                            peerId++;
                        _listUnchangedPeerResponses.Add((peerId, prefix));
                    }
                }
            }
        }

        public virtual object Clone()
        {
            // Uses the copy constructor with its default, so unchanged pairs are copied as well.
            return new BgpData(this);
        }

#endregion

#region IDiagnosticData

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var hw = new HtmlWriter();
            hw.Table()
                .Tr()
                .Th("Query<br/>Prefix")
                .Th("Error<br/>Code")
                .Th("List-Items")
                .Th("List-Unchanged<br/>Peer-Responses")
                .TrEnd();
            return hw.ToString();
        }

        /// <summary>
        /// Emits one table row whose cells match GetMonitorHeader. The last cell holds a nested
        /// table with one row per unchanged pair, or a space when there are none.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var hw = new HtmlWriter();
            hw.Tr()
                .Td(_queryPrefix)
                .Td(HasError ? _errorCode.ToString() : "&nbsp;")
                .Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listItems))
                .Td();
            int cu = CountUnchangedPeerResponses;
            if (0 < cu)
            {
                hw.Table();
                for (int i = 0; i < cu; i++)
                {
                    var x = _listUnchangedPeerResponses[i];
                    // The peer id becomes a monitor link through the BGP peer job feeder, and the
                    // prefix goes in the next cell.
                    hw.Tr().Td(MonitorQuerySingleton.GetMonitorAnchor(Feeder.FeederBgpPeerJob.Instance, x.Item1, null)).Td(x.Item2).TrEnd();
                }
                hw.TableEnd();
            }
            else
                hw.Space();
            hw.TdEnd().TrEnd();
            return hw.ToString();
        }

#endregion

        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append($"query-prefix={_queryPrefix}");
            if (AvailableBgpErrorCode.NoError != _errorCode)
                sb.Append($", error={_errorCode}");
            int c = CountItems;
            if (0 < c)
                sb.Append($", count-items={c}");
            return sb.ToString();
        }

        /// <summary>
        /// CountDataObjects counts this object as 1. Any other metric comes from the raw data, or
        /// null when there is none.
        /// </summary>
        public double? GetMetricValue(MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            double? result = null;
            switch (metricType)
            {
                case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.CountDataObjects:
                    // Since this is one element, return 1 if we get here.
                    result = 1d;
                    break;
                default:
                    if (null != _rawData)
                        result = _rawData.GetMetricValue(metricType, helperData);
                    break;
            }

            return result;
        }


        /// <summary>
        /// CountDataObjects adds 1 to the counter and reports success. Other metrics are passed to
        /// the raw data, and the method returns false when there is none.
        /// </summary>
        public bool AggregateMeasurement(Measurements.IMeasurement measurement,
            MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData)
        {
            bool result = true;
            switch (metricType)
            {
                case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailablePartitionTestReportMetricType.CountDataObjects:
                    // Since this is one element, return 1 if we get here.
                    measurement.IncrementCounter(1L);
                    break;
                default:
                    result = _rawData?.AggregateMeasurement(measurement, metricType, helperData) ?? false;
                    break;
            }

            return result;
        }


        /// <summary>
        /// Returns null when there is no raw data. The per-minute runtime timestamp is formatted
        /// through the filter's cache, when the filter has one, keyed by ActualRuntimeUtc; every
        /// other filter type is answered by the raw data.
        /// </summary>
        public object GetDimensionKey(Feeder.FeederAlertGroupItemFilter filter, Feeder.FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
        {
            object result = null;
            if (null == _rawData)
                return result;

            switch (filter.FilterType)
            {
                case MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableLightCustomReportNonDateKey.TimestampActualAtRuntimeMinute:
                    if (null != filter.DateStringCache)
                        result = filter.DateStringCache.GetOrAdd(_rawData.ActualRuntimeUtc,
                            BaseSyntheticNodeRawData.FormatTimestamp);
                    else
                        result = _rawData.GetDimensionKey(filter, delGenerateObject);
                    break;
                default:
                    result = _rawData.GetDimensionKey(filter, delGenerateObject);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Raises Version to 2 when it is lower and leaves 3 unchanged. Each item is then updated
        /// in turn.
        /// </summary>
        public void UpdateVersion()
        {
            if (Version < 2)
                Version = 2;
            int c = CountItems;
            for (int i = 0; i < c; i++)
            {
                _listItems[i].UpdateVersion();
            }
        }

        private void AssignParentToListItems()
        {
            // The count is taken once before the loop, and a null list gives zero iterations.
            for (int _i = _listItems?.Count ?? 0, i = 0; i < _i; i++)
                _listItems[i].Parent = this;
        }

        #region For Backwards Compat

        /// <summary>
        /// The monitor cell and ToString use this to decide whether to show the error code.
        /// </summary>
        public bool HasError => AvailableBgpErrorCode.NoError != _errorCode;

        [System.Runtime.Serialization.IgnoreDataMember]
        [Obsolete("This should no longer be needed on the Agent side as per RAI-to-Core 2020 Iguazu changes.")]
        public string ReceivedData { get; set; }

        /// <summary>
        /// Always reads 0, and assigned values are discarded.
        /// </summary>
        public int SpanMSec { get => 0; set { } }

#endregion
    }
}
