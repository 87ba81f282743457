/*
 * Collects custom test-data-element dimensions keyed by integer id and gathers them from dimension
 * containers and page-metric redirect chains. It saves and loads them in binary, JSON and XML
 * forms. The one private dictionary is the state every method reads or rewrites. Each Read clears
 * it before filling, so reading replaces the contents instead of merging into them. Only the
 * container Aggregate overload enforces MaxCustomDimensions; the readers and the dictionary-merge
 * overload add whatever they find.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.BackEnd;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public class SyntheticNodeCustomTestDataElementDimensionDictionaryRaw : BaseVersionedData,
                                                                            IEnumerable,
                                                                            IEquatable<SyntheticNodeCustomTestDataElementDimensionDictionaryRaw>,
                                                                            ICloneable,
                                                                            IJsonReaderWriter
    {
        #region Constants

        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Cap enforced only by the container Aggregate overload; Randomize also uses it as the
        /// upper bound of its random count.
        /// </summary>
        public const int MaxCustomDimensions = 10;

        public const string ClassName              = "SyntheticNodeCustomTestDataElementDimensionDictionaryRaw";
        public const string RandomizeVersionKey    = "SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Version";
        public const string RandomizeCountKey      = "SyntheticNodeCustomTestDataElementDimensionDictionaryRaw.Count";

        private const string JsonKeyTracepoint      = "Tracepoint";
        private const string JsonSubKeyTracepointId = "Id";
        private const string JsonSubKeyTracepointValue      = "Value";

        #endregion

        #region Properties

        public int Count
        {
            get { return _dictionaryDimensions.Count; }
        }

        /// <summary>
        /// Hands out the live dictionary, so entries added through it bypass the
        /// MaxCustomDimensions cap that Aggregate applies.
        /// </summary>
        public IDictionary<int, SyntheticNodeCustomTestDataElementDimension> DictionaryDimensions
        {
            get { return _dictionaryDimensions; }
        }
		
		#endregion
        
        #region Constructor

        public SyntheticNodeCustomTestDataElementDimensionDictionaryRaw()
        {
        }

        /// <summary>
        /// Deep copy: each dimension is rebuilt through its copy constructor, so the clone holds
        /// new dimension objects rather than the source's instances.
        /// </summary>
        public SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw copyFrom)
            :
            base(copyFrom)
        {
            foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in copyFrom._dictionaryDimensions)
            {
                _dictionaryDimensions.Add(kp.Key, new SyntheticNodeCustomTestDataElementDimension(kp.Value));
            }
        }

        #endregion

        #region Randomize

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Version is fixed at 1, and the count ranges from 0 to MaxCustomDimensions; Randomize
        /// reads the count as a byte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 1);
        private static readonly RandomizeParameter RandomizeCount   = new RandomizeParameter(RandomizeCountKey, 0, MaxCustomDimensions);

        /// <summary>
        /// Filter for the container Aggregate overload: returning true marks the dimension as
        /// handled elsewhere, so it is not stored here.
        /// </summary>
        public delegate bool AggregateCustomDimensionAsDimension(SyntheticNodeCustomTestDataElementDimension dimension);

        #endregion

        #region Create

        /// <summary>
        /// Returns null rather than an empty object when the container is null or has no
        /// dimensions, so callers must null-check the result.
        /// </summary>
        public static SyntheticNodeCustomTestDataElementDimensionDictionaryRaw Create(SyntheticNodeCustomTestDataElementContainer container)
        {
            if ((container?.CountDimensions ?? 0) == 0) return null;
            SyntheticNodeCustomTestDataElementDimensionDictionaryRaw dictionaryRaw = new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw();
            dictionaryRaw.Aggregate(container);
            return dictionaryRaw;
        }

        #endregion

        #region Access

        /// <summary>
        /// An unknown id yields null, because TryGetValue leaves the out value at its default; a
        /// lookup never throws for a missing key.
        /// </summary>
        public SyntheticNodeCustomTestDataElementDimension this[int customTestDataElementId]
        {
            get
            {
                _dictionaryDimensions.TryGetValue(customTestDataElementId, out SyntheticNodeCustomTestDataElementDimension customTestDataElementDimension);
                return customTestDataElementDimension;
            }
        }

        #endregion

        #region BaseVersionedData

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        #endregion

        #region ICloneable

        public object Clone()
        {
            return new SyntheticNodeCustomTestDataElementDimensionDictionaryRaw(this);
        }

        #endregion

        #region IEnumerable
            
        /// <summary>
        /// Yields KeyValuePair&lt;int, dimension&gt; items, not bare dimensions.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            return _dictionaryDimensions.GetEnumerator();
        }
        
        #endregion

        #region IBinaryReaderWriter
        
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            // The count fits in one byte, so the format holds 0 to 255 entries.
            // Entries beyond 255 are not written.
            byte count = (byte)Math.Min(Count, byte.MaxValue);
            writer.Write(count);
            if (count > 0)
            {
                int written = 0;
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in _dictionaryDimensions)
                {
                    // The comparison runs before the increment, so the loop stops after exactly
                    // count pairs; with Count 300, count is 255 and the 256th pair breaks out.
                    if (written++ == count) break;
                    writer.Write(kp.Key);
                    kp.Value.Write(writer);
                }
            }
        }
        
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            // Clearing first makes Read replace the contents instead of merging into them.
            _dictionaryDimensions.Clear();
            byte count = reader.ReadByte();
            if (count > 0)
            {
                for (byte i = 0; i < count; i++)
                {
                    var        id    = reader.ReadInt32();
                    var dimension = new SyntheticNodeCustomTestDataElementDimension();
                    dimension.Read(reader);
                    // Indexer assignment lets a repeated id overwrite the earlier entry, so Count
                    // can end up below the stored count.
                    _dictionaryDimensions[id] = dimension;
                }
            }
        }
        
        #endregion
        
        #region IJsonReaderWriter

        /// <summary>
        /// Maps each id, formatted with the invariant culture, to the dimension's Value string and
        /// skips null dimensions; an empty dictionary yields JsonObject.Null.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            if (_dictionaryDimensions.Count > 0)
            {
                var keyValues = new Dictionary<string, JsonObject>();
                writer = new JsonObject(keyValues);
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in _dictionaryDimensions)
                {
                    var customDataElementID        = kp.Key;
                    var testDataCustomElementDimension = kp.Value;
                    if (testDataCustomElementDimension != null) keyValues[customDataElementID.ToString(CultureInfo.InvariantCulture)] = new JsonObject(testDataCustomElementDimension.Value);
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
            var root = reader?.DictionaryObject;
            if (root != null)
            {
                foreach (KeyValuePair<string, JsonObject> kp in root)
                {
                    var k = kp.Key;
                    var v = kp.Value;
                    // A pair is kept only when the value is a string and the key parses as an int:
                    // key "7" with value "abc" becomes id 7, and key "x" is skipped.
                    if (v != null && v.IsString && int.TryParse(k, out int customDataElementID))
                    {
                        var testDataCustomElmentDimension = new SyntheticNodeCustomTestDataElementDimension(customDataElementID, v.StringObject);
                        _dictionaryDimensions[customDataElementID] = testDataCustomElmentDimension;
                    }
                }
            }
        }
        
        #endregion
        
        #region IXmlObjectReaderWriter

        /// <summary>
        /// Writes one tracepoint element for each non-null dimension, with the id in an attribute
        /// and Value as the inner text; an empty dictionary writes nothing.
        /// </summary>
        public override void Write(XmlNode parent, XmlDocument document)
        {
            if (_dictionaryDimensions.Count > 0)
            {
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in _dictionaryDimensions)
                {
                    var     id            = kp.Key;
                    var testDataCustomElmentDimension = kp.Value;
                    if (testDataCustomElmentDimension != null)
                    {
                        var cdeNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTracepoint);
                        XmlUtility.GetXmlAttributeForWritingValue(cdeNode, document, StringUtility.LowercaseFirstCharacter(JsonSubKeyTracepointId), id);
                        cdeNode.InnerText = testDataCustomElmentDimension.Value;
                    }
                }
            }
        }
        
        /// <summary>
        /// Elements whose id attribute is missing or not an integer are skipped, and a later
        /// element with the same id replaces an earlier one.
        /// </summary>
        public override void Read(XmlNode parent)
        {
            Clear();
            var nodeList = parent.SelectNodes(JsonKeyTracepoint);
            var count    = nodeList.Count;
            if (count > 0)
            {
                for (int i = 0; i < count; i++)
                {
                    var customDataElementAsOldDimensionNode = nodeList[i];
                    var customDataElementValueAsTracepoint  = customDataElementAsOldDimensionNode.InnerText;
                    if (customDataElementValueAsTracepoint != null)
                    {
                        var customDataElementIDNode = customDataElementAsOldDimensionNode.Attributes[StringUtility.LowercaseFirstCharacter(JsonSubKeyTracepointId)];
                        if (customDataElementIDNode != null && int.TryParse(customDataElementIDNode.Value, out int customDataElementID))
                        {
                            var testDataCustomElmentDimension = new SyntheticNodeCustomTestDataElementDimension(customDataElementID, customDataElementValueAsTracepoint);
                            _dictionaryDimensions[customDataElementID] = testDataCustomElmentDimension;
                        }
                    }
                }
            }
        }
        
        #endregion
        
        #region IEquatable<SyntheticNodeCustomTestDataElementDimensionDictionaryRaw>
        
        /// <summary>
        /// Base state and counts must match first, then each own id must exist in other with an
        /// equal dimension; with equal counts, this makes the key sets identical.
        /// </summary>
        public bool Equals(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw other)
        {
            bool returnMe = base.Equals(other) && Count.Equals(other.Count);
            if (returnMe && (Count > 0))
            {
                foreach (KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in _dictionaryDimensions)
                {
                    returnMe = other._dictionaryDimensions.TryGetValue(kp.Key, out SyntheticNodeCustomTestDataElementDimension otherValue) && 
                               kp.Value.Equals(otherValue);
                    if (!returnMe) break;
                }
            }
            return returnMe;
        }
        
        #endregion

        #region IRandomize

        /// <summary>
        /// Draws the version, then a count, then that many random dimensions. Each dimension is
        /// stored by its own random Id, so a repeated Id overwrites an earlier one and Count can
        /// end below the drawn count.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _dictionaryDimensions.Clear();
            var count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
            for (byte i = 0; i < count; i++)
            {
                var customTestDataElementDimension = new SyntheticNodeCustomTestDataElementDimension();
                customTestDataElementDimension.Randomize(parameters);
                _dictionaryDimensions[customTestDataElementDimension.Id] = customTestDataElementDimension;
            }
        }
        
        #endregion

        #region Aggregation

        /// <summary>
        /// Feeds the page metric and then each MetricRedirect in turn into the capped container
        /// overload. The walk stops at a null redirect or as soon as that overload reports the cap
        /// was hit.
        /// </summary>
        public void Aggregate(BaseSyntheticNodeTestResultsData data)
        {
            SyntheticNodeWaterfallMetric customDataElementPageMetric = data.PageMetric;
            if (customDataElementPageMetric.CountCustomDataElementsFull == 0) return;
            while (true)
            {
                if (!Aggregate(customDataElementPageMetric.CustomDataElements)) break;
                customDataElementPageMetric = customDataElementPageMetric.MetricRedirect;
                if (customDataElementPageMetric == null) break;
            }
        }
        
        /// <summary>
        /// Aggregate the Dimensions as long as we are not exceed the MAX
        /// </summary>
        /// <param name="customDataElements"></param>
        /// <param name="aggregateInternalDimension"></param>
        /// <returns>False if more than the MAX aggregated, otherwise True</returns>
        public bool Aggregate(SyntheticNodeCustomTestDataElementContainer customDataElements, AggregateCustomDimensionAsDimension aggregateInternalDimension=null)
        {
            if (customDataElements == null) return true;
            bool returnMe = true;
            bool hasAggregateInternalDimension = aggregateInternalDimension != null;
            var count = customDataElements.CountDimensions;
            if (count > 0)
            {
                var listDimension = customDataElements.ListDimensions;
                for (int i = 0; i < count; i++)
                {
                    var dimension = listDimension[i];
                    var id        = dimension.Id;
                    // A dimension is taken when no filter is given or the filter rejects it, and
                    // there is still room; with 10 entries and no filter, the next dimension goes
                    // to the else branch even if its id is already stored.
                    if ((!hasAggregateInternalDimension || !aggregateInternalDimension(dimension)) && MaxCustomDimensions > _dictionaryDimensions.Count)
                    {
                        // For a duplicate id the first dimension seen is kept, and the list's
                        // dimension object is stored directly, not copied.
                        if (!_dictionaryDimensions.ContainsKey(id)) 
                            _dictionaryDimensions.Add(id, dimension);
                    }
                    else
                    {
                        // Only an unfiltered call reports overflow and stops; with a filter,
                        // filtered-out and over-cap dimensions are both skipped and the result
                        // stays true.
                        if (!hasAggregateInternalDimension)
                        {
                            returnMe = false;
                            break;
                        }
                    }
                }
            }
            return returnMe;
        }

        /// <summary>
        /// Adds only ids not already present, so existing entries win on conflict; applies no
        /// MaxCustomDimensions cap and stores the other object's dimension instances directly.
        /// </summary>
        public void Aggregate(SyntheticNodeCustomTestDataElementDimensionDictionaryRaw data)
        {
            foreach(KeyValuePair<int, SyntheticNodeCustomTestDataElementDimension> kp in data._dictionaryDimensions)
            {
                var id = kp.Key;
                var dimension = kp.Value;
                if (false == _dictionaryDimensions.TryGetValue(id, out SyntheticNodeCustomTestDataElementDimension dimensionMine))
                    _dictionaryDimensions.Add(id, dimension);
            }
        }

        #endregion
        
        #region Misc Access

        public void Clear()
        {
            _dictionaryDimensions.Clear();
        }
        
        #endregion

        #region Member Instances

        private Dictionary<int, SyntheticNodeCustomTestDataElementDimension> _dictionaryDimensions = new Dictionary<int, SyntheticNodeCustomTestDataElementDimension>();
        #endregion
    }
}
