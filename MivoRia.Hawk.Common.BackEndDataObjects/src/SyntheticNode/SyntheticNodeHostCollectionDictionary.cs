#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;

using System.Runtime.Serialization;

using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.IO;

using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// class <c>SyntheticNodeHostCollectionDictionary</c>.
    /// </summary>
    /// <remarks>
    /// Hosts are at most 256 char long. If each host is 255 char long, and all 255 use JSON UTF-8 encoding into 1 to 6 byteslong, and since 128 * 6 * 255 = 195,84 KB, this leaves plenty room for metrics and overhead.
    /// </remarks>
    [Serializable]
    [CPDataContract(70)]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    public class SyntheticNodeHostCollectionDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeHostCollectionDictionary>, IJsonReaderWriter, IRandomize
    {
        #region Public Member Variables
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public static readonly string ReservedOtherBlacklistedHost = string.Empty; // XML pure tag content requires it to be empty

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const byte CurrentVersionValue = 1;
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);

        public const string ClassName = "SyntheticNodeHostCollectionDictionary";

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const string RandomizeVersionKey = "SyntheticNodeHostCollectionDictionary.Version";
        public const string RandomizeCountKey = "SyntheticNodeHostCollectionDictionary.Count";
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 20);

        /// <summary>
        /// We hardcap to 128 -- which includes bottom collection and default one
        /// </summary>
        public const int MaxHostCollections = 128;

        // Each host is max 255.  If they are all full and UTF - 6 encoded, then 255 * 6 * 128(alerts) = 195,840 bytes.  This leaves plenty of room.
        private const int DictionaryHostCollectionsMaxItems = 255;

        #region JSON
        internal const string JsonKeyHostCollections = "HostCollections";
        private const string JsonKeyHostCollectionsAbbr = "HC";
        private const byte ByteKeyHostCollections = 1;
        #endregion
        #endregion
        #region Private Member Variables
        private SortedDictionary<string, SyntheticNodeHostCollectionData> _dictionaryHostCollections = new SortedDictionary<string, SyntheticNodeHostCollectionData>();
        #endregion
        #region Public Accessors
        #region Read/Write Accessors

        /// <summary>
        /// Name(string)->Collection(SyntheticNodeHostCollectionData) Dictionary
        /// </summary>
        [CPMember(ByteKeyHostCollections, JsonKey = JsonKeyHostCollectionsAbbr, Max = DictionaryHostCollectionsMaxItems, SerializeDictionaryValues = "KeyString", IsNullable = false)]
        [DataMember]
        public SortedDictionary<string, SyntheticNodeHostCollectionData> DictionaryHostCollections
        {
            get { return _dictionaryHostCollections; }
            // The value is stored as given, with no copy and no null check. A null here makes
            // Count and the other members throw.
            set { _dictionaryHostCollections = value; } // top level de-serializer use only! replaces existing parent object
        }

        /// <summary>
        /// Number of Hosts.  
        /// </summary>
        public int Count
        {
            get { return _dictionaryHostCollections.Count; }
        }

        public int CountRequestFailures
        {
            get
            {
                int total = 0;
                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
                {
                    // The sum is taken over all groups, including the overflow group.
                    total += iter.Value.CountRequestFailures;
                }
                return total;
            }
        }
        #endregion
        #endregion

        #region Constructors and Destructor
        /// <summary>
        /// Default Constructor
        /// </summary>
        public SyntheticNodeHostCollectionDictionary() : base()
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="copyFrom">Object to copy from</param>
        public SyntheticNodeHostCollectionDictionary(SyntheticNodeHostCollectionDictionary copyFrom) : base(copyFrom)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in copyFrom._dictionaryHostCollections)
            {
                // Each group is deep-copied, so changing the clone never touches the source
                // groups.
                _dictionaryHostCollections.Add(iter.Key, new SyntheticNodeHostCollectionData(iter.Value));
            }
        }

        /// <summary>
        /// Storing BIG string hosts is expensive so I have need ot sotre their hash keys for now until the next protocol change
        /// </summary>
        /// <param name="copyFrom"></param>
        /// <param name="storeNameByHashDJB2"></param>
        public SyntheticNodeHostCollectionDictionary(SyntheticNodeHostCollectionDictionary copyFrom, bool storeNameByHashDJB2) : base(copyFrom)
        {
            SyntheticNodeHostCollectionData copyHostData;
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in copyFrom._dictionaryHostCollections)
            {
                copyHostData = new SyntheticNodeHostCollectionData(iter.Value);
                // With hashing on, each copied group gets its name hash computed and is marked to
                // store the name by hash. The dictionary key is still the full name taken from the
                // source.
                if (storeNameByHashDJB2)
                {
                    copyHostData.UpdateNameHash(false, true);
                    copyHostData.StoreNameByHash = true;
                }
                _dictionaryHostCollections.Add(iter.Key, copyHostData);
            }
        }

        /// <summary>
        /// Note ATM we ignore the version so it is only possible to have one dumb version.
        /// </summary>
        /// <param name="version"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        #endregion

        #region Implementation of IComparable
        private static int CompareHostCollectionDataDescedingByImpactTime(SyntheticNodeHostCollectionData data1, SyntheticNodeHostCollectionData data2)
        {
            // Arguments are swapped (data2 before data1) to sort descending.
            int retVal = data2.ImpactTimeMSec.GetValueOrDefault().CompareTo(data1.ImpactTimeMSec.GetValueOrDefault());
            return retVal;
        }
        #endregion
        #region Public Properties
        /// <summary>
        /// Version 
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        public byte JsonVersion
        {
            get { return CurrentVersionValue; }
        }

        public SyntheticNodeHostCollectionData this[string name]
        {
            get
            {
                SyntheticNodeHostCollectionData ret;
                // A null name looks up the empty-name group, the same key Add uses for null. A
                // missing name returns null and does not throw.
                _dictionaryHostCollections.TryGetValue(name == null ? string.Empty : name, out ret);
                return ret;
            }
        }
        #endregion
        #region ToString
        /// <summary>
        /// Return a string form of this object.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
            {
                // Entries are separated by CRLF with no trailing separator. An empty dictionary
                // gives an empty string.
                if (0 < sb.Length)
                {
                    sb.Append("\r\n");
                }
                sb.Append(iter.Value.ToString());
            }
            return sb.ToString();
        }
        #endregion
        #region Implementation of ICloneable
        /// <summary>
        /// Make a copy of this object.
        /// </summary>
        /// <returns>Copy of the object this is called on</returns>
        public object Clone()
        {
            return new SyntheticNodeHostCollectionDictionary(this);
        }
        #endregion
        #region Implementation of IBinarySerializer
        #region Serialize

        /// <summary>
        /// Write this object out.
        /// </summary>
        /// <param name="writer">The writer to use</param>
        /// <exception cref="MivoRia.Common.Core.IO.CPSerializationException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The record layout is the base fields, then the dictionary, then an end marker. Read
            // must consume them in the same order.
            BinaryFileUtility.WriteDictionary1(writer, _dictionaryHostCollections);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }
        #endregion
        #region De-Serialize

        /// <summary>
        /// Read into this object.
        /// </summary>
        /// <param name="reader">The reader to read from</param>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            BinaryFileUtility.ReadDictionary1(reader, _dictionaryHostCollections);
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion
        #endregion
        #region Implementation of IJsonWriter
        #region Serialize

        /// <summary>
        /// Write into an object for writing.
        /// </summary>
        /// <param name="writer">The JsonObject to write too, already created</param>
        /// <exception cref="MivoRia.Common.Core.IO.CPSerializationException"></exception>
        /// <exception cref="System.IO.IOException"></exception>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
            WriteDictionary(dictionary);
            writer = new JsonObject(dictionary);
        }
        #endregion
        #region De-Serialize
        /// <summary>
        /// Read from an object that was just read.
        /// </summary>
        /// <param name="reader">The JsonObject to read from</param>
        public void Read(JsonObject reader)
        {
            // Read replaces the content rather than merging into it. The binary Read does not
            // clear first and relies on ReadDictionary1 to fill the dictionary.
            Clear();
            ReadDictionary(reader.DictionaryObject);
        }
        #endregion
        #endregion
        #region Implementation of IMonitorSerialize
        private void WriteDictionary(IDictionary<string, JsonObject> dictionary)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> pair in _dictionaryHostCollections)
            {
                pair.Value.Write(dictionary);
            }
        }

        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // A null or empty JSON dictionary leaves the collection as it is; the public Read
            // callers have already cleared it.
            if (dictionary != null && dictionary.Count > 0)
            {
                SyntheticNodeHostCollectionData pair;
                foreach (KeyValuePair<string, JsonObject> children in dictionary)
                {
                    pair = new SyntheticNodeHostCollectionData(children.Key);
                    pair.ReadDictionary(children.Value.DictionaryObject);
                    // The key comes from the group's Name after reading, not from the JSON key. If
                    // two entries end up with the same Name, the last one read wins.
                    _dictionaryHostCollections[pair.Name] = pair;
                }
            }
        }
        #endregion
        #region Implementation of IMonitorSerialize
        /// <summary>
        /// Write this object to a memory stream
        /// </summary>
        /// <param name="writer">The dictionary to write varables out too.</param>
        /// <exception cref="System.IO.IOException">Any error writing into the JsonObject</exception>
        /// <exception cref="System.ArgumentException">Any bad JsonObject created.</exception>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            IDictionary<string, JsonObject> dictionary = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyHostCollections);
            WriteDictionary(dictionary);
        }

        /// <summary>
        /// Read this object from a dictionary
        /// </summary>
        /// <param name="reader">The dictionary to read varables from.</param>
        /// <exception cref="System.IO.IOException">Any error accessing the JsonObject (like missing)</exception>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            IDictionary<string, JsonObject> dictionary = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyHostCollections);
            ReadDictionary(dictionary);
        }
        #endregion
        #region Implementation of IXmlWriter
        #region Serialize
        /// <summary>
        /// Write to a xml node
        /// </summary>
        /// <param name="parent">The parent node to make sub node for</param>
        /// <param name="document">The parent Document the node belongs too</param>
        /// <exception cref="System.ArgumentException">If the document or parent handle don't fit together.</exception>
        /// <exception cref="System.Xml.XmlException">If the xml document or parent handle appear invalid.</exception>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Write(XmlNode parent, XmlDocument document)
        {
            XmlNode node = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyHostCollections);
            WriteChildren(node, document);
        }

        /// <summary>
        /// Process all the children of this root node for writing.
        /// </summary>
        /// <param name="nodeHostCollections">The root node to process children for.</param>
        /// <param name="document">The Document the node belongs too</param>
        /// <exception cref="System.ArgumentException">Any bad variable combination</exception>
        /// <exception cref="System.Xml.XmlException">If the xml document or parent handle appear invalid.</exception>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void WriteChildren(XmlNode nodeHostCollections, XmlDocument document)
        {
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
            {
                iter.Value.Write(nodeHostCollections, document);
            }
        }
        #endregion
        #region De-Serialize
        /// <summary>
        /// Read from a Xml node object
        /// </summary>
        /// <param name="parent">The node being read</param>
        /// <exception cref="System.ArgumentException">If the node is not correct type, or incorrect value.</exception>
        /// <exception cref="System.Xml.XmlException">If the xml node value is incorrect or doesn't exist.</exception>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Read(XmlNode parent)
        {
            // Cleared before the lookup, so a missing HostCollections node leaves the dictionary
            // empty.
            Clear();
            XmlNode nodeHostCollections = XmlUtility.GetXmlNodeForReading(parent, JsonKeyHostCollections);
            if (nodeHostCollections != null)
            {
                ReadChildren(nodeHostCollections);
            }
        }

        /// <summary>
        /// Process all the children of the root node provided
        /// </summary>
        /// <param name="nodeHostCollections">The root node to process all the children of</param>
        /// <exception cref="System.ArgumentException">Any invalid variable combination, or contains link and non-link children.</exception>
        /// <exception cref="System.Xml.XmlException">Any invalid node value or invalid document structure.</exception>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void ReadChildren(XmlNode nodeHostCollections)
        {
            XmlNodeList nodeHostCollectionList = nodeHostCollections.SelectNodes("HostCollection");
            int hostCollectionNodeCount = nodeHostCollectionList.Count;
            if (0 < hostCollectionNodeCount)
            {
                SyntheticNodeHostCollectionData parseData;
                XmlNode node;
                for (int index = 0; index < hostCollectionNodeCount; index++)
                {
                    node = nodeHostCollectionList[index];
                    parseData = new SyntheticNodeHostCollectionData();
                    parseData.ReadNode(node);
                    // Keyed by the Name read from the node. A repeated HostCollection name
                    // overwrites the earlier entry instead of throwing.
                    _dictionaryHostCollections[parseData.Name] = parseData;
                }
            }
        }
        #endregion
        #endregion
        #region Implementation of IMonitorSerialize
        /// <summary>
        /// Get Monitor Content form
        /// </summary>
        /// <param name="format">The monitor format we want</param>
        /// <returns>A string with appropriate format for monitor display</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Count", Count);
            writer.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryHostCollections));
            return writer.ToString();
        }
        #endregion
        #region Implementation of IEquatable
        /// <summary>
        /// Compare this object to another to see if they are equal.
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(SyntheticNodeHostCollectionDictionary other)
        {
            // Equal counts plus every key of this side found in the other with an equal group
            // means both sides hold the same key set. With zero groups, only the base comparison
            // and the counts decide.
            bool retVal = base.Equals(other) && Count.Equals(other.Count);
            int count = Count;
            if (retVal && 0 < count)
            {
                SyntheticNodeHostCollectionData hostCollection;
                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
                {
                    // Only the first mismatch matters, so the loop stops there.
                    retVal = other._dictionaryHostCollections.TryGetValue(iter.Key, out hostCollection) && hostCollection.Equals(iter.Value);
                    if (!retVal) break;
                }
            }
            return retVal;
        }
        #endregion
        #region Implementation of IRandomize
        /// <summary>
        /// Randomize from known values
        /// </summary>
        /// <param name="parameters">The randomization selection parameters that match the names in SelectionParameters</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn before parameters is checked for null, so RandomByte is handed
            // the argument exactly as passed in.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            if (parameters == null)
            {
                parameters = new Dictionary<string, RandomizeParameter>();
            }
            // Randomized groups are always forced not to store names by hash. A null parameters
            // argument is replaced with a new dictionary so this entry can be set; a dictionary
            // passed in by the caller is changed in place.
            parameters["SyntheticNodeHostCollectionData.StoreNameByHash"] = FalseBooleanRandomizeParameter.Instance;

            // The group count is drawn from RandomizeCount, 1 to 20, which stays under
            // MaxHostCollections.
            RandomizeUtility.RandomizeDictionary(_dictionaryHostCollections, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCount));
        }
        #endregion
        #region Implementation of IBinarySerializerVersionValidator
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryHostCollections);
        }
        #endregion
        #region Public Methods - Measurement Aggregation

        #region Testpoint Aggregation Method
        /// <summary>
        /// This method is applicable only for Synthetic Waterfall TR.
        /// </summary>
        /// <param name="measurement"></param>
        /// <param name="metricType"></param>
        /// <param name="helperData"></param>
        /// <param name="name">Url Descriptions will be added to proper instances collections based on request/response names.</param>
        /// <returns></returns>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData, string name)
        {
            bool retVal=false;
            SyntheticNodeHostCollectionData hostCollection;
            // A name with no group is ignored and returns false; no group is created here, unlike
            // Add.
            if (_dictionaryHostCollections.TryGetValue(name, out hostCollection))
            {
                retVal = hostCollection.AggregateMeasurement(measurement, metricType, helperData);
            }
            return retVal;
        }
        #endregion
        #endregion

        #region Triggered Alert Utility
        public List<SyntheticNodeTriggeredAlertBottleneckData> GetTopBottlenecks(int top)
        {
            int countItems = Count;
            // Returns null rather than an empty list when there are no groups or top is not
            // positive. The same holds when no group has a positive impact, so callers must check
            // for null.
            if (countItems == 0 || top<=0)
                return null;


            List<SyntheticNodeHostCollectionData> items = new List<SyntheticNodeHostCollectionData>(countItems);
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
            {
                items.Add(iter.Value);
            }
            // Sorted by ImpactTimeMSec descending, with a missing value counted as zero. Example:
            // impacts 300, null and 120 sort as 300, 120, null.
            items.Sort(CompareHostCollectionDataDescedingByImpactTime);
            // Clamped so indexing stays in range. Example: top 10 with 4 groups takes at most 4.
            if (top > countItems)
                top = countItems;
            List < SyntheticNodeTriggeredAlertBottleneckData > values = new List<SyntheticNodeTriggeredAlertBottleneckData>(top);
            SyntheticNodeHostCollectionData iter2;
            for (int index = 0; index < top; index++)
            {
                iter2 = items[index];
                // Because the list is sorted descending, the first item with zero, negative or
                // missing impact ends the loop; every later item has no positive impact either.
                if (0 >= iter2.ImpactTimeMSec.GetValueOrDefault())
                    break;
                values.Add(new SyntheticNodeTriggeredAlertBottleneckData(iter2));
            }
            if (values.Count == 0)
                values = null;
            return values;
        }
        #endregion

        #region Public Method - Add(...)

        /// <summary>
        /// Adds a metric to the group identified by name.  Creates the group if it does not exist.  
        /// </summary>
        /// <param name="name">The collection name this value belongs too.</param>
        /// <param name="metric">The metric to add</param>
        public void Add(string name, SyntheticNodeWaterfallMetric metric)
        {
            if (name == null)
            {
                // Null is stored under the empty-name key so the SortedDictionary never gets a
                // null key, which it would reject.
                name = string.Empty;
            }
            SyntheticNodeHostCollectionData hostCollection;
            if (!_dictionaryHostCollections.TryGetValue(name, out hostCollection))
            {
                // Check if Adding this value will cause too many collection to exist, if so so default to the "other" collection.
                // Will always do something with the data in either case.  Need to ignore IsNullorEmpty as the Default Collection
                // needs to happen first
                if (MaxHostCollections>_dictionaryHostCollections.Count || String.IsNullOrEmpty(name))
                {
                    hostCollection = new SyntheticNodeHostCollectionData(name == null ? string.Empty : name);
                    _dictionaryHostCollections.Add(name, hostCollection);
                }
                else
                {
                    Add(ReservedOtherBlacklistedHost, metric);
                }
            }
                
            if(hostCollection!=null)
            {
                hostCollection.Add(metric);
            }
        }


        internal bool Add(SyntheticNodeHostCollectionData hostCollection)
        {
            string name = hostCollection.Name;
            SyntheticNodeHostCollectionData existing;
            // Returns false for a name already present, or for a new non-empty name once the cap
            // is reached. The passed object is stored as is, not copied, so later changes to it
            // show up in this dictionary.
            bool retVal = !_dictionaryHostCollections.TryGetValue(name, out existing) && (MaxHostCollections > _dictionaryHostCollections.Count || String.IsNullOrEmpty(name));
            if (retVal)
            {
                _dictionaryHostCollections.Add(name, hostCollection);
            }
            return retVal;
        }
        #endregion
        /// <summary>
        /// Clears all the data in the dictionary
        /// </summary>
        public void Clear()
        {
            _dictionaryHostCollections.Clear();
        }


        #region Public Method - Aggregate(...) and FinalizeResults()

        /// <summary>
        /// Adds data from other collections to this collection.
        /// </summary>
        /// <param name="other">The other collection that contains data that needs to be added to this one</param>
        /// <param name="storeNameByHashDJB2"></param>
        public void Aggregate(SyntheticNodeHostCollectionDictionary other, bool storeNameByHashDJB2)
        {
            SyntheticNodeHostCollectionData mine, otherCopy;
            string name;
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> theirs in other._dictionaryHostCollections)
            {
                name = theirs.Key;
                // A copy is taken first so hashing the name, or merging into an existing group,
                // leaves the source run untouched.
                otherCopy = new SyntheticNodeHostCollectionData(theirs.Value);
                if (storeNameByHashDJB2)
                {
                    otherCopy.UpdateNameHash(false, true);
                    otherCopy.StoreNameByHash = true;
                }

                // Merging ignores MaxHostCollections, so aggregating many runs can leave more than
                // 128 groups. Groups found in both are merged through the copy, so the other
                // dictionary is never changed.
                if (!_dictionaryHostCollections.TryGetValue(name, out mine))
                {
                    _dictionaryHostCollections.Add(name, otherCopy);
                }
                else
                {
                    mine.Aggregate(otherCopy);
                }
            }
        }


        /// <summary>
        /// Once all values have been added, this is called to request each known collection do any final
        /// aggregation calculations
        /// </summary>
        public void FinalizeResults(int docCompleteTimeMSec, ref int wireTimeMSec, ref int clientTimeMSec)
        {
            // Each group finishes its own results before PrepareImpact reads them below, so this
            // loop must stay first.
            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> iter in _dictionaryHostCollections)
            {
                iter.Value.FinalizeResults();
            }

            // Both outputs are reset before any work, so a value passed in by the caller is never
            // carried over.
            wireTimeMSec = 0;
            clientTimeMSec = 0;
            // Impact is only worked out against a positive onLoad time. Otherwise both outputs
            // stay 0, and only the per-group FinalizeResults runs.
            if (0 < docCompleteTimeMSec)
            {
                // Track impact per host on time to onLoad
                IList<BaseZoneData.ImpactData> impactList = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);
                IList<BaseZoneData.ImpactData> wireClientList = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);
                SyntheticNodeHostCollectionData data;
                foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> hostIter in _dictionaryHostCollections)
                {
                    data = hostIter.Value;
                    // The same groups feed two lists. The false pass builds the onLoad impact list
                    // and the true pass builds the wire/client split that is then summed into
                    // wireTimeMSec and clientTimeMSec.
                    data.PrepareImpact(impactList, false);
                    data.PrepareImpact(wireClientList, true);
                }
                BaseZoneData.ImpactData.FinalizeImpactData(impactList);
                BaseZoneData.ImpactData.FinalizeWireClientTimings(wireClientList, ref wireTimeMSec, ref clientTimeMSec);
            }
        }
        #endregion
    }
}
