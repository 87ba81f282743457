/*
 * Keeps per-tag-type synthetic node data in a SortedDictionary keyed by AvailableTagType, together
 * with a running redirect count, and moves it between binary, JSON and XML forms. It also supports
 * cloning, equality, randomization, monitor output and merging. Metrics arrive through Add, which
 * adds to the redirect count and routes each metric to its tag-type entry, holding new entries to
 * MaxTagTypes and sending any overflow to the reserved entry 0. Aggregate merges another
 * dictionary, and AggregateMeasurement feeds one measurement from either the redirect count or one
 * tag type's entry. FinalizeResults closes each entry and then works out impact against a
 * document-complete time. Every member reads or writes the same two fields, _countRedirects and
 * _dictionaryTagTypes.
 */
#region Using Directives

using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;

#endregion Using Directives

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    /// <summary>
    /// Only CountRedirects and DictionaryTagTypes carry DataMember, so data-contract serialization
    /// carries the redirect count and the entries. The derived Count and CountRequestFailures are
    /// left out.
    /// </summary>
    [Serializable]
    [DataContract]
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    public class SyntheticNodeTagTypeDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeTagTypeDictionary>, IJsonReaderWriter, IRandomize {
        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const byte CurrentVersionValue = 1;

        public const string ClassName = "SyntheticNodeTagTypeDictionary";

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const string RandomizeVersionKey = ClassName + "." + StringConstants.Version;

        public const string RandomizeCountKey = ClassName + ".Count";
        public const string RandomizeCountRedirectsKey = ClassName + ".CountRedirects";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Supplies the number of entries Randomize asks RandomizeDictionary to create, bounded by
        /// 1 and 5 unless the parameters override it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 5);
        private static readonly RandomizeParameter RandomizeCountRedirects = new RandomizeParameter(RandomizeCountRedirectsKey, 0, 20);

        /// <summary>
        /// Both Add overloads refuse a new non-reserved tag type once this many entries exist. The
        /// reserved entry 0 is exempt, so through Add the dictionary reaches at most 65 entries.
        /// Aggregate and the readers do not check this limit.
        /// </summary>
        public const int MaxTagTypes = 64;
        public const int ReservedOtherTagTypeId = 0;
        /// <summary>
        /// The same name serves as the JSON wrapper key and the XML wrapper element, so both
        /// formats nest the entries under "TagTypes".
        /// </summary>
        internal const string JsonKeyTagTypes = "TagTypes";
        private const string JsonKeyRedirects = "Redirects";
        private short _countRedirects = 0;

        public int Count {
            get { return _dictionaryTagTypes.Count; }
        }

        [DataMember]
        public short CountRedirects {
            get { return _countRedirects; }
            set { _countRedirects = value; }
        }

        /// <summary>
        /// Recomputed on every access by summing the request-failure count of each entry, so it
        /// costs one pass over the dictionary and returns 0 when the dictionary is empty.
        /// </summary>
        public int CountRequestFailures {
            get {
                int count = 0;
                foreach (var pair in _dictionaryTagTypes) {
                    count += pair.Value.CountRequestFailures;
                }

                return count;
            }
        }

        [DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227")]
        public SortedDictionary<AvailableTagType, SyntheticNodeTagTypeData> DictionaryTagTypes {
            // The setter stores the given dictionary reference itself, so later changes through
            // either reference are shared.
            get { return _dictionaryTagTypes; }
            set { _dictionaryTagTypes = value; }
        }

        private SortedDictionary<AvailableTagType, SyntheticNodeTagTypeData> _dictionaryTagTypes = new SortedDictionary<AvailableTagType, SyntheticNodeTagTypeData>();

        #region Additional Parameters

        public SyntheticNodeTagTypeDictionary() {
        }

        /// <summary>
        /// Deep copy: each entry is rebuilt through the SyntheticNodeTagTypeData copy constructor,
        /// so changing the clone's entries leaves the source untouched. The enum keys are values.
        /// </summary>
        public SyntheticNodeTagTypeDictionary(SyntheticNodeTagTypeDictionary copyFrom)
            : base(copyFrom) {
            _countRedirects = copyFrom._countRedirects;

            foreach (var pair in copyFrom._dictionaryTagTypes) {
                _dictionaryTagTypes.Add(pair.Key, new SyntheticNodeTagTypeData(pair.Value));
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Additional Parameters

        #region BaseVersionedData Interface

        public override byte CurrentVersion {
            get { return CurrentVersionValue; }
        }

        #endregion BaseVersionedData Interface

        #region IJsonReaderWriter Interface

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        [SuppressMessage("Microsoft.Performance", "CA1822")]
        public byte JsonVersion {
            // The JSON format version is fixed at 1 and does not follow the Version value of the
            // base class.
            get { return 1; }
        }

        #endregion IJsonReaderWriter Interface

        #region Indexer

        public SyntheticNodeTagTypeData this[AvailableTagType tagType] {
            get {
                // A tag type with no entry yields null rather than throwing, because TryGetValue
                // sets the out value to its default. Callers must check for null.
                _dictionaryTagTypes.TryGetValue(tagType, out var result);
                return result;
            }
        }

        #endregion Indexer

        #region Object Interface

        /// <summary>
        /// Entries are joined with CRLF. The redirect text is appended right after the last entry
        /// with no separator, and only when at least one entry exists. For example, entries A and B
        /// with 3 redirects give "A\r\nBredirects=3".
        /// </summary>
        public override string ToString() {
            var sb = new StringBuilder();

            foreach (var pair in _dictionaryTagTypes) {
                if (0 < sb.Length) {
                    sb.Append("\r\n");
                }

                sb.Append(pair.Value);
            }

            if ((0 < _countRedirects) && (0 < sb.Length)) {
                sb.AppendFormat(CultureInfo.InvariantCulture, "redirects={0}", _countRedirects);
            }

            return sb.ToString();
        }

        #endregion Object Interface

        #region ICloneable

        public object Clone() {
            return new SyntheticNodeTagTypeDictionary(this);
        }

        #endregion ICloneable

        #region Reader Writer Interface

        /// <summary>
        /// Writes the base fields, then the Int16 redirect count, then the dictionary, then an
        /// end-of-record marker. Read must consume them in exactly this order.
        /// </summary>
        public override void Write(BinaryWriter writer) {
            base.Write(writer);

            writer.Write(_countRedirects);
            writer.WriteDictionary(_dictionaryTagTypes);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader) {
            base.Read(reader);

            _countRedirects = reader.ReadInt16();
            // Passed by ref so the reader can hand back the dictionary it filled in place of the
            // current field.
            reader.ReadDictionary(ref _dictionaryTagTypes);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        /// Writes data in JSON format.
        /// </summary>
        /// <param name="writer">Object provided by using statement in calling function.</param>
        public void Write(out JsonObject writer) {
            // Unlike Write(IDictionary), this writes the fields straight into a new dictionary
            // with no "TagTypes" wrapper, so Read(JsonObject) is its counterpart.
            var dict = new Dictionary<string, JsonObject>();
            WriteDictionary(dict);
            writer = new JsonObject(dict);
        }

        /// <summary>
        /// Reads data in JSON format.
        /// </summary>
        /// <param name="reader">Object provided by using statement in calling function.</param>
        public void Read(JsonObject reader) {
            // Clearing first makes sure tag types that are missing from the input don't survive
            // from earlier content. Read(IDictionary) does not clear, so it merges into whatever
            // is already held.
            Clear();
            ReadDictionary(reader.DictionaryObject);
        }

        /// <summary>
        /// Writes data in JSON format.
        /// </summary>
        /// <param name="writer">Object provided by using statement in calling function.</param>
        public override void Write(IDictionary<string, JsonObject> writer) {
            var dict = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyTagTypes);
            WriteDictionary(dict);
        }

        private void WriteDictionary(IDictionary<string, JsonObject> writer) {
            // The "Redirects" key is written only when the count is positive. A reader that finds
            // no such key leaves its redirect count as it was.
            if (0 < _countRedirects) {
                writer[JsonKeyRedirects] = new JsonObject((long) _countRedirects);
            }

            foreach (var pair in _dictionaryTagTypes) {
                pair.Value.Write(writer);
            }
        }

        /// <summary>
        /// Reads data in JSON format.
        /// </summary>
        /// <param name="reader">Object provided by using statement in calling function.</param>
        public override void Read(IDictionary<string, JsonObject> reader) {
            var dict = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyTagTypes);
            ReadDictionary(dict);
        }

        /// <summary>
        /// Null or empty input changes nothing. Any key that does not parse as a byte is skipped,
        /// and that includes "Redirects". For example, "3" becomes tag type 3, while "300" fails
        /// the parse and is ignored. Entries are stored through the indexer, so they replace
        /// existing ones, and no MaxTagTypes check is made.
        /// </summary>
        private void ReadDictionary(IDictionary<string, JsonObject> reader) {
            if ((reader != null) && (0 < reader.Count)) {
                SyntheticNodeTagTypeData tagType;
                byte tagTypeId;
                JsonObject json;
                if (reader.TryGetValue(JsonKeyRedirects, out json)) {
                    // The JSON integer is held to the short range before it is stored in the Int16
                    // field.
                    _countRedirects = MathUtility.ValidateShort(json.IntegerObject, short.MaxValue, short.MinValue);
                }

                foreach (var pair in reader) {
                    if (byte.TryParse(pair.Key, out tagTypeId)) {
                        tagType = new SyntheticNodeTagTypeData((AvailableTagType) tagTypeId);
                        tagType.ReadDictionary(pair.Value.DictionaryObject);

                        _dictionaryTagTypes[tagType.TagTypeId] = tagType;
                    }
                }
            }
        }

        /// <summary>
        /// Writes data in XML format.
        /// </summary>
        /// <param name="parent">The parent of the new node.</param>
        /// <param name="document">The document.</param>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Write(XmlNode parent, XmlDocument document) {
            // Creates or looks up the "TagTypes" element under parent. All children are written
            // inside it.
            var node = parent.GetXmlNodeForWriting(document, JsonKeyTagTypes);
            WriteChildren(node, document);
        }

        /// <summary>
        /// Writes child data in XML format.
        /// </summary>
        /// <param name="nodeTagTypes">The node tag types.</param>
        /// <param name="document">The document.</param>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void WriteChildren(XmlNode nodeTagTypes, XmlDocument document) {
            // Like the JSON writer, this emits a "Redirects" child only when the count is
            // positive, then lets each entry write its own element.
            if (0 < _countRedirects) {
                nodeTagTypes.GetXmlNodeForWritingValue(document, JsonKeyRedirects, _countRedirects);
            }

            foreach (var pair in _dictionaryTagTypes) {
                pair.Value.Write(nodeTagTypes, document);
            }
        }

        /// <summary>
        /// Reads data in XML format.
        /// </summary>
        /// <param name="parent">The parent.</param>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Read(XmlNode parent) {
            // Cleared first, so a parent without a "TagTypes" element leaves the object empty
            // instead of keeping stale data.
            Clear();

            var nodeTagTypes = parent.GetXmlNodeForReading(JsonKeyTagTypes);
            if (nodeTagTypes != null) {
                ReadChildren(nodeTagTypes);
            }
        }

        /// <summary>
        /// Reads child data in XML format.
        /// </summary>
        /// <param name="nodeTagTypes">The node tag types.</param>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void ReadChildren(XmlNode nodeTagTypes) {
            // Does not clear. A missing "Redirects" element keeps the current count, and the
            // TagType elements read here are merged into the existing entries.
            var node = nodeTagTypes.SelectSingleNode(JsonKeyRedirects);
            if (node != null) {
                _countRedirects = node.GetXmlNodeShort();
            }

            var nodeList = nodeTagTypes.SelectNodes("TagType");
            var nodeCount = nodeList.Count;
            if (0 < nodeCount) {
                SyntheticNodeTagTypeData tagType;
                for (var nodeIndex = 0; nodeIndex < nodeCount; nodeIndex++) {
                    node = nodeList[nodeIndex];

                    // Each element is keyed by the TagTypeId it reads for itself. If two elements
                    // carry the same id, the later one replaces the earlier, and no MaxTagTypes
                    // check is made.
                    tagType = new SyntheticNodeTagTypeData();
                    tagType.ReadNode(node);

                    _dictionaryTagTypes[tagType.TagTypeId] = tagType;
                }
            }
        }

        #endregion Reader Writer Interface

        #region IMonitor<TMonitorObject,TKey> Interface

        /// <summary>
        /// Produces key/value rows for the entry count, the redirect count when it is positive, and
        /// the nested monitor content of all entries.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format) {
            var html = new HtmlWriter();
            html.TableKeyValueRecord("Count", Count);

            if (0 < _countRedirects) {
                html.TableKeyValueRecord(JsonKeyRedirects, _countRedirects);
            }

            html.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryTagTypes));

            return html.ToString();
        }

        #endregion IMonitor<TMonitorObject,TKey> Interface

        #region IEquatible<TObject> Interface

        public bool Equals(SyntheticNodeTagTypeDictionary other) {
            if (other == null) {
                return false;
            }

            // Equal counts, plus finding every key of this instance in other, together mean both
            // hold the same key set. When both are empty, this line alone decides the result.
            var result = base.Equals(other) && _countRedirects.Equals(other._countRedirects) && Count.Equals(other.Count);

            var countTagTypes = Count;
            if (result && (0 < countTagTypes)) {
                SyntheticNodeTagTypeData otherTagType;
                foreach (var pair in _dictionaryTagTypes) {
                    result = other._dictionaryTagTypes.TryGetValue(pair.Key, out otherTagType) && otherTagType.Equals(pair.Value);
                    if (!result) {
                        break;
                    }
                }
            }

            return result;
        }

        #endregion IEquatible<TObject> Interface

        #region IRandomize Interface

        /// <summary>
        /// Sets Version, then fills the dictionary with the randomly chosen number of entries, then
        /// draws the redirect count from the range 0 to 20. Each value can be overridden through
        /// the parameters.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            RandomizeUtility.RandomizeDictionary(_dictionaryTagTypes, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCount));
            _countRedirects = RandomizeUtility.RandomShort(parameters, RandomizeCountRedirects);
        }

        #endregion IRandomize Interface

        #region ISyntheticBackEndData

        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, int tagTypeId, ReportAggregationHelperData helperData) {
            var result = false;

            // The redirect metric ignores tagTypeId. Any other metric is handed to the entry for
            // that id. An id with no entry returns false and leaves the measurement untouched.
            if (AvailablePartitionTestReportMetricType.SyntheticCountRedirects.Equals(metricType)) {
                measurement.Aggregate(_countRedirects);
                result = true;
            } else if (_dictionaryTagTypes.TryGetValue((AvailableTagType) tagTypeId, out var tagType)) {
                result = tagType.AggregateMeasurement(measurement, metricType, helperData);
            }

            return result;
        }

        #endregion ISyntheticBackEndData

        #region Additional Functionality

        public void Clear() {
            _countRedirects = 0;
            _dictionaryTagTypes.Clear();
        }

        public void Add(AvailableTagType tagTypeId, SyntheticNodeWaterfallMetric metric) {
            // Redirects are counted before the target entry is chosen. For example, with 64
            // entries and none of them reserved, a metric for a new tag type 7 adds its redirects,
            // the else branch removes them again, and the recursive call adds them once more while
            // creating entry 0 as the 65th entry.
            _countRedirects += (short) metric.CountRedirectUrls;

            if (!_dictionaryTagTypes.TryGetValue(tagTypeId, out var tagType)) {
                if ((MaxTagTypes > _dictionaryTagTypes.Count) || tagTypeId.Equals((AvailableTagType) ReservedOtherTagTypeId)) {
                    tagType = new SyntheticNodeTagTypeData(tagTypeId);
                    _dictionaryTagTypes.Add(tagTypeId, tagType);
                } else {
                    // Once the cap of MaxTagTypes is reached, metrics for a new tag type go to the
                    // reserved "other" entry. That entry is exempt from the cap, so this recursive
                    // call always finds or creates it and never recurses again. The recursive call
                    // adds the redirects of this metric itself, so they are taken back out here.
                    _countRedirects -= (short) metric.CountRedirectUrls;
                    Add((AvailableTagType) ReservedOtherTagTypeId, metric);
                }
            }

            // tagType is set when the entry is found or created, and is null only after the
            // recursive branch. There the metric has already gone to the reserved entry, so
            // skipping it here avoids adding it twice.
            tagType?.Add(metric);
        }

        /// <summary>
        /// adds tag type data if max limit is not reached; used in aggregation logic
        /// </summary>
        /// <returns>Returns false if max limit is reached</returns>
        internal bool Add(SyntheticNodeTagTypeData tagType) {
            // The given instance is stored as it is, not copied. The method also returns false
            // when the tag type already exists, and in that case the existing entry stays
            // unchanged.
            var tagTypeId = tagType.TagTypeId;

            var result = (!_dictionaryTagTypes.TryGetValue(tagTypeId, out var internalTagType)
                            && ((MaxTagTypes > _dictionaryTagTypes.Count) || tagTypeId.Equals((AvailableTagType) ReservedOtherTagTypeId)));
            if (result) {
                _dictionaryTagTypes.Add(tagTypeId, tagType);
            }

            return result;
        }

        /// <summary>
        /// Redirect counts are summed. Tag types new to this instance are deep-copied so that later
        /// changes to other don't reach here, and existing ones merge through the entry's own
        /// Aggregate. No MaxTagTypes check is made.
        /// </summary>
        public void Aggregate(SyntheticNodeTagTypeDictionary other) {
            _countRedirects += other._countRedirects;

            SyntheticNodeTagTypeData tagType;
            foreach (var pair in other._dictionaryTagTypes) {
                if (!_dictionaryTagTypes.TryGetValue(pair.Key, out tagType)) {
                    _dictionaryTagTypes.Add(pair.Key, new SyntheticNodeTagTypeData(pair.Value));
                } else {
                    tagType.Aggregate(pair.Value);
                }
            }
        }

        /// <summary>
        /// Every entry is finalized first. Impact is computed only for a positive document-complete
        /// time: it is created from that time, which is passed by ref and may be changed, then
        /// prepared per entry, then finalized. This order must stay intact.
        /// </summary>
        public void FinalizeResults(int docCompleteTimeMSec) {
            foreach (var pair in _dictionaryTagTypes) {
                pair.Value.FinalizeResults();
            }

            if (0 < docCompleteTimeMSec) {
                var listImpactData = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);

                foreach (var pair in _dictionaryTagTypes) {
                    pair.Value.PrepareImpact(listImpactData, false);
                }

                BaseZoneData.ImpactData.FinalizeImpactData(listImpactData);
            }
        }

        #endregion Additional Functionality
    }
}
