/*
 * Holds the same per-host collection data as the name-keyed dictionary, but keyed by each
 * collection's 64-bit HostHashDJB2 in an unordered Dictionary. One constructor builds it from a
 * name-keyed dictionary by hashing each entry and merging entries whose hashes match. Measurements
 * are routed by hash, and other hash dictionaries merge in through Aggregate. Binary reading
 * re-keys each record by its hash. JSON uses a two-element array holding the version and the list
 * of collections.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [Serializable]
    [DataContract]
    public class SyntheticNodeHostCollectionHashDictionary : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeHostCollectionHashDictionary>, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;
        public static readonly string ReservedOtherBlacklistedHost = string.Empty;
        public const string RandomizeVersionKey = "SyntheticNodeHostCollectionHashDictionary.Version";
        public const string RandomizeCountKey = "SyntheticNodeHostCollectionHashDictionary.Count";
        readonly static RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        readonly static RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 1, 20);

        /// <summary>
        /// Each constructor assigns this field, and every member other than the setter relies on it
        /// being non-null. Dictionary enumeration order is not defined, so ToString and
        /// serialization order may vary.
        /// </summary>
        Dictionary<ulong, SyntheticNodeHostCollectionData> _dictionaryHostCollections;

        public int Count
        {
            get
            {
                return _dictionaryHostCollections.Count;
            }
        }

        public int CountRequestFailures
        {
            get
            {
                int count = 0;

                foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
                {
                    count += item.Value.CountRequestFailures;
                }

                return count;
            }
        }

        [DataMember]
        public Dictionary<ulong, SyntheticNodeHostCollectionData> DictionaryHostCollections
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

        /// <summary>
        /// The JSON form always has two elements, the version and the collection list; it is used
        /// both for the list capacity and for validating input.
        /// </summary>
        public int JsonSize
        {
            get
            {
                return 2;
            }
        }

        public SyntheticNodeHostCollectionHashDictionary()
        {
            _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>();
        }

        public SyntheticNodeHostCollectionHashDictionary(SyntheticNodeHostCollectionHashDictionary copyFrom)
            :
            base((BaseVersionedData)copyFrom)
        {
            int count = copyFrom.Count;

            // Initial capacity is the larger of 17 and 2n+1: 3 entries give 17, and 20 entries
            // give 41.
            _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>(Math.Max(17, 1 + (2 * count)));

            foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in copyFrom._dictionaryHostCollections)
            {
                _dictionaryHostCollections.Add(item.Key, new SyntheticNodeHostCollectionData(item.Value));
            }
        }

        /// <summary>
        /// Calls the parameterless base constructor, so only the collections come from the source.
        /// Those entries are not copied: the source's own objects get their name hash updated in
        /// place and are stored directly, so both dictionaries share them.
        /// </summary>
        public SyntheticNodeHostCollectionHashDictionary(SyntheticNodeHostCollectionDictionary copyFrom)
        {
            int count = copyFrom.Count;

            _dictionaryHostCollections = new Dictionary<ulong, SyntheticNodeHostCollectionData>(Math.Max(17, 1 + (2 * count)));

            SyntheticNodeHostCollectionData copyHostCollection, hostCollection;
            ulong key;

            foreach (KeyValuePair<string, SyntheticNodeHostCollectionData> item in copyFrom.DictionaryHostCollections)
            {
                copyHostCollection = item.Value;

                copyHostCollection.UpdateNameHash(false, true);

                key = copyHostCollection.HostHashDJB2;

                // Names that produce the same hash are merged into the first object stored under
                // that hash, which is also an object of the source dictionary.
                if (!_dictionaryHostCollections.TryGetValue(key, out hostCollection))
                    _dictionaryHostCollections.Add(key, copyHostCollection);
                else hostCollection.Aggregate(copyHostCollection);
            }
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        static int CompareHostCollectionDataDescedingByImpactTime(SyntheticNodeHostCollectionData data1, SyntheticNodeHostCollectionData data2)
        {
            return data2.ImpactTimeMSec.GetValueOrDefault().CompareTo(data1.ImpactTimeMSec.GetValueOrDefault());
        }

        /// <summary>
        /// Returns null when no collection has that hash.
        /// </summary>
        public SyntheticNodeHostCollectionData this[ulong key]
        {
            get
            {
                SyntheticNodeHostCollectionData metric;

                _dictionaryHostCollections.TryGetValue(key, out metric);

                return metric;
            }
        }

        public override string ToString()
        {
            StringBuilder text = new StringBuilder();

            foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
            {
                if (0 < text.Length)
                    text.Append("\r\n");

                text.Append(item.Value.ToString());
            }

            return text.ToString();
        }

        public object Clone()
        {
            return new SyntheticNodeHostCollectionHashDictionary(this);
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            writer.WriteDictionary<ulong, SyntheticNodeHostCollectionData>(_dictionaryHostCollections);

            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// Clears, then reads a one-byte count, so at most 255 records. Each record is read in full
        /// before it is keyed by its HostHashDJB2, so a repeated hash overwrites the earlier
        /// record.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            byte count = reader.ReadByte();

            _dictionaryHostCollections.Clear();

            if (0 < count)
            {
                SyntheticNodeHostCollectionData data;

                for (byte index = 0; index < count; index++)
                {
                    data = new SyntheticNodeHostCollectionData();

                    data.Read(reader);

                    _dictionaryHostCollections[data.HostHashDJB2] = data;
                }
            }

            reader.ReadEndOfRecord();
        }

        #region Json
        /// <summary>
        /// Writes [Version, list of collections], and uses a JSON null instead of the list when the
        /// dictionary is empty.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            List<JsonObject> writerList = new List<JsonObject>(JsonSize);

            writerList.Add(new JsonObject(Version));

            int count = Count;

            if (0 < count)
            {
                List<JsonObject> hostCollectionList = new List<JsonObject>(count);

                foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
                {
                    hostCollectionList.Add(JsonObject.ConvertObjectToJsonObject<SyntheticNodeHostCollectionData>(item.Value));
                }

                writerList.Add(new JsonObject(hostCollectionList));
            }
            else
            {
                writerList.Add(JsonObject.Null);
            }

            writer = new JsonObject(writerList);
        }

        /// <summary>
        /// Clears, checks that the array has JsonSize elements, and casts the version to a byte. A
        /// null or empty list leaves the dictionary empty, and each converted collection is keyed
        /// by its HostHashDJB2.
        /// </summary>
        public void Read(JsonObject reader)
        {
            Clear();

            reader.ValidateArray(JsonSize);

            IList<JsonObject> readerList = reader.ArrayObject;

            int index = 0;

            Version = (byte)readerList[index++].IntegerObject;

            IList<JsonObject> hostCollectionList = readerList[index++].ArrayObject;

            int count = hostCollectionList != null ? hostCollectionList.Count : 0;

            if (0 < count)
            {
                SyntheticNodeHostCollectionData hostCollection = null;
                foreach (JsonObject item in hostCollectionList)
                {
                    JsonObject.ConvertJsonObjectToObject<SyntheticNodeHostCollectionData>(item, ref hostCollection);

                    _dictionaryHostCollections[hostCollection.HostHashDJB2] = hostCollection;
                }
            }
        }

        #endregion

        #region IMonitor

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            writer.TableKeyValueRecord("Count", Count);
            writer.TableKeyValueRecord("Data", MonitorQuerySingleton.GetMonitorHeaderContentFooter<ulong, SyntheticNodeHostCollectionData>(format, _dictionaryHostCollections));

            return writer.ToString();
        }

        #endregion

        #region IEquatable<SyntheticNodeHostCollectionHashDictionary>

        /// <summary>
        /// With equal counts and unique keys, a one-way check of every key and value is enough; the
        /// loop stops at the first mismatch.
        /// </summary>
        public bool Equals(SyntheticNodeHostCollectionHashDictionary other)
        {
            bool equals = base.Equals(other) && Count.Equals(other.Count);

            int count = Count;

            if (equals && (0 < count))
            {
                SyntheticNodeHostCollectionData metric;

                foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in _dictionaryHostCollections)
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
        /// Entries are forced to StoreNameByHash true, the reverse of the name-keyed dictionary,
        /// and this entry is written into the caller's parameters dictionary when one is given.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            if (parameters == null)
                parameters = new Dictionary<string, RandomizeParameter>();

            parameters["SyntheticNodeHostCollectionData.StoreNameByHash"] = TrueBooleanRandomizeParameter.Instance;
            RandomizeUtility.RandomizeDictionary<ulong, SyntheticNodeHostCollectionData>(_dictionaryHostCollections, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCount));
        }

        #endregion
        
        /// <summary>
        /// Returns false and creates nothing when no collection has the given hash.
        /// </summary>
        public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ulong nameHashDJB2, ReportAggregationHelperData helperData)
        {
            bool added = false;
            SyntheticNodeHostCollectionData hostCollection;

            if (_dictionaryHostCollections.TryGetValue(nameHashDJB2, out hostCollection))
                added = hostCollection.AggregateMeasurement(measurement, metricType, helperData);

            return added;
        }

        public void Clear()
        {
            _dictionaryHostCollections.Clear();
        }

        internal bool Add(SyntheticNodeHostCollectionData hostCollection)
        {
            ulong hashDJB2 = hostCollection.HostHashDJB2;

            SyntheticNodeHostCollectionData hostCollectionFound;
            // Uses the name-keyed dictionary's MaxHostCollections, with a zero hash taking the
            // place of the empty name as the key that is admitted past the cap.
            bool added = !_dictionaryHostCollections.TryGetValue(hashDJB2, out hostCollectionFound) && ((SyntheticNodeHostCollectionDictionary.MaxHostCollections > _dictionaryHostCollections.Count) || (hashDJB2 == 0));

            if (added)
                _dictionaryHostCollections.Add(hashDJB2, hostCollection);

            return added;
        }

        /// <summary>
        /// Missing hashes receive other's instances directly, so both dictionaries then share them,
        /// while existing entries absorb the incoming data. The cap is not applied.
        /// </summary>
        public void Aggregate(SyntheticNodeHostCollectionHashDictionary other)
        {
            SyntheticNodeHostCollectionData hostCollection;

            foreach (KeyValuePair<ulong, SyntheticNodeHostCollectionData> item in other._dictionaryHostCollections)
            {
                if (!_dictionaryHostCollections.TryGetValue(item.Key, out hostCollection))
                    _dictionaryHostCollections.Add(item.Key, item.Value);
                else hostCollection.Aggregate(item.Value);
            }
        }

        /// <summary>
        /// Calls PrepareForCache on every stored collection; the dictionary itself is left
        /// unchanged.
        /// </summary>
        internal void PrepareForCache()
        {
            foreach (SyntheticNodeHostCollectionData data in _dictionaryHostCollections.Values)

                data.PrepareForCache();
        }
        
    }
}
