using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Class <c>FeederApiPushTemplate</c>: this class defines structures for all API Push Templates.
    /// </summary>
    [DataContract]
    public class FeederApiPushTemplate : BaseVersionedData, IRandomize, IDataValidator, IKey, IIsActive, IName, IEquatable<FeederApiPushTemplate>
    {
        #region Public constants

        /// <summary>
        /// The current version value of the object (can be used for versioned saves\loads).
        /// </summary>
        public const byte CurrentVersionValue = 3;

        /// <summary>
        /// Class name constant (used as a unique prefix to serialize and deserialize the object)
        /// </summary>
        public const string ClassName = "FeederApiPushTemplate";

        /// <summary>
        /// Defines randomization version low boundary value key.
        /// </summary>
        public const string RandomizeVersionKey = "FeederApiPushTemplate.Version";

        /// <summary>
        /// Represents a change date (UTC) data access key.
        /// </summary>
        public const string RandomizeChangeDateKey = "FeederApiPushTemplate.ChangeDate";

        /// <summary>
        /// Represents a format data tat needs to be sent to a destination as a content value.
        /// </summary>
        public const string RandomizeFormatDataKey = "FeederApiPushTemplate.FormatData";

        /// <summary>
        /// Represents the content type of the POST type. Sets the content-type header based on this data type.
        /// </summary>
        public const string RandomizeFormatTypeKey = "FeederApiPushTemplate.FormatType";

        /// <summary>
        /// Represents an object identifier.
        /// </summary>
        public const string RandomizeIdKey = "FeederApiPushTemplate.Id";

        /// <summary>
        /// Represents the status of the template. If false, the template will never run.
        /// </summary>
        public const string RandomizeIsActiveKey = "FeederApiPushTemplate.IsActive";

        /// <summary>
        /// Represents a unique name of the template.
        /// </summary>
        public const string RandomizeNameKey = "FeederApiPushTemplate.Name";

        /// <summary>
        /// If used, represents a primary key of the linked object.
        /// </summary>
        public const string RandomizeObjectIdKey = "FeederApiPushTemplate.ObjectId";

        /// <summary>
        /// Type of the object.
        /// </summary>
        public const string RandomizeObjectTypeIdKey = "FeederApiPushTemplate.ObjectTypeId";

        #endregion

        #region Private constants (also JSON keys)

        /// <summary>
        /// The change date (UTC) constant JSON key.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";

        /// <summary>
        /// The format data constant JSON key.
        /// </summary>
        private const string JsonKeyFormatData = "FD";

        /// <summary>
        /// The format type constant JSON key.
        /// </summary>
        private const string JsonKeyFormatType = "FT";

        /// <summary>
        /// The identifier constant JSON key.
        /// </summary>
        private const string JsonKeyId = "ID";

        /// <summary>
        /// The is active constant JSON key.
        /// </summary>
        private const string JsonKeyIsActive = "A";

        /// <summary>
        /// The name constant JSON key.
        /// </summary>
        private const string JsonKeyName = "N";

        /// <summary>
        /// The object identifier constant JSON key.
        /// </summary>
        private const string JsonKeyObjectId = "OI";

        /// <summary>
        /// The object type constant JSON key.
        /// </summary>
        private const string JsonKeyObjectType = "OT";

        #endregion

        #region Default randomization parameters

        /// <summary>
        /// The version of the object.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// The change date.
        /// </summary>
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);
        /// <summary>
        /// The format data.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFormatData = new EnglishStringRandomizeParameter(RandomizeFormatDataKey, RandomizeStringCase.Forward, 100, 1000);
        /// <summary>
        /// The format type.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFormatType = new RandomizeParameter(RandomizeFormatTypeKey, 1L, 3L);
        /// <summary>
        /// The identifier.
        /// </summary>
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 10L);
        /// <summary>
        /// The is active.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1L, 1L, 1L, 1L, 0L);
        /// <summary>
        /// The name.
        /// </summary>
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.Forward, 16, 32);
        /// <summary>
        /// The object identifier.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1L, 10L);
        /// <summary>
        /// The object type identifier.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 5L, 17L, 18L);

        #endregion

        #region Public properties

        /// <summary>
        /// Represents a change date (UTC).
        /// </summary>
        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        /// <summary>
        /// Represents a format data text of the POST type.
        /// </summary>
        [DataMember]
        public string FormatData
        {
            get { return _formatData; }
            // Trims the text and cuts it to 65535 characters instead of rejecting a longer value.
            set { ConfigParameter.SetMember(ref _formatData, value, 65535, RandomizeFormatDataKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate); }
        }

        /// <summary>
        /// Represents a format data type of the POST type.
        /// </summary>
        [DataMember]
        public AvailableApiPostFormatType FormatType
        {
            get { return _formatType; }
            set { _formatType = value; }
        }

        /// <summary>
        /// Represents an object identifier.
        /// </summary>
        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// Represents a name of the object.
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _name; }
            // Trims the name and cuts it to 255 characters instead of rejecting a longer value.
            set { ConfigParameter.SetMember(ref _name, value, 255, RandomizeNameKey, ConfigParameter.SetMemberOptions.Trim | ConfigParameter.SetMemberOptions.Truncate); }
        }

        /// <summary>
        /// Represents a type of the object.
        /// </summary>
        [DataMember]
        public AvailableObjectType ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        /// <summary>
        /// Represents an identifier of the object.
        /// </summary>
        [DataMember]
        public long ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        /// <summary>
        /// Gets current version of the infrastructure object data member.
        /// </summary>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <summary>
        /// Gets dictionary capacity of the object.
        /// </summary>
        public override int DictionaryCapacity
        {
            get { return 17; }
        }

        /// <summary>
        /// Returns a value indicating that the object is active.
        /// </summary>
        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Gets a value indicating the key of the entry, should be unique based on the application and platform.
        /// </summary>
        public object Key
        {
            // The key is the boxed integer identifier, so two templates with the same Id share one
            // key.
            get { return _id; }
        }

        #endregion

        #region Private data members

        /// <summary>
        /// The type of object.
        /// </summary>
        private AvailableObjectType _objectType;

        /// <summary>
        /// The format type of the POST.
        /// </summary>
        private AvailableApiPostFormatType _formatType;

        /// <summary>
        /// If true, the object is active.
        /// </summary>
        private bool _isActive;

        /// <summary>
        /// The change date (UTC).
        /// </summary>
        private DateTime _changeDate;

        /// <summary>
        /// The identifier.
        /// </summary>
        private int _id;

        /// <summary>
        /// The object identifier.
        /// </summary>
        private long _objectId;

        /// <summary>
        /// The format data.
        /// </summary>
        private string _formatData;

        /// <summary>
        /// The name.
        /// </summary>
        private string _name;
        
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor that initializes an object, sets all required and optional parameters to their default values.
        /// </summary>
        public FeederApiPushTemplate()
        {
        }

        /// <summary>
        /// Constructor that initializes an object based on its unique identifier, all other parameters are set to their default values.
        /// </summary>
        /// <param name="id">the unique identifier to use</param>
        public FeederApiPushTemplate(int id)
        {
            _id = id;
        }

        /// <summary>
        /// Constructor that initializes an object based on data from EF object.
        /// </summary>
        /// <param name="data">the EF object to use</param>
        public FeederApiPushTemplate(ApiPushTemplate data)
        {
            _id = data.Id;
            // Only the Active status type maps to true; every other status value makes the
            // template inactive.
            _isActive = data.StatusTypeId == (long)AvailableStatusType.Active;
            // The property setters are used for the strings so the trim and truncate rules apply
            // to data coming from the EF object; the other fields are assigned directly.
            FormatData = data.FormatData;
            _formatType = (AvailableApiPostFormatType)data.FormatTypeId;
            Name = data.Name;
            // A missing linked object identifier or object type becomes 0.
            _objectId = data.ObjectId.GetValueOrDefault();
            _objectType = (AvailableObjectType)data.ObjectTypeId.GetValueOrDefault();
            _changeDate = data.ChangeDate;
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Returns a dictionary of randomize parameters for a specified version.
        /// </summary>
        /// <param name="version">a data member version</param>
        /// <param name="parameters">current parameters dictionary</param>
        /// <returns>randomize parameters dictionary</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Returns the randomization parameters suited to the given version, using the version
            // key to mark the lower bound.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Check if the object data is valid to proceed with any type of object on this DataMember.
        /// </summary>
        /// <returns>true if the object data is valid</returns>
        public bool IsDataValid()
        {
            // An object is valid with a positive identifier; an inactive one needs nothing more,
            // while an active one also needs a non-empty name and a change date set away from
            // DateTime.MinValue. For example, Id 4 with IsActive false and no name is valid.
            return 0 < _id && (!_isActive || (!String.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
        }

        #endregion

        #region Public methods (IO)

        /// <inheritdoc />
        /// <summary>
        /// Writes an object into a JSON dictionary.
        /// </summary>
        /// <param name="writer">the writer to use</param>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyFormatData, _formatData)
                .AddEntry(JsonKeyFormatType, (long)_formatType)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyObjectId, _objectId)
                .AddEntry(JsonKeyObjectType, (long)_objectType);
        }

        /// <inheritdoc />
        /// <summary>
        /// Reads an object from a JSON dictionary, the object should already be constructed and certain parameters could be already set.
        /// </summary>
        /// <param name="reader">the reader to use</param>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var parser = new JsonDeserializer(reader);
            _changeDate = parser.GetDateTime(JsonKeyChangeDate);
            // Strings read from JSON go straight into the fields, so the trim and length limits of
            // the setters are not applied here.
            _formatData = parser.GetString(JsonKeyFormatData);
            // Both enum values are read as a single byte while Write stores them as long, so
            // values above 255 do not survive a round-trip.
            _formatType = (AvailableApiPostFormatType)parser.GetByte(JsonKeyFormatType);
            _id = parser.GetInt(JsonKeyId);
            _isActive = parser.GetBool(JsonKeyIsActive);
            _name = parser.GetString(JsonKeyName);
            _objectId = parser.GetLong(JsonKeyObjectId);
            _objectType = (AvailableObjectType)parser.GetByte(JsonKeyObjectType);
        }

        /// <inheritdoc />
        /// <summary>
        /// Writes an object into a disk archive.
        /// </summary>
        /// <param name="writer">the writer to use</param>
        public override void Write(System.IO.BinaryWriter writer)
        {
            // The base class writes its own header first, which includes the version read back
            // below, so it must run before any field of this class.
            base.Write(writer);

            var version = Version;
            // Versions 3 and up store every field as one BSON document built from the JSON Write
            // overload, so the fixed binary layout below is used only for versions 1 and 2.
            if (2 < version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
                return;
            }

            // The field order here is the on-disk layout for versions 1 and 2 and must match Read
            // exactly; reordering or inserting a field breaks every archive already written.
            writer.Write(_id);
            writer.Write((byte)_objectType);
            writer.Write(_objectId);
            writer.Write(_isActive);
            BinaryFileUtility.WriteVarString1(writer, _name);
            BinaryFileUtility.WriteVarString4(writer, _formatData);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
                    
            // The format type byte exists only from version 2 on, so a version 1 record ends right
            // after the change date.
            if (1 < version)
            {
                writer.Write((byte)_formatType);
            }

            // The end-of-record marker is written only on the versioned binary path; the BSON path
            // returns before reaching it, and Read returns at the same point.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <inheritdoc />
        /// <summary>
        /// Reads an object from a disk archive, the object should already be constructed and certain parameters could be already set.
        /// </summary>
        /// <param name="reader">the reader to use</param>
        public override void Read(System.IO.BinaryReader reader)
        {
            // The base header is read first because it restores Version, which chooses between the
            // BSON and the fixed binary layout.
            base.Read(reader);

            var version = Version;
            // This must mirror the write path: versions 3 and up are read back as BSON through the
            // JSON Read overload, and the fixed field order below applies only to versions 1 and
            // 2.
            if (2 < version)
            {
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();
            _objectType = (AvailableObjectType)reader.ReadByte();
            _objectId = reader.ReadInt64();
            _isActive = reader.ReadBoolean();
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            BinaryFileUtility.ReadVarString4(reader, ref _formatData);
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);

            // Version 1 records carry no format type, so they are loaded as JSON; version 2
            // overwrites this with the stored byte.
            _formatType = AvailableApiPostFormatType.Json;
            if (1 < version)
            {
                _formatType = (AvailableApiPostFormatType)reader.ReadByte();
            }
            
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
        #endregion

        #region Public methods (IMonitor)

        /// <inheritdoc />
        /// <summary>
        /// Gets (generate) content of the object specified, formats it based on a monitor format type.
        /// </summary>
        /// <param name="format">a monitor format type</param>
        /// <returns>generated content</returns>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var update = new HtmlWriter();
            update.TableKeyValueRecord("Version", Version);
            update.TableKeyValueRecord(JsonKeyId, _id);
            // The object type name is the row label; a 0 or negative object identifier shows as a
            // non-breaking space so the cell is not empty.
            update.TableKeyValueRecord(_objectType.ToString(), 0L < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
            update.TableKeyValueRecord("Is-Active?", _isActive);
            update.TableKeyValueRecord("Name", System.Net.WebUtility.HtmlEncode(_name));
            // A null format text shows as empty, and line breaks become HTML breaks so multi-line
            // bodies keep their layout in the monitor.
            update.TableKeyValueRecord("Format-Data", System.Net.WebUtility.HtmlEncode(_formatData ?? string.Empty).Replace("\n", "<br/>"));
            update.TableKeyValueRecord("Format-Type", _formatType);
            update.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.StandardDt1));
            return update.ToString();
        }

        #endregion

        #region Public methods (IEquatable)

        /// <summary>
        /// Compares two objects of this type for equality.
        /// </summary>
        /// <param name="other">another object to compare with this one</param>
        /// <returns>true if objects are equal</returns>
        public bool Equals(FeederApiPushTemplate other)
        {
            // Every stored field plus the base data must match, and strings compare by ordinal
            // value, so two null names count as equal.
            return
               base.Equals(other) &&
               _id.Equals(other._id) &&
               _objectId.Equals(other._objectId) && 
               _objectType.Equals(other._objectType) && 
               _isActive.Equals(other._isActive) && 
               _changeDate.Equals(other._changeDate) && 
               _formatType.Equals(other._formatType) && 
               string.Equals(_name, other._name) && 
               string.Equals(_formatData, other._formatData);
        }

        #endregion

        #region Public methods (IRandomize)

        /// <summary>
        /// Randomize the object parameters.
        /// </summary>
        /// <param name="parameters">a dictionary of randomization parameters (be creative and make good use of)</param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because it decides below whether a format type is
            // randomized, so older versions produce objects that round-trip through their own
            // layout.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // The object type is drawn from the values 5, 17 and 18 listed in the default
            // parameter.
            _objectType = (AvailableObjectType)RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
            // A monitor template gets no linked object identifier; every other object type draws
            // one between 1 and 10.
            _objectId = _objectType == AvailableObjectType.MonitorTemplate ? 0L : RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);
            FormatData = RandomizeUtility.RandomString(parameters, RandomizeFormatData);

            // Mirrors the binary read of version 1, which always yields JSON, so a randomized
            // version 1 object compares equal after a save and load.
            _formatType = AvailableApiPostFormatType.Json;
            if (1 < version)
            {
                _formatType = (AvailableApiPostFormatType)RandomizeUtility.RandomByte(parameters, RandomizeFormatType);
            }
        }
        #endregion
    }
}
