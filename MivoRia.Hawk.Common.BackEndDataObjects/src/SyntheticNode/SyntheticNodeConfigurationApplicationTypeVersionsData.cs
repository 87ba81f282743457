/*
 * Keeps a map from application version type to a list of version strings and carries it through
 * several serialized forms. The binary Write writes the base data, then hands the object to
 * JsonObject.WriteByteBson, and the binary Read mirrors that order. The byte-keyed JSON form is a
 * flat array of alternating keys and lists. The positional JSON form is a two-element array of
 * version and a string-keyed map. The protobuf view wraps each list in VersionTypeConfig. Both
 * JSON Read methods set a flag that makes Equals skip the base comparison, while the binary Read
 * clears it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  [CPDataContract(15)]
  public class SyntheticNodeConfigurationApplicationTypeVersionsData : BaseVersionedData, ICloneable, IEquatable<SyntheticNodeConfigurationApplicationTypeVersionsData>, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IRandomize
  {
    #region attributes
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "SyntheticNodeConfigurationApplicationTypeVersionsData";

    /// <summary>
    /// Keys are unique per version type; a value can be null when it arrives through the copy
    /// constructor or the protobuf setter.
    /// </summary>
    private Dictionary<AvailableApplicationVersionType, List<string>> _dictionaryVersionTypeConfig = new Dictionary<AvailableApplicationVersionType, List<string>>(DefaultCapacity);
    #endregion
    #region constructors
    public SyntheticNodeConfigurationApplicationTypeVersionsData()
    {
    }

    /// <summary>
    /// Each list is copied, so adding to or sorting the clone's lists leaves the source untouched;
    /// null lists stay null, and the JSON flag is not carried over, so the copy starts with it
    /// false.
    /// </summary>
    public SyntheticNodeConfigurationApplicationTypeVersionsData(SyntheticNodeConfigurationApplicationTypeVersionsData copyFrom)
      : base(copyFrom)
    {
      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> kv in copyFrom._dictionaryVersionTypeConfig)
        _dictionaryVersionTypeConfig[kv.Key] = kv.Value != null ? new List<string>(kv.Value) : null;
    }
    #endregion
    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key, so callers
    /// can build a parameter set for a given data version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, SyntheticNodeConfigurationApplicationTypeVersionsData.CurrentVersionValue, RandomizeVersionKey);
    }

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Each dotted part of a random version is drawn from 0 to 255 with RandomUShort.
    /// </summary>
    private static readonly RandomizeParameter RandomizeApplicationVersion = new RandomizeParameter(RandomizeApplicationVersionKey, byte.MinValue, byte.MaxValue);
    /// <summary>
    /// The drawn byte is cast straight to AvailableApplicationVersionType in Randomize.
    /// </summary>
    private static readonly RandomizeParameter RandomizeApplicationVersionType = new RandomizeParameter(RandomizeApplicationVersionTypeKey, 1U, 3U); // ValidVersion, NotSupport and PreviousStable
    private static readonly RandomizeParameter RandomizeCountApplicationVersionsPerType = new RandomizeParameter(RandomizeCountApplicationVersionsPerTypeKey, 1U, 5U);
    /// <summary>
    /// Bounds how many times Randomize picks a type; repeated picks overwrite, so the map can end
    /// up with fewer entries than the count drawn.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountApplicationVersionsType = new RandomizeParameter(RandomizeCountApplicationVersionsTypeKey, 1U, 3U); // ValidVersion, NotSupport and PreviousStable
    /// <summary>
    /// Number of dot-separated parts drawn for each random version string.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountVersionParts = new RandomizeParameter(RandomizeCountVersionPartsKey, 4U, 5U); // For example, 15.63.05261.000
    public const string RandomizeVersionKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.Version";
    public const string RandomizeApplicationVersionKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.ApplicationVersion";
    public const string RandomizeApplicationVersionTypeKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.ApplicationVersionType";
    public const string RandomizeCountApplicationVersionsPerTypeKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.CountApplicationVersionsPerType";
    public const string RandomizeCountApplicationVersionsTypeKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.CountApplicationVersionsType";
    public const string RandomizeCountVersionPartsKey = "SyntheticNodeConfigurationApplicationTypeVersionsData.CountVersionParts";

    /// <summary>
    /// Sort comparer that puts newer versions first: null or empty strings go after valid ones, and
    /// a non-numeric part at the first differing position goes after a numeric one. With "15.63.10"
    /// and "15.64", part 1 gives 64.CompareTo(63) = 1, so "15.64" sorts first.
    /// </summary>
    private static int CompareToVersionStringsDescendingOrder(string a, string b)
    {
      bool invalidA = string.IsNullOrEmpty(a);
      bool invalidB = string.IsNullOrEmpty(b);
      if (invalidA || invalidB)
      {
        if (!invalidA)
          return -1;
        if (!invalidB)
          return 1;
        return 0;
      }

      int dif = 0;
      {
        int intA, intB;
        string[] partsA = a.Split('.');
        string[] partsB = b.Split('.');
        int lenA = partsA.Length;
        int lenB = partsB.Length;
        string partA, partB;
        for (int i = 0; i < lenA && i < lenB; i++)
        {
          partA = partsA[i];
          partB = partsB[i];
          // Leading zeros are ignored by int parsing, so "05261" compares as 5261.
          invalidA = !int.TryParse(partA, out intA);
          invalidB = !int.TryParse(partB, out intB);
          if (invalidA || invalidB)
          {
            if (!invalidA)
              return -1;
            if (!invalidB)
              return 1;
            return 0;
          }
          // Operands are reversed (b against a) to give descending order.
          dif = intB.CompareTo(intA);
          if (dif != 0)
            return dif;
        }
        // All shared parts match, so the longer string comes first: "1.2.3" against "1.2" gives
        // 2.CompareTo(3) = -1.
        return lenB.CompareTo(lenA);
      }
    }

    private const byte ByteKeyDictionaryVersionTypeConfig = 1;
    private const int DefaultCapacity = 5;
    /// <summary>
    /// Each map entry takes two slots in the byte-keyed array (key, then list), and the positional
    /// JSON form has exactly two fields.
    /// </summary>
    private const int JsonSize = 2;
    /// <summary>
    /// Set by both JSON Read methods and cleared by the binary Read; Equals uses it to decide
    /// whether base data is compared.
    /// </summary>
    private bool _isJsonSerialization = false;
    #region public properties
    #region ProtoBuf all
    public int Count
    {
      get { return _dictionaryVersionTypeConfig.Count; }
    }
    #endregion
    #region Protobuf version
    /// <summary>
    /// Exposes the backing map by reference; the setter stores whatever instance it is given, so
    /// later edits through either side share it.
    /// </summary>
    [CPMember(ByteKeyDictionaryVersionTypeConfig, UsageFlags = CPMemberAttribute.Usage.ByteKey | CPMemberAttribute.Usage.J1)]
    [CPMember(Name = "$Value$Value", Max = byte.MaxValue)]
    public Dictionary<AvailableApplicationVersionType, List<string>> DictionaryVersionTypeConfig
    {
      get { return _dictionaryVersionTypeConfig; }
      set { _dictionaryVersionTypeConfig = value; }
    }
    #endregion
    #region ProtoBuf
    [CPMember(ByteKeyDictionaryVersionTypeConfig, UsageFlags = CPMemberAttribute.Usage.J0)]
    [CPMember(Name = "$Value$Value", Max = byte.MaxValue)]
    public Dictionary<int, VersionTypeConfig> DictionaryVersionTypeConfigProto
    {
      get
      {
        // Builds a new dictionary on each get with int keys, but each VersionTypeConfig holds the
        // same list instance, so editing Versions changes this object's lists.
        return _dictionaryVersionTypeConfig?.ToDictionary(kv => (int)kv.Key, kv => new VersionTypeConfig() { Versions = kv.Value });
      }
      set
      {
        // Int keys are narrowed to byte before becoming the enum, and each entry's Versions list
        // is taken by reference, not copied.
        _dictionaryVersionTypeConfig = value?.ToDictionary(kv => (AvailableApplicationVersionType)(byte)kv.Key, kv => kv.Value.Versions);
      }
    }
    #endregion
    #endregion
    #region BaseVersionedData
    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }
    #endregion
    #region ICloneable
    /// <summary>Clone ourself</summary>
    /// <returns>Returns a new object</returns> 
    public object Clone()
    {
      return new SyntheticNodeConfigurationApplicationTypeVersionsData(this);
    }
    #endregion
    #region Object
    /// <summary>Override formatting</summary>
    public override string ToString()
    {
      StringBuilder forReturn = new StringBuilder();
      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> kv in _dictionaryVersionTypeConfig)
      {
        List<string> listVersions = kv.Value;
        // Null and empty lists are left out, giving text such as "Key1 - 1.0, 1.1; Key2 - 2.0".
        if (listVersions?.Count > 0)
        {
          if (0 < forReturn.Length)
            forReturn.Append("; ");
          forReturn.Append(string.Format("{0} - {1}", kv.Key, string.Join(", ", kv.Value.ToArray())));
        }
      }
      return forReturn.ToString();
    }
    #endregion
    #region IJsonWriterByteDictionary
    public void Write(IDictionary<byte, JsonObject> writer)
    {
      JsonSerializationByteBuilder jsb = new JsonSerializationByteBuilder(writer);

      // Capacity is two slots per map entry, one for the key and one for its list.
      List<JsonObject> listVersionTypes = new List<JsonObject>(JsonSize * _dictionaryVersionTypeConfig.Count);
      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> kv in _dictionaryVersionTypeConfig)
      {
        List<string> listVersions = kv.Value;
        int count = listVersions?.Count ?? 0;
        List<JsonObject> listVersionType = new List<JsonObject>(count);
        for (int i = 0; i < count; i++)
          listVersionType.Add(new JsonObject(listVersions[i]));
        // Key then list keeps the array flat, as [key, [versions], key, [versions]]; null or empty
        // lists are still written here, as empty arrays.
        listVersionTypes.Add(new JsonObject((uint)kv.Key));
        listVersionTypes.Add(new JsonObject(listVersionType));
      }
      writer[ByteKeyDictionaryVersionTypeConfig] = new JsonObject(listVersionTypes);
    }
    #endregion
    #region IJsonReaderByteDictionary
    public void Read(IDictionary<byte, JsonObject> reader)
    {
      _isJsonSerialization = true;
      JsonByteDeserializer jbd = new JsonByteDeserializer(reader);
      JsonObject jo;
      // If the key is absent or its value is not an array, the map is cleared instead of replaced.
      if (reader.TryGetValue(ByteKeyDictionaryVersionTypeConfig, out jo) && jo.IsArray)
      {
        IList<JsonObject> values = jo.ArrayObject;
        int count = values.Count;
        // A new map replaces the old instance here, unlike the positional JSON Read, which clears
        // in place.
        _dictionaryVersionTypeConfig = new Dictionary<AvailableApplicationVersionType, List<string>>(count + 1);
        for (int i = 0; i < count; i += JsonSize)
        {
          // Keys sit at even indexes; the integer goes through MathUtility.ValidateByte with byte
          // bounds before the enum cast.
          AvailableApplicationVersionType key = (AvailableApplicationVersionType)MathUtility.ValidateByte(values[i].IntegerObject, byte.MaxValue, byte.MinValue);
          // The list for a key is expected at the next index, so the array is read in pairs.
          IList<JsonObject> listVersions = values[i + 1].ArrayObject;
          int countValues = listVersions != null ? listVersions.Count : 0;
          // Entries whose list is null or empty are not stored, so an empty list written by Write
          // does not come back as a key.
          if (countValues > 0)
          {
            List<string> versions = new List<string>(countValues);
            for (int j = 0; j < countValues; j++)
              versions.Add(listVersions[j].StringObject);
            _dictionaryVersionTypeConfig[key] = versions;
          }
        }
      }
      else
        _dictionaryVersionTypeConfig.Clear();
    }
    #endregion
    #region IBinaryReaderWriter implementation
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      // Base data goes first; Read must consume the same order.
      JsonObject.WriteByteBson(this, writer, true, 4);
    }
    /// <summary>Deserialize from a byte stream</summary>
    /// <param name="reader">The reader to be used</param>
    public override void Read(BinaryReader reader)
    {
      // Cleared before reading so Equals compares the base data of binary-read objects.
      _isJsonSerialization = false;
      base.Read(reader);
      JsonObject.ReadByteBson(this, reader, true);
    }
    #endregion
    #region IJsonReaderWriter
    /// <summary>
    /// Writes [version, {"typeByte": [versions]}]; a key whose byte value is 2 with versions "1.0"
    /// and "1.1" under version 1 gives [1, {"2": ["1.0", "1.1"]}]. Empty or null lists are skipped.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> listKeyValue = new List<JsonObject>(JsonSize);

      byte version = Version;

      Dictionary<string, JsonObject> listTypeVersions = new Dictionary<string, JsonObject>(this.Count);
      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> it in _dictionaryVersionTypeConfig)
      {
        List<string> listData = it.Value;
        int countTypeList = listData?.Count ?? 0;
        if (countTypeList == 0) // Skip empty list
          continue;
        List<JsonObject> valueTypeList = new List<JsonObject>(countTypeList);
        for (int i = 0; i < countTypeList; i++)
          valueTypeList.Add(new JsonObject(listData[i]));
        // Key is the decimal string of the enum's byte value, which Read parses back with
        // byte.TryParse.
        listTypeVersions[((byte)it.Key).ToString()] = new JsonObject(valueTypeList);
      }
      listKeyValue.Add(new JsonObject(version));
      listKeyValue.Add(new JsonObject(listTypeVersions));
      writer = new JsonObject(listKeyValue);
    }
    public void Read(JsonObject reader)
    {
      _isJsonSerialization = true;
      // The array is checked against JsonSize before its fields are read by position.
      reader.ValidateArray(JsonSize);
      IList<JsonObject> jsonFields = reader.ArrayObject;
      int i = 0;
      // The version is the first field and is restored before the map.
      Version = (byte)jsonFields[i++].IntegerObject;
      byte version = Version;
      JsonObject jsonListTypeVersions = jsonFields[i++];
      // Clears the existing map in place, so entries not present in the JSON are dropped.
      _dictionaryVersionTypeConfig.Clear();
      if (jsonListTypeVersions.IsDictionary)
      {
        IDictionary<string, JsonObject> listTypeVersions = jsonListTypeVersions.DictionaryObject;
        foreach (KeyValuePair<string, JsonObject> itTypeVersions in listTypeVersions)
        {
          // Convert from string to byte
          byte type;
          // Keys that do not parse as a byte, such as "abc" or "300", are ignored.
          if (byte.TryParse(itTypeVersions.Key, out type))
          {
            IList<JsonObject> listJsonVersions = itTypeVersions.Value.ArrayObject;
            int typeListCount = listJsonVersions != null ? listJsonVersions.Count : 0;
            if (typeListCount > 0)
            {
              List<string> listVersions = new List<string>(typeListCount);
              for (int ii = 0; ii < typeListCount; ii++)
              {
                string version2 = listJsonVersions[ii].StringObject;
                // Null and empty version strings are dropped, and a key whose list ends up empty
                // is not stored.
                if (!string.IsNullOrEmpty(version2)) // No empty nor null values
                  listVersions.Add(version2);
              }
              if (0 < listVersions.Count)  // Skip empty list
                _dictionaryVersionTypeConfig[(AvailableApplicationVersionType)type] = listVersions;              
            }
          }
        }
      }
    }
    #endregion
    #region IMonitor implementation
    public override string GetMonitorHeader(MonitorFormat format)
    {
      HtmlWriter hw = new HtmlWriter();

      // Emits the table start and the header row; GetMonitorContent supplies the data rows.
      hw.Table().Tr()
          .Th("Application-Version-Type")
          .Th("Versions")
        .TrEnd();

      return hw.ToString();
    }
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter hw = new HtmlWriter();

      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> kv in _dictionaryVersionTypeConfig)
      {
        List<string> listVersions = kv.Value;
        if (listVersions?.Count > 0)
        {
          // Only types with at least one version get a row; PreviousStable gets an extra
          // "(Previous Stable)" suffix.
          hw.Tr().Td(kv.Key.ToString() + (kv.Key == AvailableApplicationVersionType.PreviousStable
                                           ? "(Previous Stable)"
                                           : string.Empty))
            .Td(string.Join(", ", listVersions.ToArray()))
            .TrEnd();
        }
      }
      return hw.ToString();
    }
    #endregion
    #region IEquatable
    public bool Equals(SyntheticNodeConfigurationApplicationTypeVersionsData other)
    {
      // If either side was filled from JSON, the base data is not compared; then the entry counts
      // must match.
      bool output = _isJsonSerialization || other._isJsonSerialization; // With JSON serialization the base data is not compared
      output = (output || base.Equals(other)) && (Count.Equals(other.Count));
      int count = Count;
      if (output && 0 < count)
      {
        // Keys are copied to a list so entries can be walked by index while looking them up in the
        // other map.
        List<AvailableApplicationVersionType> listInternalKeys = _dictionaryVersionTypeConfig.Keys.ToList();
        for (int i = 0; i < count; i++)
        {
          List<string> listInternalVersions = _dictionaryVersionTypeConfig[listInternalKeys[i]];
          List<string> listExternalVersions;
          if (!other._dictionaryVersionTypeConfig.TryGetValue(listInternalKeys[i], out listExternalVersions))
          {
            output = false;
            break;
          }
          int listInternalCount = listInternalVersions.Count;
          if (listInternalCount != listExternalVersions.Count)
          {
            output = false;
            break;
          }
          for (int j = 0; j < listInternalCount; j++)
          {
            // Comparison is ordinal and position by position, so ["1", "2"] and ["2", "1"] are
            // unequal.
            output = listInternalVersions[j].Equals(listExternalVersions[j]);
            if (!output)
              break;
          }
          if (!output)
            break;
        }
      }
      return output;
    }
    #endregion
    #region IRandomize implementation
    [SuppressMessage("Microsoft.Usage", "CA1806")]
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Existing entries are cleared first so the result holds only freshly drawn data.
      Clear();
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion); // It must be the first thing to do

      byte countTypes = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersionsType);
      // Drawn once and reused for every type, so all generated lists have the same length.
      byte countVersions = RandomizeUtility.RandomByte(parameters, RandomizeCountApplicationVersionsPerType);
      StringBuilder forVersion = new StringBuilder();
      for (byte i = 0; i < countTypes; i++)
      {
        List<string> list = new List<string>();
        for (byte ii = 0; ii < countVersions; ii++)
        {
          // The number of parts is drawn per version, so one list can mix four-part and five-part
          // versions.
          for (byte iii = RandomizeUtility.RandomByte(parameters, RandomizeCountVersionParts), iiii = 0; iiii < iii; iiii++)
          {
            if (iiii > 0)
              forVersion.Append('.');
            forVersion.Append(RandomizeUtility.RandomUShort(parameters, RandomizeApplicationVersion));
          }
          list.Add(forVersion.ToString());
          // The builder is shared across versions and must be emptied before the next one is
          // built.
          forVersion.Clear();
        }
        // The type is drawn after its list is built; a repeated draw replaces the earlier list for
        // that type.
        _dictionaryVersionTypeConfig[(AvailableApplicationVersionType)RandomizeUtility.RandomByte(parameters, RandomizeApplicationVersionType)] = list;
      }
    }
    #endregion
    public void Clear()
    {
      _dictionaryVersionTypeConfig.Clear();
    }
    /// <summary>
    /// Returns false for null or empty input or when the version is already in the type's list;
    /// otherwise creates the list if needed, appends and returns true.
    /// </summary>
    public bool Add(AvailableApplicationVersionType versionType, string version)
    {
      if (string.IsNullOrEmpty(version))
        return false;

      List<string> list;
      if (!_dictionaryVersionTypeConfig.TryGetValue(versionType, out list))
      {
        list = new List<string>();
        _dictionaryVersionTypeConfig[versionType] = list;
      }
      bool forReturn = !list.Contains(version);
      if (forReturn)
        list.Add(version);
      return forReturn;
    }
    /// <summary>
    /// Sorts each list in place with the descending comparer, so "1.10" precedes "1.9" where a
    /// plain string sort would not; null lists and lists with fewer than two entries are skipped.
    /// </summary>
    public void SortAndReverseVersions()
    {
      // sort all the list by version string, newest first
      foreach (KeyValuePair<AvailableApplicationVersionType, List<string>> kv in _dictionaryVersionTypeConfig)
      {
        List<string> l = kv.Value;
        if (1 < (l?.Count))
          l.Sort(CompareToVersionStringsDescendingOrder);
      }
    }
  }
  /// <summary>
  /// Protobuf message with one field holding a version list; DictionaryVersionTypeConfigProto uses
  /// it as the value type for each map entry.
  /// </summary>
  [ProtoContract]
  public class VersionTypeConfig
  {
    [ProtoMember(1)]
    public List<string> Versions { get; set; }
  }
}
