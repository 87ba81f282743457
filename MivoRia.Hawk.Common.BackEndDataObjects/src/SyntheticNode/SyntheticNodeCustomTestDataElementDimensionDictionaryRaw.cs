/*
 * Keeps a map from custom test data element id to dimension, fills it from element containers,
 * page metrics or other instances, and saves and loads it in binary, JSON and XML form. Create and
 * the Aggregate overloads add entries, and an id already in the map keeps its existing dimension.
 * Every reader clears the map before loading. Equality looks entries up by key, so insertion order
 * does not matter. Randomize builds test instances from the version and count parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;



namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1710")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1711")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010")]
    public class SyntheticNodeCustomTestDataElementDimensionDictionaryRaw : BaseVersionedData, System.Collections.IEnumerable, IJsonReaderWriter, IRandomize, IEquatable<SyntheticNodeCustomTestDataElementDimensionDictionaryRaw>, ICloneable
    {
        /// <summary>
        /// Returned by CurrentVersion and used as the default of the randomized version parameter.
        /// </summary>
        public const byte CurrentVersionValue = 1;
        /// <summary>
        /// Entry cap enforced only by Aggregate(container); it is also passed, together with 0, to
        /// the count randomize parameter.
        /// </summary>
        public const int MaxCustomDimensions = 10;

        public const string ClassName = "SyntheticNodeCustomTestDataElementDimensionDictionaryRaw";

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountKey = ClassName + ".Count";

        /// <summary>
        /// Element name of each XML entry; the id attribute name comes from JsonSubKeyTracepointId
        /// through StringUtility.LowercaseFirstCharacter.
        /// </summary>
        private const string JsonKeyTracepoint = "Tracepoint";
        private const string JsonSubKeyTracepointId = "Id";
        private const string JsonSubKeyTracepointValue = "Value";

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, MaxCustomDimensions);

        public int Count 
        { 
            get { return _dictionaryDimensions.Count; } 
        }

        /// <summary>
        /// Exposes the live dictionary, so callers can add entries past MaxCustomDimensions.
        /// </summary>
        public IDictionary<int, SyntheticNodeCustomTestDataElementDimension> DictionaryDimensions 
        {
            get { return _dictionaryDimensions; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public SyntheticNodeCustomTestDataElementDimensionDictionaryRaw() { }
        
        /// <summary>
        /// Each value is rebuilt through the dimension's copy constructor, so the copy and the
        /// source hold different dimension objects under the same keys.
        /// </summary>
        public SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw copyFrom)
        : base(copyFrom)
        {
            foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in copyFrom._dictionaryDimensions)
                _dictionaryDimensions.Add(kvp.Key, new SyntheticNodeCustomTestDataElementDimension(kvp.Value));
        }
        
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        
        /// <summary>
        /// Returns null rather than an empty instance when the container is null or has zero
        /// dimensions. Otherwise it aggregates the container, which keeps at most
        /// MaxCustomDimensions entries.
        /// </summary>
        public static SyntheticNodeCustomTestDataElementDimensionDictionaryRaw Create(SyntheticNodeCustomTestDataElementContainer container)
        {
            if (0 == ((container == null) ? 0 : container.CountDimensions))
                return null;

            SyntheticNodeCustomTestDataElementDimensionDictionaryRaw dimensionDictionary = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
            dimensionDictionary.Aggregate(container);

            return dimensionDictionary;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1043")]
        public SyntheticNodeCustomTestDataElementDimension this[int customTestDataElementId]
        {
            get 
            {
                SyntheticNodeCustomTestDataElementDimension dimension;
                _dictionaryDimensions.TryGetValue(customTestDataElementId, out dimension);
                return dimension;
            }
        }

        public object Clone()
        {
            // Cloning uses the copy constructor, so the clone's dimensions are separate objects.
            return new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(this);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Enumerates boxed KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension>
            // items in dictionary order.
            return _dictionaryDimensions.GetEnumerator();
        }

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The count is written as one byte, so entries beyond 255 are not written;
            // Aggregate(container) stops adding at MaxCustomDimensions (10), but
            // DictionaryDimensions and Aggregate(dictionary) have no such limit.
            byte count = (byte)Math.Min(Count, byte.MaxValue);
            // Read(BinaryReader) reads this byte to learn how many key and dimension pairs follow.
            writer.Write(count);
            if (0 < count)
            {
                int written = 0;
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in _dictionaryDimensions)
                {
                    // Stops after count entries so the stream matches the header. With 300
                    // entries, count is 255, and the loop breaks before writing the 256th.
                    if (written++ == count) break;
                    // The key is written separately from the dimension's own binary form, and Read
                    // uses that key, not the dimension's Id, as the map key.
                    writer.Write(kvp.Key);
                    kvp.Value.Write(writer);
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            // Clearing first makes reading replace the contents instead of merging into them.
            _dictionaryDimensions.Clear();
            byte count = reader.ReadByte();
            if (0 < count)
            {
                int id;
                SyntheticNodeCustomTestDataElementDimension dimension;
                for (byte i = 0; i < count; i++)
                {
                    id = reader.ReadInt32();
                    dimension = new SyntheticNodeCustomTestDataElementDimension();
                    dimension.Read(reader);

                    // Indexer assignment means a repeated id in the stream overwrites the earlier
                    // entry instead of throwing.
                    _dictionaryDimensions[id] = dimension;
                }
            }
        }

        public void Write(out JsonObject writer)
        {
            // An empty map is written as JsonObject.Null. Otherwise the output is an object keyed
            // by id.
            if (0 < _dictionaryDimensions.Count)
            {
                int id;
                SyntheticNodeCustomTestDataElementDimension dimension;
                Dictionary<string, JsonObject> dictionaryWriters = new Dictionary<string, JsonObject>();
                writer = new JsonObject(dictionaryWriters);
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in _dictionaryDimensions)
                {
                    id = kvp.Key;
                    dimension = kvp.Value;
                    if (null != dimension)
                    {
                        // Keys are invariant-culture decimal strings, so id 42 becomes "42", and
                        // the value is only dimension.Value. Null dimensions are left out.
                        dictionaryWriters[id.ToString(System.Globalization.CultureInfo.InvariantCulture)] = new JsonObject(dimension.Value);
                    }
                }
            }
            else
            {
                writer = JsonObject.Null;
            }
        }

        public void Read(JsonObject reader)
        {
            Clear();

            // If the reader is null or its DictionaryObject is null, the map stays empty.
            IDictionary<string, JsonObject> dictionaryReaders = (null != reader) ? reader.DictionaryObject : null;
            if (null != dictionaryReaders)
            {
                string keyId;
                JsonObject jsonDimension;
                int id;
                SyntheticNodeCustomTestDataElementDimension dimension;
                foreach (KeyValuePair<string, JsonObject> kvp in dictionaryReaders)
                {
                    keyId = kvp.Key;
                    jsonDimension = kvp.Value;
                    // An entry is skipped when its value is not a string or its key does not parse
                    // as an int, so a key such as "abc" is ignored.
                    if (null != jsonDimension && jsonDimension.IsString && Int32.TryParse(keyId, out id))
                    {
                        // Only the id and Value survive a JSON round trip, since these are all
                        // that Write(out JsonObject) emits.
                        dimension = new SyntheticNodeCustomTestDataElementDimension(id, jsonDimension.StringObject);
                        _dictionaryDimensions[id] = dimension;
                    }
                }
            }
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Nothing is written for an empty map. Each non-null dimension goes through
            // GetXmlNodeForWriting under the Tracepoint name, with its id as an attribute and its
            // Value as inner text, which is the shape Read(XmlNode) selects.
            if (0 < _dictionaryDimensions.Count)
            {
                XmlNode nodeTagpointParent;
                int id;
                SyntheticNodeCustomTestDataElementDimension dimension;
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in _dictionaryDimensions)
                {
                    id = kvp.Key;
                    dimension = kvp.Value;
                    if (null != dimension)
                    {
                        nodeTagpointParent = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTracepoint, false);
                        XmlUtility.GetXmlAttributeForWritingValue(nodeTagpointParent, document, StringUtility.LowercaseFirstCharacter(JsonSubKeyTracepointId), id);
                        nodeTagpointParent.InnerText = dimension.Value;
                    }
                }
            }
        }

        public override void Read(XmlNode parent)
        {
            Clear();

            // A bare name in SelectNodes is an XPath step, so it matches only direct child
            // elements named Tracepoint.
            XmlNodeList nodesDecorations = parent.SelectNodes(JsonKeyTracepoint);
            int countDecorationNodes = nodesDecorations.Count;
            if (0 < countDecorationNodes)
            {
                XmlNode nodeTag, nodeId;
                int id;
                string tag;
                SyntheticNodeCustomTestDataElementDimension dimension;
                for (int i = 0; i < countDecorationNodes; i++)
                {
                    nodeTag = nodesDecorations[i];
                    tag = nodeTag.InnerText;
                    if (null != tag)
                    {
                        nodeId = nodeTag.Attributes[StringUtility.LowercaseFirstCharacter(JsonSubKeyTracepointId)];
                        // Entries without an id attribute, or whose id does not parse as an int,
                        // are dropped. For repeated ids, the last element wins.
                        if (null != nodeId && Int32.TryParse(nodeId.Value, out id))
                        {
                            dimension = new SyntheticNodeCustomTestDataElementDimension(id, tag);
                            _dictionaryDimensions[id] = dimension;
                        }
                    }
                }
            }
        }

        #region IEquatable<SyntheticNodeCustomTestDataElementDimensionDictionaryRaw>

        public bool Equals(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw other)
        {
            // Equal counts plus finding every key of this map in the other with an equal value
            // proves the key sets match. For example, {1:a, 2:b} equals {2:b, 1:a}.
            bool equals = base.Equals(other)
                && Count.Equals(other.Count);
            if (equals && 0 < Count)
            {
                // Since we dont know the order in which the items
                // in the dictionaries were added there is no way to get
                // to the same iteration number.
                SyntheticNodeCustomTestDataElementDimension dimensionFromOther;
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in _dictionaryDimensions)
                {
                    equals = other._dictionaryDimensions.TryGetValue(kvp.Key, out dimensionFromOther) 
                        && kvp.Value.Equals(dimensionFromOther);
                    if (!equals)
                        break;
                }
            }

            return equals;
        }

        #endregion

        #region IRandomize Members

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first, then the map is rebuilt from scratch.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _dictionaryDimensions.Clear();
            byte count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
            SyntheticNodeCustomTestDataElementDimension dimension;
            for (byte i = 0; i < count; i++)
            {
                dimension = new SyntheticNodeCustomTestDataElementDimension();
                dimension.Randomize(parameters);
                // Dimensions are stored under their randomized Id, so duplicate ids collapse and
                // Count can end below the drawn count.
                _dictionaryDimensions[dimension.Id] = dimension;
            }
        }

        #endregion

        /// <summary>
        /// A true return marks the dimension as handled elsewhere, so Aggregate(container) does not
        /// add it to the map.
        /// </summary>
        public delegate bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension);

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public void Aggregate(BaseSyntheticNodeTestResultsData data)
        {
            SyntheticNodeWaterfallMetric metric = data.PageMetric;
            // Returns early when the page metric has no full custom data elements. Otherwise it
            // walks the MetricRedirect chain, stopping once a container reports that the cap was
            // reached.
            if (0 == metric.CountCustomDataElementsFull)
                return;

            while (null != metric)
            {
                if (!this.Aggregate(metric.CustomDataElements))
                    break;
                metric = metric.MetricRedirect;
            }
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1704")]
        public bool Aggregate(SyntheticNodeCustomTestDataElementContainer customDataElements, AggregateCustomDimensionAsDimension aggregateInternalDimension = null)
        {
            if (null == customDataElements)
                return true;

            bool buildSuccess = true;
            bool useInternalDimension = (null != aggregateInternalDimension);
            int countDimensions = customDataElements.CountDimensions;
            if (0 < countDimensions)
            {
                IList<SyntheticNodeCustomTestDataElementDimension> listDimensions = customDataElements.ListDimensions;
                for (int i = 0; i < countDimensions; i++)
                {
                    SyntheticNodeCustomTestDataElementDimension dimension = listDimensions[i];
                    int id = dimension.Id;
                    // A dimension is added only when no delegate is given or the delegate returns
                    // false, and the map holds fewer than MaxCustomDimensions entries. Without a
                    // delegate, a full map returns false, even for an id already present. With a
                    // delegate, a full map or a claimed dimension is skipped and the loop
                    // continues, so the result stays true.
                    if ((!useInternalDimension || !aggregateInternalDimension(dimension)) && (MaxCustomDimensions > _dictionaryDimensions.Count))
                    {
                        // A duplicate id keeps the existing dimension. A new entry stores the
                        // container's own dimension object, not a copy.
                        if (_dictionaryDimensions.ContainsKey(id))
                            continue;
                        _dictionaryDimensions.Add(id, dimension);
                    }
                    else if (!useInternalDimension)
                    {
                        buildSuccess = false;
                        break;
                    }
                }
            }

            return buildSuccess;
        }

        /// <summary>
        /// Adds each id missing from this map, with no MaxCustomDimensions cap, and shares the
        /// other instance's dimension objects.
        /// </summary>
        public void Aggregate(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw data)
        {
            int id;
            SyntheticNodeCustomTestDataElementDimension dimension, dimensionMine;
            foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kvp in data._dictionaryDimensions)
            {
                id = kvp.Key;
                dimension = kvp.Value;
                if (!_dictionaryDimensions.TryGetValue(id, out dimensionMine))
                {
                    _dictionaryDimensions.Add(id, dimension);
                }
            }
        }

        public void Clear()
        {
            // Used by the JSON and XML readers before they load entries.
            _dictionaryDimensions.Clear();
        }

        #region Private Data

        /// <summary>
        /// Aggregate and the JSON and XML readers key entries by the dimension's Id, while the
        /// binary reader uses the key read from the stream.
        /// </summary>
        private Dictionary<int, SyntheticNodeCustomTestDataElementDimension> _dictionaryDimensions = new Dictionary<int, SyntheticNodeCustomTestDataElementDimension>();

        #endregion
    }
}
