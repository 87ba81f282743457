/*
 * Holds one contact group for the feeder: its id, the object it is attached to, name, active flag,
 * change date and a list of contact ids. Instances come from a ContactGroup entity, a JSON or
 * binary stream, or Randomize. Binary writing and reading pick a layout from Version: above 1 they
 * go through BSON, and at 1 they use a fixed field order that Write and Read must keep in step.
 * GetMonitorContent renders the fields as HTML, and links each contact id through the
 * FeederContactJob singleton.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

using JsonReader=System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.IO.JsonObject>;
using JsonWriter=System.Collections.Generic.IDictionary<string, MivoRia.Common.Core.IO.JsonObject>;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
// ReSharper disable once InconsistentNaming
[DataContract]
public class FeederContactGroup : BaseVersionedData, IDataValidator, IEquatable<FeederContactGroup>, IIsActive, IKey, IName, IRandomize
{
    #region <<Constants>>

    /// <summary>
    /// At 2 or above, the binary Write and Read take the BSON path, so only version 1 data uses the
    /// fixed field layout.
    /// </summary>
    public const byte CurrentVersionValue = 2;

    public const string ClassName = "FeederContactGroup";

    /// <summary>
    /// Randomize keys are the class name plus a suffix, e.g. "FeederContactGroup.Version".
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";

    public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
    public const string RandomizeContactIdsKey = ClassName + ".ContactIds";
    public const string RandomizeIdKey = ClassName + ".Id";
    public const string RandomizeIsActiveKey = ClassName + ".IsActive";
    public const string RandomizeNameKey = ClassName + ".Name";
    public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
    public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";

    #endregion

    #region <<Constants (Json)>>

    /// <summary>
    /// These short keys are what the JSON and BSON forms store, so renaming one leaves previously
    /// written data unreadable under the new key.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIsActive = "A";
    private const string JsonKeyListContactIds = "LC";
    private const string JsonKeyName = "N";
    private const string JsonKeyObjectId = "OI";
    private const string JsonKeyObjectTypeId = "OT";

    #endregion

    #region <<Randomize>>

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
    /// <summary>
    /// Each choice is a comma-separated id list that Randomize splits and feeds to AddContactId,
    /// e.g. "1,2,3" yields contacts 1, 2 and 3.
    /// </summary>
    private static readonly RandomizeParameter RandomizeContactIds = new RandomizeParameter(RandomizeContactIdsKey, "1", "1,2", "1,2,3", "2", "2,3", "3");
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Proper, 16, 32);
    private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
    /// <summary>
    /// Randomized groups only ever point at a transaction, an SLA or a transaction group.
    /// </summary>
    private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, (int)AvailableObjectType.Transaction, (int)AvailableObjectType.Sla, (int)AvailableObjectType.TransactionGroup);

    #endregion

    #region <<Data Members>>

    private bool _isActive;
    private byte _objectTypeId;
    private DateTime _changeDate;
    /// <summary>
    /// Stays null until AddContactId, a read or Randomize creates it; CountContactIds and Equals
    /// treat null the same as empty.
    /// </summary>
    private List<int> _listContactIds;
    private long _objectId;
    private int _id;
    private string _name;

    #endregion

    #region <<DataMember Properties>>

    [DataMember]
    public DateTime ChangeDate { get { return _changeDate; } set { _changeDate = value; } }
    /// <summary>
    /// Null counts as 0; the byte cast is matched by AddContactId refusing more than 255 entries
    /// and by the single count byte in the version-1 layout.
    /// </summary>
    public byte CountContactIds { get { return (byte)(_listContactIds == null ? 0 : _listContactIds.Count); } }
        [DataMember]
    public string Name { get { return _name; } set { ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey); } }
    [DataMember]
    public int Id { get { return _id; } set { _id = value; } }
    /// <summary>
    /// Exposes the live list, not a copy, and may return null; without [DataMember] it is left out
    /// of data-contract serialization.
    /// </summary>
    public IList<int> ListContactIds { get { return _listContactIds; } }
    [DataMember]
    public long ObjectId { get { return _objectId; } set { _objectId = value; } }
    [DataMember]
    public byte ObjectTypeId { get { return _objectTypeId; } set { _objectTypeId = value; } }

    #endregion

    #region <<Configuration Context 'Members'>>

    public override byte CurrentVersion { get { return CurrentVersionValue; } }

    public override int DictionaryCapacity { get { return 17; } }

    #endregion

    #region << Construction >>

    public FeederContactGroup() { }
    public FeederContactGroup(int id) { _id = id; }
    /// <summary>
    /// Contact ids are not copied from the entity, so the list stays null; a null ObjectId becomes
    /// 0 and only StatusTypeId 0 counts as active.
    /// </summary>
    public FeederContactGroup(ContactGroup data)
    {
        _id = data.Id;
        _objectTypeId = data.ObjectTypeId;
        _objectId = data.ObjectId.GetValueOrDefault();
        _isActive = data.StatusTypeId == 0;
        _name = data.Name;
        _changeDate = data.ChangeDate;
    }

    #endregion

    #region <<static Methods>>

    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
        return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region IDataValidator Members

    /// <summary>
    /// An inactive group needs only a positive id, while an active one also needs a name and a set
    /// change date; e.g. id 5 inactive with no name is valid, but id 5 active named "A" with change
    /// date MinValue is not.
    /// </summary>
    public bool IsDataValid()
    {
        return 0 < _id && (!_isActive || (!string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
    }

    #endregion

    #region IActivatable Members

    [DataMember]
    public bool IsActive { get { return _isActive; } set { _isActive = value; } }

    #endregion

    #region IKey Members

    /// <summary>
    /// Boxes the id, so two groups with the same id share a key.
    /// </summary>
    public object Key { get { return _id; } }

    #endregion

    #region <<Methods>>
        /// <summary>
        /// Each entry is passed with its default value (MinValue date, 0, false, null), and the
        /// list goes in as a plain ICollection.
        /// </summary>
        public override void Write(JsonWriter writer)
    {
        new JsonSerializationBuilder(writer).
            AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime)).AddEntry(JsonKeyId, _id, 0).AddEntry(JsonKeyIsActive, _isActive, false).AddEntry(JsonKeyListContactIds, (ICollection)_listContactIds, (ICollection)null).AddEntry(JsonKeyName, _name, (string)null).AddEntry(JsonKeyObjectId, _objectId, 0L).AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte)0);
    }

    /// <summary>
    /// Missing keys fall back to the same defaults Write passes, and the contact list is replaced
    /// through the out parameter, not appended to.
    /// </summary>
    public override void Read(JsonReader reader)
    {
        JsonDeserializer deserializer = new JsonDeserializer(reader);
        _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
        _id = deserializer.GetInt(JsonKeyId, 0);
        _isActive = deserializer.GetBool(JsonKeyIsActive, false);
        deserializer.GetList<int>(JsonKeyListContactIds, out _listContactIds, null, true);
        _name = deserializer.GetString(JsonKeyName, null);
        _objectId = deserializer.GetLong(JsonKeyObjectId, 0L);
        _objectTypeId = deserializer.GetByte(JsonKeyObjectTypeId, 0);
    }

    /// <summary>
    /// Version is read only after base.Write; the legacy branch below must write fields in exactly
    /// the order Read consumes them.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
        base.Write(writer);

        byte version = Version;
        if (1 < version)
        {
            JsonObject.WriteBson(this, writer);
            return;
        }

        writer.Write(_id);

        writer.Write(_objectTypeId);
        writer.Write(_objectId);
        BinaryFileUtility.WriteVarString1(writer, _name);
        writer.Write(_isActive);
        BinaryFileUtility.WriteDateTime(writer, _changeDate);

        // One count byte, then one Int32 per contact id.
        byte countIds = CountContactIds;
        writer.Write(countIds);
        if (0 < countIds)
        {
            for (byte ix = 0; ix < countIds; ix++)
            {
                writer.Write(_listContactIds[ix]);
            }
        }

        BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Mirrors Write: Version is checked after base.Read, and the legacy fields are read in the
    /// same order they were written.
    /// </summary>
    public override void Read(BinaryReader reader)
    {
        base.Read(reader);

        byte version = Version;
        if (1 < version)
        {
            JsonObject.ReadBson(this, reader);
            return;
        }

        _id = reader.ReadInt32();

        _objectTypeId = reader.ReadByte();
        _objectId = reader.ReadInt64();
        BinaryFileUtility.ReadVarString1(reader, ref _name);
        _isActive = reader.ReadBoolean();
        BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

        // The existing list is cleared and reused; when the stored count is 0 and there is no
        // list, it stays null.
        if (_listContactIds != null) { _listContactIds.Clear(); }
        byte count = reader.ReadByte();
        if (0 < count)
        {
            if (_listContactIds == null) { _listContactIds = new List<int>(count); }
            for (byte ix = 0; ix < count; ix++)
            {
                _listContactIds.Add(reader.ReadInt32());
            }
        }

        BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Builds key/value HTML rows; an Object-ID of 0 or less prints as a blank cell, and contact
    /// ids share one cell, each as a monitor anchor into FeederContactJob, split by line breaks.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
        HtmlWriter writer = new HtmlWriter();
        FeederContactJob job = FeederContactJob.Instance;

        writer.TableKeyValueRecord("Version", Version);
        writer.TableKeyValueRecord(JsonKeyId, _id);
        writer.TableKeyValueRecord("Object-Type", (AvailableObjectType)_objectTypeId);
        writer.TableKeyValueRecord("Object-ID", 0 < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
        writer.TableKeyValueRecord("Name", _name);
        writer.TableKeyValueRecord("Is-Active?", _isActive);
        writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.DateTime));

        byte count = CountContactIds;
        if (0 < count)
        {
            writer.Tr().Td(string.Format(CultureInfo.InvariantCulture, "Contact-Ids ({0})", count)).Td();
            for (byte ix = 0; ix < count; ix++)
            {
                if (0 < ix) { writer.Br(); }
                writer.Append(MonitorQuerySingleton.GetMonitorAnchor(job, _listContactIds[ix]));
            }
            writer.TdEnd().TrEnd();
        }

        return writer.ToString();
    }

    /// <summary>
    /// Compares base state and scalar fields first, then contact ids position by position, so [1,2]
    /// and [2,1] are unequal, while a null list equals an empty one because both counts are 0.
    /// </summary>
    public bool Equals(FeederContactGroup other)
    {
        bool ok = base.Equals(other) &&
            _isActive.Equals(other._isActive) &&
            _objectTypeId.Equals(other._objectTypeId) &&
            _objectId.Equals(other._objectId) &&
            _changeDate.Equals(other._changeDate) &&
            _id.Equals(other._id) &&
            String.Equals(_name, other._name) &&
            CountContactIds.Equals(other.CountContactIds);
        if (ok)
        {
            int length = CountContactIds;
            for (int ix = 0; ix < length; ix++)
            {
                ok = _listContactIds[ix].Equals(other._listContactIds[ix]);
                if (!ok) { break; }
            }
        }

        return ok;
    }

    #endregion

    #region << IRandomize >>

    /// <summary>
    /// Name goes through its property setter, unlike the other fields. The list is cleared before
    /// parsing, and adding stops at the first id AddContactId rejects; a null id string leaves the
    /// list cleared or null.
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
        Version = parameters.RandomByte(RandomizeVersion);
        _isActive = parameters.RandomBoolean(RandomizeIsActive);
        _objectTypeId = parameters.RandomByte(RandomizeObjectTypeId);
        _objectId = parameters.RandomLong(RandomizeObjectId);
        _changeDate = parameters.RandomDateTime(RandomizeChangeDate);
        _id = parameters.RandomInt(RandomizeId);
        Name = parameters.RandomString(RandomizeName);

        string ids = parameters.RandomString(RandomizeContactIds);
        string[] parsedIds = ids == null ? null : ids.Split(new[] { ',' });
        if (_listContactIds != null) { _listContactIds.Clear(); }
        if (parsedIds != null)
        {
            foreach (string parsedId in parsedIds)
            {
                if (!AddContactId(int.Parse(parsedId, CultureInfo.InvariantCulture))) { break; }
            }
        }
    }

    #endregion

    #region << public Methods >>

    /// <summary>
    /// Returns false and adds nothing for id 0 or once 255 ids are held; the list is created lazily
    /// with capacity 32, e.g. the first call with id 7 creates it and returns true.
    /// </summary>
    public bool AddContactId(int id)
    {
        if (id == 0) { return false; }

        if (_listContactIds == null) { _listContactIds = new List<int>(32); }
        bool ok = Byte.MaxValue > _listContactIds.Count;
        if (ok) { _listContactIds.Add(id); }
        return ok;
    }

    #endregion
}
}
