/*
 * Holds one level of a DNS trace: a capped list of per-query timing stats, a capped list of
 * resolved items, and the raw response data that items can be derived from. It converts these to
 * and from binary, a positional JSON array, keyed JSON dictionaries, XML, and monitor HTML. Every
 * reader fills the lists, truncating each to 32 entries, and then calls AssignItemAssociations to
 * link items back to this group. The keyed JSON and XML writers first call
 * CreateItemsFromResponseData, which fills an empty item list from the response records. Version 1
 * records carry no response data, and from version 2 the binary and array writers drop items that
 * add nothing beyond it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Monitor;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [CPDataContract((UInt16)51)]
    [DataContract]
    [Serializable]
    public class DnsTraceDataLevelGroup: BaseVersionedData, ICloneable, IEquatable<DnsTraceDataLevelGroup>, IJsonReaderWriter, IRandomize
    {
        #region Constants

        // VERSION 1: _listStats, _listItems
        // VERSION 2: Added _responseData
        public const Byte CurrentVersionValue = 2;
        /// <summary>
        /// Number of entries in the positional JSON array: version 1 holds version, stats and
        /// items, and version 2 adds response data as a fourth entry.
        /// </summary>
        private const Int32 JsonSizeV1 = 3;
        private const Int32 JsonSizeV2 = 4;
        public const String ClassName = @"DnsTraceDataLevelGroup";

        /// <summary>
        /// Keys under which Randomize looks up its parameters in the caller's dictionary. The
        /// static parameters below pair each key with the values it falls back on.
        /// </summary>
        public const String RandomizeVersionKey       = ClassName + @".Version"      ;
        public const String RandomizeCountItemsKey    = ClassName + @".CountItems"   ;
        public const String RandomizeCountStatsKey    = ClassName + @".CountStats"   ;
        public const String RandomizeHasItemsKey      = ClassName + @".HasItems"     ;
        private static readonly RandomizeParameter RandomizeVersion    = new RandomizeParameter(RandomizeVersionKey   , CurrentVersionValue    );
        private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountStats = new RandomizeParameter(RandomizeCountStatsKey, 1, 10);
        private static readonly RandomizeParameter RandomizeHasItems   = new RandomizeParameter(RandomizeHasItemsKey  , 0, 0, 1);

        /// <summary>
        /// Caps enforced by the list setters, every reader and both single Add overloads. Entries
        /// past 32 are cut off or refused rather than reported.
        /// </summary>
        private const Int32 MaxStats = 32;
        private const Int32 MaxItems = 32;

        /// <summary>
        /// The long names serve as dictionary keys in WriteDictionary and ReadDictionary and as
        /// element names in the XML methods. The abbreviations are the keys of the compact
        /// dictionary form in Write and Read(IDictionary).
        /// </summary>
        private const String JsonSubKeyStats       = @"Queries"       ;
        private const String JsonKeyStatsAbbr      = @"QS"            ;
        private const String JsonSubKeyStat        = @"Query"         ;
        private const String JsonSubKeyItems       = @"Responses"     ;
        private const String JsonKeyItemsAbbr      = @"RS"            ;
        private const String JsonSubKeyItem        = @"Response"      ;
        private const String JsonKeyResponseDataAbbr = @"RD";
        /// <summary>
        /// Member keys handed to the CPMember attributes on the three serialized properties.
        /// </summary>
        private const Byte ByteKeyStats       = 1;
        private const Byte ByteKeyItems       = 2;
        private const Byte ByteKeyResponseData = 3;

        #endregion

        #region Fields
        private List<DnsTraceDataLevelGroupStats> _listStats = new List<DnsTraceDataLevelGroupStats>();
        private List<DnsTraceDataLevelGroupItem> _listItems = new List<DnsTraceDataLevelGroupItem>();
        private DnsTraceResponseData _responseData;
        /// <summary>
        /// Set by AssignItemAssociations when the item list is non-empty after a read. Equals
        /// compares items only when it is true.
        /// </summary>
        private Boolean _hasItemsAlready = false;
        /// <summary>
        /// True after ReadDictionary, Read(IDictionary) or Read(XmlNode), and false after the
        /// binary and JsonObject reads. While it is true, Equals does not compare response data.
        /// </summary>
        private Boolean _isReadFromApi = false;
        /// <summary>
        /// Guards the mutating paths. OnDeserializing recreates it if deserialization leaves it
        /// null.
        /// </summary>
        private Object _instanceLock = new Object();
        #endregion

        #region Properties
        /// <summary>
        /// True only when there are items and either no response data exists or some item has an
        /// inner resolved time. Example: three items, response data present and no inner resolved
        /// times gives false. The binary and array writers then clear the items, since
        /// CreateItemsFromResponseData can produce items from the response data again.
        /// </summary>
        private Boolean AreItemsNeeded
        {
            get
            {
                // _responseData is never null here: the constructors create it and the setter
                // ignores null.
                Boolean hasData = _responseData.HasData;
                Int32 countItems = CountItems;
                Boolean result = (0 < countItems);
                if (result)
                {
                    result = !hasData;
                    if (!result)
                    {
                        for (Int32 index = 0; index < countItems; index++)
                        {
                            if (_listItems[index].HasInnerResolvedTime)
                            {
                                result = true;
                                break;
                            }
                        }
                    }
                }
                return result;
            }
        }
        public Int32 CountItems
        {
            get
            {
                return _listItems.Count;
            }
        }
        public Int32 CountStats
        {
            get
            {
                return _listStats.Count;
            }
        }
        /// <summary>
        /// Returns null rather than throwing when there are no stats.
        /// </summary>
        public DnsTraceDataLevelGroupStats FirstStats
        {
            get
            {
                Int32 countStats = CountStats;
                if (0 >= countStats)
                {
                    return null;
                }
                return _listStats[0];
            }
        }
        /// <summary>
        /// True as soon as any item reports resolved. An empty item list gives false.
        /// </summary>
        public Boolean IsResolved
        {
            get
            {
                Boolean isResolved = false;
                Int32 countItems = CountItems;
                for (Int32 index = 0; index < countItems; index++)
                {
                    if (_listItems[index].IsResolved)
                    {
                        isResolved = true;
                        break;
                    }
                }
                return isResolved;
            }
        }
        public Int32 JsonSize
        {
            get
            {
                // Depends on Version, so Read(JsonObject) must set Version before it checks the
                // full array length.
                return (Version <= 1) ? JsonSizeV1 : JsonSizeV2;
            }
        }
        [CPMember(ByteKeyItems, JsonKey = JsonKeyItemsAbbr, Max = MaxItems)]
        [DataMember()]
        public List<DnsTraceDataLevelGroupItem> ListItems
        {
            get
            {
                return _listItems;
            }

            // Keeps the caller's list itself rather than a copy. A list of 40 entries is therefore
            // truncated in place to 32, which also changes the caller's list. Null empties the
            // current list instead of replacing it.
            set
            {
                lock (_instanceLock)
                {
                    if (null != value)
                    {
                        _listItems = value;
                        if (_listItems.Count > MaxItems)
                        {
                            _listItems.RemoveRange(MaxItems, _listItems.Count - MaxItems);
                        }
                    }
                    else _listItems.Clear();
                }
            }
        }
        [CPMember(ByteKeyStats, JsonKey = JsonKeyStatsAbbr, Max = MaxStats)]
        [DataMember()]
        public List<DnsTraceDataLevelGroupStats> ListStats
        {
            get
            {
                return _listStats;
            }
            // Same rules as ListItems: the caller's list is kept and truncated in place, and null
            // clears. This setter does not take _instanceLock.
            set
            {
                if (null != value)
                {
                    _listStats = value;
                    if (_listStats.Count > MaxStats)
                    {
                        _listStats.RemoveRange(MaxStats, _listStats.Count - MaxStats);
                    }
                }
                else _listStats.Clear();
            }
        }
        [CPMember(ByteKeyResponseData, JsonKey = JsonKeyResponseDataAbbr, IsNullable = false)]
        [DataMember()]
        public DnsTraceResponseData ResponseData
        {
            get 
            { 
                return _responseData; 
            }
            // Null is ignored, which keeps the invariant that _responseData is never null.
            set 
            {
                if (null != value)
                {
                    _responseData = value;
                }
            }
        }
        /// <summary>
        /// The three totals add the matching normalized value of each stat and give 0 when there
        /// are no stats.
        /// </summary>
        public Int32 TotalDnssecTimeMSecNormalized
        {
            get
            {
                Int32 value = 0;
                Int32 countStats = CountStats;
                for (Int32 i = 0; i < countStats; i++)
                {
                    value += _listStats[i].DnssecTimeMSecNormalized;
                }
                return value;
            }
        }
        public Int32 TotalLookupTimeMSecNormalized
        {
            get
            {
                Int32 value = 0;
                Int32 countStats = CountStats;
                for (Int32 i = 0; i < countStats; i++)
                {
                    value += _listStats[i].TotalLookupTimeMSecNormalized;
                }
                return value;
            }
        }
        public Int32 TotalSpanMSecNormalized
        {
            get
            {
                Int32 value = 0;
                Int32 countStats = CountStats;
                for (Int32 i = 0; i < countStats; i++)
                {
                    value += _listStats[i].TotalSpanMSecNormalized;
                }
                return value;
            }
        }
        public override Byte CurrentVersion { get { return CurrentVersionValue; } }
        #endregion

        #region Constructors
        /// <summary>
        /// Starts with empty lists and empty response data. Both flags start false.
        /// </summary>
        public DnsTraceDataLevelGroup()
        {
            _responseData = new DnsTraceResponseData();
        }
        /// <summary>
        /// Makes deep copies of items, stats and response data through their own copy constructors.
        /// The read-state flags are not copied and stay false.
        /// </summary>
        public DnsTraceDataLevelGroup(DnsTraceDataLevelGroup copyFrom): base(copyFrom)
        {
            foreach (DnsTraceDataLevelGroupItem item in copyFrom._listItems)
            {
                _listItems.Add(new DnsTraceDataLevelGroupItem(item));
            }
            foreach (DnsTraceDataLevelGroupStats stat in copyFrom._listStats)
            {
                _listStats.Add(new DnsTraceDataLevelGroupStats(stat));
            }
            _responseData = new DnsTraceResponseData(copyFrom._responseData);
        }
        #endregion

        #region Static Methods
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key, so
            // version-specific parameter sets are resolved the same way as in other randomizable
            // types.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Methods - Public
        #region ToString
        public override String ToString()
        {
            return ToStringTabbed(0);
        }
        public String ToStringTabbed(Int32 countTabs)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Two spaces per indent level. For example, countTabs 2 gives four spaces, and each
            // child is rendered one level deeper.
            String tabsText = ((0 >= countTabs) ? String.Empty : new String(' ', 2 * countTabs));
            Int32 numberOfEntries;
            Int32 index;

            numberOfEntries = CountStats;
            if (0 < numberOfEntries)
            {
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}<< STATS >>", tabsText);
                for (index = 0; index < numberOfEntries; index++)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", _listStats[index].ToStringTabbed(countTabs + 1));
                }
            }

            // Items are listed only when they carry something the response data does not.
            if (AreItemsNeeded)
            {
                numberOfEntries = CountItems;
                if (0 < stringBuilder.Length)
                {
                    stringBuilder.Append("\r\n");
                }
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}<< ITEMS >>", tabsText);
                for (index = 0; index < numberOfEntries; index++)
                {
                    stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "\r\n{0}", _listItems[index].ToStringTabbed(countTabs + 1));
                }
            }

            // The line break comes before the response-data block. If there is no response data,
            // the text ends with a trailing line break after any stats or items.
            if (0 < stringBuilder.Length)
            {
                stringBuilder.Append("\r\n");
            }
            if (_responseData.HasData)
            {
                stringBuilder.AppendFormat(CultureInfo.InvariantCulture, "{0}<< RESPONSE-DATA >>\r\n{1}", tabsText, _responseData.ToStringTabbed(countTabs + 1));
            }
            return stringBuilder.ToString();
        }
        #endregion
        public Object Clone()
        {
            return new DnsTraceDataLevelGroup(this);
        }
        #region Binary
        /// <summary>
        /// The field order here must match Read: base data, stats, items, response data (version 2
        /// and later only), then the end-of-record marker.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            lock (_instanceLock)
            {
                base.Write(writer);

                BinaryFileUtility.WriteCollection1(writer, _listStats);
                Byte version = Version;
                // Clearing here changes the object itself, not just the output. After a version 2
                // write, items that AreItemsNeeded rejected are gone from memory.
                if (!AreItemsNeeded && 1 < version)
                {
                    _listItems.Clear();
                }

                BinaryFileUtility.WriteCollection1(writer, _listItems);
                if (1 < version)
                {
                    _responseData.Write(writer);
                }

                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }
        /// <summary>
        /// Mirrors the order used by Write(BinaryWriter). This path does not take _instanceLock.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            _isReadFromApi = false;
            base.Read(reader);

            BinaryFileUtility.ReadCollection1(reader, _listStats);
            BinaryFileUtility.ReadCollection1(reader, _listItems);
            Byte version = Version;
            // Version 1 records have no response data, so any response data already held is
            // cleared so it cannot carry over.
            if (1 < version)
            {
                _responseData.Read(reader);
            }
            else
            {
                _responseData.Clear();
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
            // Runs last because it needs both the items and the response data to be loaded.
            AssignItemAssociations();
        }
        #endregion
        #region Json
        /// <summary>
        /// Builds the array [version, stats, items, response data]. The last entry is written only
        /// for version 2 and later, matching JsonSize.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            lock (_instanceLock)
            {
                List<JsonObject> list = new List<JsonObject>(JsonSize);
                list.Add(new JsonObject(Version));
                list.Add(JsonObject.ConvertListToJsonObject(_listStats));
                Byte version = Version;
                // Same pruning as the binary writer: items the response data makes redundant are
                // cleared from this instance before writing.
                if (!AreItemsNeeded && 1 < version)
                {
                    _listItems.Clear();
                }
                list.Add(JsonObject.ConvertListToJsonObject(_listItems));
                if (1 < version)
                {
                    list.Add(JsonObject.ConvertObjectToJsonObject(_responseData));
                }

                writer = new JsonObject(list);
            }
        }
        public void Read(JsonObject reader)
        {
            _isReadFromApi = false;
            // The first check only ensures the version entry can be read. The second check uses
            // JsonSize for that version, for example four entries for version 2.
            reader.ValidateArray(JsonSizeV1);
            IList<JsonObject> list = reader.ArrayObject;
            Int32 sub = 0;
            Version = (Byte)list[sub++].IntegerObject;

            reader.ValidateArray(JsonSize);
            // The converters fill whatever they are given, so the 32-entry caps are reapplied
            // afterwards.
            JsonObject.ConvertJsonObjectToList(list[sub++], ref _listStats);
            if (_listStats.Count > MaxStats)
            {
                _listStats.RemoveRange(MaxStats, _listStats.Count - MaxStats);
            }

            JsonObject.ConvertJsonObjectToList(list[sub++], ref _listItems);
            if (_listItems.Count > MaxItems)
            {
                _listItems.RemoveRange(MaxItems, _listItems.Count - MaxItems);
            }

            Byte version = Version;
            if (1 < version)
            {
                _responseData.Read(list[sub++]);
            }
            else
            {
                _responseData.Clear();
            }

            AssignItemAssociations();
        }

        /// <summary>
        /// The verbose keyed form writes stats and items as arrays of nested dictionaries. Response
        /// data is not part of this form.
        /// </summary>
        public void WriteDictionary(IDictionary<String, JsonObject> writer)
        {
            lock (_instanceLock)
            {
                base.Write(writer);

                Int32 countStats = CountStats;
                if (0 < countStats)
                {
                    // Each array is created only when there is at least one entry, so empty lists
                    // leave no key at all.
                    IList<JsonObject> listStats = JsonObject.GetJsonArrayForWriting(writer, JsonSubKeyStats);
                    for (Int32 i = 0; i < countStats; i++)
                    {
                        Dictionary<String, JsonObject> dictionary = new Dictionary<String, JsonObject>();
                        _listStats[i].WriteDictionary(dictionary);
                        listStats.Add(new JsonObject(dictionary));
                    }
                }

                // If there are no items but response data exists, items are generated first and
                // stay on this instance. The network setting decides whether IPv6 addresses may be
                // kept.
                CreateItemsFromResponseData(MonitorNetworkData.IsIPv6Enabled);
                Int32 countItems = CountItems;
                if (0 < countItems)
                {
                    IList<JsonObject> listItems = JsonObject.GetJsonArrayForWriting(writer, JsonSubKeyItems);
                    for (Int32 i = 0; i < countItems; i++)
                    {
                        Dictionary<String, JsonObject> dictionary = new Dictionary<String, JsonObject>();
                        _listItems[i].WriteDictionary(dictionary);
                        listItems.Add(new JsonObject(dictionary));
                    }
                }
            }
        }
        /// <summary>
        /// Clears first so the result depends only on the input. A null reader leaves an empty
        /// group. Response data is not read here, so it stays cleared.
        /// </summary>
        public void ReadDictionary(IDictionary<String, JsonObject> reader)
        {
            Clear();
            _isReadFromApi = true;
            if (null == reader)
            {
                return;
            }
            base.Read(reader);

            IList<JsonObject> arrayStats = JsonObject.GetJsonArrayForReading(reader, JsonSubKeyStats);
            // A missing array counts as zero entries. Entries past 32 are ignored.
            Int32 countStats = (null != arrayStats) ? Math.Min(MaxStats, arrayStats.Count) : 0;
            if (0 < countStats)
            {
                for (Int32 index = 0; index < countStats; index++)
                {
                    DnsTraceDataLevelGroupStats stats = new DnsTraceDataLevelGroupStats();
                    stats.ReadDictionary(arrayStats[index].DictionaryObject);
                    _listStats.Add(stats);
                }
            }

            IList<JsonObject> arrayItems = JsonObject.GetJsonArrayForReading(reader, JsonSubKeyItems);
            Int32 countItems = (null != arrayItems) ? Math.Min(MaxItems, arrayItems.Count) : 0;
            if (0 < countItems)
            {
                for (Int32 index = 0; index < countItems; index++)
                {
                    DnsTraceDataLevelGroupItem item = new DnsTraceDataLevelGroupItem();
                    item.ReadDictionary(arrayItems[index].DictionaryObject);
                    _listItems.Add(item);
                }
            }

            AssignItemAssociations();
        }

        /// <summary>
        /// The compact keyed form. Unlike WriteDictionary, it includes response data under "RD".
        /// </summary>
        public override void Write(IDictionary<String, JsonObject> writer)
        {
            lock (_instanceLock)
            {
                base.Write(writer);

                CreateItemsFromResponseData(MonitorNetworkData.IsIPv6Enabled);
                new JsonSerializationBuilder(writer).AddEntry(JsonKeyStatsAbbr, _listStats)
                                                    .AddEntry(JsonKeyItemsAbbr, _listItems)
                                                    .AddEntry(JsonKeyResponseDataAbbr, _responseData);
            }
        }
        /// <summary>
        /// Missing lists or response data clear the current values rather than leaving earlier
        /// contents in place.
        /// </summary>
        public override void Read(IDictionary<String, JsonObject> reader)
        {
            _isReadFromApi = true;
            if (null == reader)
            {
                Clear();
                return;
            }

            base.Read(reader);
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            List<DnsTraceDataLevelGroupStats> stats;
            // The deserializer receives the caps directly, so stats and items are already limited
            // to 32 entries.
            deserializer.GetListWithObjects(JsonKeyStatsAbbr, out stats, null, MaxStats);
            if (null != stats)
            {
                _listStats = stats;
            }
            else
            {
                _listStats.Clear();
            }

            List<DnsTraceDataLevelGroupItem> item;
            deserializer.GetListWithObjects(JsonKeyItemsAbbr, out item, null, MaxItems);
            if (null != item)
            {
                _listItems = item;
            }
            else
            {
                _listItems.Clear();
            }

            DnsTraceResponseData response = deserializer.Get<DnsTraceResponseData>(JsonKeyResponseDataAbbr);
            if (null != response)
            {
                _responseData = response;
            }
            else
            {
                _responseData.Clear();
            }

            AssignItemAssociations();
        }
        #endregion
        #region Xml
        /// <summary>
        /// XML layout: a "Queries" element holding one "Query" child per stat, and a "Responses"
        /// element holding one "Response" child per item. Response data is not written.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            lock (_instanceLock)
            {
                base.Write(parent, document);

                Int32 countStats = CountStats;
                if (0 < countStats)
                {
                    XmlNode nodeStats = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyStats);
                    for (Int32 i = 0; i < countStats; i++)
                    {
                        XmlNode nodeCurrent = XmlUtility.GetXmlNodeForWriting(nodeStats, document, JsonSubKeyStat, false);
                        _listStats[i].Write(nodeCurrent, document);
                    }
                }

                // As in WriteDictionary, this may first generate items from the response data.
                CreateItemsFromResponseData(MonitorNetworkData.IsIPv6Enabled);
                Int32 countItems = CountItems;
                if (0 < countItems)
                {
                    XmlNode nodeItems = XmlUtility.GetXmlNodeForWriting(parent, document, JsonSubKeyItems);
                    for (Int32 i = 0; i < countItems; i++)
                    {
                        XmlNode nodeCurrent = XmlUtility.GetXmlNodeForWriting(nodeItems, document, JsonSubKeyItem, false);
                        _listItems[i].Write(nodeCurrent, document);
                    }
                }
            }
        }
        /// <summary>
        /// Clears first, then reads at most 32 matching child elements of each kind. Missing parent
        /// elements simply leave that list empty.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            Clear();
            _isReadFromApi = true;
            base.Read(parent);

            XmlNode nodeStats = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyStats);
            if (null != nodeStats)
            {
                XmlNodeList list = nodeStats.SelectNodes(JsonSubKeyStat);
                Int32 count = Math.Min(MaxStats, list.Count);
                for (Int32 index = 0; index < count; index++)
                {
                    DnsTraceDataLevelGroupStats stats = new DnsTraceDataLevelGroupStats();
                    stats.Read(list[index]);
                    _listStats.Add(stats);
                }
            }

            XmlNode nodeItems = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyItems);
            if (null != nodeItems)
            {
                XmlNodeList list = nodeItems.SelectNodes(JsonSubKeyItem);
                Int32 count = Math.Min(MaxItems, list.Count);
                for (Int32 index = 0; index < count; index++)
                {
                    DnsTraceDataLevelGroupItem item = new DnsTraceDataLevelGroupItem();
                    item.Read(list[index]);
                    _listItems.Add(item);
                }
            }

            AssignItemAssociations();
        }
        #endregion
        #region Monitor
        /// <summary>
        /// Builds an HTML key-value table with one row for stats and one for items. A row labelled
        /// "Response" is added only when response data is present.
        /// </summary>
        public override String GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter header = new HtmlWriter();
            header.TableKeyValueRecord("Stats", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listStats));
            header.TableKeyValueRecord("Items", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listItems));
            if (_responseData.HasData)
            {
                header.TableKeyValueRecord(JsonSubKeyItem, MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _responseData));
            }

            return header.ToString();
        }
        #endregion
        #region Equals
        /// <summary>
        /// The comparison is asymmetric: this instance's flags decide what counts. Items are
        /// compared only if this instance had items after its last read. Response data is ignored
        /// if this instance was read from a keyed or XML source. Example: after ReadDictionary with
        /// no items, two groups with equal stats compare equal whatever their items or response
        /// data.
        /// </summary>
        public Boolean Equals(DnsTraceDataLevelGroup other)
        {
            Boolean equals = base.Equals(other);
            equals = equals && CountStats.Equals(other.CountStats);
            equals = equals && (!_hasItemsAlready || CountItems.Equals(other.CountItems));
            equals = equals && (_isReadFromApi || _responseData.Equals(other._responseData));

            Int32 countItems;
            Int32 index;
            Int32 countStats = CountStats;
            // Stats must match pair by pair in list order. The earlier count check ensures the
            // other list has as many entries.
            if (equals && 0 < countStats)
            {
                index = 0;
                while (index < countStats)
                {
                    if (!_listStats[index].Equals(other._listStats[index]))
                    {
                        equals = false;
                        break;
                    }
                    index++;
                }
            }
            countItems = CountItems;
            if (equals && _hasItemsAlready && 0 < countItems)
            {
                index = 0;
                while (index < countItems)
                {
                    if (!_listItems[index].Equals(other._listItems[index]))
                    {
                        equals = false;
                        break;
                    }
                    index++;
                }
            }
            return equals;
        }
        #endregion

        /// <summary>
        /// Randomizes version and stats, then clears items and response data. Version 1 gets random
        /// items directly, since it has no response data. Version 2 and later get random response
        /// data and, depending on the HasItems parameter, items derived from it with IPv6 allowed.
        /// </summary>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Byte version = Version;
            RandomizeUtility.RandomizeCollection(_listStats, parameters, RandomizeUtility.TryGetValue(parameters, RandomizeCountStats));
            _listItems.Clear();
            _responseData.Clear();
            if (1 < version)
            {
                _responseData.Randomize(parameters);
                if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasItems))
                {
                    CreateItemsFromResponseData(true);
                }
            }
            else
            {
                RandomizeUtility.RandomizeCollection(_listItems, parameters, RandomizeUtility.TryGetValue(parameters, RandomizeCountItems));
            }
        }

        /// <summary>
        /// Checks the base version, then each stat, each item and the response data.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateListVersion(_listStats);
            BinaryFileUtility.ValidateListVersion(_listItems);
            _responseData.ValidateVersion();
        }
        #endregion

        #region Methods - Public
        /// <summary>
        /// A null argument throws. Otherwise the check is delegated to this group's response data.
        /// </summary>
        public Boolean AreAnswersTheSame(DnsTraceResponseData responseData)
        {
            if (null == responseData)
            {
                throw new ArgumentNullException(nameof(responseData));
            }
            return _responseData.AreAnswersTheSame(responseData);
        }
        public Boolean AreItemsTheSame(DnsTraceDataLevelGroup group)
        {
            return AreItemsTheSame(group.ListItems);
        }

        ///<summary>This should only be used for comparing IP Data Results items.</summary>
        public Boolean AreItemsTheSame(IList<DnsTraceDataLevelGroupItem> listItems)
        {
            Int32 index = 0;
            Int32 countItems = CountItems;
            Boolean areTheSame = countItems.Equals(listItems.Count);
            if (areTheSame && 0 < countItems)
            {
                while (index < countItems)
                {
                    if (!String.Equals(_listItems[index].Name, listItems[index].Name) || 
                        !String.Equals(_listItems[index].Info, listItems[index].Info))
                    {
                        areTheSame = false;
                        break;
                    }
                    index++;
                }
            }
            return areTheSame;
        }
        /// <summary>
        /// Counts items whose DnsType equals the given type. An empty list gives 0.
        /// </summary>
        public Int32 CountItemsByType(AvailableDnsTraceType type)
        {
            Int32 count = 0;

            Int32 countItems = _listItems.Count;
            for (Int32 index = 0; index < countItems; index++)
            {
                DnsTraceDataLevelGroupItem item = _listItems[index];
                if (item.DnsType == type)
                {
                    count++;
                }
            }

            return count;
        }
        /// <summary>
        /// Refuses the item and returns false once 32 items are held. An accepted item gets this
        /// group as its Group back-reference.
        /// </summary>
        public Boolean Add(DnsTraceDataLevelGroupItem item)
        {
            // The capacity check happens before the lock is taken.
            Boolean canAdd = (MaxItems > _listItems.Count);
            if (canAdd)
            {
                lock (_instanceLock)
                {
                    _listItems.Add(item);
                    item.Group = this;
                }
            }
            return canAdd;
        }
        public Boolean Add(DnsTraceDataLevelGroupStats stats)
        {
            Boolean canAdd = (MaxStats > _listStats.Count);
            if (canAdd)
            {
                lock (_instanceLock)
                {
                    _listStats.Add(stats);
                }
            }
            return canAdd;
        }
        /// <summary>
        /// Stops at the first refused item and returns false, and earlier items stay added.
        /// Example: with 30 items held, adding 5 adds 2 and returns false.
        /// </summary>
        public Boolean Add(IList<DnsTraceDataLevelGroupItem> listItems)
        {
            Boolean result = true;
            foreach (DnsTraceDataLevelGroupItem item in listItems)
            {
                if (!Add(item))
                {
                    result = false;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Calling ClearItems inside the lock is fine because C# locks are reentrant on the same
        /// thread.
        /// </summary>
        public void Clear()
        {
            lock (_instanceLock)
            {
                _listStats.Clear();
                ClearItems();
                _responseData.Clear();
            }
        }
        public void ClearItems()
        {
            lock (_instanceLock)
            {
                _listItems.Clear();
            }
        }
        /// <summary>
        /// Resets timing values on each stat but keeps the stats themselves.
        /// </summary>
        public void ClearLookupTimes()
        {
            lock (_instanceLock)
            {
                Int32 countStats = CountStats;
                for (Int32 index = 0; index < countStats; index++)
                {
                    _listStats[index].ClearTimings();
                }
            }
        }
        #endregion

        #region Methods - Private
        /// <summary>
        /// This method should only be called after the _responseData.ListItems and _listItems have been filled
        /// </summary>
        private void AssignItemAssociations()
        {
            // Records whether items exist. Equals relies on this flag later.
            _hasItemsAlready = (0 < _listItems.Count);
            // Linking needs response data, so items are linked and their answers looked up only
            // when both items and response data are present.
            if (_hasItemsAlready && _responseData.HasData)
            {
                lock (_instanceLock)
                {
                    foreach (DnsTraceDataLevelGroupItem item in _listItems)
                    {
                        item.Group = this;
                        item.LookupAssociatedAnswer();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing if items already exist or there is no response data, so repeated calls from
        /// the writers are harmless.
        /// </summary>
        public void CreateItemsFromResponseData(Boolean allowIPv6)
        {
            if ((0 < _listItems.Count) || !_responseData.HasData)
            {
                return;
            }

            // Items are keyed by the record's Info, with null treated as an empty string, so
            // several records with the same Info produce one item.
            Dictionary<String, DnsTraceDataLevelGroupItem> dictionaryNameItems = new Dictionary<String, DnsTraceDataLevelGroupItem>();
            DnsTraceDataLevelGroupItem lastItem;
            Int32 countAnswers = _responseData.CountAnswers;
            DnsTraceResponseRecordAnswer answer;
            String answerInfo;
            // Increases once per created item, giving items the creation order 0, 1, 2 and so on.
            // With the 32-item cap, the 33rd creation is refused, so the value never exceeds 33
            // and cannot wrap.
            Byte outerResolvedOrder = 0;
            Boolean isAtLimit = false;
            for (Int32 i = 0; i < countAnswers && !isAtLimit; i++)
            {
                answer = _responseData.ListAnswers[i];
                answerInfo = answer.Info ?? String.Empty;
                if (!dictionaryNameItems.TryGetValue(answerInfo, out lastItem))
                {
                    lastItem = answer.CreateGroupItem(outerResolvedOrder++);
                    if (Add(lastItem))
                    {
                        dictionaryNameItems.Add(answerInfo, lastItem);
                    }
                    else
                    {
                        isAtLimit = true;
                    }
                }
            }

            // Authority records are scanned after answers and use the same dedup and limit rules.
            Int32 countAuthorities = _responseData.CountAuthorities;
            for (Int32 i = 0; i < countAuthorities && !isAtLimit; i++)
            {
                answer = _responseData.ListAuthorities[i];
                answerInfo = answer.Info ?? String.Empty;
                // Skip SOA authority entries once any item has been recorded
                if ((_listItems.Count == 0) || (answer.DnsType != AvailableDnsTraceType.TypeSoaRecord))
                {
                    if (!dictionaryNameItems.TryGetValue(answerInfo, out lastItem))
                    {
                        lastItem = answer.CreateGroupItem(outerResolvedOrder++);
                        if (Add(lastItem))
                        {
                            dictionaryNameItems.Add(answerInfo, lastItem);
                        }
                        else
                        {
                            isAtLimit = true;
                        }
                    }
                }
            }

            // Additional records never add items. They only supply addresses for items already
            // created. This loop runs even after the cap was reached.
            Int32 countAdditionals = _responseData.CountAdditionals;
            for (Int32 i = 0; i < countAdditionals; i++)
            {
                answer = _responseData.ListAdditionals[i];
                // The additional record's Name is lowercased, but the keys are Info strings as
                // stored. A match therefore needs the stored Info to be lower case.
                if (dictionaryNameItems.TryGetValue(answer.Name.ToLower(), out lastItem))
                {
                    // Because && binds tighter than ||, there are two cases. Either the item has
                    // no address and the record is A, AAAA or A6. Or the item holds an IPv6
                    // address, IPv6 is not allowed, and the record is A, so the IPv4 address
                    // replaces it.
                    if ((null == lastItem.Address) &&
                        ((answer.DnsType == AvailableDnsTraceType.TypeARecord) || 
                        (answer.DnsType == AvailableDnsTraceType.TypeAaaaRecord)  ||
                        (answer.DnsType == AvailableDnsTraceType.TypeA6Record)) ||
                        ((lastItem.Address != null) && 
                        (lastItem.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6) && 
                        !allowIPv6 && 
                        (answer.DnsType == AvailableDnsTraceType.TypeARecord))
                        )
                    {
                        IPAddress ip;
                        // If the record text does not parse as an address, the item's existing
                        // address is kept.
                        if (IPAddress.TryParse(answer.Info.ToString(), out ip))
                        {
                            lastItem.Address = ip;
                        }
                    }
                }
            }

            lock (_instanceLock)
            {
                if (1 < _listItems.Count)
                {
                    // Sorted with the items' own default comparison, so the final order can differ
                    // from creation order.
                    _listItems.Sort();
                }
            }
        }
        #endregion

        #region Handle instances where the _instanceLock is null.
        /// <summary>
        /// Deserializers that skip constructors and field initializers can leave the lock null.
        /// This runs before the members are filled and recreates it.
        /// </summary>
        [OnDeserializing()]
        public void OnDeserializing(StreamingContext context)
        {
            if (null == _instanceLock)
            {
                _instanceLock = new object();
            }
        }
        #endregion
    }
}
