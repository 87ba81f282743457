/*
 * Holds a versioned record of a glimpse provider: id, name, active flag and change date. Instances
 * can be built from a GlimpseProviderType, copied, filled with random values from named
 * parameters, and checked for validity. They are stored either as JSON dictionary entries or
 * through a BinaryWriter/BinaryReader pair. The binary path calls the base first and then branches
 * on Version: above 1 the object goes through WriteBson/ReadBson, otherwise the fields are written
 * in a fixed order. The monitor methods render HTML, either as key/value rows or as pivoted table
 * rows.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  public class FeederGlimpseProviderType : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederGlimpseProviderType>, IIsActive, IKey, IName, IRandomize, IMonitorHeaderContentFooterPivoted
  {
    /// <summary>
    /// Because this value is 2, records at the current version take the BSON branch in the binary
    /// Write, since 1 &lt; 2. It is also the default for RandomizeVersion.
    /// </summary>
    public const byte CurrentVersionValue = 2;
    public const string ClassName = "FeederGlimpseProvider";
    public const string RandomizeVersionKey = "FeederGlimpseProvider.Version";
    public const string RandomizeChangeDateKey = "FeederGlimpseProvider.ChangeDate";
    public const string RandomizeIdKey = "FeederGlimpseProvider.Id";
    public const string RandomizeIsActiveKey = "FeederGlimpseProvider.IsActive";
    public const string RandomizeNameKey = "FeederGlimpseProvider.Name";

    /// <summary>
    /// Short keys used in the JSON dictionary. Renaming one means existing stored entries are no
    /// longer found under it, so Read falls back to its default.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIsActive = "A";
    private const string JsonKeyName = "N";

    #region IDynamic<FeederGlimpseProviderType>, ICacheWrite<FeederGlimpseProviderType>

    public override byte CurrentVersion
    {
      get
      {
        return CurrentVersionValue;
      }
    }

    public override int DictionaryCapacity
    {
      get
      {
        return 11;
      }
    }

    #endregion

    #region IIsActive

    [IgnoreDataMember]
    public bool IsActive
    {
      get
      {
        return _isActive;
      }
      set
      {
        _isActive = value;
      }
    }

    private bool _isActive;

    #endregion

    #region IKey Members

    /// <summary>
    /// Returns the boxed _id, so two instances with the same id share a key whatever their other
    /// fields hold.
    /// </summary>
    public object Key
    {
      get
      {
        return _id;
      }
    }

    #endregion

    #region Properties

    private DateTime _changeDate;
    private int _id;
    private string _name;

    [IgnoreDataMember]
    public DateTime ChangeDate
    {
      get
      {
        return _changeDate;
      }
      set
      {
        _changeDate = value;
      }
    }

    [DataMember]
    public int Id
    {
      get
      {
        return _id;
      }
      set
      {
        _id = value;
      }
    }

    [DataMember]
    public string Name
    {
      get
      {
        return _name;
      }
      set
      {
        // Null becomes the empty string before SetMember sees it. The constructors, Read and
        // Randomize assign _name directly and bypass this setter, so _name can still be null.
        ConfigParameter.SetMember(ref _name, value ?? string.Empty, 255, RandomizeNameKey);
      }
    }

    #endregion

    #region Constructor

    public FeederGlimpseProviderType()
    {
    }

    public FeederGlimpseProviderType(int id)
    {
      _id = id;
    }

    /// <summary>
    /// Converted entries always start active. The other three fields are taken as they are, and
    /// data is dereferenced, so it must not be null.
    /// </summary>
    public FeederGlimpseProviderType(GlimpseProviderType data)
    {
      _isActive = true;
      _changeDate = data.ChangeDate;
      _id = data.Id;
      _name = data.Name;
    }

    #endregion

    #region Copy Constructor

    /// <summary>
    /// Copies the four fields of this class. Clone relies on this constructor.
    /// </summary>
    public FeederGlimpseProviderType(FeederGlimpseProviderType copyFrom)
    {
      _changeDate = copyFrom._changeDate;
      _id = copyFrom._id;
      _isActive = copyFrom._isActive;
      _name = copyFrom._name;
    }

    #endregion

    #region Randomize

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);


    /// <summary>
    /// Passes the current version and the version key through to RandomizeUtility along with the
    /// caller's version and parameters.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters,
        CurrentVersionValue,
        RandomizeVersionKey);
    }

    /// <summary>
    /// Each field is drawn through RandomizeUtility, which receives the caller's dictionary
    /// together with that field's static parameter.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters,
        RandomizeVersion);
      _changeDate = RandomizeUtility.RandomDateTime(parameters,
        RandomizeChangeDate);
      _id = RandomizeUtility.RandomInt(parameters,
        RandomizeId);
      _isActive = RandomizeUtility.RandomBoolean(parameters,
        RandomizeIsActive);
      _name = RandomizeUtility.RandomString(parameters,
        RandomizeName);
    }

    #endregion

    #region IDataValidator

    /// <summary>
    /// Requires a positive id, a non-empty name and a change date other than MinValue. IsActive is
    /// not checked. For example, new FeederGlimpseProviderType(5) is invalid, because its name is
    /// null and its date is default.
    /// </summary>
    public bool IsDataValid()
    {
      return
       0 < _id &&
       !string.IsNullOrEmpty(_name) &&
       !_changeDate.Equals(DateTime.MinValue);
    }

    #endregion

    #region ICloneable Members

    public object Clone()
    {
      return new FeederGlimpseProviderType(this);
    }

    #endregion

    #region ICacheWrite<FeederGlimpseProviderType>

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      var jsonWriter = new JsonSerializationBuilder(writer);
      // Each key is paired with a default here, and Read uses the same key/default pair. Changing
      // one side without the other makes a round trip return a different value.
      jsonWriter.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime));
      jsonWriter.AddEntry(JsonKeyId, _id, 0);
      jsonWriter.AddEntry(JsonKeyIsActive, _isActive, false);
      jsonWriter.AddEntry(JsonKeyName, _name, null);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      var jsonReader = new JsonDeserializer(reader);
      _changeDate = jsonReader.GetDateTime(JsonKeyChangeDate, default(DateTime));
      _id = jsonReader.GetInt(JsonKeyId, 0);
      _isActive = jsonReader.GetBool(JsonKeyIsActive, false);
      _name = jsonReader.GetString(JsonKeyName, null);
    }

    #endregion

    #region IBinaryReaderWriter

    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);

      var version = Version;

      // Versions 0 and 1 fall through to the fixed field layout below. Anything from 2 up is
      // written by WriteBson, and nothing after it is written.
      if (1 < version)
      {
        JsonObject.WriteBson(this, writer, true, 4);
        return;
      }

      // Field order and encoding here must match Read exactly: date, Int32 id, bool flag, then the
      // name, followed by the end-of-record marker.
      BinaryFileUtility.WriteDateTime(writer, _changeDate);
      writer.Write(_id);
      writer.Write(_isActive);
      BinaryFileUtility.WriteVarString1(writer, _name);

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      // Version is read after base.Read, so this branch uses whatever the base leaves in Version.
      // It must match the threshold used in Write.
      var version = Version;

      if (1 < version)
      {
        JsonObject.ReadBson(this, reader, true);
        return;
      }

      BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
      _id = reader.ReadInt32();
      _isActive = reader.ReadBoolean();
      BinaryFileUtility.ReadVarString1(reader, ref _name);

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion

    #region IMonitor

    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      writer.TableKeyValueRecord("Version", Version);
      writer.TableKeyValueRecord("ID", _id);
      writer.TableKeyValueRecord("Name", _name);
      writer.TableKeyValueRecord("Change-Date (UTC)", _changeDate);

      return writer.ToString();
    }

    /* IMonitorHeaderPivoted Members */

    public string GetMonitorHeaderPivoted(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      // Opens a table with ID and Name headers. GetMonitorContentPivoted produces rows with the
      // two matching cells in the same order.
      writer.Table().Tr().Th("ID").Th("Name").TrEnd();

      return writer.ToString();
    }

    /* IMonitorContentPivoted Members */

    public string GetMonitorContentPivoted(MonitorFormat format)
    {
      var writer = new HtmlWriter();

      writer.Tr().Td(_id).Td(_name).TrEnd();

      return writer.ToString();
    }

    #endregion

    #region IEquatable Members

    /// <summary>
    /// Compares the base state first, then all four fields. The name comparison uses string.Equals,
    /// which is case-sensitive and treats two nulls as equal.
    /// </summary>
    public bool Equals(FeederGlimpseProviderType other)
    {
      var equals =
       base.Equals(other) &&
       _changeDate.Equals(other._changeDate) &&
       _id.Equals(other._id) &&
       _isActive.Equals(other._isActive) &&
       string.Equals(_name, other._name);

      return equals;
    }

    #endregion
  }
}
