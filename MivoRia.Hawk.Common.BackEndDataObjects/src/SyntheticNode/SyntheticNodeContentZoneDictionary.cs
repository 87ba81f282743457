/*
 * Holds a node's synthetic measurement data split by content zone, as a sorted map from integer
 * zone id to SyntheticNodeContentZoneData. The class adds version handling, binary, JSON and XML
 * reading and writing, equality, cloning and randomized fill-in. Measurements and waterfall
 * metrics reach a zone through AggregateMeasurement or Add. Partial results from other instances
 * are merged through Aggregate. FinalizeResults is the closing step: each zone finalizes first,
 * then impact data is prepared across all zones together. The integer keys are the zone ids, and
 * several ids below one are reserved for special zones.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [SuppressMessage("Microsoft.Naming", "CA1711")]
    [CPDataContract(68)]
    [Serializable]
    [DataContract]
    public class SyntheticNodeContentZoneDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeContentZoneDictionary>,
        IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize
    {
        #region Public Constants

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const byte CurrentVersionValue = 1;
        public const string ClassName = "SyntheticNodeContentZoneDictionary";

        [SuppressMessage("Microsoft.Naming", "CA1709")]
        public const string RandomizeVersionKey = "SyntheticNodeContentZoneDictionary.Version";
        public const string RandomizeCountKey = "SyntheticNodeContentZoneDictionary.Count";

        /// <summary>
        /// Add caps new zones at this count, but the catch-all zone is still admitted, so Add can
        /// reach 65 entries. Aggregate, the copy constructor and the readers add without checking
        /// this value.
        /// </summary>
        public const int MaxContentZones = 64; //Maximum number of content zones we want to support in our database design. Probably won't hit this, but ensuring this doesn't balloon the table out of control. Consider this a very soft maximum.
        public const int ReservedDeletedContentZoneId = -1; //Reserved ID for deleted content zones. We must keep them around for a while in case they come back.
        public const int ReservedOtherContentZoneId = 0;    //Reserved ID for all content zones that didn't fit into the dictionary. Think of it as the "catch-all" zone.
        public const int ReservedSelfZoneId = -2;           //Reserved ID for "First Party Content"
        public const int ReservedThirdPartyZoneId = -3;     //Reserved ID for "Third Party Content"

        #endregion Public Constants

        #region Private Constants

        internal const string JsonKeyContentZones = "ContentZones";
        private const string JsonKeyContentZonesAbbr = "CZ";
        private const byte ByteKeyContentZones = 1;
        /// <summary>
        /// Limit handed to the serializer attribute on DictionaryContentZones; it is separate from
        /// MaxContentZones, which only the Add methods check.
        /// </summary>
        private const int DictionaryContentZonesMaxItems = 255;

        #endregion Private Constants

        #region Public Properties

        public int Count
        {
            get { return _dictionaryContentZones.Count; }
        }

        /// <summary>
        /// Sums the failure counts of every zone on each call; for example, zones with 2 and 3
        /// failures give 5, and an empty dictionary gives 0.
        /// </summary>
        public int CountRequestFailures
        {
            get
            {
                int count = 0;
                foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
                {
                    count += entry.Value.CountRequestFailures;
                }

                return count;
            }
        }

        /// <summary>
        /// Members are serialized as values only, each carrying its own ContentZoneId, and the key
        /// is rebuilt from it on reading.
        /// </summary>
        [CPMember(1,
            JsonKey = JsonKeyContentZonesAbbr,
            SerializeDictionaryValues = "ContentZoneId",
            Max = DictionaryContentZonesMaxItems,
            IsNullable = false)]
        [DataMember]
        public SortedDictionary<int, SyntheticNodeContentZoneData> DictionaryContentZones
        {
            get { return _dictionaryContentZones; }
            // Replaces the backing map itself, so every other member then works on the assigned
            // instance.
            set { _dictionaryContentZones = value; }
        }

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

        #endregion Public Properties

        #region Private Properties

        /// <summary>
        /// Sorted by zone id, so every enumeration below visits the negative reserved ids first,
        /// then the catch-all zone 0, then the other ids in ascending order.
        /// </summary>
        private SortedDictionary<int, SyntheticNodeContentZoneData> _dictionaryContentZones
            = new SortedDictionary<int, SyntheticNodeContentZoneData>();

        #endregion Private Properties

        #region Constructors

        public SyntheticNodeContentZoneDictionary()
        {
        }

        /// <summary>
        /// Deep copy: base state is copied by the base constructor, and each zone gets its own
        /// copy, so changes to the copy don't reach the source zones.
        /// </summary>
        public SyntheticNodeContentZoneDictionary(SyntheticNodeContentZoneDictionary copyFrom)
            : base(copyFrom)
        {
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in copyFrom._dictionaryContentZones)
            {
                _dictionaryContentZones.Add(entry.Key, new SyntheticNodeContentZoneData(entry.Value));
            }
        }

        #endregion Constructors

        #region GetVersionParameters

        private static readonly RandomizeParameter RandomizeVersion
            = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Bounds 1 and 20 for how many zones Randomize creates.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCount
            = new RandomizeParameter(RandomizeCountKey, 1, 20);

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key, so
        /// callers can get parameters matched to a requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters,
                CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion GetVersionParameters

        #region Public Methods

        /// <summary>
        /// Read-only lookup that returns null when the id is absent; TryGetValue leaves the out
        /// value at its default, and no entry is created.
        /// </summary>
        public SyntheticNodeContentZoneData this[int contentZoneId]
        {
            get
            {
                SyntheticNodeContentZoneData contentZone;
                _dictionaryContentZones.TryGetValue(contentZoneId, out contentZone);
                return contentZone;
            }
        }

        /// <summary>
        /// Joins each zone's text with CRLF between entries and none after the last; an empty
        /// dictionary gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
            {
                if (0 < sb.Length)
                {
                    sb.Append("\r\n");
                }
                sb.Append(entry.Value);
            }

            return sb.ToString();
        }

        #endregion Public Methods

        #region ICloneable

        public object Clone()
        {
            return new SyntheticNodeContentZoneDictionary(this);
        }

        #endregion ICloneable

        #region ICPBinaryReaderWriter

        /// <summary>
        /// The base record, the dictionary and then the end-of-record marker are written in this
        /// order, and Read below must consume them in the same order.
        /// </summary>
        public override void Write(
            BinaryWriter writer)
        {
            base.Write(writer);

            BinaryFileUtility.WriteDictionary1(writer, _dictionaryContentZones);

            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(
            BinaryReader reader)
        {
            base.Read(reader);

            // Fills the existing map in place rather than replacing it.
            BinaryFileUtility.ReadDictionary1(reader, _dictionaryContentZones);

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion ICPBinaryReaderWriter

        #region IJsonReaderWriter

        /// <summary>
        /// Zones are written straight into a fresh top-level object with no wrapping key, which is
        /// the counterpart of Read(JsonObject).
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();

            WriteDictionary(dictionary);

            //We're always a simple dictionary.
            writer = new JsonObject(dictionary);
        }

        public void Read(JsonObject reader)
        {
            // Cleared first so the result holds only the zones in the input; the IDictionary
            // overload below does not clear, so ids absent from its input are kept.
            Clear();

            ReadDictionary(reader.DictionaryObject);
        }

        /// <summary>
        /// Each zone writes its own entry into the shared dictionary; ReadDictionary expects those
        /// entries keyed by the zone id as text.
        /// </summary>
        private void WriteDictionary(IDictionary<string, JsonObject> dictionary)
        {
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> pair in _dictionaryContentZones)
                pair.Value.Write(dictionary);
        }

        private void ReadDictionary(IDictionary<string, JsonObject> dictionary)
        {
            // A null or empty input leaves the map unchanged.
            if ((dictionary != null) && (0 < dictionary.Count))
            {
                int contentZoneId;
                SyntheticNodeContentZoneData zone;
                foreach (KeyValuePair<string, JsonObject> pair in dictionary)
                {
                    // Keys that don't parse as an integer are skipped silently. A parsed id
                    // replaces any existing zone with that id rather than merging into it.
                    if (Int32.TryParse(pair.Key, out contentZoneId))
                    {
                        zone = new SyntheticNodeContentZoneData(contentZoneId);
                        zone.ReadDictionary(pair.Value.DictionaryObject);
                        _dictionaryContentZones[contentZoneId] = zone;
                    }
                }
            }
        }

        #endregion IJsonReaderWriter

        #region IJsonWriter

        /// <summary>
        /// Nests the zones under the "ContentZones" key of the parent dictionary instead of writing
        /// them at the top level.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            IDictionary<string, JsonObject> jsonDictionary
                = JsonObject.GetJsonDictionaryForWriting(writer, JsonKeyContentZones);

            WriteDictionary(jsonDictionary);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            IDictionary<string, JsonObject> jsonDictionary
                = JsonObject.GetJsonDictionaryForReading(reader, JsonKeyContentZones);

            ReadDictionary(jsonDictionary);
        }

        #endregion IJsonWriter

        #region IXmlWriter

        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Write(XmlNode parent, XmlDocument document)
        {
            // The XML element reuses the JSON key name "ContentZones".
            XmlNode nodeContentZones = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyContentZones);
            WriteChildren(nodeContentZones, document);
        }

        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void WriteChildren(XmlNode nodeContentZones, XmlDocument document)
        {
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
            {
                entry.Value.Write(nodeContentZones, document);
            }
        }
        #endregion IXmlWriter

        #region IXmlReader

        [SuppressMessage("Microsoft.Design", "CA1059")]
        public override void Read(XmlNode parent)
        {
            Clear();

            // A missing element leaves the dictionary empty after the Clear above.
            XmlNode nodeContentZones = XmlUtility.GetXmlNodeForReading(parent, JsonKeyContentZones);
            if (nodeContentZones != null)
            {
                ReadChildren(nodeContentZones);
            }
        }

        /// <summary>
        /// Reads each "ContentZone" child element. The key comes from the id inside the element, so
        /// a repeated id keeps the later element. Nothing is cleared here, which lets callers merge
        /// into existing content.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1059")]
        public void ReadChildren(XmlNode nodeContentZones)
        {
            XmlNodeList xmlNodeList = nodeContentZones.SelectNodes("ContentZone");
            int count = xmlNodeList.Count;
            if (0 < count)
            {
                SyntheticNodeContentZoneData contentZone;
                XmlNode node;
                for (int i = 0; i < count; i++)
                {
                    node = xmlNodeList[i];
                    contentZone = new SyntheticNodeContentZoneData();
                    contentZone.ReadNode(node);
                    _dictionaryContentZones[contentZone.ContentZoneId] = contentZone;
                }
            }
        }

        #endregion IXmlReader

        #region IReportDisplay

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            html.TableKeyValueRecord("Count", Count);
            // Hands the whole zone map to the shared monitor formatter, which renders it nested
            // under the "Data" row.
            html.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _dictionaryContentZones));
            return html.ToString();
        }
        #endregion IReportDisplay

        #region IEquatable<T>

        /// <summary>
        /// Equal counts plus every key of this instance being found in the other with an equal zone
        /// is enough, because keys are unique. For example, {1:a, 2:b} against {1:a, 3:b} passes
        /// the count check, then fails at key 2 and stops the loop.
        /// </summary>
        public bool Equals(SyntheticNodeContentZoneDictionary other)
        {
            bool equals = base.Equals(other) && Count.Equals(other.Count);
            int count = Count;
            // With zero zones on both sides, the result rests only on base equality and the
            // counts.
            if (equals && (0 < count))
            {
                SyntheticNodeContentZoneData vOther;
                foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
                {
                    equals = other._dictionaryContentZones.TryGetValue(entry.Key, out vOther) && vOther.Equals(entry.Value);
                    if (!equals) break;
                }
            }

            return equals;
        }

        #endregion IEquatable<T>

        #region IRandomize

        /// <summary>
        /// Sets Version first, then fills the map with a random number of randomized zones, using
        /// the count bounds from RandomizeCount unless the parameters override them.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            RandomizeUtility.RandomizeDictionary(_dictionaryContentZones, parameters,
                RandomizeUtility.RandomInt(parameters, RandomizeCount));
        }

        #endregion IRandomize

        /// <summary>
        /// Checks the base version, then the version of every zone value.
        /// </summary>
        public override void ValidateVersion()
        {
            base.ValidateVersion();
            BinaryFileUtility.ValidateDictionaryValueOnlyVersion(_dictionaryContentZones);
        }

        #region Aggregation

        /// <summary>
        /// Works only on an existing zone. An unknown id returns false and creates nothing, unlike
        /// Add, which creates zones as needed.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
            ReportAggregationHelperData helperData, int contentZoneId)
        {
            bool success = false;
            SyntheticNodeContentZoneData contentZone;
            if (_dictionaryContentZones.TryGetValue(contentZoneId, out contentZone))
            {
                success = contentZone.AggregateMeasurement(measurement, metricType, helperData);
            }

            return success;
        }

        #endregion Aggregation

        #region More

        /// <summary>
        /// Returns null when no first-party zone is present; GetZoneThirdParty behaves the same
        /// way.
        /// </summary>
        public SyntheticNodeContentZoneData GetZoneSelf()
        {
            return this[ReservedSelfZoneId];
        }

        public SyntheticNodeContentZoneData GetZoneThirdParty()
        {
            return this[ReservedThirdPartyZoneId];
        }

        public void Clear()
        {
            _dictionaryContentZones.Clear();
        }

        /// <summary>
        /// Finds or creates the zone and adds the metric to it. Once MaxContentZones distinct zones
        /// exist, a metric for a new id goes to the catch-all zone instead.
        /// </summary>
        public void Add(int contentZoneId, SyntheticNodeWaterfallMetric metric)
        {
            SyntheticNodeContentZoneData contentZone;
            // On a miss, the out value stays null, and the check before contentZone.Add depends on
            // that.
            if (!_dictionaryContentZones.TryGetValue(contentZoneId, out contentZone))
            {
                // The catch-all id is always admitted, so the recursive call below creates or
                // finds zone 0 and ends after one level.
                if ((MaxContentZones > _dictionaryContentZones.Count) || contentZoneId.Equals(ReservedOtherContentZoneId))
                {
                    contentZone = new SyntheticNodeContentZoneData(contentZoneId);
                    _dictionaryContentZones.Add(contentZoneId, contentZone);
                }
                else
                {                            
                    // The recursive call has already added the metric to zone 0, and contentZone
                    // is still null here, so the null check below keeps the metric from being
                    // added twice.
                    Add(ReservedOtherContentZoneId, metric);
                }
            }

            if (contentZone != null)
            {                    
                contentZone.Add(metric);
            }
        }

        /// <summary>
        /// Stores the given instance itself, not a copy. Returns false without changing anything
        /// when the id already exists, or when the map is full and the id isn't the catch-all.
        /// </summary>
        internal bool Add(SyntheticNodeContentZoneData contentZone)
        {
            int contentZoneId = contentZone.ContentZoneId;

            SyntheticNodeContentZoneData existing;
            bool success = !_dictionaryContentZones.TryGetValue(contentZoneId, out existing)
                && ((MaxContentZones > _dictionaryContentZones.Count) || contentZoneId.Equals(ReservedOtherContentZoneId));

            if (success)
            {
                _dictionaryContentZones.Add(contentZoneId, contentZone);
            }

            return success;
        }

        /// <summary>
        /// Zones unknown here are added as copies, so later changes to this instance don't touch
        /// the other instance's zones. Zones present on both sides are merged into this instance's
        /// zone.
        /// </summary>
        public void Aggregate(SyntheticNodeContentZoneDictionary other)
        {
            SyntheticNodeContentZoneData contentZone;
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> otherEntry in other._dictionaryContentZones)
            {
                if (!_dictionaryContentZones.TryGetValue(otherEntry.Key, out contentZone))
                {
                    _dictionaryContentZones.Add(otherEntry.Key, new SyntheticNodeContentZoneData(otherEntry.Value));
                }
                else
                {
                    contentZone.Aggregate(otherEntry.Value);
                }
            }
        }

        /// <summary>
        /// Each zone's own totals are finalized before impact is computed. The impact list is built
        /// once and shared by all zones, so every zone must run PrepareImpact before
        /// FinalizeImpactData completes it.
        /// </summary>
        public void FinalizeResults(int docCompleteTimeMSec)
        {
            foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
            {
                entry.Value.FinalizeResults();
            }

            // A time of zero or less skips the impact step, and only the per-zone finalization
            // happens.
            if (0 < docCompleteTimeMSec)
            {
                // docCompleteTimeMSec is passed by reference, so CreateImpactData may change the
                // local value.
                IList<BaseZoneData.ImpactData> impacts
                    = BaseZoneData.ImpactData.CreateImpactData(ref docCompleteTimeMSec);

                foreach (KeyValuePair<int, SyntheticNodeContentZoneData> entry in _dictionaryContentZones)
                {
                    entry.Value.PrepareImpact(impacts, false);
                }

                BaseZoneData.ImpactData.FinalizeImpactData(impacts);
            }
        }
        #endregion More
    }
}
