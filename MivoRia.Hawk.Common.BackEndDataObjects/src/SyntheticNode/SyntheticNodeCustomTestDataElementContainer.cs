/*
 * Holds a synthetic node's custom dimensions and custom metrics as two lists that start null. Add
 * creates a list on first use and caps it at 255 entries, and every count or lookup treats a null
 * list as empty. The same state is written and read three ways: binary, a positional JSON array
 * and a keyed JSON dictionary. Each reader must consume fields in the order its writer emits them.
 * Merge either appends the items of another container or folds them in by Id. The static
 * tracepoint helpers turn dimensions into a sorted JSON-style text of name/value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  [DataContract]
  [CPDataContract((ushort)65)]
  [Serializable]
  public class SyntheticNodeCustomTestDataElementContainer : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeCustomTestDataElementContainer>, IJsonReaderWriter, IJsonReaderWriterDictionary, IRandomize
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "SyntheticNodeCustomTestDataElementContainer";
    public const string RandomizeVersionKey = "SyntheticNodeCustomTestDataElementContainer.Version";
    public const string RandomizeCountDimensionsKey = "SyntheticNodeCustomTestDataElementContainer.CountDimensions";
    public const string RandomizeCountMetricsKey = "SyntheticNodeCustomTestDataElementContainer.CountMetrics";

    /// <summary>
    /// Maximum number of Dimension/Metric entries held by the container
    /// </summary>
    private const byte MaxDimensions = byte.MaxValue;

    /// <summary>
    /// Add accepts an item only while the list holds fewer than 255 entries, so a list filled
    /// through Add stays within the byte range returned by CountDimensions and CountMetrics.
    /// </summary>
    private const byte MaxMetrics = byte.MaxValue;

    /// <summary>
    /// These are the dictionary keys for the keyed JSON form; the CPMember attributes below reuse
    /// them.
    /// </summary>
    private const string JsonKeyDimensions = "D";
    private const string JsonKeyMetrics = "M";

    /// <summary>
    /// The positional JSON form is a three-element array of version, dimensions and metrics, and
    /// Read(JsonObject) rejects any other size.
    /// </summary>
    internal const byte JsonSizeV1 = 3;

    private const byte ByteKeyDimensions = 1;

    private const byte ByteKeyMetrics = 2;

    /// <summary>
    /// Only the current version is offered, so randomized containers always carry version 1.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      new long[] {CurrentVersionValue});

    /// <summary>
    /// Duplicate Ids drawn during Randomize are dropped, so the final list can be shorter than the
    /// drawn count.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountDimensions =
      new RandomizeParameter(RandomizeCountDimensionsKey, 0, 3);

    private static readonly RandomizeParameter RandomizeCountMetrics =
      new RandomizeParameter(RandomizeCountMetricsKey, 0, 3);

    /// <summary>
    /// Either list may be null. A null list and an empty list give the same zero count, the same
    /// output from Equals and the same monitor output.
    /// </summary>
    private List<SyntheticNodeCustomTestDataElementDimension> _listDimensions;
    private List<SyntheticNodeCustomTestDataElementMetric> _listMetrics;

    #region -- Interface Properties --------------------------------------------------

    /// <summary>
    /// The getter returns the live list rather than a copy, so changes made by a caller alter this
    /// container.
    /// </summary>
    [DataMember]
    [CPMember(ByteKeyDimensions, JsonKey = JsonKeyDimensions)]
    public List<SyntheticNodeCustomTestDataElementDimension> ListDimensions
    {
      get { return _listDimensions; }
      set { _listDimensions = value; }
    }

    [DataMember]
    [CPMember(ByteKeyMetrics, JsonKey = JsonKeyMetrics)]
    public List<SyntheticNodeCustomTestDataElementMetric> ListMetrics
    {
      get { return _listMetrics; }
      set { _listMetrics = value; }
    }

    /// <summary>
    /// The sum is taken as an int, so two full lists (255 + 255 = 510) do not wrap.
    /// </summary>
    public int Count
    {
      get { return CountDimensions + CountMetrics; }
    }

    /// <summary>
    /// The count is cast to byte, which matches the 255-entry cap applied by Add and by the
    /// dictionary reader.
    /// </summary>
    public byte CountDimensions
    {
      get { return (byte) (_listDimensions != null ? _listDimensions.Count : 0); }
    }

    public byte CountMetrics
    {
      get { return (byte) (_listMetrics != null ? _listMetrics.Count : 0); }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion

    #region -- Constructor(s) --------------------------------------------------

    public SyntheticNodeCustomTestDataElementContainer()
    {
    }

    /// <summary>
    /// Each element is cloned, which makes this a deep copy. A source list that is null or empty
    /// leaves the new list null, and both cases still compare equal through the counts.
    /// </summary>
    public SyntheticNodeCustomTestDataElementContainer(SyntheticNodeCustomTestDataElementContainer copyFrom) :
      base(copyFrom)
    {
      var count = copyFrom.CountDimensions;
      if (0 < count)
      {
        _listDimensions = new List<SyntheticNodeCustomTestDataElementDimension>(count);
        for (byte lp = 0; lp < count; lp++)
          _listDimensions.Add((SyntheticNodeCustomTestDataElementDimension)
            copyFrom._listDimensions[lp].Clone());
      }

      count = copyFrom.CountMetrics;
      if (0 < count)
      {
        _listMetrics = new List<SyntheticNodeCustomTestDataElementMetric>(count);
        for (byte lp = 0; lp < count; lp++)
          _listMetrics.Add((SyntheticNodeCustomTestDataElementMetric)
            copyFrom._listMetrics[lp].Clone());
      }
    }

    #endregion

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    /// <summary>
    /// Entries are sorted by their full text with the default string comparer, so order follows the
    /// tracepoint names. For example, with no name known for keys 5 and 2, the result is
    /// {"[2]":"x","[5]":"y"}.
    /// </summary>
    public static string GetAllTracepointString(IDictionary<int, string> tracepoints,
      bool useEmptyStringIfNoTracepoints = true)
    {
      var count = tracepoints != null ? tracepoints.Count : 0;
      if (0 == count)
      {
        // A null or empty input returns an empty string by default, or null when the flag is
        // false.
        return useEmptyStringIfNoTracepoints ? string.Empty : null;
      }

      var listKeyValues = new List<string>(count);
      foreach (var kvp in tracepoints)
        AddTracepointForString(kvp.Key, kvp.Value, listKeyValues);

      listKeyValues.Sort();
      return "{" + string.Join(",", listKeyValues) + "}";
    }

    /// <summary>
    /// Unlike the other overloads, this one returns null for empty input in every case. The
    /// dictionary key, not the dimension's own Id, is used as the tracepoint key.
    /// </summary>
    public static string GetAllTracepointString(IDictionary<int, SyntheticNodeCustomTestDataElementDimension> tracepoints)
    {
      if (null == tracepoints || 0 == tracepoints.Count)
      {
        return null;
      }

      var convertedToString = new Dictionary<int, string>();
      foreach(var keyValue in tracepoints)
      {
        convertedToString[keyValue.Key] = keyValue.Value.Value;
      }
      return GetAllTracepointString(convertedToString);
    }

    /// <summary>
    /// Each dimension's Id supplies the tracepoint key, so duplicate Ids produce duplicate entries
    /// in the text.
    /// </summary>
    public static string GetAllTracepointString(List<SyntheticNodeCustomTestDataElementDimension> tracepoints,
      bool useEmptyStringIfNoTracepoints = true)
    {
      var count = tracepoints?.Count ?? 0;
      if (0 == count)
      {
        return useEmptyStringIfNoTracepoints ? string.Empty : null;
      }

      var listKeyValues = new List<string>(count);
      for (var lp = 0; lp < count; lp++)
      {
        var tracepoint = tracepoints[lp];
        AddTracepointForString(tracepoint.Id, tracepoint.Value, listKeyValues);
      }

      listKeyValues.Sort();
      return "{" + string.Join(",", listKeyValues) + "}";
    }

    private static void AddTracepointForString(int key, string value, List<string> listKeyValues)
    {
      // The display name comes from the feeder job singleton. When the singleton, the entry or its
      // Name is null, the key is shown in brackets; key 7 becomes "[7]".
      var tracepointName = FeederCustomTestDataElementJob.Instance?[key]?.Name ?? string.Format("[{0}]", key);
      // Name and value are both escaped as JSON strings and wrapped in quotes, giving one
      // "name":"value" pair.
      listKeyValues.Add("\"" + JsonObject.ConvertStringToJson(tracepointName) + "\":\"" +
                        JsonObject.ConvertStringToJson(value) + "\"");
    }

    #region -- IBinaryWriter & IBinaryReader --

    /// <summary>
    /// The base record comes first, then dimensions, metrics and an end-of-record marker. Read must
    /// consume them in exactly this order.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      writer.WriteCollection1(_listDimensions);
      writer.WriteCollection1(_listMetrics);
      writer.WriteEndOfRecord();
    }


    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      reader.ReadList1(ref _listDimensions);
      reader.ReadList1(ref _listMetrics);
      reader.ReadEndOfRecord();
    }

    #endregion

    #region -- IJsonReaderWriter --

    /// <summary>
    /// Array positions are fixed as version, dimensions, metrics; Read(JsonObject) takes them back
    /// by the same index order.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      var items = new List<JsonObject>(JsonSizeV1);
      items.Add(new JsonObject(Version));
      items.Add(JsonObject.ConvertListToJsonObject(_listDimensions));
      items.Add(JsonObject.ConvertListToJsonObject(_listMetrics));
      writer = new JsonObject(items);
    }

    public void Read(JsonObject reader)
    {
      reader.ValidateArray(JsonSizeV1);

      var items = reader.ArrayObject;
      var i = 0;
      // The integer is narrowed to byte, matching the byte Version property.
      Version = (byte)items[i++].IntegerObject;
      JsonObject.ConvertJsonObjectToList(items[i++], ref _listDimensions);
      JsonObject.ConvertJsonObjectToList(items[i++], ref _listMetrics);
    }

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      base.Write(writer);

      new JsonSerializationBuilder(writer)
        .AddEntry(JsonKeyDimensions, _listDimensions)
        .AddEntry(JsonKeyMetrics, _listMetrics)
        ;
    }

    /// <summary>
    /// The 255 caps are passed to the deserializer, so lists read from JSON stay within the same
    /// limit that Add enforces.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      base.Read(reader);
      var deserializer = new JsonDeserializer(reader);

      deserializer.GetListWithObjects(JsonKeyDimensions, out _listDimensions, null, MaxDimensions);
      deserializer.GetListWithObjects(JsonKeyMetrics, out _listMetrics, null, MaxMetrics);
    }
    #endregion

    #region -- Implementation of IMonitorItem --

    /// <summary>
    /// A table is built only when there is at least one item. It holds one row for dimensions and
    /// one for metrics, each shown only if that list is non-empty.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter writer = null;
      if (0 < Count)
      {
        writer = new HtmlWriter();
        writer.Table().TableKeyValueHeader();

        if (0 < CountDimensions)
        {
          writer.TableKeyValueRecord("Custom-Dimensions",
            MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listDimensions));
        }

        if (0 < CountMetrics)
        {
          writer.TableKeyValueRecord("Custom-Metrics",
            MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listMetrics));
        }

        writer.TableEnd();
      }

      // With nothing to show, a non-breaking space is returned so the HTML cell is not empty.
      return writer?.ToString() ?? "&nbsp;";
    }

    #endregion

    #region -- ICloneable Implementation --

    public object Clone()
    {
      return new SyntheticNodeCustomTestDataElementContainer(this);
    }

    #endregion

    #region -- Implementation of IEquatable<SyntheticNodeCustomTestDataElementContainer>--

    /// <summary>
    /// Base data and both counts are checked first. Each list is then sorted in place on both
    /// instances and compared by position, so the comparison ignores insertion order but leaves
    /// both containers reordered.
    /// </summary>
    public bool Equals(SyntheticNodeCustomTestDataElementContainer other)
    {
      var equal = base.Equals(other)
                  && CountDimensions.Equals(other.CountDimensions)
                  && CountMetrics.Equals(other.CountMetrics);

      var length = CountDimensions;
      if (equal && 0 < length)
      {
        // Sorting uses the dimension ordering (Id, then Value by ordinal comparison). As a result,
        // [id 2, id 1] and [id 1, id 2] compare equal.
        _listDimensions.Sort();
        other._listDimensions.Sort();
        for (var lp = 0; lp < length && equal; lp++)
          equal = _listDimensions[lp].Equals(other._listDimensions[lp]);
      }

      length = CountMetrics;
      if (equal && 0 < length)
      {
        _listMetrics.Sort();
        other._listMetrics.Sort();
        for (var lp = 0; lp < length && equal; lp++)
          equal = _listMetrics[lp].Equals(other._listMetrics[lp]);
      }
      return equal;
    }

    #endregion

    #region - IRandomize -

    /// <summary>
    /// The version is set first. Existing items are then emptied, and the dimensions and metrics
    /// are drawn separately. Each item goes through Add, so the 255 cap still applies.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

      Clear();
      var count = RandomizeUtility.RandomByte(parameters, RandomizeCountDimensions);
      SyntheticNodeCustomTestDataElementDimension apmJobCustomTestDataElementDimension;
      SyntheticNodeCustomTestDataElementMetric apmJobCustomTestDataElementMetric;
      // The dictionary tracks Ids already used. For example, drawn dimension Ids 4, 4 and 9 leave
      // two dimensions, because the second 4 is skipped.
      var existingIds = new Dictionary<int, bool>();
      for (byte lp = 0; lp < count; lp++)
      {
        apmJobCustomTestDataElementDimension =
          RandomizeUtility.RandomizeObject<SyntheticNodeCustomTestDataElementDimension>(parameters);
        if (!existingIds.ContainsKey(apmJobCustomTestDataElementDimension.Id))
        {
          existingIds[apmJobCustomTestDataElementDimension.Id] = true;
          Add(apmJobCustomTestDataElementDimension);
        }
      }

      count = RandomizeUtility.RandomByte(parameters, RandomizeCountMetrics);
      // The dictionary is reset, so metric Ids are checked only against other metrics, never
      // against dimension Ids.
      existingIds.Clear();
      for (byte lp = 0; lp < count; lp++)
      {
        apmJobCustomTestDataElementMetric =
          RandomizeUtility.RandomizeObject<SyntheticNodeCustomTestDataElementMetric>(parameters);
        if (!existingIds.ContainsKey(apmJobCustomTestDataElementMetric.Id))
        {
          existingIds[apmJobCustomTestDataElementMetric.Id] = true;
          Add(apmJobCustomTestDataElementMetric);
        }
      }
    }

    #endregion

    #region -- HasValidVersion --

    /// <summary>
    /// The container's version is checked first, then the version of every element in both lists.
    /// </summary>
    public override void ValidateVersion()
    {
      base.ValidateVersion();
      BinaryFileUtility.ValidateListVersion(_listDimensions);
      BinaryFileUtility.ValidateListVersion(_listMetrics);
    }

    #endregion

    #region -- Copy Method  --

    /// <summary>
    /// Clones of this container's items are appended to other. Other's existing items are not
    /// cleared, so two dimensions here added to one there leave three. The lists here are
    /// unchanged.
    /// </summary>
    public void Copy(SyntheticNodeCustomTestDataElementContainer other)
    {
      var amount = CountDimensions;
      if (0 < amount)
      {
        if (null == other._listDimensions)
          other._listDimensions = new List<SyntheticNodeCustomTestDataElementDimension>(amount);

        for (byte lp = 0; lp < amount; lp++)
          other._listDimensions.Add((SyntheticNodeCustomTestDataElementDimension) _listDimensions[lp].Clone());
      }

      amount = CountMetrics;
      if (0 < amount)
      {
        if (null == other._listMetrics)
          other._listMetrics = new List<SyntheticNodeCustomTestDataElementMetric>(amount);

        for (byte lp = 0; lp < amount; lp++)
          other._listMetrics.Add((SyntheticNodeCustomTestDataElementMetric) _listMetrics[lp].Clone());
      }
    }

    #endregion

    /// <summary>
    /// Generates a sorted list of tracepoint names and values from the custom dimensions
    /// </summary>
    /// <param name="useEmptyStringIfNoTracepoints">:  Return an empty string instead of null when there are no dimensions</param>
    public string GetAllTracepointString(bool useEmptyStringIfNoTracepoints = true)
    {
      return GetAllTracepointString(_listDimensions, useEmptyStringIfNoTracepoints);
    }

    /// <summary>
    /// This is a linear scan that returns the first dimension with a matching Id, or null when none
    /// matches or the list is null.
    /// </summary>
    public SyntheticNodeCustomTestDataElementDimension GetCustomDimension(int id)
    {
      SyntheticNodeCustomTestDataElementDimension value = null;
      if (_listDimensions != null)
        foreach (var v in _listDimensions)
        {
          if (v.Id != id) continue;
          value = v;
          break;
        }

      return value;
    }

    public SyntheticNodeCustomTestDataElementMetric GetCustomMetric(int id)
    {
      SyntheticNodeCustomTestDataElementMetric value = null;
      if (_listMetrics != null)
        foreach (var v in _listMetrics)
        {
          if (v.Id != id) continue;
          value = v;
          break;
        }

      return value;
    }

    /// <summary>
    /// A null item throws. A false result means the list already holds 255 entries and the item was
    /// not added.
    /// </summary>
    public bool Add(SyntheticNodeCustomTestDataElementDimension item)
    {
      if (null == item) throw new ArgumentNullException(nameof(item));
      if (null == _listDimensions) _listDimensions = new List<SyntheticNodeCustomTestDataElementDimension>();
      var success = _listDimensions.Count < MaxDimensions;
      if (success) _listDimensions.Add(item);
      return success;
    }

    public bool Add(SyntheticNodeCustomTestDataElementMetric item)
    {
      if (null == item) throw new ArgumentNullException(nameof(item));
      if (null == _listMetrics) _listMetrics = new List<SyntheticNodeCustomTestDataElementMetric>();
      var success = _listMetrics.Count < MaxMetrics;
      if (success) _listMetrics.Add(item);
      return success;
    }

    /// <summary>
    /// When combine is true, an item whose Id is already present is folded into the existing one
    /// and any other item is added. When combine is false, items are appended until Add reports the
    /// cap, and the rest of that list is skipped. Items are added by reference, so this container
    /// and data then share those objects.
    /// </summary>
    public void Merge(SyntheticNodeCustomTestDataElementContainer data, bool combine)
    {
      if (null == data) throw new ArgumentNullException(nameof(data));
      int dataDimensionCount = data.CountDimensions;
      int dataMetricCount = data.CountMetrics;

      if (0 < dataDimensionCount)
        for (int lp = 0; lp < dataDimensionCount; lp++)
        {
          var dimensionToMerge = data._listDimensions[lp];
          if (combine)
          {
            var mergedDimension = GetCustomDimension(dimensionToMerge.Id);
            if (null == mergedDimension)
            {
              Add(dimensionToMerge);
            }
            else
            {
              // The incoming value is folded into the dimension's '|' separated value set, and a
              // value that is already present is skipped.
              mergedDimension.Combine(dimensionToMerge.Value);
            }
          }
          else if (!Add(dimensionToMerge)) break;
        }


      if (0 < dataMetricCount)
        for (int lp = 0; lp < dataMetricCount; lp++)
        {
          var metricToMerge = data._listMetrics[lp];
          if (combine)
          {
            var mergedMetric = GetCustomMetric(metricToMerge.Id);
            if (null == mergedMetric)
            {
              Add(metricToMerge);
            }
            else
            {
              // Metric values with the same Id are summed; for example, 10 here plus 5 from data
              // leaves 15.
              mergedMetric.Value += metricToMerge.Value;
            }
          }
          else if (!Add(metricToMerge)) break;
        }
    }

    /// <summary>
    /// Both lists are emptied but kept, so later Adds reuse the existing list objects.
    /// </summary>
    public void Clear()
    {
      ClearDimensions();
      ClearMetrics();
    }

    public void ClearDimensions()
    {
      _listDimensions?.Clear();
    }

    public void ClearMetrics()
    {
      _listMetrics?.Clear();
    }
  }
}
