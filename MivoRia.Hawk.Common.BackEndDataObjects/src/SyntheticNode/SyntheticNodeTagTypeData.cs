/*
 * Adds tag-type grouping to BaseZoneData's zone summary: a tag type that acts as the sort and
 * identity key, a host count, and a per-level version byte. Binary, JSON and XML writers first let
 * the base write its part, then append the tag type and the host count; each reader mirrors its
 * writer, and the JSON and XML readers start from Clear. The host count is filled either by
 * FinalizeResults, which counts distinct hosts over the base's _listMetrics, or by reading stored
 * data, and it is exposed through AggregateMeasurement, the monitor table and the "counterhost"
 * macro.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Web;
using System.Xml;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

#endregion


namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  #region SyntheticNodeTagTypeData

  ///<summary>Aggregated synthetic test summary data for each tag type for synthetic tests.</summary>
  [DataContract]
  public class SyntheticNodeTagTypeData
    : BaseZoneData,
      IComparable<SyntheticNodeTagTypeData>,
      IEquatable<SyntheticNodeTagTypeData>
  {
    #region Constructor/Destructor

    public SyntheticNodeTagTypeData()
    {
    }

    public SyntheticNodeTagTypeData(AvailableTagType tagType)
      : base()
    {
      _tagType = tagType;
    }

    /// <summary>
    /// Copies the base first, then this level's three fields.
    /// </summary>
    public SyntheticNodeTagTypeData(SyntheticNodeTagTypeData copyFrom)
      : base(copyFrom)
    {
      _countHosts = copyFrom._countHosts;
      _tagType = copyFrom._tagType;
      _versionTagType = copyFrom._versionTagType;
    }

    #endregion


    #region Public Constants

    ///<summary>Defines the current data version.</summary>
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public const byte CurrentVersionValueTagType = 1;

    #endregion


    #region Private Constants

    private static readonly RandomizeParameter RandomizeVersionTagType = new RandomizeParameter("SyntheticNodeTagTypeData.Version", CurrentVersionValueTagType);
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public const string RandomizeVersionTagTypeKey = "SyntheticNodeTagTypeData.Version";

    /// <summary>
    /// Randomized tag types span the enum values from None to Search, expressed as long bounds.
    /// </summary>
    private static readonly RandomizeParameter RandomizeTagType = new RandomizeParameter("SyntheticNodeTagTypeData.TagTypeId", (long)AvailableTagType.None,
      (long)AvailableTagType.Search);
    public const string RandomizeTagTypeKey = "SyntheticNodeTagTypeData.TagTypeId";

    private static readonly RandomizeParameter RandomizeCountHosts = new RandomizeParameter("SyntheticNodeTagTypeData.CountHosts", 1, 10);
    public const string RandomizeCountHostsKey = "SyntheticNodeTagTypeData.CountHosts";

    #endregion


    #region Internal Constants

    internal const string JsonKeyTagType = "TagType";
    private const string JsonSubKeyCountHosts = "Host";
    private const string JsonSubKeyId = "Id";

    #endregion


    #region Private Variables

    /// <summary>
    /// Held as a byte, so every source of this value clamps it to 255 or reads it as a single byte.
    /// </summary>
    private byte _countHosts;

    private AvailableTagType _tagType;

    private byte _versionTagType = CurrentVersionValueTagType;

    #endregion


    #region Public Properties

    [DataMember]
    public byte CountHosts
    {
      set { _countHosts = value; }
      get { return _countHosts; }
    }

    [DataMember]
    public AvailableTagType TagTypeId
    {
      get { return _tagType; }
      set { _tagType = value; }
    }

    [IgnoreDataMember]
    [SuppressMessage("Microsoft.Naming", "CA1709")]
    public byte VersionTagType
    {
      get { return _versionTagType; }
      // Assignments pass through ValidateVersionForReading; the binary read path sets the field
      // directly instead.
      private set { _versionTagType = ValidateVersionForReading(value, CurrentVersionValueTagType); }
    }

    #endregion

    #region Intercturrent DataContract Metadata

    public override byte JsonVersion
    {
      get { return CurrentVersionValueTagType; }
    }

    public override object Key
    {
      // The tag type is the identity used by the base class, so two instances with the same tag
      // type share a key.
      get { return _tagType; }
    }

    public override bool UseTotalBytes
    {
      get { return true; }
    }

    #endregion


    #region Public Static Methods

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Requests the base parameters with a fixed base version of 5, whatever the version argument
      // is, then adds this class's own version key to the result.
      IDictionary<string, RandomizeParameter> parametersNew = BaseZoneData.GetVersionParameters(5, parameters);

      return RandomizeUtility.GetVersionParameters(version, parametersNew, CurrentVersionValueTagType, RandomizeVersionTagTypeKey);
    }

    #endregion


    #region IComparable/IEquatable

    public override int CompareTo(object other)
    {
      SyntheticNodeTagTypeData that = other as SyntheticNodeTagTypeData;
      // A null argument or one of another type compares as -1, which places this instance first.
      return null != that ? CompareTo(that) : -1;
    }

    public int CompareTo(SyntheticNodeTagTypeData other)
    {
      // Orders instances by the enum's underlying numeric value.
      return _tagType.CompareTo(other._tagType);
    }

    public bool Equals(SyntheticNodeTagTypeData other)
    {
      // The tag-type version is compared only when both sides were read from binary, and ignored
      // otherwise. The tag type and host count must always match.
      bool equal = base.Equals(other)
        && (!IsReadFromBinary || !other.IsReadFromBinary || _versionTagType.Equals(other._versionTagType))
        && _tagType.Equals(other._tagType)
        && _countHosts.Equals(other._countHosts);

      return equal;
    }

    #endregion


    #region Override

    public override string ToString()
    {
      StringBuilder sb = new StringBuilder();

      // Formats as tag type, a dash, then the base text, for example "Search - ...".
      sb.AppendFormat(
        CultureInfo.InvariantCulture,
        "{0} - {1}",
        _tagType,
        base.ToString());

      // The host part is left out when the count is zero, since zero and unknown look the same.
      if (0 < _countHosts)
      {
        sb.AppendFormat(
          CultureInfo.InvariantCulture,
          ", hosts={0}",
          _countHosts);
      }

      return sb.ToString();
    }


    public override object Clone()
    {
      return new SyntheticNodeTagTypeData(this);
    }

    #endregion


    #region IBatable

    #region Binary

    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);
      // ValidateVersionForWriting takes the field by ref and can adjust it before the byte is
      // written.
      writer.Write(ValidateVersionForWriting(ref _versionTagType, CurrentVersionValueTagType));
      // The tag type is written as one byte after the base fields and the version, and
      // ReadNoEndOfRecord reads in exactly this order.
      writer.Write((byte)_tagType);
      writer.Write(_countHosts);
    }

    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);
      _versionTagType = reader.ReadByte();
      _tagType = (AvailableTagType)reader.ReadByte();
      _countHosts = reader.ReadByte();
    }

    #endregion


    #region JSON

    public override void Write(out JsonObject writer)
    {
      Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>();
      writer = new JsonObject(dictionary);

      Write(dictionary);
    }

    public override void Write(IDictionary<string, JsonObject> dictionary)
    {
      // Nests everything under a key equal to the tag type's numeric value as a decimal string;
      // for example, tag value 3 is stored under "3".
      IDictionary<string, JsonObject> dictionaryTag = JsonObject.GetJsonDictionaryForWriting(dictionary,
        ((byte)_tagType).ToString(CultureInfo.InvariantCulture));
      base.Write(dictionaryTag);

      IDictionary<string, JsonObject> dictionaryCounters = JsonObject.GetJsonDictionaryForWriting(dictionaryTag, JsonSubKeyCounters);
      // The "Host" counter is written only when nonzero, and the reader then leaves the count at
      // its cleared value of 0.
      if (0 < _countHosts)
      {
        dictionaryCounters[JsonSubKeyCountHosts] = new JsonObject(_countHosts);
      }
    }

    public override void Read(IDictionary<string, JsonObject> dictionary)
    {
      Clear();

      if (null != dictionary && 0 < dictionary.Count)
      {
        byte tagType;

        foreach (var pair in dictionary)
        {
          // Only the first entry is examined: a non-numeric key stops with the cleared state, and
          // a valid key is read and then the loop exits.
          if (!byte.TryParse(pair.Key, out tagType)) break;
          _tagType = (AvailableTagType)tagType;

          ReadDictionary(pair.Value.DictionaryObject);

          break;
        }
      }
    }

    public override void ReadDictionary(IDictionary<string, JsonObject> dictionary)
    {
      base.ReadDictionary(dictionary);

      IDictionary<string, JsonObject> dictionaryCounters = JsonObject.GetJsonDictionaryForReading(dictionary, JsonSubKeyCounters);
      JsonObject hostObject;

      if (null != dictionaryCounters &&
        dictionaryCounters.TryGetValue(JsonSubKeyCountHosts, out hostObject) &&
        hostObject.IsInteger)
      {
        // Passes the integer through MathUtility.ValidateByte with bounds of 255 and 0 so it fits
        // the byte field.
        _countHosts = MathUtility.ValidateByte(hostObject.IntegerObject, byte.MaxValue, 0);
      }
    }

    #endregion


    #region XML

    public override void Write(XmlNode parent, XmlDocument document)
    {
      XmlNode tagTypeNode = XmlUtility.GetXmlNodeForWriting(parent, document, JsonKeyTagType, false);
      // The tag type is written as an "id" attribute on the TagType node, built by lowercasing the
      // first character of JsonSubKeyId.
      XmlUtility.GetXmlAttributeForWritingValue(tagTypeNode, document, StringUtility.LowercaseFirstCharacter(JsonSubKeyId), (byte)_tagType);
      // The base writes inside the TagType node, so the whole record sits under it.
      base.Write(tagTypeNode, document);

      XmlNode countersNode = XmlUtility.GetXmlNodeForWriting(tagTypeNode, document, JsonSubKeyCounters);
      if (0 < _countHosts)
      {
        XmlUtility.GetXmlNodeForWritingValue(countersNode, document, JsonSubKeyCountHosts, _countHosts);
      }
    }

    public override void Read(XmlNode parent)
    {
      Clear();

      XmlNode tagTypeNode = XmlUtility.GetXmlNodeForReading(parent, JsonKeyTagType);
      // Without a TagType node, the object stays cleared.
      if (null != tagTypeNode)
      {
        ReadNode(tagTypeNode);
      }
    }

    [SuppressMessage("Microsoft.Usage", "CA1806")]
    public override void ReadNode(XmlNode parent)
    {
      base.ReadNode(parent);

      XmlNode attribute = XmlUtility.GetXmlAttributeForReading(parent, StringUtility.LowercaseFirstCharacter(JsonSubKeyId));
      if (null != attribute)
      {
        byte tagType;
        // An unparseable id keeps the current tag type, which is None when this is reached through
        // Read.
        if (byte.TryParse(attribute.Value, out tagType))
        {
          _tagType = (AvailableTagType)tagType;
        }
      }

      XmlNode countersNode = XmlUtility.GetXmlNodeForReading(parent, JsonSubKeyCounters);
      if (null != countersNode)
      {
        XmlNode countHostsNode = XmlUtility.GetXmlNodeForReading(countersNode, JsonSubKeyCountHosts);
        if (null != countHostsNode)
        {
          _countHosts = XmlUtility.GetXmlNodeByte(countHostsNode);
        }
      }
    }

    #endregion


    #region Print

    protected override string GetMonitorHeaderKey(MonitorFormat format)
    {
      return "Tag-Type";
    }

    protected override string GetMonitorHeaderAdditional(MonitorFormat format)
    {
      HtmlWriter sb = new HtmlWriter();
      sb.Th("Hosts");

      return sb.ToString();
    }

    protected override string GetMonitorContentKey(MonitorFormat format)
    {
      return _tagType.ToString();
    }

    protected override string GetMonitorContentAdditional(MonitorFormat format)
    {
      HtmlWriter sb = new HtmlWriter();
      // Shows a non-breaking space instead of 0 so that empty host counts render as blank,
      // right-aligned cells.
      sb.Td(0 < _countHosts ? _countHosts.ToString(CultureInfo.InvariantCulture) : "&nbsp;", "right");

      return sb.ToString();
    }

    #endregion

    #endregion


    #region IRandomize

    public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      base.Randomize(parameters);

      // Goes through the property so the random version is checked by ValidateVersionForReading.
      VersionTagType = RandomizeUtility.RandomByte(parameters, RandomizeVersionTagType);
      _tagType = (AvailableTagType)RandomizeUtility.RandomByte(parameters, RandomizeTagType);
      _countHosts = RandomizeUtility.RandomByte(parameters, RandomizeCountHosts);
    }

    #endregion


    #region Public Convenience Methods

    public override void Clear()
    {
      base.Clear();

      // Only the tag type and host count are reset here; _versionTagType keeps its value.
      _tagType = AvailableTagType.None;
      _countHosts = 0;
    }

    public override bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType,
      ReportAggregationHelperData helperData)
    {
      bool result = false;

      if (AvailablePartitionTestReportMetricType.CountHosts == metricType)
      {
        // A zero host count leaves the measurement unchanged and reports false.
        if (0 < _countHosts)
        {
          measurement.Aggregate(_countHosts);
          result = true;
        }
      }
      else
      {
        // Every metric type other than CountHosts is left to the base class.
        result = base.AggregateMeasurement(measurement, metricType, helperData);
      }

      return result;
    }

    public override void FinalizeResults()
    {
      base.FinalizeResults();

      // Runs after the base has finalized, using the base's _listMetrics; when that list is empty,
      // _countHosts keeps whatever value it already had.
      int count = _listMetrics.Count;

      if (0 < count)
      {
        ExternalHostData hosts = new ExternalHostData(true, true);
        for (int i = 0; i < count; i++)
        {
          hosts.Add(_listMetrics[i]);
        }

        // Caps the distinct host count at 255 to fit the byte field; for example, 300 hosts store
        // 255.
        _countHosts = (byte)Math.Min(byte.MaxValue, hosts.CountHosts);
      }
    }

    public override bool HandleMacros(string keyword, string[] parameters, out string result)
    {
      // Passes this object's HandleMacros as the delegate so that nested macros resolve against
      // this instance.
      return HandleMacros(keyword, parameters, out result, HandleMacros);
    }
    public override bool HandleMacros(string keyword, string[] parameters, out string result, StringUtility.MacroDelegate delMacro)
    {
      result = null;

      // Keywords are matched case-insensitively; for example, "CounterHost" is treated as
      // "counterhost".
      keyword = keyword.ToLowerInvariant();
      switch (keyword)
      {
        case "counterhost":
          result = _countHosts.ToString();
          break;
        case "tagtypeid":
          result = ((byte)_tagType).ToString();
          break;
        default:
          // Unrecognized keywords go to the base, and the method returns true only if some handler
          // set a non-null result.
          base.HandleMacros(keyword, parameters, out result, delMacro);
          break;
      }

      return null != result;
    }

    #endregion
  }

  #endregion
}
