/*
 * Holds one alert template: its id, the object and alert object it targets, monitor-type bit
 * flags, name, active flag, change date and a list of template messages. It is written and read
 * either as a JSON key dictionary or as binary, where version 2 and up goes through BSON of that
 * JSON form and version 1 uses a fixed field sequence. Every read path rebuilds a per-message-type
 * index from the message list. Lookup then uses that index to pick a message by type and language.
 * Add keeps the list and the index in step, and Randomize fills every field from named
 * RandomizeParameter sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
  [DataContract]
  public class FeederAlertTemplate : BaseVersionedData, IDataValidator, IEquatable<FeederAlertTemplate>, IIsActive, IKey, IName, IRandomize
  {
    /// <summary>
    /// Binary Write and Read switch layout on Version above 1, and Randomize draws the flags as a
    /// long only when Version is above 2.
    /// </summary>
    public const byte CurrentVersionValue = 3;

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    public override int DictionaryCapacity
    {
      get { return 19; }
    }

    #region IRandomize Implementation

    public const string ClassName = "FeederAlertTemplate";

    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeAlertObjectTypeIdKey = ClassName + ".AlertTypeObjectId";
    public const string RandomizeAlertSubtypeIdKey = ClassName + ".AlertSubtypeId";
    public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
    public const string RandomizeCountAlertTemplateMessagesKey = ClassName + ".CountAlertTemplateMessages";
    public const string RandomizeIdKey = ClassName + ".Id";
    public const string RandomizeIsActiveKey = ClassName + ".IsActive";
    [SuppressMessage("Microsoft.Naming", "CA1726")]
    public const string RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
    public const string RandomizeNameKey = ClassName + ".Name";
    public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
    public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";

    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// In Randomize, the alert object type drawn here decides which parameter set supplies
    /// _alertObjectId.
    /// </summary>
    private static readonly RandomizeParameter RandomizeAlertObjectTypeId = new RandomizeParameter(RandomizeAlertObjectTypeIdKey, 37, 38);
    private static readonly RandomizeParameter RandomizeAlertSubtypeId = new RandomizeParameter(RandomizeAlertSubtypeIdKey, 1, 2, 20, 0);
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
    private static readonly RandomizeParameter RandomizeCountAlertTemplateMessages = new RandomizeParameter(RandomizeCountAlertTemplateMessagesKey, 0, 3);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
    /// <summary>
    /// uint.MaxValue - 1 is beyond int range and fits exactly only in the long flags field; the
    /// version-1 binary layout stores the flags as an int.
    /// </summary>
    private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 1, 2, 3, 4, 8, int.MaxValue, uint.MaxValue - 1);
    private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);
    private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 5, 17, 18, 26, 38);

    /// <summary>
    /// Delegates to RandomizeUtility, passing this class's current version and version key so the
    /// parameters are adjusted for the requested version.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion IRandomize Implementation

    #region IDataValidator Implementation

    public bool IsDataValid()
    {
      // A positive id is always required; an inactive template needs nothing else, while an active
      // one also needs a non-empty name and a change date other than MinValue. Example: id 5,
      // active, name "x", change date MinValue gives false.
      return 0 < _id && (!_isActive || (!string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
    }
    #endregion IDataValidator Implementation

    #region IBaseSerialize Implementation

    /// <summary>
    /// Write and Read share these keys, so renaming one makes Read fall back to its default for
    /// data written under the old key.
    /// </summary>
    private const string JsonKeyIsActive = "A";
    private const string JsonKeyAlertObjectTypeId = "AO";
    private const string JsonKeyAlertObjectId = "AOI";
    private const string JsonKeyObjectTypeId = "OT";
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyMonitorTypeBitFlags = "MT";
    private const string JsonKeyListItems = "LI";
    private const string JsonKeyObjectId = "OI";
    private const string JsonKeyName = "N";

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      // Each entry is given the same default that Read uses for the key when it is absent.
      new JsonSerializationBuilder(writer)
        .AddEntry(JsonKeyIsActive, _isActive, false)
        .AddEntry(JsonKeyAlertObjectTypeId, _alertObjectTypeId, (byte)0)
        .AddEntry(JsonKeyAlertObjectId, _alertObjectId, (byte)0)
        .AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte)0)
        .AddEntry(JsonKeyChangeDate, _changeDate, DateTime.MinValue)
        .AddEntry(JsonKeyId, _id, 0)
        .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
        .AddEntry(JsonKeyListItems, (ICollection)_listItems, (ICollection)null)
        .AddEntry(JsonKeyObjectId, _objectId, 0L)
        .AddEntry(JsonKeyName, _name, (string)null);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      JsonDeserializer deserializer = new JsonDeserializer(reader);
      _isActive = deserializer.GetBool(JsonKeyIsActive, false);
      _alertObjectTypeId = deserializer.GetByte(JsonKeyAlertObjectTypeId, 0);
      _alertObjectId = deserializer.GetByte(JsonKeyAlertObjectId, 0);
      _objectTypeId = deserializer.GetByte(JsonKeyObjectTypeId, 0);
      _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
      _id = deserializer.GetInt(JsonKeyId, 0);
      _monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags, 0L);
      // The message list is replaced wholesale here; the index over it is rebuilt by
      // PostDeserialize below.
      deserializer.GetListWithObjects<FeederAlertTemplateMessage>(JsonKeyListItems, out _listItems, null, null, false);
      _objectId = deserializer.GetLong(JsonKeyObjectId, 0L);
      _name = deserializer.GetString(JsonKeyName, null);
      // The message-type index is not part of the JSON form, so without this call Lookup would
      // miss every message just read.
      PostDeserialize();
    }

    #endregion IBaseSerialize Implementation

    #region IBaseData Implementation

    public override void Write(BinaryWriter writer)
    {
      // The base class is handled first here and in binary Read, so both sides test the same
      // Version when choosing a layout.
      base.Write(writer);

      byte version = Version;
      if (1 < version)
      {
        // From version 2 on, the binary form is the JSON dictionary from Write encoded as BSON, so
        // new fields only need JSON keys.
        JsonObject.WriteBson(this, writer, true, 4);
      }
      else
      {
        // Version-1 layout: the order and widths here must match Read exactly, since no field
        // carries a tag.
        writer.Write(_id);
        writer.Write(_objectTypeId);
        writer.Write(_objectId);
        writer.Write(_alertObjectTypeId);
        writer.Write(_alertObjectId);
        // Only the low 32 bits of the flags are stored in this layout, and Read widens them back
        // to long. Example: 0x100000001 is written and read back as 1.
        writer.Write((int)_monitorTypeBitFlags);
        writer.Write(_isActive);
        BinaryFileUtility.WriteVarString1(writer, _name);
        BinaryFileUtility.WriteDateTime(writer, _changeDate);
        BinaryFileUtility.WriteCollection1(writer, _listItems);
        BinaryFileUtility.WriteEndOfRecord(writer);
      }
    }
    public override void Read(BinaryReader reader)
    {
      base.Read(reader);

      byte version = Version;
      if (1 < version)
      {
        JsonObject.ReadBson(this, reader, true);
      }
      else
      {
        // Reads the version-1 fields in the same order and widths that Write used.
        _id = reader.ReadInt32();
        _objectTypeId = reader.ReadByte();
        _objectId = reader.ReadInt64();
        _alertObjectTypeId = reader.ReadByte();
        _alertObjectId = reader.ReadByte();
        _monitorTypeBitFlags = reader.ReadInt32();
        _isActive = reader.ReadBoolean();
        BinaryFileUtility.ReadVarString1(reader, ref _name);
        BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
        BinaryFileUtility.ReadList1(reader, ref _listItems);
        BinaryFileUtility.ReadEndOfRecord(reader);
        // The version-1 path rebuilds the message-type index itself after the list is read.
        PostDeserialize();
      }
    }

    /// <summary>
    /// Clears the index and re-adds every listed message with skipListAdd true, so messages are
    /// indexed without being appended to the list again. Add creates the index if it is still null.
    /// </summary>
    public void PostDeserialize()
    {
      if (null != _dictionaryMessageTypes)
      {
        _dictionaryMessageTypes.Clear();
      }
      foreach (FeederAlertTemplateMessage template in _listItems)
      {
        Add(template, true);
      }
    }

    /// <summary>
    /// Builds an HTML key/value table; type ids are cast to AvailableObjectType so they display as
    /// enum names, and the items section appears only when the list is not empty.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter writer = new HtmlWriter();

      writer.TableKeyValueRecord("Version", Version);

      writer.TableKeyValueRecord(JsonKeyId, _id);
      writer.TableKeyValueRecord("Object-Type-ID", (AvailableObjectType)_objectTypeId);
      writer.TableKeyValueRecord("Object-ID", _objectId);
      writer.TableKeyValueRecord("Alert-Object-Type-ID", (AvailableObjectType)_alertObjectTypeId);
      writer.TableKeyValueRecord("Alert-Object-ID", _alertObjectId);
      writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags));
      writer.TableKeyValueRecord("Name", _name);
      writer.TableKeyValueRecord("Is-Active?", _isActive);
      writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.DateTimeSecondsShortUniversal));

      int countItems = _listItems.Count;
      if (0 < countItems)
      {
        writer.TableKeyValueRecord(String.Format(CultureInfo.InvariantCulture, "Items ({0})", countItems), MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listItems));
      }
      return writer.ToString();
    }

    public bool Equals(FeederAlertTemplate other)
    {
      // Compares the base data, every scalar field and the item counts before any item is checked.
      bool returnValue = base.Equals(other)
        && _isActive.Equals(other._isActive)
        && _alertObjectTypeId.Equals(other._alertObjectTypeId)
        && _alertObjectId.Equals(other._alertObjectId)
        && _objectTypeId.Equals(other._objectTypeId)
        && _changeDate.Equals(other._changeDate)
        && _id.Equals(other._id)
        && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags)
        && _objectId.Equals(other._objectId)
        && String.Equals(_name, other._name)
        && CountItems.Equals(other.CountItems);
      if (returnValue)
      {
        // Items are compared position by position, so the same messages in a different order are
        // not equal.
        int count = CountItems;
        for (int i = 0; i < count; i++)
        {
          returnValue = _listItems[i].Equals(other._listItems[i]);
          if (!returnValue)
            break;
        }
      }
      return returnValue;
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Version is drawn first because the width of the flags drawn below depends on it.
      Version = parameters.RandomByte(RandomizeVersion);
      _isActive = parameters.RandomBoolean(RandomizeIsActive);
      _alertObjectTypeId = parameters.RandomByte(RandomizeAlertObjectTypeId);
      // A checkpoint alert template takes its id from FeederAlertGroupItem's alert type parameter,
      // a feeder alert template from the subtype parameter, and any other type gets 0.
      switch ((AvailableObjectType)_alertObjectTypeId)
      {
        case AvailableObjectType.ObjectTypeCheckpointAlertTemplate:
          _alertObjectId = parameters.RandomByte(FeederAlertGroupItem.RandomizeAlertTypeId);
          break;
        case AvailableObjectType.ObjectTypeFeederAlertTemplate:
          _alertObjectId = parameters.RandomByte(RandomizeAlertSubtypeId);
          break;
        default:
          _alertObjectId = 0;
          break;
      }
      _objectTypeId = parameters.RandomByte(RandomizeObjectTypeId);
      _changeDate = parameters.RandomDateTime(RandomizeChangeDate);
      _id = parameters.RandomInt(RandomizeId);
      // Versions above 2 draw the flags as a long; older ones draw them as an int.
      if (2 < Version)
      {
        _monitorTypeBitFlags = parameters.RandomLong(RandomizeMonitorTypeBitFlags);
      }
      else
      {
        _monitorTypeBitFlags = parameters.RandomInt(RandomizeMonitorTypeBitFlags);
      }
      _objectId = parameters.RandomLong(RandomizeObjectId);
      // Goes through the Name setter rather than the field, so ConfigParameter.SetMember receives
      // the 128 argument and the name key.
      Name = parameters.RandomString(RandomizeName);
      // The list length is drawn from the message-count parameter; the items themselves are filled
      // by RandomizeUtility.
      RandomizeUtility.RandomizeList(ref _listItems, parameters.RandomInt(RandomizeCountAlertTemplateMessages), true);
    }

    #endregion IBaseData Implementation

    #region IKey Implementation

    public object Key
    {
      // The id is returned boxed as the key.
      get { return _id; }
    }
    #endregion IKey Implementation
    #region IName Implementation

    [DataMember]
    public string Name
    {
      get { return _name; }
      set
      {
        // Hands the value to ConfigParameter.SetMember with 128 and the randomize name key instead
        // of assigning the field directly.
        ConfigParameter.SetMember(ref _name, value, 128, FeederAlertTemplate.RandomizeNameKey, ConfigParameter.SetMemberOptions.None);
      }
    }
    #endregion IName Implementation

    public FeederAlertTemplate()
    {
    }

    public FeederAlertTemplate(int id)
    {
      _id = id;
    }

    /// <summary>
    /// Copies the scalar fields of an AlertTemplate; a null ObjectId becomes 0, and the template
    /// counts as active only when StatusTypeId is 0. No messages are copied; callers add them
    /// through AddTemplateMessage.
    /// </summary>
    public FeederAlertTemplate(AlertTemplate data)
    {
      _id = data.Id;
      _objectTypeId = data.ObjectTypeId;
      _objectId = data.ObjectId.GetValueOrDefault();
      _alertObjectTypeId = data.AlertObjectTypeId;
      _alertObjectId = data.AlertObjectId;
      _monitorTypeBitFlags = data.MonitorTypeBitFlags;
      _isActive = 0 == data.StatusTypeId;
      _name = data.Name;
      _changeDate = data.ChangeDate;
    }

    #region IIsActive Implementation

    [DataMember]
    public bool IsActive
    {
      get { return _isActive; }
      set { _isActive = value; }
    }
    #endregion IIsActive Implementation

    bool _isActive = false;

    #region FeederAlertTemplate Properties

    [DataMember]
    public byte AlertObjectTypeId
    {
      get { return _alertObjectTypeId; }
      set { _alertObjectTypeId = value; }
    }

    [DataMember]
    public byte AlertObjectId
    {
      get { return _alertObjectId; }
      set { _alertObjectId = value; }
    }

    [DataMember]
    public DateTime ChangeDate
    {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    public int CountItems
    {
      get { return _listItems.Count; }
    }

    [DataMember]
    public int Id
    {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember]
    public IList<FeederAlertTemplateMessage> ListItems
    {
      get { return _listItems; }
#pragma warning disable 1591
      // The setter discards its value; the list changes only through Add, Merge, Read and
      // Randomize.
      set { }
    }
#pragma warning restore 1591

    [DataMember]
    [SuppressMessage("Microsoft.Naming", "CA1726")]
    public long MonitorTypeBitFlags
    {
      get { return _monitorTypeBitFlags; }
      set { _monitorTypeBitFlags = value; }
    }

    [DataMember]
    public byte ObjectTypeId
    {
      get { return _objectTypeId; }
      set { _objectTypeId = value; }
    }

    [DataMember]
    public long ObjectId
    {
      get { return _objectId; }
      set { _objectId = value; }
    }
    #endregion FeederAlertTemplate Properties

    byte _alertObjectTypeId = 0;
    byte _alertObjectId = 0;
    byte _objectTypeId = 0;
    DateTime _changeDate = DateTime.MinValue;
    List<FeederAlertTemplateMessage> _listItems = new List<FeederAlertTemplateMessage>();
    /// <summary>
    /// Maps a message type id to its messages in all languages. It stays null until the first Add,
    /// is never serialized and is rebuilt by PostDeserialize.
    /// </summary>
    Dictionary<byte, MessageTypeContainer> _dictionaryMessageTypes = null;

    int _id = 0;
    long _monitorTypeBitFlags = 0;
    long _objectId = 0;
    string _name = null;

    #region FeederAlertTemplate Functions

    [SuppressMessage("Microsoft.Design", "CA1021")]
    public bool Lookup(byte messageTypeId, byte languageId, out FeederAlertTemplateMessage message)
    {
      // Returns false when there is no index yet, no container for the type, or no message for the
      // language or for language 0.
      message = null;
      MessageTypeContainer container;
      if ((null != _dictionaryMessageTypes) && _dictionaryMessageTypes.TryGetValue(messageTypeId, out container))
      {
        message = container.Lookup(languageId);
      }
      return (null != message);
    }


    public void AddTemplateMessage(AlertTemplateMessage item)
    {
      // The incoming item is wrapped in a new FeederAlertTemplateMessage before being listed and
      // indexed.
      Add(new FeederAlertTemplateMessage(item), false);
    }

    public void AddTemplateMessage(FeederAlertTemplateMessage item)
    {
      // A new FeederAlertTemplateMessage is built from the given one, so the caller's instance is
      // not stored.
      Add(new FeederAlertTemplateMessage(item), false);
    }

    /// <summary>
    /// Unlike AddTemplateMessage, Merge stores the other template's message instances themselves,
    /// so both templates then share them. Items beyond the 255 limit are dropped.
    /// </summary>
    public void Merge(FeederAlertTemplate item)
    {
      for (int i = 0, count = item._listItems.Count; i < count; ++i)
      {
        Add(item._listItems[i], false);
      }
    }

    #endregion FeederAlertTemplate Functions

    #region FeederAlertTemplate Helper Functions

    /// <summary>
    /// With skipListAdd false, the message is appended and indexed only while the list holds fewer
    /// than 255 items; a message arriving at the limit is silently dropped from both. With true,
    /// the message is taken to be in the list already and is only indexed.
    /// </summary>
    private void Add(FeederAlertTemplateMessage message, bool skipListAdd)
    {
      if (!skipListAdd)
      {
        if (255 > _listItems.Count)
        {
          _listItems.Add(message);
        }
        else
        {
          return;
        }
      }
      if (null == _dictionaryMessageTypes)
      {
        _dictionaryMessageTypes = new Dictionary<byte, MessageTypeContainer>();
      }
      MessageTypeContainer container;
      if (!_dictionaryMessageTypes.TryGetValue(message.AlertMessageTypeId, out container))
      {
        container = new MessageTypeContainer();
        _dictionaryMessageTypes.Add(message.AlertMessageTypeId, container);
      }
      container.Add(message);
    }

    #endregion FeederAlertTemplate Helper Functions

    /// <summary>
    /// Holds the messages of one message type, one entry per language, including duplicates.
    /// </summary>
    internal class MessageTypeContainer
    {
      [SuppressMessage("Microsoft.Performance", "CA1811")]
      public IList<FeederAlertTemplateMessage> ListMessages
      {
        get { return _listMessages; }
      }

      List<FeederAlertTemplateMessage> _listMessages = new List<FeederAlertTemplateMessage>();

      public MessageTypeContainer()
      {
      }
      /// <summary>
      /// An exact language match wins and stops the scan; otherwise the last message with language
      /// 0 seen is returned, or null. Example: languages [0, 2, 0] give the message with language 2
      /// for 2, and the third message for 3.
      /// </summary>
      public FeederAlertTemplateMessage Lookup(int languageId)
      {
        FeederAlertTemplateMessage message = null;
        foreach (FeederAlertTemplateMessage itemMessage in _listMessages)
        {
          if (itemMessage.LanguageId == languageId)
          {
            message = itemMessage;
            break;
          }
          else if (0 == itemMessage.LanguageId)
          {
            message = itemMessage;
          }
        }
        return message;
      }


      public void Add(FeederAlertTemplateMessage message)
      {
        // Duplicates are kept; for a repeated language, Lookup returns the first one added.
        _listMessages.Add(message);
      }


      [SuppressMessage("Microsoft.Performance", "CA1811")]
      public void Clear()
      {
        _listMessages.Clear();
      }
    }
  }
}
