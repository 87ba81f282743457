using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.IO.DataContract;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using DataObjectsEF = MivoRia.Hawk.Common.DataObjectsEF;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  /// <summary>
  /// data from ContentZone
  /// </summary>
  [DataContract]
  public class FeederContentZone : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederContentZone>, IIsActive, IKey, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IDataContractBackingType, IName, IRandomize
  {
    #region variables
    /// <summary>
    /// current version of reading and writing for this class
    /// </summary>
    public const byte CurrentVersionValue = 4;

    public const string ClassName = "FeederContentZone";
    private int _id;
    private AvailableObjectType _objectType;
    private int _objectId;
    private bool _isActive;
    private string _name;
    private DateTime _changeDate;
    private bool _isJsonSerialization;
    private bool _isReadFromByteDictionary;

    /// <summary>
    /// indicates whether the data was read with the DataContract
    /// </summary>
    public bool WasReadViaDataContract
    {
      get { return (_isReadFromByteDictionary); }
      // The setter ignores the value given and always sets the flag to true, so this flag can be
      // raised but never cleared through the property.
      set { _isReadFromByteDictionary = true; }
    }

    /// <summary>
    /// the content zone ID
    /// </summary>
    [DataMember]
    public int Id
    {
      get { return (_id); }
      set { _id = value; }
    }

    /// <summary>
    /// whether the zone is actually active
    /// </summary>
    public bool IsActiveActual
    {
      get { return (_isActive); }
      set { _isActive = value; }
    }

    /// <summary>
    /// the date the zone was changed
    /// </summary>
    [DataMember]
    public DateTime ChangeDate
    {
      get { return (_changeDate); }
      set { _changeDate = value; }
    }
    private List<FeederContentZoneRuleFlyweight> _listRules = new List<FeederContentZoneRuleFlyweight>();

    /// <summary>
    /// holds the rules
    /// </summary>
    public List<FeederContentZoneRuleFlyweight> ListRules
    {
      get { return (_listRules); }
      set { _listRules = value; }
    }

    /// <summary>
    /// the count of the child objects
    /// read-only
    /// </summary>
    public int CountRules
    {
      get { return (_listRules.Count); }
    }

    /// <summary>
    /// the name used 
    /// </summary>
    [DataMember]
    public string Name
    {
      get { return (_name); }
      set { ConfigParameter.SetMember(ref _name, value, MaxNameLength, RandomizeNameKey); }
    }

    /// <summary>
    /// valid values:
    /// zero = all-increments
    /// 18 = divisions
    /// </summary>
    [DataMember]
    public AvailableObjectType ObjectType
    {
      get { return (_objectType); }
      set { _objectType = value; }
    }

    /// <summary>
    /// the id of the object
    /// </summary>
    [DataMember]
    public int ObjectId
    {
      get { return (_objectId); }
      set { _objectId = value; }
    }

    /// <summary>
    /// max name length
    /// </summary>
    public const int MaxNameLength = 64;

    /// <summary>
    /// max rules
    /// </summary>
    private const int MaxRules = 1024;
    #endregion

    #region ctors
    /// <summary>
    /// constructor
    /// </summary>
    public FeederContentZone()
    {
    }

    /// <summary>
    /// constructor given the ID
    /// </summary>
    /// <param name="id">the ID</param>
    public FeederContentZone(int id) : this()
    {
      _id = id;
    }

    /// <summary>
    /// copy from constructor
    /// </summary>
    /// <param name="copyFrom">copy to this instance from here</param>
    public FeederContentZone(DataObjectsEF.ContentZone copyFrom) : this()
    {
      _changeDate = copyFrom.ChangeDate;
      _id = copyFrom.Id;
      // A status type id of 0 means active, and any other status means inactive.
      _isActive = (copyFrom.StatusTypeId == 0);
      _name = copyFrom.Name;
      // A null object id or object type becomes 0 or Zero, which means the zone covers all
      // divisions.
      _objectId = copyFrom.ObjectId ?? 0;
      _objectType = (AvailableObjectType)(copyFrom.ObjectTypeId ?? (int)AvailableObjectType.Zero);
    }

    /// <summary>
    /// copy-ctor
    /// </summary>
    /// <param name="copyFrom">the instance to copy from</param>
    public FeederContentZone(FeederContentZone copyFrom) : base(copyFrom)
    {
      _changeDate = copyFrom._changeDate;
      _id = copyFrom._id;
      _isActive = copyFrom._isActive;
      // Each rule is cloned, so editing the copy's rules leaves the source untouched.
      _listRules = copyFrom._listRules.Select(x => (FeederContentZoneRuleFlyweight)x.Clone()).ToList();
      _name = copyFrom._name;
      _objectId = copyFrom._objectId;
      _objectType = copyFrom._objectType;
    }
    #endregion

    #region random
    /// <summary>
    /// RandomizeVersion parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(ClassName + ".Version",
      new long[] { CurrentVersionValue });

    /// <summary>
    /// RandomizeId parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(ClassName + ".Id",
      1, 10);

    /// <summary>
    /// RandomizeIsActive parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(ClassName + ".IsActive",
			new long[] { 1, 1, 1, 1, 0 });

    /// <summary>
    /// RandomizeChangeDate parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(ClassName + ".ChangeDate",
      1, 100);

    /// <summary>
    /// RandomizeCountRules parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountRules = new RandomizeParameter(ClassName + ".CountRules",
      1, 10);

    /// <summary>
    /// RandomizeName parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(ClassName + ".Name",
      RandomizeStringCase.Proper, 8, 16);

    /// <summary>
    /// RandomizeObjectId parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(ClassName + ".ObjectId",
      100, 999);

    /// <summary>
    /// RandomizeObjectType parameters
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectType = new RandomizeParameter(ClassName + ".ObjectType",
      new long[] { 0, 18 });

    /// <summary>
    /// RandomizeVersionKey
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";

    /// <summary>
    /// RandomizeIdKey
    /// </summary>
    public const string RandomizeIdKey = ClassName + ".Id";

    /// <summary>
    /// RandomizeIsActiveKey
    /// </summary>
    public const string RandomizeIsActiveKey = ClassName + ".IsActive";

    /// <summary>
    /// RandomizeChangeDateKey
    /// </summary>
    public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

    /// <summary>
    /// RandomizeCountRulesKey
    /// </summary>
    public const string RandomizeCountRulesKey = ClassName + ".CountRules";

    /// <summary>
    /// RandomizeNameKey
    /// </summary>
    public const string RandomizeNameKey = ClassName + ".Name";

    /// <summary>
    /// RandomizeObjectIdKey
    /// </summary>
    public const string RandomizeObjectIdKey = ClassName + ".ObjectId";

    /// <summary>
    /// RandomizeObjectTypeKey
    /// </summary>
    public const string RandomizeObjectTypeKey = ClassName + ".ObjectType";

    /// <summary>
    /// return if there is data for this instance
    /// </summary>
    /// <param name="version">version</param>
    /// <param name="parameters">parameters used for randomizing</param>
    /// <returns>correct parameters</returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return (RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey));
    }

    /// <summary>
    /// assumptions:
    /// ID greater than zero
    /// is active then name is not null or empty
    /// </summary>
    public bool IsDataValid()
    {
      // A valid zone needs an id of 1 or more. If it is active, it also needs a non-empty name and
      // a change date other than DateTime.MinValue. An inactive zone only needs the id.
      return ((0 < _id) &&
              ((!_isActive) || (!string.IsNullOrEmpty(_name) && (!_changeDate.Equals(DateTime.MinValue)))));
    }
    #endregion

    #region interface ICloneable
    /// <summary>
    /// create a copy of this instance
    /// </summary>
    /// <returns>the copy</returns>
    public object Clone()
    {
      return (new FeederContentZone(this));
    }
    #endregion

    #region interface IIsActive
    /// <summary>
    /// always true
    /// the setter sets the actual active state
    /// </summary>
    [DataMember]
    public bool IsActive
    {
      // The getter always reports true, so code that filters on IsActive keeps every zone. Use
      // IsActiveActual to get the stored state; the setter writes that same stored state.
      get { return (true); }
      set { _isActive = value; }
    }
    #endregion

    #region constants
    /// <summary>
    /// the size of JSON stream, v1
    /// </summary>
    private const int JsonSizeV1 = 7;

    /// <summary>
    /// the size of JSON stream, v2
    /// </summary>
    private const int JsonSizeV2 = 7;

    /// <summary>
    /// the size of JSON stream
    /// </summary>
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public virtual int JsonSize
    {
      get { return (JsonSizeV2); }
    }

    /// <summary>
    /// the change date
    /// </summary>
    private const string JsonKeyChangeDate = "CD";

    /// <summary>
    /// the ID
    /// </summary>
    private const string JsonKeyId = "ID";

    /// <summary>
    /// is active
    /// </summary>
    private const string JsonKeyIsActive = "A";

    /// <summary>
    /// the list of rules
    /// </summary>
    private const string JsonKeyListRules = "LR";

    /// <summary>
    /// the name key
    /// </summary>
    private const string JsonKeyName = "N";

    /// <summary>
    /// the object ID key
    /// </summary>
    private const string JsonKeyObjectId = "OI";

    /// <summary>
    /// the object type key
    /// </summary>
    private const string JsonKeyObjectType = "OT";

    /// <summary>
    /// the change date
    /// </summary>
    private const byte ByteKeyChangeDate = 1;

    /// <summary>
    /// the ID
    /// </summary>
    private const byte ByteKeyId = 2;

    /// <summary>
    /// is active
    /// </summary>
    private const byte ByteKeyIsActive = 3;

    /// <summary>
    /// the list of rules
    /// </summary>
    private const byte ByteKeyListRules = 4;

    /// <summary>
    /// the name key
    /// </summary>
    private const byte ByteKeyName = 5;

    /// <summary>
    /// the object ID key
    /// </summary>
    private const byte ByteKeyObjectId = 6;

    /// <summary>
    /// the object type key
    /// </summary>
    private const byte ByteKeyObjectType = 7;
    #endregion

    #region IJsonReaderWriter Members
    /// <summary>
    /// the current version required to read and write
    /// </summary>
    public override byte CurrentVersion
    {
      get { return (CurrentVersionValue); }
    }

    /// <summary>
    /// the capacity of the dictionary
    /// </summary>
    public override int DictionaryCapacity
    {
      // This is the highest byte key plus spare room: 7 + 10 = 17.
      get { return (ByteKeyObjectType + 10); }
    }
    #endregion

    #region IJsonWriterByteDictionary Members
    /// <summary>
    /// write the dictionary
    /// </summary>
    /// <param name="writer">write to here</param>
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

      // The change date is written against a default of default(DateTime), which presumably lets
      // the builder leave it out when it is unset. The keys must stay in step with the Read method
      // that follows.
      builder.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
             .AddEntry(JsonKeyId, _id)
             .AddEntry(JsonKeyIsActive, _isActive)
             .AddEntry(JsonKeyListRules, _listRules)
             .AddEntry(JsonKeyName, _name)
              .AddEntry(JsonKeyObjectId, _objectId)
            .AddEntry(JsonKeyObjectType, (long)_objectType);
    }
    #endregion

    #region IJsonReaderWriter Members
    /// <summary>
    /// read the dictionary
    /// </summary>
    /// <param name="reader">read from here</param>
    public override void Read(IDictionary<string, JsonObject> reader)
    {
      JsonDeserializer deserializer = new JsonDeserializer(reader);
      _changeDate = deserializer.GetDateTime(JsonKeyChangeDate);
      _id = deserializer.GetInt(JsonKeyId);
      _isActive = deserializer.GetBool(JsonKeyIsActive);
      deserializer.GetListWithObjects(JsonKeyListRules, out _listRules);
      _name = deserializer.GetString(JsonKeyName);
      _objectId = deserializer.GetInt(JsonKeyObjectId);
      // The value is stored as a long and narrowed to int, matching the (long) cast in Write.
      _objectType = (AvailableObjectType)(int)deserializer.GetLong(JsonKeyObjectType);
    }
    #endregion

    #region IJsonWriterByteDictionary Members
    /// <summary>
    /// write the dictionary
    /// </summary>
    /// <param name="writer">write to here</param>
    public void Write(IDictionary<byte, JsonObject> writer)
    {
      JsonSerializationByteBuilder builder = new JsonSerializationByteBuilder(writer);

      // The byte keys 1 to 7 must stay unique and in step with the byte-keyed Read.
      builder.AddEntry(ByteKeyChangeDate, _changeDate, default(DateTime))
             .AddEntry(ByteKeyId, _id)
             .AddEntry(ByteKeyIsActive, _isActive)
             .AddEntry(ByteKeyListRules, _listRules)
             .AddEntry(ByteKeyName, _name)
              .AddEntry(ByteKeyObjectId, _objectId)
            .AddEntry(ByteKeyObjectType, (long)_objectType);
    }
    #endregion

    #region IJsonReaderWriterByteDictionary Members
    /// <summary>
    /// read the dictionary
    /// </summary>
    /// <param name="reader">read from here</param>
    public void Read(IDictionary<byte, JsonObject> reader)
    {
      // This marks the instance so that Equals skips the base comparison for data read this way.
      _isReadFromByteDictionary = true;
      JsonByteDeserializer deserializer = new JsonByteDeserializer(reader);
      _changeDate = deserializer.GetDateTime(ByteKeyChangeDate);
      _id = deserializer.GetInt(ByteKeyId);
      _isActive = deserializer.GetBool(ByteKeyIsActive);
      deserializer.GetListWithObjects(ByteKeyListRules, out _listRules);
      _name = deserializer.GetString(ByteKeyName);
      _objectId = deserializer.GetInt(ByteKeyObjectId);
      _objectType = (AvailableObjectType)(int)deserializer.GetLong(ByteKeyObjectType);
    }
    #endregion

    #region IBinaryReaderWriter Members
    /// <summary>
    /// discover version
    /// use serialization
    /// </summary>
    /// <param name="writer">write to here</param>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      byte version = Version;
      // Versions 4 and up write the byte-keyed BSON dictionary, and version 3 writes the
      // string-keyed BSON dictionary. Both paths return early, so the end-of-record marker below
      // is written only for versions 1 and 2.
      if (3 < version)
      {
        JsonObject.WriteByteBson((IJsonWriterByteDictionary)this, writer, true, (byte)4);
        return;
      }
      // Checking the higher version first matters here. With the order swapped, version 4 would
      // fall into the string-keyed branch.
      if (2 < version)
      {
        JsonObject.WriteBson(this, writer, true, 4);
        return;
      }
      // Versions 1 and 2 use a fixed field order, and Read must use the same order. The object
      // type is narrowed to one byte, so an enum value above 255 would not survive this path.
      writer.Write(_id);
      writer.Write((byte)_objectType);
      writer.Write(_objectId);
      writer.Write(_isActive);
      writer.WriteVarString1(_name);
      writer.WriteDateTime(_changeDate);
      // Version 2 and up write the rules with the version-2 collection layout, and version 1 uses
      // the version-1 layout. Read picks the layout with the same test.
      if (1 < version)
      {
        writer.WriteCollection2(_listRules);
      }
      else
      {
        writer.WriteCollection1(_listRules);
      }
      writer.WriteEndOfRecord();
    }

    /// <summary>
    /// discover version
    /// </summary>
    /// <param name="reader">read from here</param>
    public override void Read(BinaryReader reader)
    {
      // This is cleared so that Equals compares the active flag again, which the JSON array path
      // leaves out.
      _isJsonSerialization = false;
      // The base class reads the version first, and every branch below depends on it.
      base.Read(reader);
      byte version = Version;
      // This must mirror Write exactly: for example, version 4 leads to ReadByteBson and version 2
      // leads to the fixed fields plus ReadCollection2.
      if (3 < version)
      {
        JsonObject.ReadByteBson(this, reader, true);
        return;
      }
      if (2 < version)
      {
        JsonObject.ReadBson(this, reader, true);
        return;
      }
      _id = reader.ReadInt32();
      _objectType = (AvailableObjectType)reader.ReadByte();
      _objectId = reader.ReadInt32();
      _isActive = reader.ReadBoolean();
      reader.ReadVarString1(ref _name);
      reader.ReadDateTime(ref _changeDate);
      if (1 < version)
      {
        reader.ReadCollection2(_listRules);
      }
      else
      {
        reader.ReadCollection1(_listRules);
      }
      reader.ReadEndOfRecord();
    }
    #endregion

    #region IJsonReader Members
    /// <summary>
    /// convert to JSON 
    /// </summary>
    /// <param name="writer">write the JSON stream to here</param>
    public void Write(out JsonObject writer)
    {
      List<JsonObject> listJsonObjects = new List<JsonObject>(JsonSize);
      byte version = Version;
      // The array layout is version, id, object type, object id, name, change date and rules,
      // which makes seven entries to match JsonSizeV2. The active flag is not written, so it is
      // lost on a round trip through this format.
      listJsonObjects.Add(new JsonObject(version));
      listJsonObjects.Add(new JsonObject(_id));
      listJsonObjects.Add(new JsonObject((long)_objectType));
      listJsonObjects.Add(new JsonObject(_objectId));
      listJsonObjects.Add(new JsonObject(_name));
      listJsonObjects.Add(new JsonObject(_changeDate));
      listJsonObjects.Add(JsonObject.ConvertListToJsonObject(_listRules));
      writer = new JsonObject(listJsonObjects);
    }

    /// <summary>
    /// convert from JSON
    /// </summary>
    /// <param name="reader">read the JSON stream from here</param>
    [SuppressMessage("Microsoft.Performance", "CA1804")]
    public void Read(JsonObject reader)
    {
      // This marks the instance so that Equals ignores the active flag, which this format does not
      // carry.
      _isJsonSerialization = true;
      // The array length is checked against the version-1 size before the version is read. Both
      // sizes are 7, so the second check below currently accepts the same length.
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> listJsonObjects = reader.ArrayObject;
      int index = 0;
      Version = (byte)listJsonObjects[index++].IntegerObject;
      byte version = Version;
      reader.ValidateArray(JsonSize);
      _id = (int)listJsonObjects[index++].IntegerObject;
      _objectType = (AvailableObjectType)listJsonObjects[index++].IntegerObject;
      _objectId = (int)listJsonObjects[index++].IntegerObject;
      // The name goes through the property, so the length limit and randomize handling in
      // SetMember apply. The other fields are written to their backing fields directly.
      Name = listJsonObjects[index++].StringObject;
      _changeDate = listJsonObjects[index++].DateTimeObject;
      JsonObject.ConvertJsonObjectToList(listJsonObjects[index++], ref _listRules);
    }
    #endregion

    #region to use in BO Monitors
    /// <summary>
    /// return a string suitable for a row in a table
    /// (two table cells)
    /// </summary>
    /// <param name="format">the format</param>
    /// <returns>a string suitable for a row in a table</returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter builder = new HtmlWriter();
      builder.TableKeyValueRecord("Version", Version);
      builder.TableKeyValueRecord(JsonKeyId, _id);
      builder.TableKeyValueRecord("Name", _name ?? "&nbsp;");
      builder.TableKeyValueRecord("Object-Type", _objectType);
      // The object id only has meaning for a division-scoped zone, so for Zero a blank cell is
      // shown instead.
      builder.TableKeyValueRecord("Object-ID", (_objectType != AvailableObjectType.Zero)
                                                 ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
      builder.TableKeyValueRecord("Is-Active", _isActive);
      builder.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.MonitorFile));
      int i = CountRules;
      if (0 < i)
      {
        builder.TableKeyValueRecord(
          string.Format(CultureInfo.InvariantCulture, "Rules ({0})", i),
          MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRules, -1));
      }
      return (builder.ToString());
    }
    #endregion

    #region interface IEquatable<FeederContentZone>
    /// <summary>
    /// define equality
    /// </summary>
    /// <param name="other">the instance to compare for equality</param>
    /// <returns>whether instances are equal</returns>
    public bool Equals(FeederContentZone other)
    {
      // Instances read from the byte dictionary skip the base comparison, and instances read from
      // the JSON array skip the active flag, because the JSON array format never carries the
      // active state. Identity, scope, name, change date and rule count must still match, and the
      // rules are then compared in order.
      if (((_isReadFromByteDictionary || other._isReadFromByteDictionary) ||
      (base.Equals(other))) &&
              (_id.Equals(other._id) && _objectType.Equals(other._objectType) &&
               _objectId.Equals(other._objectId) && string.Equals(_name, other._name)) &&
               (_isJsonSerialization || other._isJsonSerialization || _isActive.Equals(other._isActive)) &&
               _changeDate.Equals(other._changeDate) && CountRules.Equals(other.CountRules))
      {
        if (0 < CountRules)
        {
          return (_listRules.SequenceEqual(other._listRules));
        }
        return (true);
      }
      return (false);
    }
    #endregion

    #region interface IRandomize
    /// <summary>
    /// randomize using the parameters as specified
    /// </summary>
    /// <param name="parameters">these parameters indicate how to randomize</param>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _objectType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeObjectType);
      // The object id is reset so that a zone with Zero scope always carries 0. A random id is
      // only drawn for the division type (18).
      _objectId = 0;
      if (_objectType != AvailableObjectType.Zero)
      {
        _objectId = RandomizeUtility.RandomInt(parameters, RandomizeObjectId);
      }
      _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
      _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
      Name = RandomizeUtility.RandomString(parameters, RandomizeName);
      // The number of rules comes from the count parameter, which is 1 to 10 by default.
      RandomizeUtility.RandomizeList(ref _listRules, parameters, (int)RandomizeUtility.RandomByte(parameters, RandomizeCountRules));
    }
    #endregion

    #region feeder functions
    /// <summary>
    /// is the data a match
    /// </summary>
    /// <param name="uri">the request URI</param>
    /// <param name="address">the request IP Address</param>
    /// <param name="uriParent">the referrer URI</param>
    /// <param name="addressParent">the referrer IP Address</param>
    /// <param name="divisionId">the ID of the division</param>
    /// <param name="watchTimeout">optional: if timing out, return, otherwise, burden CPU</param>
    /// <returns>whether the request matches the zone</returns>
    public bool IsMatch(Uri uri, IPAddress address, Uri uriParent,
      IPAddress addressParent, int divisionId, StopWatch watchTimeout)
    {
      bool returnValue = false;
      // divisions must match
      if ((_objectType == AvailableObjectType.Zero) ||
          ((_objectType == AvailableObjectType.Division) && (_objectId == divisionId)))
      {
        // follows rules
        returnValue = FollowsRules(uri, address, uriParent, addressParent, watchTimeout);
      }
      return (returnValue);
    }

    /// <summary>
    /// does the request follow the rules of this zone
    /// 
    /// for any individual incremental capture mivoria 
    /// rules in the context of an increment - 
    /// the rules are applied on the referring address 
    /// and the URL to check against them by the 
    /// partial capture server 
    /// 
    ///  (it knows those parameters from that increment).
    /// </summary>
    /// <param name="uri">the request URI</param>
    /// <param name="address">the request IP Address</param>
    /// <param name="uriParent">the referrer URI</param>
    /// <param name="addressParent">the referrer IP Address</param>
    /// <param name="watchTimeout">optional: if timing out, return, otherwise, burden CPU</param>
    /// <returns>whether the request follows the rules of the zone</returns>
    public bool FollowsRules(Uri uri, IPAddress address, Uri uriParent, IPAddress addressParent, StopWatch watchTimeout)
    {
      bool returnValue = false;
      {
        int countRules = _listRules.Count;
        FeederContentZoneRuleFlyweight rule;
        for (int i = 0; i < countRules; i++)
        {
          rule = _listRules[i];
          if (rule.HasRuleFlagRequest)
          {
            // If a rule has both the request flag and the referrer flag, the referrer is checked
            // only when the request does not match.
            returnValue = rule.IsMatch(uri, address);
          }
          if (!returnValue && rule.HasRuleFlagReferrer)
          {
            returnValue = rule.IsMatch(uriParent, addressParent);
          }
          // The loop stops at the first match. It also stops early, returning false, once a
          // supplied stopwatch is no longer running. With a null stopwatch, every rule is tried.
          if (returnValue || ((watchTimeout != null) && (!watchTimeout.IsRunning())))
          {
            break;
          }
        }
      }
      return (returnValue);
    }
    #endregion

    #region add rule
    /// <summary>
    /// adds this instance to the list
    /// </summary>
    /// <param name="zoneRule">add</param>
    public void Add(DataObjectsEF.ContentZoneRule zoneRule)
    {
      Add(new FeederContentZoneRuleFlyweight(zoneRule));
    }

    /// <summary>
    /// adds this instance to the list
    /// </summary>
    /// <param name="zoneRule">add</param>
    public void Add(FeederContentZoneRuleFlyweight zoneRule)
    {
      if (zoneRule == null)
      {
        return;
      }
      // Rules beyond MaxRules (1024) and null rules are dropped without any error.
      if (_listRules.Count < MaxRules)
      {
        _listRules.Add(zoneRule);
      }
    }
    #endregion

    #region interface IKey
    /// <summary>
    /// the key
    /// </summary>
    public object Key
    {
      // The id is returned boxed as an int.
      get { return (_id); }
    }
    #endregion
  }
}
