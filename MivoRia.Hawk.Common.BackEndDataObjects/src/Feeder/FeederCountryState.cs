/*
 * Defines one state or region record for the feeder: its IDs, name, abbreviation and region codes,
 * plus an active flag. The record is built from a CountryState entity, from explicit values, or
 * from random test values. Every serialization path branches on Version, which is read from the
 * base data before the fields. From version 3 on, the binary form is BSON and the JSON dictionary
 * methods carry the fields; versions 1 and 2 use a fixed binary field order. Read and Write must
 * stay in the same order, and Randomize sets only the fields that the chosen version can hold.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// This class represents one record from the CountryState table.
  /// </summary>
  [DataContract, Serializable]
  public class FeederCountryState : BaseVersionedData, IComparable<FeederCountryState>, IDataValidator, IEquatable<FeederCountryState>, IKey, IName, IRandomize
  {
    /// <summary>
    /// Version stamped on newly written BSON and used as the default for RandomizeVersion; any
    /// value above 2 moves the binary form to BSON.
    /// </summary>
    public const byte CurrentVersionValue = 4;
    public const string ClassName = "FeederCountryState";
    /// <summary>
    /// Keys used to look up overrides in the parameters dictionary passed to Randomize; the setters
    /// also hand them to ConfigParameter.SetMember.
    /// </summary>
    public const string RandomizeVersionKey = "FeederCountryState.Version";
    public const string RandomizeAbbreviationKey = "FeederCountryState.Abbreviation";
    public const string RandomizeCountryIdKey = "FeederCountryState.CountryId";
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public const string RandomizeFipsRegionCodeKey = "FeederCountryState.FipsRegionCode";
    public const string RandomizeIdKey = "FeederCountryState.Id";
    public const string RandomizeIsActiveKey = "FeederCountryState.IsActive";
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public const string RandomizeIsoRegionCodeKey = "FeederCountryState.IsoRegionCode";
    public const string RandomizeNameKey = "FeederCountryState.Name";

    /// <summary>
    /// Short keys under which fields are stored in the JSON dictionary; Read looks fields up by the
    /// same strings, so renaming one stops already written records from loading that field.
    /// </summary>
    private const string JsonKeyAbbreviation = "AB";
    private const string JsonKeyCountryId = "CI";
    private const string JsonKeyFipsRegionCode = "FR";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIsActive = "A"; // Added in version 4.
    private const string JsonKeyIsoRegionCode = "IR";
    private const string JsonKeyName = "N";

    /// <summary>
    /// Defaults to true, so records from the default constructor, or from data older than version
    /// 4, count as active.
    /// </summary>
    private bool _isActive = true;
    private Int32 _id;
    private Int16 _countryId;
    private String _abbreviation;
    private String _fipsRegionCode;
    private String _isoRegionCode;
    private String _name;

    #region Properties

    /// <summary>
    /// 2 characters.
    /// </summary>
    [DataMember]
    public String Abbreviation
    {
      get { return _abbreviation; }
      set
      {
        // Goes through ConfigParameter.SetMember with a limit of 2 and TrimNullOnEmpty, so the
        // constructor and Randomize get the same handling because both assign through this setter.
        ConfigParameter.SetMember(ref _abbreviation, value, 2, FeederCountryState.RandomizeAbbreviationKey, ConfigParameter.SetMemberOptions.TrimNullOnEmpty);
      }
    }

    /// <summary>
    /// A foreign key to the Country table.
    /// </summary>
    [DataMember]
    public Int16 CountryId { get { return _countryId; } set { _countryId = value; } }

    /// <summary>
    /// The FIPS code for this region.  2 characters.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    [DataMember]
    public String FipsRegionCode
    {
      get { return _fipsRegionCode; }
      set
      {
        ConfigParameter.SetMember(ref _fipsRegionCode, value, 2, FeederCountryState.RandomizeFipsRegionCodeKey, ConfigParameter.SetMemberOptions.TrimNullOnEmpty);
      }
    }

    /// <summary>
    /// The ISO code for this region.  3 characters.
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    [DataMember]
    public String IsoRegionCode
    {
      get { return _isoRegionCode; }
      set
      {
        ConfigParameter.SetMember(ref _isoRegionCode, value, 3, FeederCountryState.RandomizeIsoRegionCodeKey, ConfigParameter.SetMemberOptions.TrimNullOnEmpty);
      }
    }

    /// <summary>
    /// The internal ID column; the primary key.
    /// This must be set to a value greater than zero in order to mark a record as valid.
    /// </summary>
    [DataMember]
    public Int32 Id { get { return _id; } set { _id = value; } }

    [DataMember]
    public Boolean IsActive { get { return _isActive; } set { _isActive = value; } }

    /// <summary>
    /// Must not be empty.  255 character limit.
    /// </summary>
    [DataMember]
    public String Name
    {
      get { return _name; }
      set
      {
        // Unlike the code properties, Name uses the TrimRandomize option and a 255 limit.
        ConfigParameter.SetMember(ref _name, value, 255, FeederCountryState.RandomizeNameKey, ConfigParameter.SetMemberOptions.TrimRandomize);
      }
    }

    public override Byte CurrentVersion { get { return CurrentVersionValue; } }

    public override Int32 DictionaryCapacity { get { return 13; } }

    /// <summary>
    /// The boxed Id is the lookup key, so two records with the same Id collide under IKey.
    /// </summary>
    public Object Key { get { return _id; } }

    #endregion Properties

    public FeederCountryState()
    {
    }

    /// <summary>
    /// IsActive is true only when StatusTypeId equals AvailableStatusType.Active; any other status
    /// maps to inactive.
    /// </summary>
    public FeederCountryState(CountryState data)
      : this(data.Id, data.CountryId, data.Abbreviation, data.FipsRegionCode, data.IsoRegionCode, data.Name, data.StatusTypeId == (byte)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active)
    {
    }

    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public FeederCountryState(Int32 id, Int16 countryId, String abbreviation, String fipsRegionCode, String isoRegionCode, String name, Boolean isActive = true)
    {
      // IDs are copied straight into fields, while the strings go through their property setters
      // so that SetMember applies its limits.
      _id = id;
      _countryId = countryId;
      Abbreviation = abbreviation;
      FipsRegionCode = fipsRegionCode;
      IsoRegionCode = isoRegionCode;
      Name = name;
      _isActive = isActive;
    }

    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key, so callers
    /// can get parameters for an older version.
    /// </summary>
    public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, FeederCountryState.RandomizeVersionKey);
    }

    /// <summary>
    /// Orders by Id alone; records that differ only in other fields compare as equal here.
    /// </summary>
    public Int32 CompareTo(FeederCountryState other)
    {
      return _id.CompareTo(other.Id);
    }

    /// <summary>
    /// All three conditions must hold; for example, Id 5, CountryId 0 and name "Ohio" is invalid
    /// because CountryId is not above zero.
    /// </summary>
    public Boolean IsDataValid()
    {
      return 0 < _id && !String.IsNullOrEmpty(_name) && 0 < _countryId;
    }

    /// <summary>
    /// Writes every field whatever the Version; older readers simply do not ask for the newer keys.
    /// </summary>
    public override void Write(IDictionary<String, JsonObject> writer)
    {
      var builder = new JsonSerializationBuilder(writer);
      builder.AddEntry(JsonKeyAbbreviation, _abbreviation)
             .AddEntry(JsonKeyIsActive, _isActive) // Added in version 4.
             .AddEntry(JsonKeyCountryId, _countryId)
             .AddEntry(JsonKeyFipsRegionCode, _fipsRegionCode)
             .AddEntry(JsonKeyId, _id)
             .AddEntry(JsonKeyIsoRegionCode, _isoRegionCode) // Added in version 2.
             .AddEntry(JsonKeyName, _name);
    }

    public override void Read(IDictionary<String, JsonObject> reader)
    {
      var deserializer = new JsonDeserializer(reader);
      var version = this.Version;
      _abbreviation = deserializer.GetString(JsonKeyAbbreviation);
      _countryId = deserializer.GetShort(JsonKeyCountryId);
      _fipsRegionCode = deserializer.GetString(JsonKeyFipsRegionCode);
      _id = deserializer.GetInt(JsonKeyId);
      // For records before version 4, the short circuit yields true without reading the "A" key,
      // which such records lack; version 3 data therefore loads as active.
      _isActive = (version < 4) || deserializer.GetBool(JsonKeyIsActive); // Added in version 4.
      _isoRegionCode = deserializer.GetString(JsonKeyIsoRegionCode); // Added in version 2.
      _name = deserializer.GetString(JsonKeyName);
    }

    public override void Write(BinaryWriter writer)
    {
      // The base data comes first in the stream, so Read can learn the version before deciding how
      // to read the rest.
      base.Write(writer);
      var version = this.Version;
      // Versions 3 and up are written whole as BSON; versions 1 and 2 fall through to the fixed
      // layout below.
      if (2 < version)
      {
        JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        return;
      }
      // This order is the version 1 and 2 layout and must match Read field for field.
      writer.Write(_id);
      writer.Write(_countryId);
      writer.WriteVarString1(_abbreviation);
      writer.WriteVarString1(_fipsRegionCode);
      if (1 < version) // Added in version 2.
        writer.WriteVarString1(_isoRegionCode);
      writer.WriteVarString1(_name);
      writer.WriteEndOfRecord();
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      var version = this.Version;
      if (2 < version)
      {
        JsonObject.ReadBson(this, reader, true);
        return;
      }
      // Mirrors the order in Write; reading a field out of place shifts every later value.
      _id = reader.ReadInt32();
      _countryId = reader.ReadInt16();
      reader.ReadVarString1(ref _abbreviation);
      reader.ReadVarString1(ref _fipsRegionCode);
      // These are reset before the version check so that an older record does not keep values from
      // whatever this object held before.
      _isActive = true;
      _isoRegionCode = null;
      if (1 < version) // Added in version 2.
        reader.ReadVarString1(ref _isoRegionCode);
      reader.ReadVarString1(ref _name);
      reader.ReadEndOfRecord();
    }

    /// <summary>
    /// Builds a key and value HTML table for the monitor page; the format argument is not
    /// consulted.
    /// </summary>
    public override String GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();
      writer.TableKeyValueRecord("Version", Version);
      writer.TableKeyValueRecord("ID", _id);
      writer.TableKeyValueRecord("Is-Active?", _isActive);
      // The country ID is shown as a link built by FeederCountryJob instead of a bare number.
      writer.TableKeyValueRecord("Country-ID", FeederCountryJob.Instance.GetMonitorAnchor(_countryId));
      writer.TableKeyValueRecord("Abbreviation", _abbreviation);
      writer.TableKeyValueRecord("FIPS-Region-Code", _fipsRegionCode);
      writer.TableKeyValueRecord("ISO-Region-Code", _isoRegionCode);
      writer.TableKeyValueRecord("Name", _name);
      return writer.ToString();
    }

    /// <summary>
    /// Compares the base data first, then every field including IsActive, with ordinal null-aware
    /// string checks.
    /// </summary>
    public Boolean Equals(FeederCountryState other)
    {
      return base.Equals(other) && _id == other._id && _countryId == other._countryId && _isActive == other._isActive // Added in version 4.
             && String.Equals(_abbreviation, other._abbreviation)
             && String.Equals(_fipsRegionCode, other._fipsRegionCode)
             && String.Equals(_isoRegionCode, other._isoRegionCode) // Added in version 2.
             && String.Equals(_name, other._name);
    }

    /// <summary>
    /// Default ranges for Randomize; any entry in the parameters dictionary under the same key
    /// takes precedence.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 1000);
    private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 250);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 8, 24);
    private static readonly RandomizeParameter RandomizeAbbreviation = new EnglishStringRandomizeParameter(RandomizeAbbreviationKey, 2);
    private static readonly RandomizeParameter RandomizeFipsRegionCode = new EnglishStringRandomizeParameter(RandomizeFipsRegionCodeKey, 2);
    private static readonly RandomizeParameter RandomizeIsoRegionCode = new EnglishStringRandomizeParameter(RandomizeIsoRegionCodeKey, 3);
    private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 98);

    public void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      // Version is chosen first because it decides which later fields get random values.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      var version = this.Version;
      _id = RandomizeUtility.RandomByte(parameters, RandomizeId);
      _countryId = RandomizeUtility.RandomShort(parameters, RandomizeCountryId);
      Abbreviation = RandomizeUtility.RandomString(parameters, RandomizeAbbreviation);
      _fipsRegionCode = RandomizeUtility.RandomString(parameters, RandomizeFipsRegionCode);
      // Fields that the chosen version lacks are left at the values a read of that version would
      // give: active and no ISO code.
      _isActive = true;
      _isoRegionCode = null;
      // For example, version 3 gets a random ISO code but stays active, and only version 4 and up
      // draw IsActive.
      if (1 < version) // Added in version 2.
      {
        _isoRegionCode = RandomizeUtility.RandomString(parameters, RandomizeIsoRegionCode);
        if (3 < version) // Added in version 4.
          _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
      }
      Name = RandomizeUtility.RandomString(parameters, FeederCountryState.RandomizeName);
    }
  }
}
