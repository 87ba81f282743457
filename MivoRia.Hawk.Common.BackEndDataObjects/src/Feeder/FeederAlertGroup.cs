/*
 * Holds one feeder alert group: its id, name, optional division, notification group and endpoint
 * ids, active flag, change date, an optional tracing object type and remote id, and an ordered
 * list of FeederAlertGroupItem entries. The item list is paired with a dictionary keyed by item
 * Id. The constructors, deserialization, Randomize, AddGroupItem and Merge use that dictionary to
 * keep item Ids unique, so code that changes the list must update both. The group can be built
 * from an AlertGroup entity, copied, written to short JSON keys or a versioned binary stream,
 * rendered for monitor pages and filled with random test data. Real-time alert selection walks the
 * items and sets a flag, and TurnOffIsPermittedForRealTimeAlerts acts only while that flag is set.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Reporting;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Feeder Alert Group
    /// </summary>
    [Serializable, DataContract]
    public class FeederAlertGroup : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederAlertGroup>, IIsActive, IKey, IName, IRandomize
    {
        /// <summary>
        /// Current Serialization Version
        /// </summary>
        public const byte CurrentVersionValue = 6;

        /// <summary>
        /// Class Name
        /// </summary>
        public const string ClassName = "FeederAlertGroup";

        /// <summary>
        /// Randomize "FeederAlertGroup.Version"
        /// </summary>
        public const string RandomizeVersionKey = "FeederAlertGroup.Version";

        /// <summary>
        /// Randomize "FeederAlertGroup.ChangeDate"
        /// </summary>
        public const string RandomizeChangeDateKey = "FeederAlertGroup.ChangeDate";

        /// <summary>
        /// Randomize "FeederAlertGroup.CountItems"
        /// </summary>
        public const string RandomizeCountItemsKey = "FeederAlertGroup.CountItems";

        /// <summary>
        /// Randomize "FeederAlertGroup.DivisionId"
        /// </summary>
        public const string RandomizeDivisionIdKey = "FeederAlertGroup.DivisionId";

        /// <summary>
        /// Randomize "FeederAlertGroup.EndpointId"
        /// </summary>
        public const string RandomizeEndpointIdKey = "FeederAlertGroup.EndpointId";

        /// <summary>
        /// Randomize "FeederAlertGroup.Id"
        /// </summary>
        public const string RandomizeIdKey = "FeederAlertGroup.Id";

        /// <summary>
        /// Randomize "FeederAlertGroup.IsActive"
        /// </summary>
        public const string RandomizeIsActiveKey = "FeederAlertGroup.IsActive";

        /// <summary>
        /// Randomize "FeederAlertGroup.Name"
        /// </summary>
        public const string RandomizeNameKey = "FeederAlertGroup.Name";

        /// <summary>
        /// Randomize "FeederAlertGroup.NotificationGroupId"
        /// </summary>
        public const string RandomizeNotificationGroupIdKey = "FeederAlertGroup.NotificationGroupId";

        /// <summary>
        /// Randomize "FeederAlertGroup.TracingObjectIdRemote"
        /// </summary>
        public const string RandomizeTracingObjectIdRemoteKey = "FeederAlertGroup.TracingObjectIdRemote";

        /// <summary>
        /// Randomize "FeederAlertGroup.TracingObjectType"
        /// </summary>
        public const string RandomizeTracingObjectTypeKey = "FeederAlertGroup.TracingObjectType";

        /// <summary>
        /// Json Key: IsActive
        /// </summary>
        private const string JsonKeyIsActive = "A";

        /// <summary>
        /// Json Key: ChangeDate
        /// </summary>
        private const string JsonKeyChangeDate = "CD";

        /// <summary>
        /// Json Key: Id
        /// </summary>
        private const string JsonKeyId = "ID";

        /// <summary>
        /// Json Key: DivisionId
        /// </summary>
        private const string JsonKeyDivisionId = "DI";

        /// <summary>
        /// Json Key: EndpointId
        /// </summary>
        private const string JsonKeyEndpointId = "EI";

        /// <summary>
        /// Json Key: NotificationGroupId
        /// </summary>
        private const string JsonKeyNotificationGroupId = "NG";

        /// <summary>
        /// Json Key: Name
        /// </summary>
        private const string JsonKeyName = "N";

        /// <summary>
        /// Json Key: Items
        /// </summary>
        private const string JsonKeyListItems = "LI";

        /// <summary>
        /// Json Key: TracingObjectIdRemote
        /// </summary>
        private const string JsonKeyTracingObjectIdRemote = "TRI";

        /// <summary>
        /// Json Key: TracingObjectType
        /// </summary>
        private const string JsonKeyTracingObjectType = "TRT";

        /// <summary>
        /// Is Active 
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// Change Date
        /// </summary>
        private DateTime _changeDate;

        /// <summary>
        /// Dictionary of Alert Group Items
        /// </summary>
        private Dictionary<int, bool> _dictionaryAlertGroupItemIds;

        /// <summary>
        /// Alert Group ID
        /// </summary>
        private int _id;


        /// <summary>
        /// Division Identifier
        /// </summary>
        private int? _divisionId;

        /// <summary>
        /// Notification Group ID
        /// </summary>
        private int? _notificationGroupId;

        /// <summary>
        /// Endpoint ID 
        /// </summary>
        private int? _endpointId;

        /// <summary>
        /// Name
        /// </summary>
        private string _name;

        /// <summary>
        /// Is Enabled for real-time alerts
        /// </summary>
        private bool _isEnabledForRealTimeAlerts;

        #region  Static Randomize

        /// <summary>
        /// Randomize Version Parameter:
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        /// <summary>
        /// Randomize ChangeDate Time (Specified in seconds).
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);

        /// <summary>
        /// Randomize CountItems.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountItems = new RandomizeParameter(RandomizeCountItemsKey, 0, 10);

        /// <summary>
        /// Randomize DivisionId.
        /// </summary>
        private static readonly RandomizeParameter RandomizeDivisionId = new RandomizeParameter(RandomizeDivisionIdKey, 0, 10);

        /// <summary>
        /// Randomize EndpointId.
        /// </summary>
        private static readonly RandomizeParameter RandomizeEndpointId = new RandomizeParameter(RandomizeEndpointIdKey, 0, 5);

        /// <summary>
        /// Randomize Id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        /// <summary>
        /// Randomize IsActive.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);

        /// <summary>
        /// Name
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);

        /// <summary>
        /// Randomize NotificationGroupId.
        /// </summary>
        private static readonly RandomizeParameter RandomizeNotificationGroupId = new RandomizeParameter(RandomizeNotificationGroupIdKey, 0, 5);

        /// <summary>
        /// RandomizeTracingObjectType
        /// </summary>
        private static readonly RandomizeParameter RandomizeTracingObjectType = new RandomizeParameter(RandomizeTracingObjectTypeKey, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.NONE, (int)AvailableObjectType.CLIENT_GROUP, (int)AvailableObjectType.DIVISION_GROUP);

        /// <summary>
        /// TracingObjectIdRemote
        /// </summary>
        private static readonly RandomizeParameter RandomizeTracingObjectIdRemote = new RandomizeParameter(RandomizeTracingObjectIdRemoteKey, 1000, 10000);

        #endregion


        /// <summary>
        /// Has Division Id
        /// </summary>
        public bool HasDivisionId => _divisionId.HasValue;

        /// <summary>
        /// Has Notification Group Id
        /// </summary>
        public bool HasNotificationGroupId => _notificationGroupId.HasValue;

        /// <summary>
        /// Has Endpoint Id
        /// </summary>
        public bool HasEndpointId => _endpointId.HasValue;

        /// <summary>
        /// Change Date
        /// </summary>
        [DataMember]
        public DateTime ChangeDate { get => _changeDate; set => _changeDate = value; }

        /// <summary>
        /// Count Items
        /// </summary>
        public int CountItems => _listItems.Count;

        /// <summary>
        /// Division Identifier
        /// </summary>
        [DataMember]
        public int? DivisionId { get => _divisionId; set => _divisionId = value == 0 ? new int?() : value; }

        /// <summary>
        /// Alert Group ID
        /// </summary>
        [DataMember]
        public int Id { get => _id; set => _id = value; }

        /// <summary>
        /// Is this a feeder division level Alert Group
        /// </summary>
        public bool IsDivisionWideAlertGroup => IsDivisionWideObjectType && _divisionId.GetValueOrDefault() > 0;

        /// <summary>
        /// Are there tracing values
        /// </summary>
        public bool IsTracingAlertGroup => IsTracingObjectType && TracingObjectIdRemote > 0 && DivisionId.GetValueOrDefault() > 0;

        /// <summary>
        /// Is the object type a tracing object type.
        /// </summary>
        public bool IsTracingObjectType
        {
            // True only for CLIENT_GROUP and DIVISION_GROUP; every other type, NONE included,
            // falls through to false. IsTracingAlertGroup and Randomize both rely on this set.
            get
            {
                bool rv = false;
                switch (TracingObjectType)
                {
                    case AvailableObjectType.CLIENT_GROUP:
                    case AvailableObjectType.DIVISION_GROUP:
                        rv = true;
                        break;
                }
                return rv;
            }
        }


        /// <summary>
        /// Is the tracing object a division wide object?
        /// </summary>
        public bool IsDivisionWideObjectType
        {
            // Matches only CLIENT and DIVISION, so no type is both a tracing type and a
            // division-wide type; IsDivisionWideAlertGroup builds on this test.
            get
            {
                bool rv = false;
                switch (TracingObjectType)
                {
                    case AvailableObjectType.CLIENT:
                    case AvailableObjectType.DIVISION:
                        rv = true;
                        break;
                }
                return rv;
            }
        }

        /// <summary>
        /// List of Alert Group Items
        /// </summary>
        [DataMember]
        public IList<FeederAlertGroupItem> ListItems
        {
            // Returns the live internal list, so callers that add or remove through it go around
            // the Id dictionary kept beside it.
            get => _listItems;
            set
            {
            }
        }

        /// <summary>
        /// Name
        /// </summary>
        [DataMember]
        public string Name
        {
            get => _name;
            // Goes through ConfigParameter.SetMember with a limit of 128 and the randomize key.
            // The JSON Read assigns _name directly, so values read there do not pass through this
            // setter.
            set => ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey);
        }

        /// <summary>
        /// Notification Group ID
        /// </summary>
        [DataMember]
        public int? NotificationGroupId
        {
            get => _notificationGroupId;
            set
            {
                // Clearing first means the list holds at most the one id set here. For example,
                // setting 12 leaves [12], and setting 0 or null leaves it empty. Ids collected by
                // Merge are lost on the next assignment.
                NotificationGroupIds.Clear();

                // Zero is treated like null, so a reader default of 0 ends as no notification
                // group.
                if (value.GetValueOrDefault() != 0)
                {
                    _notificationGroupId = value;
                    NotificationGroupIds.Add(_notificationGroupId.Value);
                }
                else
                {
                    _notificationGroupId = null;
                }

            }
        }

        /// <summary>
        /// Endpoint ID 
        /// </summary>
        [DataMember]
        public int? EndpointId
        {
            get => _endpointId;
            // Zero maps to null, as in DivisionId, so HasEndpointId is false for both 0 and null.
            set => _endpointId = value == 0 ? new int?() : value;
        }

        /// <summary>
        /// Tracing Object Type
        /// </summary>
        [DataMember]
        public AvailableObjectType TracingObjectType { get; set; }

        /// <summary>
        /// Id for the Tracing Object Identifier
        /// </summary>
        [DataMember]
        public long TracingObjectIdRemote { get; set; }

        /// <summary>
        /// Current Version
        /// </summary>
        public override byte CurrentVersion => CurrentVersionValue;

        /// <summary>
        /// The expected capacity for the dictionary.
        /// </summary>
        public override int DictionaryCapacity => 13;

        /// <summary>
        /// Is Active?  If true, then this traffic is not retired.
        /// </summary>
        public bool IsActive { get => _isActive; set => _isActive = value; }

        /// <summary>
        /// Key
        /// </summary>
        public object Key => _id;

        /// <summary>
        /// List of Alert Group Items
        /// </summary>
        private List<FeederAlertGroupItem> _listItems = new List<FeederAlertGroupItem>();

        /// <summary>
        /// NotificationGroupIds.
        /// </summary>
        public List<int> NotificationGroupIds { get; private set; } = new List<int>();

        /// <summary>
        /// Feeder Alert Group
        /// </summary>
        public FeederAlertGroup()
		{
        }

        /// <summary>
        /// Feeder Alert Group
        /// </summary>
        public FeederAlertGroup(int id)
        {
            // Only the id is set; other fields keep their defaults, and the Id dictionary stays
            // null until an item is added.
            _id = id;
        }

        /// <summary>
        /// Feeder Alert Group
        /// </summary>
        public FeederAlertGroup(AlertGroup data)
        {
            _isActive = data.StatusTypeId == (int)AvailableStatusType.InActive;
            _id = data.Id;
            // Uses the property setters rather than the fields, so a zero DivisionId,
            // NotificationGroupId or EndpointId becomes null, and NotificationGroupIds is filled
            // when a group id is present.
            DivisionId = data.DivisionId;
            Name = data.Name;
            NotificationGroupId = data.NotificationGroupId;
            EndpointId = data.EndpointId;
            ChangeDate = data.ChangeDate;
            // A null type id becomes 0 before the cast, and a null remote id becomes 0.
            TracingObjectType = (AvailableObjectType)data.TracingObjectTypeId.GetValueOrDefault();
            TracingObjectIdRemote = data.TracingObjectIdRemote.GetValueOrDefault();
        }

        /// <summary>
        /// Feeder Alert Group
        /// </summary>
        public FeederAlertGroup(FeederAlertGroup copyFrom, bool copyItems = true) : base(copyFrom)        
        {
            // Fields are copied directly without the setters, so nulls and the name carry over
            // exactly as stored.
            _isActive = copyFrom._isActive;
            _changeDate = copyFrom._changeDate;

            _divisionId = copyFrom._divisionId;
            _id = copyFrom._id;
            _name = copyFrom._name;
            _notificationGroupId = copyFrom._notificationGroupId;
            // When the source list is empty, the initializer's own empty list is kept, so the copy
            // never shares the source's NotificationGroupIds list.
            if (copyFrom.NotificationGroupIds.Count > 0)
            {
                NotificationGroupIds = new List<int>(copyFrom.NotificationGroupIds);
            }
            _endpointId = copyFrom._endpointId;
            TracingObjectIdRemote = copyFrom.TracingObjectIdRemote;
            TracingObjectType = copyFrom.TracingObjectType;

            // With copyItems false, the copy has no items and a null dictionary. Otherwise each
            // item is rebuilt through the FeederAlertGroupItem copy constructor, and the
            // dictionary is sized to the item count and filled with the same Ids.
            if (copyItems)
            {
                int items = copyFrom._listItems.Count;
                if (items > 0)
                {
                    _dictionaryAlertGroupItemIds = new Dictionary<int, bool>(items);
                    for (int c = 0; c < items; c++)
                    {
                        FeederAlertGroupItem r = copyFrom._listItems[c];
                        _listItems.Add(new FeederAlertGroupItem(r));
                        _dictionaryAlertGroupItemIds[r.Id] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns a dictionary with all of the required parameters
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);

        /// <summary>
        /// Are the values valid?
        /// </summary>
        public bool IsDataValid()
        {
            // An id above zero is always required. Inactive groups need nothing more. Active ones
            // also need either no division or a positive one, plus a change date other than
            // DateTime.MinValue. Example: Id 4, inactive, with a MinValue date is valid; the same
            // group marked active is not.
            return _id > 0 && (!_isActive || (((!_divisionId.HasValue || (_divisionId.Value > 0)) && !_changeDate.Equals(DateTime.MinValue))));
        }

        /// <summary>
        /// Clone
        /// </summary>
        public object Clone()
        {
            // Uses the copy constructor with copyItems left at true, so the items are copied as
            // well.
            return new FeederAlertGroup(this);
        }

        /// <summary>
        /// Writes the values to the writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Each entry passes its key, its value and a default value. The short key constants
            // are also what Read looks up, so any key change must be made on both sides.
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder
                .AddEntry(JsonKeyIsActive, _isActive, false)
                .AddEntry(JsonKeyChangeDate, _changeDate, default)
                .AddEntry(JsonKeyId, _id, 0)
                .AddEntry(JsonKeyDivisionId, _divisionId.GetValueOrDefault(), 0)
                .AddEntry(JsonKeyNotificationGroupId, _notificationGroupId.GetValueOrDefault(), 0)
                .AddEntry(JsonKeyEndpointId, _endpointId.GetValueOrDefault(), 0)
                .AddEntry(JsonKeyName, _name, null)
                .AddEntry(JsonKeyListItems, _listItems, null) ;
            // Tracing keys are added only for a type other than NONE. Read falls back to NONE and
            // 0 when they are absent, which gives the same values back.
            if (TracingObjectType != AvailableObjectType.NONE)
            {
                builder.AddEntry(JsonKeyTracingObjectType, (byte)TracingObjectType, (byte)0);
                builder.AddEntry(JsonKeyTracingObjectIdRemote, TracingObjectIdRemote, (long)0);
            }
        }

        /// <summary>
        /// Reads the values from the reader.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Keys that are missing take the defaults passed in each call.
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _isActive = deserializer.GetBool(JsonKeyIsActive, false);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default);
            _id = deserializer.GetInt(JsonKeyId, 0);
            // Assigned through the setters, so a missing or zero id becomes null, and
            // NotificationGroupIds is rebuilt from the stored group id.
            DivisionId = deserializer.GetInt(JsonKeyDivisionId, 0);
            NotificationGroupId = deserializer.GetInt(JsonKeyNotificationGroupId, 0);
            EndpointId = deserializer.GetInt(JsonKeyEndpointId, 0);
            _name = deserializer.GetString(JsonKeyName, null);
            TracingObjectType = (AvailableObjectType)deserializer.GetByte(JsonKeyTracingObjectType, (byte)AvailableObjectType.NONE);
            TracingObjectIdRemote = deserializer.GetLong(JsonKeyTracingObjectIdRemote, 0);
            // Items are read last. PostDeserialization then drops duplicate item Ids and rebuilds
            // the dictionary from the list.
            deserializer.GetListWithObjects(JsonKeyListItems, out _listItems, null);
            PostDeserialization();
        }

        /// <summary>
        /// Writes the values to the writer.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public override void Write(BinaryWriter writer)
        {
            // Version is read after the base write. Read likewise reads it after base.Read, so
            // both sides choose the same layout.
            base.Write(writer);
            byte version = Version;
            // Versions above 2 store the whole object as BSON. Versions 1 and 2 use a fixed field
            // order that Read must mirror step for step.
            if (version > 2)
            {
                JsonObject.WriteBson(this, writer, true);
            }
            else
            {
                // Mandatory
                writer.Write(_id);

                // Optional
                writer.Write(_divisionId.GetValueOrDefault());
                BinaryFileUtility.WriteVarString1(writer, _name);
                writer.Write(_notificationGroupId.GetValueOrDefault());

                // Dates
                BinaryFileUtility.WriteDateTime(writer, _changeDate);

                // Collections
                BinaryFileUtility.WriteCollection1(writer, _listItems);

                // The active flag exists only from version 2 on. Endpoint and tracing fields are
                // not part of this legacy layout at all.
                if (version > 1)
                {
                    writer.Write(_isActive);
                }
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <summary>
        /// Reads object values from the stream.
        /// </summary>
        /// <param name="reader">Reader</param>
        public override void Read(BinaryReader reader)
        {
            // Mirrors Write: the base record comes first, then the layout chosen by Version.
            base.Read(reader);
            byte version = Version;
            if (version > 2)
            {
                JsonObject.ReadBson(this, reader, true);
            } 
            else
            {
                // Mandatory
                _id = reader.ReadInt32();

                // Optional
                DivisionId = reader.ReadInt32();
                BinaryFileUtility.ReadVarString1(reader, ref _name);
                NotificationGroupId = reader.ReadInt32();

                // Dates
                BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

                // Collections
                BinaryFileUtility.ReadList1(reader, ref _listItems);

                // Version 1 records carry no active flag and are read as active.
                _isActive = true;
                if (version > 1)
                {
                    _isActive = reader.ReadBoolean();
                }

                BinaryFileUtility.ReadEndOfRecord(reader);
                // Duplicate item Ids are removed here for the legacy layout, the same way the JSON
                // Read does.
                PostDeserialization();
            }
        }

        /// <summary>
        /// Post deserialization
        /// </summary>
        private void PostDeserialization()
        {
            // Keeps the first item for each Id and removes later ones. When a duplicate is
            // removed, c is stepped back and items is reduced, so the element that shifted into
            // slot c is checked next. Example: Ids 5, 7, 5, 9 leave 5, 7, 9, and the dictionary
            // holds those three. With no items, the dictionary is left as it was.
            int items = _listItems.Count;
            if (items > 0)
            {
                _dictionaryAlertGroupItemIds = new Dictionary<int, bool>(1 + items);
                for (int c = 0; c < items; c++)
                {
                    FeederAlertGroupItem item = _listItems[c];
                    if (!_dictionaryAlertGroupItemIds.TryGetValue(item.Id, out bool _))
                    {
                        _dictionaryAlertGroupItemIds.Add(item.Id, true);
                    }
                    else
                    {
                        _listItems.RemoveAt(c--);
                        items--;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the monitor content
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Version", Version);
            writer.TableKeyValueRecord("ID", _id);
            // The division anchor uses FeederDivisionJob.Instance and falls back to
            // ReportFeederDivisionJob.Instance when that is null.
            if (_divisionId.HasValue) writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor((IMonitorQuery)FeederDivisionJob.Instance ?? ReportFeederDivisionJob.Instance, _divisionId.Value));
            writer.TableKeyValueRecord("Name", _name);
            if (_notificationGroupId.HasValue) writer.TableKeyValueRecord("Notification-Group", MonitorQuerySingleton.GetMonitorAnchor(FeederNotificationGroupJob.Instance, _notificationGroupId.Value));
            if (_endpointId.HasValue) writer.TableKeyValueRecord("Endpoint", MonitorQuerySingleton.GetMonitorAnchor(FeederPushApiEndpointJob.Instance, _endpointId.Value));
            writer.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate));
            writer.TableKeyValueRecord("Is-Active", _isActive);

            // Tracing groups show the raw type and remote id. Other non-NONE types show the type,
            // then a client or division anchor for CLIENT or DIVISION, or the plain id for any
            // other type.
            if (IsTracingAlertGroup)
            {
                writer.TableKeyValueRecord("Tracing-Object-Type", TracingObjectType);
                writer.TableKeyValueRecord("Tracing-Object-ID-Remote", TracingObjectIdRemote);
            }
            else if (TracingObjectType != AvailableObjectType.NONE)
            {
                writer.TableKeyValueRecord("Object-Type", TracingObjectType);
                switch (TracingObjectType)
                {
                    case AvailableObjectType.CLIENT:
                        writer.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, TracingObjectIdRemote));
                        break;
                    case AvailableObjectType.DIVISION:
                        writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, TracingObjectIdRemote));
                        break;
                    default:
                        writer.TableKeyValueRecord("Object-ID", TracingObjectIdRemote);
                        break;
                }
            }

            // Items appear in a pivoted table headed with their count, and only when there is at
            // least one.
            int items = _listItems.Count;
            if (items > 0)
            {
                writer.TableKeyValueRecord($"Items ({items})", MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listItems));
            }
            return writer.ToString();
        }

        /// <summary>
        /// Equals 
        /// </summary>
        public bool Equals(FeederAlertGroup other)
        {
            // NotificationGroupIds and the real-time flag are not compared. Counts are checked
            // before the item loop, so indexing other._listItems stays in range.
            bool rv = base.Equals(other) &&
                _changeDate.Equals(other._changeDate) &&
                _id.Equals(other._id) &&
                ObjectUtility.Equals(_divisionId, other._divisionId) &&
                ObjectUtility.Equals(_notificationGroupId, other._notificationGroupId) &&
                string.Equals(_name, other._name) &&
                _isActive.Equals(other._isActive) &&
                CountItems.Equals(other.CountItems) &&
                ObjectUtility.Equals(_endpointId, other._endpointId) &&
                TracingObjectType.Equals(other.TracingObjectType) &&
                TracingObjectIdRemote.Equals(other.TracingObjectIdRemote);
            // Items are compared pairwise in list order, so the same items in a different order
            // make the groups unequal.
            if (rv)
            {
                int items = CountItems;
                for (int c = 0; c < items; c++)
                {
                    rv = _listItems[c].Equals(other._listItems[c]);
                    if (!rv)
                    {
                        break;
                    }
                }
            }
            return rv;
        }

        /// <summary>
        /// Randomizes the parameters based on the required parameters.
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn and stored first because later steps depend on it: the active
            // flag from version 2, the endpoint from version 5 and tracing from version 6.
            byte version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            Version = version;
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            // The setters map a drawn 0 to null for the division and the notification group.
            DivisionId = RandomizeUtility.RandomInt(parameters, RandomizeDivisionId);
            NotificationGroupId = RandomizeUtility.RandomInt(parameters, RandomizeNotificationGroupId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _isActive = true;
            if (version > 1)
            {
                _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            }
            // The item count is drawn first, and RandomizeList then fills the list to that count.
            RandomizeUtility.RandomizeList(ref _listItems, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountItems));

            int items = _listItems.Count;
            // The dictionary and tracing fields are reset so values from an earlier call do not
            // remain. Duplicate Ids are then removed the same way as in PostDeserialization.
            _dictionaryAlertGroupItemIds = null;
            TracingObjectIdRemote = default;
            TracingObjectType = default;
            if (items > 0)
            {
                _dictionaryAlertGroupItemIds = new Dictionary<int, bool>(1 + items);
                for (int c = 0; c < items; c++)
                {
                    FeederAlertGroupItem item = _listItems[c];
                    if (!_dictionaryAlertGroupItemIds.TryGetValue(item.Id, out bool _))
                    {
                        _dictionaryAlertGroupItemIds.Add(item.Id, true);
                    }
                    else
                    {
                        _listItems.RemoveAt(c--);
                        items--;
                    }
                }
            }

            if (version > 4)
            {
                EndpointId = RandomizeUtility.RandomInt(parameters, RandomizeEndpointId);
                // Tracing values are drawn only when a division is set, which IsTracingAlertGroup
                // also needs. The remote id is drawn only for a tracing type and otherwise stays
                // at 0.
                if(version > 5 && _divisionId.HasValue)
                {
                    TracingObjectType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeTracingObjectType);
                    if (IsTracingObjectType)
                    {
                        TracingObjectIdRemote = RandomizeUtility.RandomLong(parameters, RandomizeTracingObjectIdRemote);
                    }
                }
            }
        }

        /// <summary>
        /// Check Alert Group Items for real-time alerts
        /// </summary>
        public void CheckAlertGroupItemsForRealTimeAlerts(int runMinutes, long monitorTypeBitFlags, int maxMinutesAllowed = 60, bool setIsPermittedForRealTimeAlerts = false)
        {
            // Runs the same selection but discards the list and the maximum window, for callers
            // that want only the effect on the items and the enabled flag.
            GetAlertGroupItemsForRealTimeAlerts(runMinutes, monitorTypeBitFlags, out _, maxMinutesAllowed, setIsPermittedForRealTimeAlerts);
        }


        /// <summary>
        /// Get Alert Group Items for real-time alerts.
        /// </summary>
        public List<FeederAlertGroupItem> GetAlertGroupItemsForRealTimeAlerts(int runMinutes, long monitorTypeBitFlags, out int maxThresholdWindowMinutes, int maxMinutesAllowed = 60, bool setIsPermittedForRealTimeAlerts = false)
        {
            // Returns null, not an empty list, when there are no items or none of them qualify.
            List<FeederAlertGroupItem> rv = null;
            int groupItemCount = _listItems.Count;
            // Starts at 0, and each item may raise it by reference as the loop goes.
            maxThresholdWindowMinutes = 0;
            // The enabled flag is set on every call, even with no items, which lets a later
            // TurnOffIsPermittedForRealTimeAlerts act.
            _isEnabledForRealTimeAlerts = true;
            if (groupItemCount > 0)
            {
                for (int c = 0; c < groupItemCount; c++)
                {
                    FeederAlertGroupItem item = _listItems[c];
                    if (item.IsAllowedForRealTimeAlerts(runMinutes, monitorTypeBitFlags, ref maxThresholdWindowMinutes, maxMinutesAllowed, setIsPermittedForRealTimeAlerts))
                    {
                        if (rv == null)
                        {
                            rv = new List<FeederAlertGroupItem>();
                        }
                        rv.Add(item);
                    }
                }
                if (rv != null && rv.Count > 1)
                {
                    // Sorted with FeederAlertGroupItem's default ordering, and only when there are
                    // two or more results.
                    rv.Sort();
                }
            }

            return rv;
        }

        /// <summary>
        /// Add an alert group item.
        /// </summary>
        /// <param name="item">The item.</param>
        public FeederAlertGroupItem AddGroupItem(AlertGroupItem item)
        {
            // Wraps the entity in a FeederAlertGroupItem and passes it to the checked overload,
            // which copies it once more.
            return AddGroupItem(new FeederAlertGroupItem(item));
        }

        /// <summary>
        /// Add an Alert Group Item
        /// </summary>
        /// <param name="item">Item</param>
        public FeederAlertGroupItem AddGroupItem(FeederAlertGroupItem item)
        {
            // The dictionary is created on first use, since it stays null for groups that started
            // with no items.
            _dictionaryAlertGroupItemIds ??= new Dictionary<int, bool>();
            // An item is added only if its Id is new and fewer than 255 items are stored;
            // otherwise null is returned. The stored object is a copy, and that copy is what is
            // returned, so later changes to the argument do not reach the group.
            bool add = !_dictionaryAlertGroupItemIds.TryGetValue(item.Id, out bool _) && 255 > _listItems.Count;
            FeederAlertGroupItem itemAdded = null;
            if (add)
            {
                itemAdded = new FeederAlertGroupItem(item);
                _listItems.Add(itemAdded);
                _dictionaryAlertGroupItemIds.Add(item.Id, true);
            }
            return itemAdded;
        }

        /// <summary>
        /// Merge a Feeder Alert Group
        /// </summary>
        /// <param name="item">Item to merge</param>
        public int Merge(FeederAlertGroup item)
        {
            // Counts only items whose Id was not already present, and appends them in the source's
            // order. The incoming item object itself is added, not a copy, so both groups refer to
            // it. No item-count limit is checked here.
            int rv = 0;
            int count = item._listItems.Count;
            _dictionaryAlertGroupItemIds ??= new Dictionary<int, bool>();
            for (int c = 0; c < count; c++)
            {
                FeederAlertGroupItem itemNew = item._listItems[c];
                if (!_dictionaryAlertGroupItemIds.TryGetValue(itemNew.Id, out bool _))
                {
                    rv++;
                    _dictionaryAlertGroupItemIds.Add(itemNew.Id, true);
                    _listItems.Add(itemNew);
                }
            }

            // Notification group ids from the other group are added without duplicates.
            if(item.NotificationGroupIds?.Count > 0)
            {
                foreach(int notificationGroupId in item.NotificationGroupIds)
                {
                    if (!NotificationGroupIds.Contains(notificationGroupId))
                        NotificationGroupIds.Add(notificationGroupId);
                }
            }

            // The field is set directly rather than through the setter, so the ids just gathered
            // in NotificationGroupIds are kept.
            if (item.NotificationGroupId.HasValue)
                _notificationGroupId = item.NotificationGroupId.Value;

            return rv;
        }

        /// <summary>
        /// Turn Off IsPermittedForRealTimeAlerts and all Alert Group Items
        /// </summary>
        public void TurnOffIsPermittedForRealTimeAlerts()
        {
            // Acts only after GetAlertGroupItemsForRealTimeAlerts or
            // CheckAlertGroupItemsForRealTimeAlerts has set the flag. The flag is then cleared, so
            // a second call without another selection does nothing.
            if(_isEnabledForRealTimeAlerts)
            {
                _isEnabledForRealTimeAlerts = false;
                int items = _listItems.Count;
                for (int c = 0; c < items; c++)
                {
                    _listItems[c].IsPermittedForRealTimeAlerts = false;
                }
            }
        }

        /// <summary>
        /// Clear all the Alert Group Items
        /// </summary>
        internal void ResetItems()
        {
            // Both collections are cleared together so the Id dictionary keeps matching the list.
            // NotificationGroupIds and the other fields are left unchanged.
            _listItems?.Clear();
            _dictionaryAlertGroupItemIds?.Clear();
        }
    }
}
