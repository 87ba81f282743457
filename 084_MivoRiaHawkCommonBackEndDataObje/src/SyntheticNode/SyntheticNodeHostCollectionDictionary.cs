/*
 * Keeps per-host collection data in a dictionary sorted by host name. Adding a waterfall metric or
 * a whole collection respects the MaxHostCollections cap, and once it is reached, new names go to
 * the empty-string key. Measurements reach a named collection through AggregateMeasurement, and
 * other dictionaries merge in through Aggregate. FinalizeResults finalizes every collection, then
 * builds impact data and wire and client timings from them. GetTopBottlenecks ranks collections by
 * ImpactTimeMSec. The same contents can be written and read as binary, JSON and XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [CPDataContract((ushort)70)]
    [DataContract]
    public class SyntheticNodeHostCollectionDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeHostCollectionDictionary>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SyntheticNodeHostCollectionDictionary";
        /// <summary>
        /// Key under which Add(string, SyntheticNodeWaterfallMetric) collects metrics for new hosts
        /// once the cap is reached; being empty, it always passes the cap check.
        /// </summary>
        public static readonly string ReservedOtherBlacklistedHost = string.Empty;

        public const string RandomizeVersionKey = "SyntheticNodeHostCollectionDictionary.Version";

        public const string RandomizeCountKey = "SyntheticNodeHostCollectionDictionary.Count";

        /// <summary>
        /// Limit on distinct named hosts for both Add overloads; the empty-name check lets one more
        /// entry in, so 128 named hosts plus the empty key gives 129 entries. The setter, the
        /// readers and Aggregate do not check this limit.
        /// </summary>
        public const int MaxHostCollections = 128;

        readonly static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        /// <summary>
        /// Randomize uses this parameter to pick how many entries RandomizeDictionary generates.
        /// </summary>
        readonly static RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 20);

        /// <summary>
        /// A SortedDictionary keeps enumeration in key order, so ToString, serialization and the
        /// Equals walk visit hosts sorted by name.
        /// </summary>
        SortedDictionary<string, SyntheticNodeHostCollectionData> _dictionaryHostCollections = new SortedDictionary<string, SyntheticNodeHostCollectionData>();

        internal const string JsonKeyHostCollections = "HostCollections";

        const string JsonKeyHostCollectionsAbbr = "HC";
        const byte ByteKeyHostCollections = 1;
        /// <summary>
        /// Item limit handed to the CPMember attribute on DictionaryHostCollections; it is separate
        /// from MaxHostCollections and is not checked by the Add methods.
        /// </summary>
        const int DictionaryHostCollectionsMaxItems = 255;

        public int Count
        {
            get 
            {
                return _dictionaryHostCollections.Count;
            }
        }

        /// <summary>
        /// Sums CountRequestFailures over all collections and is 0 when the dictionary is empty.
        /// </summary>
        public int CountRequestFailures
        {
            get
            {
                int count = 0;

                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
                {
                    count += item.Value.CountRequestFailures;
                }

                return count;
            }
        }

        [CPMember(ByteKeyHostCollections, JsonKey = JsonKeyHostCollectionsAbbr, Max = DictionaryHostCollectionsMaxItems, SerializeDictionaryValues = "KeyString", IsNullable = false)]
        [DataMember]
        public SortedDictionary<string, SyntheticNodeHostCollectionData> DictionaryHostCollections
        {
            get 
            {
                return _dictionaryHostCollections; 
            }
            set
            {
                _dictionaryHostCollections = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public byte JsonVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public SyntheticNodeHostCollectionDictionary()
        {
        }

        /// <summary>
        /// Builds a new SyntheticNodeHostCollectionData from each source value and keeps the source
        /// keys, so the two dictionaries do not share collection objects.
        /// </summary>
        public SyntheticNodeHostCollectionDictionary(SyntheticNodeHostCollectionDictionary copyFrom)
            :
            base((BaseVersionedData)copyFrom)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in copyFrom._dictionaryHostCollections)
            {
                _dictionaryHostCollections.Add(item.Key, new SyntheticNodeHostCollectionData(item.Value));
            }
        }

        /// <summary>
        /// Same copy as the other constructor, but when storeNameByHashDJB2 is true each copy has
        /// its name hash updated and StoreNameByHash set; the entries stay keyed by their original
        /// names.
        /// </summary>
        public SyntheticNodeHostCollectionDictionary(SyntheticNodeHostCollectionDictionary copyFrom, bool storeNameByHashDJB2)
            :
            base((BaseVersionedData)copyFrom)
        {
            SyntheticNodeHostCollectionData hostCollection;

            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in copyFrom._dictionaryHostCollections)
            {
                hostCollection = new SyntheticNodeHostCollectionData(item.Value);

                if (storeNameByHashDJB2)
                {
                    hostCollection.UpdateNameHash(false, true);

                    hostCollection.StoreNameByHash = true;
                }

                _dictionaryHostCollections.Add(item.Key, hostCollection);
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// The arguments are swapped in the comparison so that Sort puts larger impacts first, and
        /// a null impact counts as 0. For example, impacts 30 and 10 give 10.CompareTo(30), a
        /// negative value, so 30 sorts first.
        /// </summary>
        static int CompareHostCollectionDataDescedingByImpactTime(SyntheticNodeHostCollectionData data1, SyntheticNodeHostCollectionData data2)
        {
            return data2.ImpactTimeMSec.GetValueOrDefault().CompareTo(data1.ImpactTimeMSec.GetValueOrDefault());
        }

        /// <summary>
        /// Returns null for an unknown host instead of throwing; a null name is looked up as the
        /// empty-string key.
        /// </summary>
        public SyntheticNodeHostCollectionData this[string name]
        {
            get
            {
                SyntheticNodeHostCollectionData metric;

                _dictionaryHostCollections.TryGetValue(name ?? string.Empty, out metric);

                return metric;
            }
        }

        /// <summary>
        /// Joins each collection's text with CRLF in name order; with no entries the result is an
        /// empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
            {
                if (0 < text.Length)
                    text.Append("\r\n");

                text.Append(item.Value.ToString());
            }

            return text.ToString();
        }

        public object Clone()
        {
            return new SyntheticNodeHostCollectionDictionary(this);
        }

        #region Binary

        /// <summary>
        /// The base fields, then the dictionary, then the end-of-record marker; Read consumes them
        /// in the same order, so both methods must change together.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.WriteDictionary<string, SyntheticNodeHostCollectionData>(_dictionaryHostCollections);

            writer.WriteEndOfRecord();
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            reader.ReadDictionary<string, SyntheticNodeHostCollectionData>(_dictionaryHostCollections);

            reader.ReadEndOfRecord();
        }

        #endregion

        #region Json

        /// <summary>
        /// Every collection writes itself into one shared dictionary, and that dictionary becomes
        /// the resulting JSON object.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            WriteDictionary(dictionary);

            writer = new JsonObject(dictionary);
        }

        /// <summary>
        /// Clears first so only the incoming entries remain; the Read(IDictionary) overload below
        /// does not clear and instead overlays entries on what is already present.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();

            ReadDictionary(reader.DictionaryObject);
        }

        void WriteDictionary(IDictionary<string, JsonObject> dictionary)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
            {
                item.Value.Write(dictionary);
            }
        }

        void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // A null or empty input changes nothing.
            if ((dictionary != null) && (0 < dictionary.Count))
            {
                SyntheticNodeHostCollectionData hostCollection;

                foreach (KeyValuePair<string, JsonObject> item in dictionary)
                {
                    // The collection is seeded from the JSON key, then stored under its resulting
                    // Name, so a repeated name replaces the earlier entry. The cap is not checked
                    // here.
                    hostCollection = new SyntheticNodeHostCollectionData(item.Key);

                    hostCollection.ReadDictionary(item.Value.DictionaryObject);

                    _dictionaryHostCollections[hostCollection.Name] = hostCollection;
                }
            }
        }

        /// <summary>
        /// Nests the collections under a "HostCollections" entry inside the caller's dictionary,
        /// rather than writing them at the top level as Write(out JsonObject) does.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            IDictionary<string, JsonObject> dictionaryHostCollections = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyHostCollections);

            WriteDictionary(dictionaryHostCollections);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            IDictionary<string, JsonObject> dictionaryHostCollections = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyHostCollections);

            ReadDictionary(dictionaryHostCollections);
        }

        #endregion

        #region Xml

        /// <summary>
        /// The collections go inside a child node named "HostCollections", which Read(XmlNode)
        /// looks up again.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            XmlNode nodeHostCollections = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHostCollections);

            WriteChildren(nodeHostCollections, document);
        }

        public void WriteChildren(XmlNode nodeHostCollections, XmlDocument document)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
            {
                item.Value.Write(nodeHostCollections, document);
            }
        }

        /// <summary>
        /// After clearing, a missing "HostCollections" node leaves the dictionary empty.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            Clear();

            XmlNode nodeHostCollections = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHostCollections);

            if (nodeHostCollections != null)
                ReadChildren(nodeHostCollections);
        }

        public void ReadChildren(XmlNode nodeHostCollections)
        {
            // The relative XPath selects only direct child elements named "HostCollection"; each
            // one becomes a collection keyed by the Name read from it, a repeated name overwrites,
            // and the cap is not applied.
            XmlNodeList nodeList = nodeHostCollections.SelectNodes("HostCollection");

            int count = nodeList.Count;

            if (0 < count)
            {
                SyntheticNodeHostCollectionData hostCollection;
                XmlNode node;

                for (int index = 0; index < count; index++)
                {
                    node = nodeList[index];

                    hostCollection = new SyntheticNodeHostCollectionData();

                    hostCollection.ReadNode(node);

                    _dictionaryHostCollections[hostCollection.Name] = hostCollection;
                }
            }
        }

        #endregion

        #region IMonitor

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Count", Count);
            writer.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter<string, SyntheticNodeHostCollectionData>(format, _dictionaryHostCollections));
            
            return writer.ToString();
        }

        #endregion

        #region IEquatable<SyntheticNodeHostCollectionDictionary>

        /// <summary>
        /// With equal counts and unique keys, checking that every key of this dictionary exists in
        /// other with an equal value is enough to prove both contain the same entries. The loop
        /// stops at the first mismatch.
        /// </summary>
        public bool Equals(SyntheticNodeHostCollectionDictionary other)
        {
            bool equals = base.Equals(other) && Count.Equals(other.Count);

            int count = Count;

            if (equals && (0 < count))
            {
                SyntheticNodeHostCollectionData metric;

                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
                {
                    equals = other._dictionaryHostCollections.TryGetValue(item.Key, out metric) && metric.Equals(item.Value);
                    if (!equals)
                    {
                        break;
                    }
                }
            }

            return equals;
        }

        #endregion 

        #region IRandomize

        /// <summary>
        /// Entries are forced to StoreNameByHash false, and this entry is written into the caller's
        /// parameters dictionary when one is given. The entry count is drawn from RandomizeCount.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            if (parameters == null)
                parameters = new Dictionary<string, RandomizeParameter>();

            parameters["SyntheticNodeHostCollectionData.StoreNameByHash"] = FalseBooleanRandomizeParameter.Instance;
            RandomizeUtility.RandomizeDictionary<string, SyntheticNodeHostCollectionData>(_dictionaryHostCollections, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCount));
        }

        #endregion

        /// <summary>
        /// Checks the base version and then the version of each stored collection.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();

            BinaryFileUtility.ValidateDictionaryValueOnlyVersion<string, SyntheticNodeHostCollectionData>(_dictionaryHostCollections);
        }

        /// <summary>
        /// Returns false without creating a collection when the name is unknown; the name is used
        /// as given, without the null-to-empty mapping the indexer applies.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, string name)
        {
            bool added = false;
            SyntheticNodeHostCollectionData hostCollection;

            if (_dictionaryHostCollections.TryGetValue(name, out hostCollection))
                added = hostCollection.AggregateMeasurement(measurement, metricType, helperData);

            return added;
        }

        /// <summary>
        /// Returns null when empty, when top is not positive, or when no collection has a positive
        /// impact. Otherwise it returns up to top bottlenecks in descending impact order. Example:
        /// impacts 50, 0 and 20 with top 5 clamp top to 3, sort to 50, 20, 0, and yield two items
        /// because the loop stops at 0.
        /// </summary>
        public List<SyntheticNodeTriggeredAlertBottleneckData> GetTopBottlenecks(int top)
        {
            int count = Count;

            if ((count == 0) || !(0 < top))
                return null;

            List<SyntheticNodeHostCollectionData> sortableList = new List<SyntheticNodeHostCollectionData>(count);
            List<SyntheticNodeTriggeredAlertBottleneckData> listBottlenecks;
            SyntheticNodeHostCollectionData item;

            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
            {
                sortableList.Add(pair.Value);
            }

            // List.Sort is not stable, so collections with equal impact may come out in any order.
            sortableList.Sort(CompareHostCollectionDataDescedingByImpactTime);

            if (count < top)
                top = count;

            listBottlenecks = new List<SyntheticNodeTriggeredAlertBottleneckData>(top);

            for (int index = 0; index < top; index++)
            {
                item = sortableList[index];

                // The list is sorted descending, so the first non-positive impact means none of
                // the remaining ones is positive either.
                if (0 < item.ImpactTimeMSec.GetValueOrDefault())

                    listBottlenecks.Add(new SyntheticNodeTriggeredAlertBottleneckData(item));
                else
                {
                    break;
                }
            }

            if (listBottlenecks.Count == 0)
                listBottlenecks = null;

            return listBottlenecks;
        }

        public void Clear()
        {
            _dictionaryHostCollections.Clear();
        }

        /// <summary>
        /// Appends the metric to the host's collection and creates the collection first if the host
        /// is new and the cap allows it. Example: with 128 named hosts present, a new name sends
        /// the metric to the ReservedOtherBlacklistedHost entry instead.
        /// </summary>
        public void Add(string name, SyntheticNodeWaterfallMetric metric)
        {
            SyntheticNodeHostCollectionData hostCollection;

            if (!_dictionaryHostCollections.TryGetValue(name ?? string.Empty, out hostCollection))
            {
                if ((MaxHostCollections > _dictionaryHostCollections.Count) || string.IsNullOrEmpty(name))
                {
                    hostCollection = new SyntheticNodeHostCollectionData(name ?? string.Empty);

                    // A null name is added under the empty-string key, matching the name given
                    // to the stored collection.
                    _dictionaryHostCollections.Add(name ?? string.Empty, hostCollection);
                }
                else
                {
                    // The recursive call always succeeds at creating or finding the empty key, so
                    // it recurses only once, and it adds the metric itself.
                    Add(ReservedOtherBlacklistedHost, metric);
                }
            }

            // After the overflow redirect, hostCollection is still null from the failed
            // TryGetValue, so this check keeps the metric from being added twice.
            if (hostCollection != null)
                hostCollection.Add(metric);
        }

        /// <summary>
        /// Inserts the given instance only when its name is absent and the cap allows it, and
        /// returns false otherwise; an existing entry is not merged or replaced.
        /// </summary>
        internal bool Add(SyntheticNodeHostCollectionData hostCollection)
        {
            string name = hostCollection.Name;

            SyntheticNodeHostCollectionData hostCollectionFound;
            bool added = !_dictionaryHostCollections.TryGetValue(name, out hostCollectionFound) && ((MaxHostCollections > _dictionaryHostCollections.Count) || string.IsNullOrEmpty(name));

            if (added)
                _dictionaryHostCollections.Add(name, hostCollection);

            return added;
        }

        /// <summary>
        /// Merges another dictionary by name. Each incoming entry is first rebuilt as a new
        /// instance, so other's objects are never stored here, and the cap is not applied.
        /// </summary>
        public void Aggregate(SyntheticNodeHostCollectionDictionary other, bool storeNameByHashDJB2)
        {
            SyntheticNodeHostCollectionData hostCollection, hostCollectionNew;
            string name;

            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in other._dictionaryHostCollections)
            {
                name = item.Key;

                hostCollectionNew = new SyntheticNodeHostCollectionData(item.Value);
                if (storeNameByHashDJB2)
                {
                    hostCollectionNew.UpdateNameHash(false, true);

                    hostCollectionNew.StoreNameByHash = true;
                }

                if (!_dictionaryHostCollections.TryGetValue(name, out hostCollection))
                    _dictionaryHostCollections.Add(name, hostCollectionNew);
                else hostCollection.Aggregate(hostCollectionNew);                    
            }
        }

        /// <summary>
        /// Finalizes every collection before any impact work starts. Each collection then feeds two
        /// impact lists through PrepareImpact, with the flag false for the first list and true for
        /// the second. The first list is finalized as impact data, and the second produces the wire
        /// and client timings.
        /// </summary>
        public void FinalizeResults(int docCompleteTimeMSec, ref int wireTimeMSec, ref int clientTimeMSec)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
            {
                item.Value.FinalizeResults();
            }

            // Outputs start at 0, so callers get 0 for both when docCompleteTimeMSec is not
            // positive.
            wireTimeMSec = 0;
            clientTimeMSec = 0;

            if (0 < docCompleteTimeMSec)
            {
                IList<BaseZoneData.ImpactData> resourceImpactDataList = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);
                IList<BaseZoneData.ImpactData> resourceTypeImpactDataList = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);
                SyntheticNodeHostCollectionData hostCollection;

                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
                {
                    hostCollection = item.Value;

                    hostCollection.PrepareImpact(resourceImpactDataList, false);
                    hostCollection.PrepareImpact(resourceTypeImpactDataList, true);
                }

                BaseZoneData.ImpactData.FinalizeImpactData(resourceImpactDataList);
                BaseZoneData.ImpactData.FinalizeWireClientTimings(resourceTypeImpactDataList, ref wireTimeMSec, ref clientTimeMSec);
            }
        }
    }
}
