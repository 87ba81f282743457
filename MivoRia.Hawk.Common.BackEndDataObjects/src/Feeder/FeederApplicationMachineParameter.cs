/*
 * Holds one named parameter (id, name, value, origin, flags, change date) that is built from an
 * ApplicationParameter or AssociatedApplicationParameter entity, cloned, compared and validated.
 * It persists in one of two ways. Versions 0 and 1 use a fixed binary layout. Later versions go
 * through BSON, which calls back into the JSON Write/Read pair. Randomize fills test instances,
 * gating which fields it sets by the randomized version, and the two monitor methods render the
 * fields as matching HTML header and data rows.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  #region FeederApplicationMachineParameter

  [DataContract]
  [SuppressMessage("Microsoft.Design", "CA1036")]
  public class FeederApplicationMachineParameter :
    BaseVersionedData, IDataValidator, ICloneable,
    IRandomize, IComparable<FeederApplicationMachineParameter>, IEquatable<FeederApplicationMachineParameter>,
    IKey
  {
    /// <summary>
    /// Version 4 is the newest layout: Randomize sets origin only above version 2 and flags only
    /// above version 3, and binary versions 0 and 1 keep the legacy layout.
    /// </summary>
    public const byte CurrentVersionValue = 4;
    public const string ClassName = "FeederApplicationMachineParameter";
    /// <summary>
    /// The upper bound is the largest enum value, AllowsNull (2), so randomized flags fall in 0 to
    /// 2.
    /// </summary>
    [SuppressMessage("Microsoft.Security", "CA2104")]
    private static readonly RandomizeParameter RandomizeApplicationParameterFlags =
      new RandomizeParameter(RandomizeApplicationParameterFlagsKey, 0,
        (int) Enum.GetValues(typeof (AvailableApplicationParameterFlags)).Cast<AvailableApplicationParameterFlags>().Max
          ());

    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1,
      100);

    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizeName =
      new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Mixed, 8, 16);
    /// <summary>
    /// Origin is randomized between ApplicationMachineParameter (0) and
    /// AssociatedApplicationParameter (2) as bytes.
    /// </summary>
    private static readonly RandomizeParameter RandomizeOriginType = new RandomizeParameter(RandomizeOriginTypeKey,
      (byte) OriginType.ApplicationMachineParameter, (byte) OriginType.AssociatedApplicationParameter);
    private static readonly RandomizeParameter RandomizeValue =
      new EnglishStringRandomizeParameter(RandomizeValueKey, RandomizeStringCase.Mixed, 1, 5);
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      CurrentVersionValue);
    /// <summary>
    /// Public keys name entries in the parameter dictionary given to Randomize and
    /// GetVersionParameters. The Name and Value setters also pass their keys to
    /// ConfigParameter.SetMember.
    /// </summary>
    public const string RandomizeApplicationParameterFlagsKey = "FeederApplicationMachineParameter.ApplicationParameterFlags";
    public const string RandomizeChangeDateKey = "FeederApplicationMachineParameter.ChangeDate";
    public const string RandomizeIdKey = "FeederApplicationMachineParameter.Id";
    public const string RandomizeNameKey = "FeederApplicationMachineParameter.Name";
    public const string RandomizeOriginTypeKey = "FeederApplicationMachineParameter.OriginType";
    public const string RandomizeValueKey = "FeederApplicationMachineParameter.Value";
    public const string RandomizeVersionKey = "FeederApplicationMachineParameter.Version";
    /// <summary>
    /// These short keys are what Write stores and Read looks up, so changing one makes records
    /// written earlier read back without that field. JsonKeyId also serves as the "ID" column
    /// header.
    /// </summary>
    private const string JsonKeyApplicationParameterFlags = "AF";
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyName = "N";
    private const string JsonKeyOriginType = "O";
    private const string JsonKeyValue = "V";

    private AvailableApplicationParameterFlags _applicationParameterFlags;
    private DateTime _changeDate;
    private int _id;
    private OriginType _originType;
    private string _name;
    private string _value;

    /// <summary>
    /// UseDefaultValue is zero, meaning no bit is set, so GetFlag(UseDefaultValue) is always false.
    /// </summary>
    [Flags]
    public enum AvailableApplicationParameterFlags
    {
      UseDefaultValue = 0x00,
      ResetToOriginalValue = 0x01,
      AllowsNull = 0x02
    };

    public enum OriginType
    {
      ApplicationMachineParameter = 0x00,
      ApplicationParameter = 0x01,
      AssociatedApplicationParameter = 0x02
    }

    [DataMember]
    public AvailableApplicationParameterFlags ApplicationParameterFlags
    {
      get { return _applicationParameterFlags; }
      set { _applicationParameterFlags = value; }
    }

    [DataMember]
    public DateTime ChangeDate
    {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    /// <summary>
    /// Wraps bit 0x01 through GetFlag/SetFlag, leaving AllowsNull untouched.
    /// </summary>
    public bool HasResetToOriginalValue
    {
      get { return GetFlag(AvailableApplicationParameterFlags.ResetToOriginalValue); }
      set { SetFlag(AvailableApplicationParameterFlags.ResetToOriginalValue, value); }
    }

    [DataMember]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember]
    public string Name
    {
      get { return _name; }
      // Passes a length limit of 255 to ConfigParameter.SetMember; Value passes 2048.
      set { ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey); }
    }

    [DataMember]
    public OriginType Origin
    {
      get { return _originType; }
      set { _originType = value; }
    }

    [DataMember]
    public string Value
    {
      get { return _value; }
      set { ConfigParameter.SetMember(ref _value, value, 2048, RandomizeValueKey); }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    public override int DictionaryCapacity
    {
      get { return 11; }
    }

    /// <summary>
    /// The key is the name alone, matching the primary ordering in CompareTo.
    /// </summary>
    public object Key
    {
      get { return _name; }
    }

    public FeederApplicationMachineParameter()
    {
    }

    /// <summary>
    /// Flags are cast straight from the entity value. Name and Value go through their setters so
    /// SetMember's limits apply, while id and date are copied into fields.
    /// </summary>
    public FeederApplicationMachineParameter(string name, ApplicationParameter data)
    {
      _applicationParameterFlags = (AvailableApplicationParameterFlags)data.ApplicationParameterFlags;
      _originType = OriginType.ApplicationParameter;
      _id = data.Id;
      _changeDate = data.ChangeDate;
      Name = name;
      Value = data.ParameterValue;
    }

    /// <summary>
    /// Associated parameters carry no flags here, so flags stay at UseDefaultValue (0).
    /// </summary>
    public FeederApplicationMachineParameter(string name, AssociatedApplicationParameter data)
    {
      _originType = OriginType.AssociatedApplicationParameter;
      _id = data.Id;
      _changeDate = data.ChangeDate;
      Name = name;
      Value = data.ParameterValue;
    }

    /// <summary>
    /// Copies every field after the base copy; the strings are immutable, so sharing them between
    /// copies is harmless.
    /// </summary>
    public FeederApplicationMachineParameter(FeederApplicationMachineParameter copyFrom) :
      base(copyFrom)
    {
      _applicationParameterFlags = copyFrom._applicationParameterFlags;
      _changeDate = copyFrom._changeDate;
      _id = copyFrom._id;
      _name = copyFrom._name;
      _originType = copyFrom._originType;
      _value = copyFrom._value;
    }

    #region IVersionedWriter

    /// <summary>
    /// Enums are stored as ints; Read must use the same keys and casts to round-trip.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      var json = new JsonSerializationBuilder(writer);
      json.AddEntry(JsonKeyApplicationParameterFlags, (int)_applicationParameterFlags)
          .AddEntry(JsonKeyChangeDate, _changeDate)
          .AddEntry(JsonKeyId, _id)
          .AddEntry(JsonKeyName, _name)
          .AddEntry(JsonKeyOriginType, (int) _originType)
          .AddEntry(JsonKeyValue, _value);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      var json = new JsonDeserializer(reader);
      _applicationParameterFlags = (AvailableApplicationParameterFlags)json.GetInt(JsonKeyApplicationParameterFlags);
      _changeDate = json.GetDateTime(JsonKeyChangeDate);
      _id = json.GetInt(JsonKeyId);
      // Read assigns fields directly, bypassing the SetMember length limits that the Name and
      // Value setters apply.
      _name = json.GetString(JsonKeyName);
      _originType = (OriginType)json.GetInt(JsonKeyOriginType);
      _value = json.GetString(JsonKeyValue);
    }

    #endregion IVersionedWriter

    #region IRandomizeData

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // The version is drawn first because the remaining fields depend on it. For example, version
      // 2 keeps origin ApplicationMachineParameter and leaves flags unchanged, 3 randomizes
      // origin, and 4 also randomizes flags.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion); // Version Dependent

      var version = Version;

      // Origin is reset here so versions up to 2 always get ApplicationMachineParameter. For
      // versions below 4, flags keep whatever value the object already held.
      _originType = OriginType.ApplicationMachineParameter;
      _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      Name = RandomizeUtility.RandomString(parameters, RandomizeName);
      Value = RandomizeUtility.RandomString(parameters, RandomizeValue);
      _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

      if(2 < version)
      {
        _originType = (OriginType)RandomizeUtility.RandomByte(parameters, RandomizeOriginType);
        if(3 < version)
        {
          _applicationParameterFlags = (AvailableApplicationParameterFlags)RandomizeUtility.RandomByte(parameters, RandomizeApplicationParameterFlags);
        }
      }
    }

    #endregion IRandomizeData

    #region IMonitorWriter

    /// <summary>
    /// The column order here must match the cell order in GetMonitorContent; the format argument is
    /// not used.
    /// </summary>
    public override string GetMonitorHeader(MonitorFormat format)
    {
      var html = new HtmlWriter(128);
      html.Table().Tr()
          .Th("Origin").Th(JsonKeyId).Th("Name").Th("Value").Th("Flags")
          .Th("Change-Date (UTC)")
          .TrEnd();
      return html.ToString();
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      var html = new HtmlWriter();
      html.Tr()
          .Td(_originType).Td(_id).Td(_name ?? "&nbsp;").Td(_value ?? "&nbsp;").Td(_applicationParameterFlags)
          .Td(DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.IsoyyyyMMddTHHmmssfffK))
          .TrEnd();
      return html.ToString();
    }

    #endregion IMonitorWriter

    #region IComparable

    /// <summary>
    /// Orders by name ignoring case, then by id. For example, "alpha"/5 versus "ALPHA"/7 has equal
    /// names, so the result is negative from 5 compared with 7. A null other throws because
    /// other._name is read.
    /// </summary>
    public int CompareTo(FeederApplicationMachineParameter other)
    {
      var result = string.Compare(_name, other._name, StringComparison.OrdinalIgnoreCase);
      if(0 == result)
      {
        result = _id.CompareTo(other._id);
      }
      return result;
    }

    #endregion IComparable

    #region IEquatable

    /// <summary>
    /// Needs base equality plus all six fields. Names compare case-sensitively here, so two objects
    /// can have CompareTo return 0 yet not be equal.
    /// </summary>
    public bool Equals(FeederApplicationMachineParameter other)
    {
      var equals = base.Equals(other) && _id.Equals(other._id) && _originType.Equals(other._originType) &&
                   string.Equals(_name, other._name) && string.Equals(_value, other._value) &&
                   _applicationParameterFlags.Equals(other._applicationParameterFlags) && _changeDate.Equals(other._changeDate);
      return equals;
    }

    #endregion IEquatable

    #region ICloneable

    public object Clone()
    {
      return new FeederApplicationMachineParameter(this);
    }

    #endregion ICloneable

    #region IBinaryReader/IBinaryWriter

    /// <summary>
    /// The Version switch runs after base.Write. Versions 0 and 1 write id, name, value and date in
    /// that order, then an end-of-record marker; origin and flags are not stored. Every other
    /// version writes BSON stamped with CurrentVersionValue and returns without the marker.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      switch(Version)
      {
        case 0:
        case 1:
          writer.Write(Id);
          BinaryFileUtility.WriteVarString1(writer, _name);
          BinaryFileUtility.WriteVarString1(writer, _value);
          BinaryFileUtility.WriteDateTime(writer, _changeDate);
          break;
        default:
          JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
          return;
      }
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // The branch is chosen by the version the base read, and the field order must mirror Write
      // exactly.
      switch(Version)
      {
        case 0:
        case 1:
          // ApplicationMachineParameter are only supported in these versions
          _originType = OriginType.ApplicationMachineParameter;
          _id = reader.ReadInt32();
          BinaryFileUtility.ReadVarString1(reader, ref _name);
          BinaryFileUtility.ReadVarString1(reader, ref _value);
          BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
          break;
        default:
          // BSON records carry no end-of-record marker, so the method returns before
          // ReadEndOfRecord.
          this.ReadBson(reader, true);
          return;
      }
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion IBinaryReader/IBinaryWriter

    public bool GetFlag(AvailableApplicationParameterFlags flag)
    {
      // Tests the bit through a byte mask: flags 0x03 with AllowsNull 0x02 gives 2, so the result
      // is true.
      return 0 < ((byte)_applicationParameterFlags & (byte)flag);
    }

    public void SetFlag(AvailableApplicationParameterFlags flag, bool add)
    {
      if(add)
      {
        _applicationParameterFlags = (AvailableApplicationParameterFlags)((byte)_applicationParameterFlags | (byte)flag);
      }
      else
      {
        // Clears the bit by masking with its complement: flags 3 cleared of ResetToOriginalValue
        // gives 3 & ~1 = 2.
        _applicationParameterFlags = (AvailableApplicationParameterFlags)((byte)_applicationParameterFlags & ~(byte)flag);
      }
    }

    public bool IsDataValid()
    {
      // Needs a positive id, a non-empty name and a set change date. Value, origin and flags are
      // not checked, so a default-constructed instance is invalid.
      return (0 < _id) &&
             !string.IsNullOrEmpty(_name) &&
             !_changeDate.Equals(DateTime.MinValue);
    }
  }

  #endregion FeederApplicationMachineParameter
}
