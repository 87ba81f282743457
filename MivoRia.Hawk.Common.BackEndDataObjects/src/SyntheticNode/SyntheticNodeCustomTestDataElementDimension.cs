/*
 * Represents one custom dimension: an integer Id paired with a string Value whose length limit
 * depends on Version, 64 characters for version 1 and 2048 for later versions. Because of this,
 * Version must be set before Value, and each reader restores Version before the value. Binary
 * output picks a different string encoding by version. The ordering (Id, then Value) drives the
 * container's sorted comparison. Combine treats Value as a '|' separated set of distinct entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  /// <summary>
  /// The type implements IComparable without comparison operators, and the CA1036 analysis warning
  /// about that is suppressed.
  /// </summary>
  [DataContract]
  [CPDataContract((ushort)63)]
  [SuppressMessage("Microsoft.Design", "CA1036")]
  [Serializable]
  public class SyntheticNodeCustomTestDataElementDimension : BaseVersionedData, IBinaryReaderWriter, ICloneable, IComparable<SyntheticNodeCustomTestDataElementDimension>, IEquatable<SyntheticNodeCustomTestDataElementDimension>, IJsonReaderWriter, IJsonReaderWriterDictionary, IKey, IRandomize
  {
    /// <summary>
    /// Version 2 raises the value limit from 64 to 2048 characters and switches the binary string
    /// encoding.
    /// </summary>
    public const byte CurrentVersionValue = 2;
    public const string ClassName = "SyntheticNodeCustomTestDataElementDimension";
    public const string RandomizeVersionKey = "SyntheticNodeCustomTestDataElementDimension.Version";
    public const string RandomizeIdKey = "SyntheticNodeCustomTestDataElementDimension.Id";
    public const string RandomizeValueKey = "SyntheticNodeCustomTestDataElementDimension.Value";
    private const int JsonSizeV1 = 3;
    private const string JsonKeyId = "I";
    private const string JsonKeyValue = "VA";
    private const byte ByteKeyId = 1;
    private const byte ByteKeyValue = 2;
    private const int MaxValueLengthV1 = 64;
    private const int MaxValueLengthV2 = 2048;

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      new long[] { CurrentVersionValue });

    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 1000L);

    /// <summary>
    /// Random values are 1 to 64 characters long, which fits the version 1 limit as well as the
    /// later one.
    /// </summary>
    private static readonly RandomizeParameter RandomizeValue =
      new EnglishStringRandomizeParameter(RandomizeValueKey, RandomizeStringCase.LowerFirstLetterUpperRest, 1,
        MaxValueLengthV1);

    private int _id;
    private string _value;


    #region -- Implementation of Version Data Members --------------------------------------------------

    [DataMember]
    [CPMember(ByteKeyId, JsonKey = JsonKeyId)]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    /// <summary>
    /// Version 0 or 1 gives 64; any higher version gives 2048.
    /// </summary>
    public int MaxValueLength
    {
      get { return Version <= 1 ? MaxValueLengthV1 : MaxValueLengthV2; }
    }

    [DataMember]
    [CPMember(ByteKeyValue, JsonKey = JsonKeyValue, Max = MaxValueLengthV2)]
    public string Value
    {
      get { return _value; }
      set
      {
        // The limit is read from the current Version, so setting Version after Value would check
        // against the wrong length.
        ConfigParameter.SetMember(ref _value, value, MaxValueLength, RandomizeValueKey);
      }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    public object Key
    {
      get { return _id; }
    }

    #endregion

    #region -- Constructor(s) --------------------------------------------------------------------------

    public SyntheticNodeCustomTestDataElementDimension()
    {
    }

    /// <summary>
    /// The value passes through the property, so it is checked against the limit for whatever
    /// Version the new instance holds at that point.
    /// </summary>
    public SyntheticNodeCustomTestDataElementDimension(int id, string value)
    {
      _id = id;
      Value = value;
    }

    /// <summary>
    /// Field-by-field copy constructor
    /// </summary>
    public SyntheticNodeCustomTestDataElementDimension(SyntheticNodeCustomTestDataElementDimension copyFrom) :
      base(copyFrom)
    {
      // The field is assigned directly, so the copied value is not checked again against the
      // length limit.
      _id = copyFrom._id;
      _value = copyFrom._value;
    }

    #endregion

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #region -- IComparable<SyntheticNodeCustomTestDataElementDimension> --

    /// <summary>
    /// Dimensions are ordered by Id, with ties broken by ordinal Value comparison; (3, "b") against
    /// (3, "a") is positive.
    /// </summary>
    public int CompareTo(SyntheticNodeCustomTestDataElementDimension other)
    {
      var demandedChange = _id.CompareTo(other._id);
      if (0 == demandedChange)
        demandedChange = string.Compare(_value, other._value, StringComparison.Ordinal);
      return demandedChange;
    }

    #endregion

    #region -- IBinaryWriter & IBinaryReader --

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      writer.Write(_id);

      // Version 2 and later use the second var-string encoding. Read makes the same test after
      // base.Read, so writer and reader must agree on Version.
      var currentVersion = Version;
      if (currentVersion > 1)
        writer.WriteVarString2(_value);
      else
        writer.WriteVarString1(_value);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      _id = reader.ReadInt32();

      var currentVersion = Version;
      if (currentVersion > 1)
        reader.ReadVarString2(ref _value);
      else
        reader.ReadVarString1(ref _value);
    }

    #endregion

    #region -- Implementation of IJsonReaderWriter --------------------------------------------------

    /// <summary>
    /// The array holds version, Id and value in that order, and Read takes them back by the same
    /// positions.
    /// </summary>
    public void Write(out JsonObject writer)
    {
      var items = new List<JsonObject>(JsonSizeV1);
      items.Add(new JsonObject(Version));
      items.Add(new JsonObject(_id));
      items.Add(new JsonObject(_value));
      writer = new JsonObject(items);
    }

    public void Read(JsonObject reader)
    {
      reader.ValidateArray(JsonSizeV1);

      var items = reader.ArrayObject;
      var i = 0;
      Version = (byte)items[i++].IntegerObject;
      _id = (int)items[i++].IntegerObject;
      // Value is set after Version so that the length check uses the version just read.
      Value = items[i++].StringObject;
    }

    #endregion

    #region -- Implementation of IJsonReaderWriterDictionary --------------------------------------------------

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      base.Write(writer);

      writer[JsonKeyId] = new JsonObject(_id);
      writer[JsonKeyValue] = new JsonObject(_value);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      base.Read(reader);
      var deserializer = new JsonDeserializer(reader);

      // A missing Id becomes 0 and a missing value becomes null.
      _id = deserializer.GetInt(JsonKeyId, 0);
      Value = deserializer.GetString(JsonKeyValue, (string)null);
    }

    #endregion

    #region -- Implementation of IMonitor ------------------------------------------------------------

    /// <summary>
    /// The header opens a table with ID and Value columns, and each dimension's content supplies
    /// one row of it.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      var writer = new HtmlWriter();
      writer.Table().Tr().Th("ID").Th("Value").TrEnd();
      return writer.ToString();
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();
      // A null value is shown as a non-breaking space so the cell is not empty.
      writer.Tr().Td(_id).Td(_value ?? "&nbsp;").TrEnd();
      return writer.ToString();
    }

    #endregion

    #region -- ICloneable Implementation --

    public virtual object Clone()
    {
      return new SyntheticNodeCustomTestDataElementDimension(this);
    }

    #endregion

    #region -- IEquatable<SyntheticNodeCustomTestDataElementDimension> --------------------------------------------------

    /// <summary>
    /// Values are compared with ordinal, case-sensitive string equality.
    /// </summary>
    public bool Equals(SyntheticNodeCustomTestDataElementDimension other)
    {
      var areEqual = base.Equals(other)
                     && (_id.Equals(other._id)) 
                     && (string.Equals(_value, other._value));
      return areEqual;
    }

    #endregion

    #region - IRandomize -

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Version is set first, so the Value setter below checks against the limit for the drawn
      // version.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      Id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      Value = RandomizeUtility.RandomString(parameters, RandomizeValue);

      // If the drawn string is empty, a number from the Id range is used as the value instead.
      if (string.IsNullOrEmpty(_value))
      {
        Value = RandomizeUtility.RandomInt(parameters, RandomizeId).ToString();
      }
    }

    #endregion

    /// <summary>
    /// Returns false when data is null or when its trimmed text already matches one of the '|'
    /// separated entries exactly. Otherwise it appends the text. For example, "a|b" combined with "
    /// c " becomes "a|b|c" and returns true, while combining "b" returns false.
    /// </summary>
    public bool Combine(string data)
    {
      if (null == data)
        return false;
      var added = true;

      data = data.Trim();
      if (!string.IsNullOrEmpty(_value))
      {
        var split = _value.Split('|');
        foreach (var value in split)
        {
          if (value.Equals(data))
          {
            added = false;
            break;
          }
        }

        if (added)
        {
          // The field is written directly, bypassing the Value setter and its length limit.
          _value += string.Format(CultureInfo.InvariantCulture, "|{0}", data);
        }
      }
      else
      {
        // An empty or null value is replaced by the trimmed data, and the call reports true.
        _value = data;
      }
      return added;
    }
  }
}
