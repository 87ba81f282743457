/*
 * Defines one city record for the feeder, linking a name and an optional latitude and longitude to
 * a country, a state and a geography city. The record is built from a CountryStateCity entity,
 * from explicit values, or from random test values. Serialization follows the same version rules
 * as the state record. The base data is read first, versions 3 and up go through BSON and the JSON
 * dictionary methods, and versions 1 and 2 use a fixed binary layout. Coordinates appear from
 * version 2 and IsActive from version 4. Zero state or geography city IDs are treated as absent on
 * the monitor page.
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
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// This class represents one record from the CountryStateCity table.
  /// </summary>
  [DataContract, Serializable]
  public class FeederCountryStateCity : BaseVersionedData, IComparable<FeederCountryStateCity>, IDataValidator, IEquatable<FeederCountryStateCity>, IKey, IName, IRandomize
  {
    /// <summary>
    /// Version stamped on newly written BSON and the default for RandomizeVersion; any value above
    /// 2 switches the binary form to BSON.
    /// </summary>
    public const byte CurrentVersionValue = 4;
    public const string ClassName = "FeederCountryStateCity";
    /// <summary>
    /// Keys that select overrides from the parameters dictionary given to Randomize; the Name
    /// setter also passes its key to ConfigParameter.SetMember.
    /// </summary>
    public const string RandomizeVersionKey = "FeederCountryStateCity.Version";
    public const string RandomizeCountryIdKey = "FeederCountryStateCity.CountryId";
    public const string RandomizeGeographyCityIdKey = "FeederCountryStateCity.GeographyCityId";
    public const string RandomizeIdKey = "FeederCountryStateCity.Id";
    public const string RandomizeIsActiveKey = "FeederCountryStateCity.IsActive";
    public const string RandomizeLatitudeKey = "FeederCountryStateCity.Latitude";
    public const string RandomizeLongitudeKey = "FeederCountryStateCity.Longitude";
    public const string RandomizeNameKey = "FeederCountryStateCity.Name";
    public const string RandomizeStateIdKey = "FeederCountryStateCity.StateId";

    /// <summary>
    /// Field keys in the JSON dictionary; Read uses the same strings, so a changed key loses that
    /// field in records already written.
    /// </summary>
    private const string JsonKeyCountryId = "CI";
    private const string JsonKeyGeographyCityId = "GC";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIsActive = "A"; // Added in version 4.
    private const string JsonKeyLatitude = "L";
    private const string JsonKeyLongitude = "Lo";
    private const string JsonKeyName = "N";
    private const string JsonKeyStateId = "SI";

    /// <summary>
    /// Defaults to true, so records from the default constructor, or from data before version 4,
    /// are active.
    /// </summary>
    private bool _isActive = true;
    /// <summary>
    /// Both coordinates are nullable because they may be missing; binary records before version 2
    /// never carry them.
    /// </summary>
    private Single? _latitude;
    private Single? _longitude;
    private Int32 _id;
    private Int32 _stateId;
    private Int32 _geographyCityId;
    private Int16 _countryId;
    private String _name;

    #region Properties

    /// <summary>
    /// A foreign key to the Country table.
    /// </summary>
    [DataMember]
    public Int16 CountryId { get { return _countryId; } set { _countryId = value; } }

    /// <summary>
    /// A foreign key to the GeographyCity table.
    /// </summary>
    [DataMember]
    public Int32 GeographyCityId { get { return _geographyCityId; } set { _geographyCityId = value; } }

    public override Byte CurrentVersion { get { return CurrentVersionValue; } }

    /// <summary>
    /// Returns true if either Latitude or Longitude are not null.
    /// </summary>
    public Boolean HasLatitudeOrLongitude { get { return _latitude.HasValue || _longitude.HasValue; } }

    /// <summary>
    /// Returns true if both Latitude and Longitude are not null.
    /// </summary>
    public Boolean HasLatitudeAndLongitude { get { return _latitude.HasValue && _longitude.HasValue; } }

    /// <summary>
    /// The internal ID column; the primary key.
    /// This must be set to a value greater than zero in order to mark a record as valid.
    /// </summary>
    [DataMember]
    public Int32 Id { get { return _id; } set { _id = value; } }

    [DataMember]
    public Boolean IsActive { get { return _isActive; } set { _isActive = value; } }

    /// <summary>
    /// The latitude geospatial point; it does not contain the minutes or seconds values that are used in Longitude and Latitude, just degree decimals.
    /// It is not guaranteed to be loaded.
    /// </summary>
    [DataMember]
    public Single? Latitude { get { return _latitude; } set { _latitude = value; } }

    /// <summary>
    /// The longitude geospatial point; it does not contain the minutes or seconds values that are used in Longitude and Latitude, just degree decimals.
    /// It is not guaranteed to be loaded.
    /// </summary>
    [DataMember]
    public Single? Longitude { get { return _longitude; } set { _longitude = value; } }

    /// <summary>
    /// Returns a string combining Latitude and Longitude if both are not null, in "f4" format.
    /// </summary>
    public String LatitudeLongitudeString { get { return GetLatitudeLongitudeString(_latitude, _longitude); } }

    /// <summary>
    /// Must not be empty.  255 character limit.
    /// </summary>
    [DataMember]
    public String Name
    {
      get { return _name; }
      set
      {
        // Assigned through SetMember with a 255 limit and TrimRandomize, so both constructors and
        // Randomize get the same handling.
        ConfigParameter.SetMember(ref _name, value, 255, FeederCountryStateCity.RandomizeNameKey, ConfigParameter.SetMemberOptions.TrimRandomize);
      }
    }

    /// <summary>
    /// A foreign key to the CountryState table.
    /// </summary>
    [DataMember]
    public Int32 StateId { get { return _stateId; } set { _stateId = value; } }

    /// <summary>
    /// Sized larger than the state record's 13 because this class stores more fields.
    /// </summary>
    public override Int32 DictionaryCapacity { get { return 17; } }

    /// <summary>
    /// The boxed Id serves as the key, so records sharing an Id collide under IKey.
    /// </summary>
    public Object Key { get { return _id; } }

    #endregion Properties

    public FeederCountryStateCity()
    {
    }

    /// <summary>
    /// Missing StateId or GeographyCityId values become 0, which GetMonitorContent shows as blank.
    /// IsActive is set only when the status is Active.
    /// </summary>
    public FeederCountryStateCity(CountryStateCity data)
      : this(data.Id, data.CountryId, data.StateId.GetValueOrDefault(), data.GeographyCityId.GetValueOrDefault(), data.Name, data.Latitude, data.Longitude, data.StatusTypeId == (byte)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableStatusType.Active)
    {
    }

    public FeederCountryStateCity(Int32 id, Int16 countryId, Int32 stateId, Int32 geographyCityId, String name, Single? latitude, Single? longitude, Boolean isActive = true)
    {
      // IDs and coordinates are copied directly; only Name passes through its setter.
      _id = id;
      _countryId = countryId;
      _stateId = stateId;
      _geographyCityId = geographyCityId;
      Name = name;
      _latitude = latitude;
      _longitude = longitude;
      _isActive = isActive;
    }

    public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version, IDictionary<String, RandomizeParameter> parameters)
    {
      // Delegates to RandomizeUtility with this class's current version and version key.
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, FeederCountryStateCity.RandomizeVersionKey);
    }

    /// <summary>
    /// Returns null unless both values exist. For example, 47.6062 and -122.3321 give
    /// "47.6062,-122.3321", using the invariant culture so that the separator stays a dot.
    /// </summary>
    public static String GetLatitudeLongitudeString(Single? latitude, Single? longitude)
    {
      if (!latitude.HasValue || !longitude.HasValue)
        return null;
      return String.Format(CultureInfo.InvariantCulture, "{0:f4},{1:f4}", latitude.Value, longitude.Value);
    }

    public Int32 CompareTo(FeederCountryStateCity other)
    {
      // Orders by Id only.
      return _id.CompareTo(other.Id);
    }

    public Boolean IsDataValid()
    {
      // Requires a positive Id and CountryId and a non-empty name; StateId and GeographyCityId may
      // be 0.
      return 0 < _id && !String.IsNullOrEmpty(_name) && 0 < _countryId;
    }

    /// <summary>
    /// Writes all fields whatever the Version; null coordinates are passed as they are to the
    /// builder.
    /// </summary>
    public override void Write(IDictionary<String, JsonObject> writer)
    {
      var builder = new JsonSerializationBuilder(writer);
      builder.AddEntry(JsonKeyCountryId, _countryId)
             .AddEntry(JsonKeyGeographyCityId, _geographyCityId)
             .AddEntry(JsonKeyId, _id)
             .AddEntry(JsonKeyIsActive, _isActive) // Added in version 4.
             .AddEntry(JsonKeyLatitude, _latitude) // Added in version 2.
             .AddEntry(JsonKeyLongitude, _longitude) // Added in version 2.
             .AddEntry(JsonKeyName, _name)
             .AddEntry(JsonKeyStateId, _stateId);
    }

    public override void Read(IDictionary<String, JsonObject> reader)
    {
      var derserializer = new JsonDeserializer(reader);
      var version = this.Version;
      _countryId = derserializer.GetShort(FeederCountryStateCity.JsonKeyCountryId);
      _geographyCityId = derserializer.GetInt(FeederCountryStateCity.JsonKeyGeographyCityId);
      _id = derserializer.GetInt(FeederCountryStateCity.JsonKeyId);
      // Before version 4 the short circuit gives true and never reads the "A" key, which older
      // records lack.
      _isActive = (version < 4) || derserializer.GetBool(FeederCountryStateCity.JsonKeyIsActive); // Added in version 4.
      _latitude = derserializer.GetFloatNullable(FeederCountryStateCity.JsonKeyLatitude); // Added in version 2.
      _longitude = derserializer.GetFloatNullable(FeederCountryStateCity.JsonKeyLongitude); // Added in version 2.
      _name = derserializer.GetString(FeederCountryStateCity.JsonKeyName);
      _stateId = derserializer.GetInt(FeederCountryStateCity.JsonKeyStateId);
    }

    public override void Write(BinaryWriter writer)
    {
      // Base data goes first so Read can pick up the version before the fields.
      base.Write(writer);
      var version = this.Version;
      // Versions 3 and up are serialized as BSON; only versions 1 and 2 use the layout below.
      if (2 < version)
      {
        JsonObject.WriteBson(this, writer, true, CurrentVersionValue);
        return;
      }
      // This order is the version 1 and 2 layout and must match Read exactly; the coordinates come
      // last, after the name.
      writer.Write(_id);
      writer.Write(_countryId);
      writer.Write(_stateId);
      writer.Write(_geographyCityId);
      writer.WriteVarString1(_name);
      if (1 < version) // Added in version 2.
      {
        writer.WriteNullable(_latitude);
        writer.WriteNullable(_longitude);
      }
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
      // Mirrors the order in Write; a mismatch misreads every later field.
      _id = reader.ReadInt32();
      _countryId = reader.ReadInt16();
      _stateId = reader.ReadInt32();
      _geographyCityId = reader.ReadInt32();
      reader.ReadVarString1(ref _name);
      // These are reset so that a version 1 record does not keep coordinates or an active flag
      // from this object's earlier state.
      _isActive = true;
      _latitude = null;
      _longitude = null;
      if (1 < version) // Added in version 2.
      {
        reader.ReadNullable(out _latitude);
        reader.ReadNullable(out _longitude);
      }
      reader.ReadEndOfRecord();
    }

    /// <summary>
    /// Builds an HTML key and value table for the monitor page; the format argument is not
    /// consulted.
    /// </summary>
    public override String GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();
      writer.TableKeyValueRecord("Version", Version);
      writer.TableKeyValueRecord("ID", _id);
      writer.TableKeyValueRecord("Is-Active?", _isActive);
      writer.TableKeyValueRecord("Country-ID", FeederCountryJob.Instance.GetMonitorAnchor(_countryId));
      // A zero ID means no state or geography city, so a non-breaking space fills the cell instead
      // of a link.
      writer.TableKeyValueRecord("State-ID", (0 < _stateId ? FeederCountryStateJob.Instance.GetMonitorAnchor(_stateId) : "&nbsp;"));
      writer.TableKeyValueRecord("Geography-City-ID", (0 < _geographyCityId ? FeederGeographyCityJob.Instance.GetMonitorAnchor(_geographyCityId) : "&nbsp;"));
      writer.TableKeyValueRecord("Name", _name);
      // Coordinates use four decimals in the invariant culture, matching LatitudeLongitudeString.
      writer.TableKeyValueRecord("Latitude", (_latitude.HasValue ? _latitude.Value.ToString("f4", CultureInfo.InvariantCulture) : "&nbsp;"));
      writer.TableKeyValueRecord("Longitude", (_longitude.HasValue ? _longitude.Value.ToString("f4", CultureInfo.InvariantCulture) : "&nbsp;"));
      return writer.ToString();
    }

    public Boolean Equals(FeederCountryStateCity other)
    {
      // The coordinates are compared through GetValueOrDefault, so a null coordinate equals a
      // stored 0; for example, a null latitude and a latitude of 0.0 count as the same.
      return base.Equals(other) && _id == other._id && _isActive == other._isActive // Added in version 4.
             && _countryId == other._countryId
             && _stateId == other._stateId
             && _geographyCityId == other._geographyCityId
             && String.Equals(_name, other._name)
             && _latitude.GetValueOrDefault().Equals(other._latitude.GetValueOrDefault()) // Added in version 2.
             && _longitude.GetValueOrDefault().Equals(other._longitude.GetValueOrDefault()); // Added in version 2.
    }

    /// <summary>
    /// Default ranges for Randomize; an entry with the same key in the parameters dictionary takes
    /// precedence.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100000);
    private static readonly RandomizeParameter RandomizeCountryId = new RandomizeParameter(RandomizeCountryIdKey, 1, 250);
    private static readonly RandomizeParameter RandomizeStateId = new RandomizeParameter(RandomizeStateIdKey, 1, 1000);
    private static readonly RandomizeParameter RandomizeGeographyCityId = new RandomizeParameter(RandomizeGeographyCityIdKey, 0, 0, 0, 1, 2, 3);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 8, 24);
    /// <summary>
    /// The coordinate parameters give magnitudes only; Randomize picks the sign separately.
    /// </summary>
    private static readonly RandomizeParameter RandomizeLatitude = new RandomizeParameter(RandomizeLatitudeKey, 0, 90);
    private static readonly RandomizeParameter RandomizeLongitude = new RandomizeParameter(RandomizeLongitudeKey, 0, 180);
    private static readonly RandomizeParameter RandomizeIsActive = new BooleanRandomizeParameter(RandomizeIsActiveKey, 98);

    public void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      // Version is drawn first because it decides which fields below get random values.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      var version = this.Version;
      _id = RandomizeUtility.RandomByte(parameters, RandomizeId);
      _countryId = RandomizeUtility.RandomShort(parameters, RandomizeCountryId);
      _stateId = RandomizeUtility.RandomInt(parameters, RandomizeStateId);
      _geographyCityId = RandomizeUtility.RandomInt(parameters, RandomizeGeographyCityId);
      Name = RandomizeUtility.RandomString(parameters, FeederCountryStateCity.RandomizeName);
      // Defaults match what a read of an older version yields: active, with no coordinates.
      _isActive = true;
      _latitude = null;
      _longitude = null;
      // For example, version 2 or 3 gets random coordinates but stays active, and only version 4
      // and up draws IsActive.
      if (1 < version) // Added in version 2.
      {
        _latitude = RandomizeUtility.RandomFloat(parameters, RandomizeLatitude);
        // Negated when RandomBoolean(50) returns true, so negative coordinates also occur.
        if (RandomizeUtility.RandomBoolean(50))
          _latitude = -_latitude;
        _longitude = RandomizeUtility.RandomFloat(parameters, RandomizeLongitude);
        if (RandomizeUtility.RandomBoolean(50))
          _longitude = -_longitude;
        if (3 < version) // Added in version 4.
          _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
      }
    }
  }
}
