/*
 * Keeps one ThinFloatMedianMeasurement per custom metric id and moves that map through binary,
 * JSON and XML forms, random test data, and aggregation of synthetic test results. Aggregation
 * walks a page metric and its redirect chain and adds each custom value under its id. New ids stop
 * being added once MaxCustomMetrics distinct ids are held. A flag set by the binary Read and
 * cleared by the JSON and XML reads changes how strictly Equals compares measurements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
  {
  public class SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw : BaseVersionedData, IEnumerable, IEquatable<SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw>, ICloneable, IJsonReaderWriter, IRandomize
    {
    #region Randomize

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, (long)CurrentVersionValue);
    /// <summary>
    /// The count is drawn between 0 and MaxCustomMetrics. Ids come from the 1 to 100 range below,
    /// so a repeated id overwrites an earlier one and the final Count can be smaller than the drawn
    /// count.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCount = new RandomizeParameter(RandomizeCountKey, 0, MaxCustomMetrics);
    private static readonly RandomizeParameter RandomizeCustomMetricId = new RandomizeParameter(RandomizeCustomMetricIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeCustomMetricValue = new RandomizeParameter(RandomizeCustomMetricValueKey, 1, 10 * 1000);

    public const byte CurrentVersionValue = 1;
    public const int MaxCustomMetrics = 20;

    public const string ClassName = "SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw";

    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeCountKey = ClassName + ".Count";
    public const string RandomizeCustomMetricIdKey = ClassName + ".CustomMetricId";
    public const string RandomizeCustomMetricValueKey = ClassName + ".CustomMetricValue";

    private const string JsonKeyIndicator = "Indicator";
    private const string JsonSubKeyIndicatorId = "Id";
    private const string JsonSubKeyIndicatorValues = "Values";

    /// <summary>
    /// True only after the binary Read and false after the JSON or XML reads. It also stays false
    /// on new and copied instances. Equals compares whole measurements only when both sides have it
    /// set.
    /// </summary>
    private bool _isReadFromBinary;

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

    #endregion

    private Dictionary<int, ThinFloatMedianMeasurement> _dictionaryMeasurements = new Dictionary<int, ThinFloatMedianMeasurement>();

    public int Count { get { return _dictionaryMeasurements.Count; } }
    public IDictionary<int, ThinFloatMedianMeasurement> DictionaryMeasurements { get { return _dictionaryMeasurements; } }

    public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw()
      {
      }

    /// <summary>
    /// Each measurement is cloned, so changes to the copy's measurements do not reach copyFrom.
    /// </summary>
    public SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw copyFrom)
      {
      foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in copyFrom._dictionaryMeasurements)
        {
        _dictionaryMeasurements.Add(keyPair.Key, keyPair.Value.Clone() as ThinFloatMedianMeasurement);
        }
      }

    public override byte CurrentVersion { get { return CurrentVersionValue; } }

    /// <summary>
    /// Returns null for an id that is not present instead of throwing. The Aggregate overload that
    /// takes a container relies on this null to decide whether to add a new entry.
    /// </summary>
    public ThinFloatMedianMeasurement this[int customTestDataElementId] { get { ThinFloatMedianMeasurement result; _dictionaryMeasurements.TryGetValue(customTestDataElementId, out result); return result; } }

    public object Clone()
      {
      return new SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw(this);
      }

    /// <summary>
    /// Yields boxed KeyValuePair&lt;int, ThinFloatMedianMeasurement&gt; items in dictionary order.
    /// </summary>
    public IEnumerator GetEnumerator()
      {
      return _dictionaryMeasurements.GetEnumerator();
      }

    #region IO

    public override void Write(BinaryWriter writer)
      {
      base.Write(writer);

      // The stored count must fit in one byte. For example, with 300 entries the writer writes
      // 255, and the loop below stops after the first 255 pairs.
      byte count = (byte)Math.Min(Count, byte.MaxValue);
      writer.Write(count);
      if (0 < count)
        {
        int written = 0;
        foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in _dictionaryMeasurements)
          {
          // written is incremented after the comparison, so exactly count pairs are written before
          // the loop breaks.
          if (count <= written++) break;
          // Each entry is written as an Int32 id followed by the measurement's own binary form,
          // the same order Read expects.
          writer.Write(keyPair.Key);
          keyPair.Value.Write(writer);
          }
        }
      }

    public override void Read(BinaryReader reader)
      {
      _isReadFromBinary = true;

      base.Read(reader);

      // Clears the old entries so that reading into a used instance replaces its content rather
      // than merging into it.
      _dictionaryMeasurements.Clear();

      byte count = reader.ReadByte();
      if (0 < count)
        {
        int customMetricId;
        ThinFloatMedianMeasurement measurements;

        for (byte i = 0; i < count; i++)
          {
          customMetricId = reader.ReadInt32();
          measurements = new ThinFloatMedianMeasurement();
          measurements.Read(reader);
          // Uses the indexer setter instead of Add, so an id repeated in the stream keeps its last
          // measurement instead of throwing.
          _dictionaryMeasurements[customMetricId] = measurements;
          }
        }
      }

    public void Write(out JsonObject writer)
      {
      // An empty dictionary is written as JsonObject.Null, not as an empty object.
      if (0 < _dictionaryMeasurements.Count)
        {
        int key;
        ThinFloatMedianMeasurement value;
        Dictionary<string, JsonObject> collectionDictionaryValues = new Dictionary<string, JsonObject>();
        writer = new JsonObject(collectionDictionaryValues);
        string delimitedValues;
        foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in _dictionaryMeasurements)
          {
          key = keyPair.Key;
          value = keyPair.Value;
          if (null != value)
            {
            delimitedValues = value.GetDelimitedValues();
            // Entries whose measurement or delimited text is null are left out, so the JSON can
            // hold fewer entries than Count.
            if (null != delimitedValues)
              {
              // Keys use the invariant culture, so int.TryParse in Read gets back the same id.
              collectionDictionaryValues[key.ToString(CultureInfo.InvariantCulture)] = new JsonObject(delimitedValues);
              }
            }
          }
        }
      else
        {
        writer = JsonObject.Null;
        }
      }

    /// <summary>
    /// A null reader, or a value without a dictionary, leaves the instance empty.
    /// </summary>
    public void Read(JsonObject reader)
      {
      this.Clear();

      _isReadFromBinary = false;

      IDictionary<string, JsonObject> dictionaryValues = null != reader ? reader.DictionaryObject : null;
      if (null != dictionaryValues)
        {
        string key;
        JsonObject value;
        int customMetricId;
        ThinFloatMedianMeasurement measurements;
        foreach (KeyValuePair<string, JsonObject> keyPair in dictionaryValues)
          {
          key = keyPair.Key;
          value = keyPair.Value;
          // Entries with a non-string value or a key that is not an integer are skipped without
          // error.
          if (null != value && value.IsString && int.TryParse(key, out customMetricId))
            {
            measurements = new ThinFloatMedianMeasurement();
            measurements.Read(value.StringObject);
            _dictionaryMeasurements[customMetricId] = measurements;
            }
          }
        }
      }

    /// <summary>
    /// Appends one Indicator child to parent for each entry. The id goes in an attribute whose name
    /// is Id with its first letter lowercased, and the measurement's delimited values go in the
    /// inner text. An empty dictionary writes nothing.
    /// </summary>
    public override void Write(XmlNode parent, XmlDocument document)
      {
      if (0 < _dictionaryMeasurements.Count)
        {
        int key;
        ThinFloatMedianMeasurement value;
        string delimitedValues;
        XmlNode xmlNode;
        foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in _dictionaryMeasurements)
          {
          key = keyPair.Key;
          value = keyPair.Value;
          if (null != value)
            {
            delimitedValues = value.GetDelimitedValues();
            if (null != delimitedValues)
              {
              xmlNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyIndicator, false);
              XmlUtility.GetXmlAttributeForWritingValue(xmlNode, document, JsonSubKeyIndicatorId.LowercaseFirstCharacter(), key);
              xmlNode.InnerText = delimitedValues;
              }
            }
          }
        }
      }

    public override void Read(XmlNode parent)
      {
      this.Clear();

      _isReadFromBinary = false;

      // Only direct children named Indicator are read, matching what Write(XmlNode, XmlDocument)
      // creates.
      XmlNodeList xmlNodeList = parent.SelectNodes(JsonKeyIndicator);
      int count = xmlNodeList.Count;
      if (0 < count)
        {
        XmlNode xmlNode, nodeAttribute;
        string indicatorValue;
        ThinFloatMedianMeasurement measurements;
        int customMetricId;

        for (int i = 0; i < count; i++)
          {
          xmlNode = xmlNodeList[i];
          indicatorValue = xmlNode.InnerText;
          if (null != indicatorValue)
            {
            nodeAttribute = xmlNode.Attributes[JsonSubKeyIndicatorId.LowercaseFirstCharacter()];
            // Nodes without the id attribute, or with an id that is not an integer, are skipped.
            if (null != nodeAttribute && int.TryParse(nodeAttribute.Value, out customMetricId))
              {
              measurements = new ThinFloatMedianMeasurement();
              measurements.Read(indicatorValue);
              _dictionaryMeasurements[customMetricId] = measurements;
              }
            }
          }
        }
      }

    #endregion

    #region Equals

    public bool Equals(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw other)
      {
      // Equal counts plus finding every id of this in other means both sides hold the same set of
      // ids.
      bool result = base.Equals(other)
                 && this.Count.Equals(other.Count);

      if (result && 0 < this.Count)
        {
        ThinFloatMedianMeasurement comparableMeasurement;
        foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in _dictionaryMeasurements)
          {
          // When both sides came from binary reads, the whole measurements are compared, with the
          // averages as a fallback. Otherwise only the averages are compared.
          result = other._dictionaryMeasurements.TryGetValue(keyPair.Key, out comparableMeasurement)
                && ((_isReadFromBinary && other._isReadFromBinary && keyPair.Value.Equals(comparableMeasurement)) ||
                  keyPair.Value.Average.Equals(comparableMeasurement.Average));
          if (false == result) break;
          }
        }

      return result;
      }

    #endregion

    /// <summary>
    /// Each generated entry gets 1 to 3 samples. Each sample is a whole number from 1 to 10000,
    /// rounded before it is aggregated.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      this.Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _dictionaryMeasurements.Clear();
      byte count = RandomizeUtility.RandomByte(parameters, RandomizeCount);
      if (0 < count)
        {
        // Later draws receive an empty dictionary instead of null. With an empty dictionary they
        // fall back to the parameter ranges defined here.
        if (null == parameters) parameters = new Dictionary<string, RandomizeParameter>();
        int metric;
        ThinFloatMedianMeasurement measurements;
        RandomizeParameter randomizeParameterMeasurement = new RandomizeParameter("Measurement.Counter", 1, 3);
        byte measurementCount;
        float value;
        byte iMeasurement;
        for (byte i = 0; i < count; i++)
          {
          metric = RandomizeUtility.RandomInt(parameters, RandomizeCustomMetricId);
          measurements = new ThinFloatMedianMeasurement();
          // Setting by id means a repeated random id replaces the earlier measurement.
          _dictionaryMeasurements[metric] = measurements;

          measurementCount = RandomizeUtility.RandomByte(parameters, randomizeParameterMeasurement);
          for (iMeasurement = 0; iMeasurement < measurementCount; iMeasurement++)
            {
            value = (float)Math.Round(RandomizeUtility.RandomFloat(parameters, RandomizeCustomMetricValue), 0);
            measurements.Aggregate(value);
            }
          }
        }
      }

    #region Aggregate

    /// <summary>
    /// A true result means the metric was handled by the delegate, so the dictionary skips it.
    /// </summary>
    public delegate bool AggregateCustomMetricAsMetric(SyntheticNodeCustomTestDataElementMetric metric);

    /// <summary>
    /// Returns at once if the page metric reports no custom data elements. Otherwise it adds the
    /// page metric's elements, then those of each MetricRedirect in turn. It stops when the
    /// container overload returns false, meaning the id cap was reached.
    /// </summary>
    public void Aggregate(BaseSyntheticNodeTestResultsData data)
      {
      SyntheticNodeWaterfallMetric metric = data.PageMetric;
      if (0 == metric.CountCustomDataElementsFull)
        {
        return;
        }
      // Passed as null, so in this path a new id beyond the cap ends the whole walk.
      AggregateCustomMetricAsMetric aggregateFunction = null; 

      do
        {
        if (false == this.Aggregate(metric.CustomDataElements, aggregateFunction))
          {
          break;
          }
        metric = metric.MetricRedirect;
        }
      while (null != metric);
      }

    /// <summary>
    /// A null container counts as success and returns true, so a redirect walk goes on past a
    /// metric with no custom data.
    /// </summary>
    public bool Aggregate(SyntheticNodeCustomTestDataElementContainer customDataElements, AggregateCustomMetricAsMetric aggregateInternalMetric = null)
      {
      if (null == customDataElements)
        {
        //Nothing to aggregate
        return true;
        }
      bool result = true;
      bool useInternalMetricDelegate = null != aggregateInternalMetric; 
      int count = customDataElements.CountMetrics;
      if (0 < count)
        {
        IList<SyntheticNodeCustomTestDataElementMetric> listMetrics = customDataElements.ListMetrics;
        for (int i = 0; i < count; i++)
          {
          int customMetricId;
          ThinFloatMedianMeasurement measurements;
          SyntheticNodeCustomTestDataElementMetric customDataElementMetric = listMetrics[i];
          // Metrics the delegate accepts are not stored here at all.
          if(useInternalMetricDelegate && aggregateInternalMetric(customDataElementMetric)) continue;
          customMetricId = customDataElementMetric.Id;
          measurements = this[customMetricId];

          if (null == measurements)
            {
            if (false == useInternalMetricDelegate || false == aggregateInternalMetric(customDataElementMetric))
              {
              //Handle scenario where only MaxCustomMetrics per segment measurement is processed
              if (MaxCustomMetrics > _dictionaryMeasurements.Count)
                {
                measurements = new ThinFloatMedianMeasurement();
                _dictionaryMeasurements.Add(customMetricId, measurements);
                }
              else if(false == useInternalMetricDelegate)
                {
                result = false;
                break;
                }
              }
            }

          // A new id that was not added because of the cap is skipped when a delegate is in use.
          if (null == measurements) continue;
          measurements.Aggregate(customDataElementMetric.Value);
          }
        }

      return result;
      }

    /// <summary>
    /// Merges another dictionary into this one. Ids that are not present get a clone, so this
    /// instance never shares a measurement object with data. Ids already present have data's
    /// measurement aggregated into the existing one. The MaxCustomMetrics cap is not applied here.
    /// </summary>
    public void Aggregate(SyntheticNodeCustomTestDataElementMetricMeasurementDictionaryRaw data)
      {
      int customMetricId;
      ThinFloatMedianMeasurement measurements, comparableMeasurements;
      foreach (KeyValuePair<int, ThinFloatMedianMeasurement> keyPair in data._dictionaryMeasurements)
        {
        customMetricId = keyPair.Key;
        measurements = keyPair.Value;
        if (false == _dictionaryMeasurements.TryGetValue(customMetricId, out comparableMeasurements))
          _dictionaryMeasurements.Add(customMetricId, measurements.Clone() as ThinFloatMedianMeasurement);
        else
          comparableMeasurements.Aggregate(measurements);
        }
      }

    /// <summary>
    /// Used by the JSON and XML reads before they fill the map.
    /// </summary>
    public void Clear()
      {
      _dictionaryMeasurements.Clear();
      }

    /// <summary>
    /// Calls Update(false) on every stored measurement, with no change to the set of ids.
    /// </summary>
    public void Update()
      {
      foreach (var keyPair in _dictionaryMeasurements)
        {
        keyPair.Value.Update(false);
        }
      }

    #endregion
    }
  }
