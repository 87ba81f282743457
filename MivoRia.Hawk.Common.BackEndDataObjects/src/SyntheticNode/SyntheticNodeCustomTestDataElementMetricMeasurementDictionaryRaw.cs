/*
 * Holds per-id ThinFloatMedianMeasurement values for custom test data elements and moves them
 * through binary, JSON and XML forms, random filling and aggregation. The binary form is the base
 * class's versioned header, a count byte, then pairs of Int32 id and the measurement's own binary
 * form, while JSON and XML carry each measurement as the text from GetDelimitedValues. Aggregation
 * from test results walks the page metric and its redirect chain and adds values per id until the
 * MaxCustomMetrics cap stops it. The readers set _isReadFromBinary, which decides how strictly
 * Equals compares measurements.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// Enumerating yields KeyValuePair&lt;Int32, ThinFloatMedianMeasurement&gt; entries straight
    /// from the inner dictionary, and that enumeration order also decides which entries binary
    /// Write keeps when it has to truncate.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1010")]
    [SuppressMessage("Microsoft.Naming", "CA1710", Justification="Achieving similarity with inner data type takes precedence")]
    [SuppressMessage("Microsoft.Naming", "CA1711", Justification="Achieving similarity with inner data type takes precedence")]
    public class SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw: BaseVersionedData, System.Collections.IEnumerable, IEquatable<SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw>, ICloneable, IJsonReaderWriter, IRandomize
    {
        public const byte CurrentVersionValue = 1;

        /// <summary>
        /// Caps the number of ids added from test results in Aggregate(container) and bounds the
        /// random entry count; the readers and the merge in Aggregate(other dictionary) do not
        /// check it.
        /// </summary>
        public const Int32 MaxCustomMetrics = 20;

        public const String ClassName = "SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw";

        public const String RandomizeVersionKey = ClassName + ".Version";
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue); 

        public const String RandomizeCountKey = ClassName + ".Count";
        private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, MaxCustomMetrics); 
     
        public const String RandomizeCustomMetricIdKey = ClassName + ".CustomMetricId";
        /// <summary>
        /// Random ids come from a range of 100 while up to 20 are drawn, so repeated ids can occur
        /// and overwrite earlier entries in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCustomMetricId = new RandomizeParameter(RandomizeCustomMetricIdKey, 1, 100); 

        public const String RandomizeCustomMetricValueKey = ClassName + ".CustomMetricValue";
        private static readonly RandomizeParameter RandomizeCustomMetricValue = new RandomizeParameter(RandomizeCustomMetricValueKey, 1, 10 * 1000);

        /// <summary>
        /// These names are also used for XML: each entry becomes an "Indicator" element whose "id"
        /// attribute comes from LowercaseFirstCharacter on "Id".
        /// </summary>
        private const String JsonKeyIndicator   = "Indicator";
        private const String JsonSubKeyIndicatorId    = "Id";
        private const String JsonSubKeyIndicatorValues = "Values";

        private readonly Dictionary<Int32, ThinFloatMedianMeasurement> _dictionaryMeasurements = new Dictionary<Int32, ThinFloatMedianMeasurement>();

        /// <summary>
        /// True after binary Read, false after JSON or XML Read; new, copied and randomized
        /// instances keep the default false, and Equals compares full measurements only when both
        /// sides are true.
        /// </summary>
        private bool _isReadFromBinary;

        public Int32 Count
        {
            get {return _dictionaryMeasurements.Count;}
        }

        /// <summary>
        /// Returns the live inner dictionary, so additions made through it are not held to
        /// MaxCustomMetrics.
        /// </summary>
        public IDictionary<Int32, ThinFloatMedianMeasurement> DictionaryMeasurements
        {
            get {return _dictionaryMeasurements;}
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw()
        {
        }

        /// <summary>
        /// Copy constructor
        /// </summary> 
        public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw copyFrom)
        {
            // Each measurement is cloned so that later aggregation into the copy leaves the
            // source's values unchanged; _isReadFromBinary is not carried over and stays false.
            foreach (var item in copyFrom._dictionaryMeasurements)
            {
                _dictionaryMeasurements.Add(item.Key, item.Value.Clone() as ThinFloatMedianMeasurement);
            }
        }

        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
        {
            // Passes this class's current version and version key so RandomizeUtility can build
            // parameters for the requested version.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }
        
        /// <summary>
        /// Gets the thin float median measurement.
        /// </summary>
        /// <value>The thin float median measurement.</value>
        [SuppressMessage("Microsoft.Design", "CA1043")]
        public ThinFloatMedianMeasurement this[Int32 customTestDataElementId]
        {
            get
            {
                // TryGetValue leaves result null for an unknown id, and Aggregate(container)
                // relies on that null to detect ids it has not stored yet.
                ThinFloatMedianMeasurement result;
                _dictionaryMeasurements.TryGetValue(customTestDataElementId, out result);

                return result;
            }
        }

        public object Clone()
        {
            return new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(this);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _dictionaryMeasurements.GetEnumerator();
        }

        /// <summary>
        /// Serializes the specified writer.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // The count is written as a single byte, so it is capped at 255; beyond that only the
            // first 255 entries in enumeration order are written, keeping the count and the
            // records in step.
            Byte count = (Byte) Math.Min(Count, Byte.MaxValue);
            writer.Write(count);

            if (0 < count)
            {
                int written = 0;
                foreach (var item in _dictionaryMeasurements)
                {
                    // The post-increment checks before writing: with count 3, entries are written
                    // while written is 0, 1 and 2, and the fourth pass sees 3 <= 3 and stops.
                    if (count <= written++) break;
                    writer.Write(item.Key);

                    item.Value.Write(writer);
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            // Set before reading so Equals treats this instance's measurements as exact binary
            // copies.
            _isReadFromBinary = true;

            base.Read(reader);

            // Clearing first makes the result hold only what this stream contains.
            _dictionaryMeasurements.Clear();

            Byte count = reader.ReadByte();

            if (0 < count)
            {
                for (Byte i = 0; i < count; ++i)
                {
                    // Each record is an Int32 id followed by the measurement's binary form; a
                    // repeated id keeps the last record read.
                    Int32 id = reader.ReadInt32();

                    ThinFloatMedianMeasurement measurement = new ThinFloatMedianMeasurement();
                    measurement.Read(reader);
                    _dictionaryMeasurements[id] = measurement;
                }
            }
        }

        /// <summary>
        /// Produces an object mapping the invariant-culture id text to the delimited values string,
        /// e.g. id 5 becomes key "5"; an empty dictionary yields JsonObject.Null, and entries with
        /// a null measurement or null delimited text are left out, so a non-empty dictionary can
        /// still produce an empty object.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            if (0 < _dictionaryMeasurements.Count)
            {
                Dictionary<String, JsonObject> test = new Dictionary<string, JsonObject>(); 
                writer = new JsonObject(test);

                foreach (var item in _dictionaryMeasurements)
                {
                    Int32 id = item.Key;
                    ThinFloatMedianMeasurement value = item.Value;

                    if (null != value)
                    {
                        String delimitedValues = value.GetDelimitedValues();

                        if (null != delimitedValues)
                        {
                            test[id.ToString(CultureInfo.InvariantCulture)] = new JsonObject(delimitedValues);
                        }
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
            // Any read, even of a null or non-object reader, leaves only the entries parsed here.
            Clear();

            _isReadFromBinary = false;

            IDictionary<String, JsonObject> measurements = reader?.DictionaryObject;

            if (null != measurements)
            {
                foreach (var item in measurements)
                {
                    String customTestDataElementIdAsString = item.Key;
                    JsonObject indicatorMeasurement = item.Value;

                    // An entry is kept only when its value is a JSON string and its key parses as
                    // an Int32; anything else is skipped without error.
                    if (null != indicatorMeasurement
                        &&
                        indicatorMeasurement.IsString
                        &&
                        Int32.TryParse(customTestDataElementIdAsString, out Int32 customTestDataElementId))
                    {
                        ThinFloatMedianMeasurement measurement = new ThinFloatMedianMeasurement();
                        measurement.Read(indicatorMeasurement.StringObject);
                        _dictionaryMeasurements[customTestDataElementId] = measurement;
                    }
                }              
            }
        }

        public override void Write(XmlNode parent, XmlDocument document)
        {
            // Writes one Indicator element per entry, with the id as an attribute and the
            // delimited values as inner text; nothing is written for an empty dictionary or for
            // entries without delimited text.
            if (0 < _dictionaryMeasurements.Count)
            {
                // Expected format
                // Int32, IndicatorId, Delimited values
                foreach (var item in _dictionaryMeasurements)
                {
                    int indicatorId = item.Key;
                    ThinFloatMedianMeasurement value = item.Value;

                    if (null != value)
                    {
                        String delimitedValues = value.GetDelimitedValues();

                        if (null != delimitedValues)
                        {
                            XmlNode xmlNodeIndicatorId = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyIndicator, false);

                            XmlUtility.GetXmlAttributeForWritingValue(xmlNodeIndicatorId, document, JsonSubKeyIndicatorId.LowercaseFirstCharacter(), indicatorId);

                            xmlNodeIndicatorId.InnerText = delimitedValues;
                        }
                    }
                }
            }
        }

        public override void Read(XmlNode parent)
        {
            Clear();

            _isReadFromBinary = false;

            // SelectNodes with a bare name matches only direct Indicator children of parent.
            XmlNodeList nodeList = parent.SelectNodes(JsonKeyIndicator);
            
            Int32 count = nodeList.Count;

            if (0 < count)
            {
                for (Int32 i = 0; i < count; ++i)
                {
                    XmlNode itemNode = nodeList[i];
                    String innerText = itemNode.InnerText;

                    if (null != innerText)
                    {
                        XmlNode attributeNode = itemNode.Attributes[JsonSubKeyIndicatorId.LowercaseFirstCharacter()];

                        // Elements lacking an id attribute or whose id does not parse as an Int32
                        // are skipped; a repeated id overwrites the earlier entry.
                        if ( null != attributeNode
                            &&
                            Int32.TryParse(attributeNode.Value, out Int32 customTestDataElementId) )
                        {
                             ThinFloatMedianMeasurement measurement = new ThinFloatMedianMeasurement();
                            measurement.Read(innerText);
                            _dictionaryMeasurements[customTestDataElementId] = measurement;
                        }
                    }
                }
            }
        }

        public bool Equals(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw other)
        {
            // Counts must match first, so with equal counts every key of this side found on the
            // other side means the key sets are identical.
            Boolean result = base.Equals(other) && Count.Equals(other.Count);

            if (result &&
                0 < Count)
            {
                foreach (var item in _dictionaryMeasurements)
                {
                    // Because && binds tighter than ||, a key matches when the other side has it
                    // and either both sides were read from binary and the measurements are equal,
                    // or their averages are equal; two JSON-read entries averaging 2.5 match even
                    // if their stored values differ.
                    result = other._dictionaryMeasurements.TryGetValue(item.Key, out var otherValue) &&
                             (_isReadFromBinary && other._isReadFromBinary &&
                              item.Value.Equals(otherValue) ||
                              item.Value.Average.Equals(otherValue.Average));

                    if (!result)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // Draws the version and an entry count between 0 and MaxCustomMetrics, and clears any
            // existing entries before filling.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            _dictionaryMeasurements.Clear();

            Byte count = RandomizeUtility.RandomByte(parameters, RandomizeCount);

            if ( 0 < count )
            {
                // A null parameters map is replaced by an empty one before the per-entry draws.
                if (parameters == null)
                {
                    parameters = new Dictionary<String, RandomizeParameter>();
                }

                // Each random measurement receives between 1 and 3 values.
                RandomizeParameter localRandomize = new RandomizeParameter("Measurement.Counter", 1, 3);

                for (Byte i = 0; i < count; ++i)
                {
                    Int32 key = RandomizeUtility.RandomInt(parameters, RandomizeCustomMetricId);

                    ThinFloatMedianMeasurement value = new ThinFloatMedianMeasurement();

                    // Assigning by indexer lets a repeated random id replace its earlier entry, so
                    // the final Count can be below the drawn count.
                    _dictionaryMeasurements[key] = value;

                    Byte counter = RandomizeUtility.RandomByte(parameters, localRandomize);

                    for (Byte j = 0; j < counter; ++j)
                    {
                        // Values are drawn from 1 to 10000 and rounded to whole numbers before
                        // aggregation.
                        Single localValue = (Single) Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeCustomMetricValue), 0);

                        value.Aggregate(localValue);
                    }
                }             
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704", Justification="Skip")]
        public void Aggregate(BaseSyntheticNodeTestResultsData data)
        {
            SyntheticNodeWaterfallMetric metric = data.PageMetric;

            // When the page metric reports no custom data elements, the redirect chain is not
            // visited at all.
            if (0 == metric.CountCustomDataElementsFull)
            {
                return;
            }

            // Each link in the redirect chain adds its custom elements into the same dictionary;
            // the walk ends at the end of the chain or as soon as the cap makes
            // Aggregate(container) return false.
            do
            {
                if (!Aggregate(metric.CustomDataElements))
                {
                    break;
                }

                metric = metric.MetricRedirect;
            } while (null != metric);
        }

        public delegate Boolean AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric);

        [SuppressMessage("Microsoft.Naming", "CA1704", Justification="Skip")]
        public bool Aggregate(SyntheticNodeCustomTestDataElementContainer customDataElements, AggregateCustomMetricAsMetric aggregateInternalMetric = null)
        {
            // A null container counts as success so the redirect walk in Aggregate(data)
            // continues.
            if (null == customDataElements)
            {
                return true;
            }

            Boolean result = true;
            Boolean localMetricAggregator = null != aggregateInternalMetric;

            IList<SyntheticNodeCustomTestDataElementMetric> listInternalMetrics;

            Int32 countInternalMetrics = customDataElements.CountMetrics;

            if ( 0 < countInternalMetrics )
            {
                listInternalMetrics = customDataElements.ListMetrics;

                for (Int32 i = 0; i < countInternalMetrics; ++i)
                {
                    SyntheticNodeCustomTestDataElementMetric internalMetric = listInternalMetrics[i];

                    // The optional callback gets first say over each metric; returning true means
                    // this dictionary neither adds nor aggregates that metric.
                    if ( localMetricAggregator && aggregateInternalMetric(internalMetric))
                    {
                        continue;
                    }

                    Int32 key = internalMetric.Id;
                    ThinFloatMedianMeasurement metricValue = this[key];

                    if (null == metricValue)
                    {
                        // The callback is asked again for unknown ids, and an id it now accepts is
                        // neither added nor aggregated.
                        if (!localMetricAggregator || !aggregateInternalMetric(internalMetric))
                        {
                            // With 20 ids stored, a new 21st id without a callback makes the
                            // method stop and return false, ending the redirect walk; with a
                            // callback, such ids are dropped and the loop goes on, so the result
                            // stays true.
                            if (MaxCustomMetrics > _dictionaryMeasurements.Count)
                            {
                                metricValue = new ThinFloatMedianMeasurement();
                                _dictionaryMeasurements.Add(key, metricValue);
                            }
                            else if ( !localMetricAggregator )
                            {
                                result = false;
                                break;
                            }
                        }
                    }

                    if (null != metricValue)
                    {
                        // Ids already stored are still aggregated after the cap is reached.
                        metricValue.Aggregate(internalMetric.Value);
                    }
                }
            }

            return result;
        }

        public void Aggregate(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw data)
        {
            foreach (var item in data._dictionaryMeasurements)
            {
                Int32 key = item.Key;
                ThinFloatMedianMeasurement metricValue = item.Value;

                if ( !_dictionaryMeasurements.TryGetValue(key, out ThinFloatMedianMeasurement localValue))
                {
                    // The other collection's measurement is cloned, so later aggregation here
                    // leaves the source unchanged. This merge does not apply MaxCustomMetrics.
                    _dictionaryMeasurements.Add(key, metricValue.Clone() as ThinFloatMedianMeasurement);
                }
                else
                {
                    // For an id both dictionaries hold, the other measurement's data is aggregated
                    // into this one.
                    localValue.Aggregate(metricValue);
                }
            }
        }

        public void Clear()
        {
            // Only the entries are removed; _isReadFromBinary and the version keep their values.
            _dictionaryMeasurements.Clear();
        }

        public void Update()
        {
            foreach (var item in _dictionaryMeasurements)
            {
                // Passes false to Update on each stored measurement without adding or removing
                // entries.
                item.Value.Update(false);
            }            
        }
    }
}
