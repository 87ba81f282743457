/*
 * Holds one event record (id, alias, name, change date, active flag and an optional object
 * reference made of a type and an id) that can be built from a GlimpseEvent entity, copied, read
 * from storage or filled with random test values. The JSON form is a dictionary with short keys,
 * and the binary form writes the base class data first and then that same dictionary as BSON, so
 * JSON Read and Write define both formats. The monitor methods render the record as HTML, either
 * as a key/value table or as one row under a pivoted header. Alias and Name go through their
 * setters when loaded from outside, while the copy constructor assigns fields directly.
 */
using System;
using System.Collections.Generic;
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
    public class FeederGlimpseEvent : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederGlimpseEvent>, IIsActive, IKey,
        IMonitorHeaderContentFooterPivoted, IMonitorHeaderPivoted, IMonitorHeader, IMonitorContentPivoted, IMonitorContent, IMonitorFooter, IName, IRandomize
    {
        #region Const

        public const byte CurrentVersionValue = 1;
        public const string ClassName = "FeederGlimpseEvent";
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAliasKey = ClassName + ".Alias";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectdId";
        public const string RandomizeObjectTypeKey = ClassName + ".ObjectType";

        /// <summary>
        /// Short keys used by the JSON Write and Read pair. Renaming one breaks reading of data
        /// already stored under the old key. JsonKeyId also serves as the ID label in the monitor
        /// output.
        /// </summary>
        const string JsonKeyAlias = "S";
        const string JsonKeyChangeDate = "CD";
        const string JsonKeyId = "ID";
        const string JsonKeyIsActive = "A";
        const string JsonKeyName = "N";
        const string JsonKeyObjectId = "OID";
        const string JsonKeyObjectType = "OT";

        /// <summary>
        /// Version can only ever be CurrentVersionValue, because the list holds that single value.
        /// </summary>
        static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
        static readonly RandomizeParameter RandomizeAlias = new EnglishStringRandomizeParameter(RandomizeAliasKey, 1, 10);
        static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);
        static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 100L);
        /// <summary>
        /// The candidate list holds four 1s and one 0, so a random record is more often active than
        /// inactive when values are drawn evenly from the list.
        /// </summary>
        static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, new long[] { 1, 1, 1, 1, 0 });
        static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 5, 20);
        static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1L, 1000L);
        /// <summary>
        /// Only Null and Feeder are offered as random object types, which matches the Feeder-only
        /// branch in Randomize.
        /// </summary>
        static readonly RandomizeParameter RandomizeObjectType = new RandomizeParameter(RandomizeObjectTypeKey, new long[] { (long)AvailableObjectType.Null, (long)AvailableObjectType.Feeder });

        #endregion // Const

        #region Fields

        private AvailableObjectType _objectType;
        private long? _objectId;
        private bool _isActive;
        private DateTime _changeDate;
        private int _id;
        private string _alias;
        private string _name;

        #endregion // Fields

        #region Properties

        [DataMember]
        public string Alias
        {
            get { return _alias; }
            // A null value is stored as an empty string. The value is passed with a length of 32
            // and the NOTNULL option.
            set { ConfigParameter.SetMember(ref _alias, value ?? string.Empty, 32, RandomizeNameKey, ConfigParameter.SetMemberOptions.NOTNULL); }
        }

        /// <summary>
        /// Excluded from data contract serialization, but still written by the JSON Write method.
        /// </summary>
        [IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Boxes the int id, so callers comparing keys get an object of type int.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            // A null value is stored as an empty string, and the value is passed with a length of
            // 64.
            set { ConfigParameter.SetMember(ref _name, value ?? string.Empty, 64, RandomizeNameKey); }
        }

        [DataMember]
        public long? ObjectId
        {
            get { return _objectId; }
            set { _objectId = value; }
        }

        [DataMember]
        public AvailableObjectType ObjectType
        {
            get { return _objectType; }
            set { _objectType = value; }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }


        #endregion // Properties

        #region Constructors

        public FeederGlimpseEvent()
        {
        }

        public FeederGlimpseEvent(int id)
        {
            this._id = id;
        }

        /// <summary>
        /// The record counts as active only when the entity's StatusTypeId is exactly 0; any other
        /// status makes it inactive. A null ObjectTypeId becomes enum value 0 through
        /// GetValueOrDefault. Alias and Name use their setters here, so null becomes an empty
        /// string.
        /// </summary>
        public FeederGlimpseEvent(GlimpseEvent data)
        {
            Alias = data.Alias;
            _changeDate = data.ChangeDate;
            _id = data.Id;
            _isActive = data.StatusTypeId == 0;
            Name = data.Name;
            _objectId = data.ObjectId;
            _objectType = (AvailableObjectType) data.ObjectTypeId.GetValueOrDefault();
        }

        /// <summary>
        /// Copies the fields directly without the setters. Base class state such as Version is not
        /// copied here.
        /// </summary>
        public FeederGlimpseEvent(FeederGlimpseEvent copyFrom)
        {
            _alias = copyFrom._alias;
            _changeDate = copyFrom._changeDate;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _name = copyFrom._name;
            _objectId = copyFrom._objectId;
            _objectType = copyFrom._objectType;
        }

        #endregion // Constructors

        #region Methods

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// For example, a record with Id 5, Name "x" and a default ChangeDate fails, because
        /// DateTime.MinValue counts as unset. Id 0 or a negative Id also fails, as does an empty
        /// Name. Alias and the object reference are not checked.
        /// </summary>
        public bool IsDataValid()
        {
            return 0 < _id && !string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue);
        }

        #endregion //Methods

        #region ICloneable Members

        public object Clone()
        {
            return new FeederGlimpseEvent(this);
        }

        #endregion

        #region IJsonWriteRead Members

        /// <summary>
        /// ObjectType is written as a long, and a null ObjectId is passed to the builder as is.
        /// Every field is written, including the IgnoreDataMember ones.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            new JsonSerializationBuilder(writer)
                .AddEntry(JsonKeyAlias, _alias)
                .AddEntry(JsonKeyChangeDate, _changeDate)
                .AddEntry(JsonKeyId, _id)
                .AddEntry(JsonKeyIsActive, _isActive)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeyObjectId, _objectId)
                .AddEntry(JsonKeyObjectType, (long) _objectType);
        }

        /// <summary>
        /// Alias and Name go through their setters, so null input is stored as an empty string.
        /// Read must use the same keys as Write for a round trip.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer json = new JsonDeserializer(reader);
            Alias = json.GetString(JsonKeyAlias);
            _changeDate = json.GetDateTime(JsonKeyChangeDate);
            _id = json.GetInt(JsonKeyId);
            _isActive = json.GetBool(JsonKeyIsActive);
            Name = json.GetString(JsonKeyName);
            _objectId = json.GetLongNullable(JsonKeyObjectId);
            _objectType = (AvailableObjectType) json.GetInt(JsonKeyObjectType);
        }

        #endregion

        #region IReadWrite Members

        /// <summary>
        /// The base class data comes first. Read reads in that same order, so the two methods must
        /// change together.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            JsonObject.WriteBson(this, writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            JsonObject.ReadBson(this, reader);
        }

        #endregion

        #region IMonitorContent Members

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            html.TableKeyValueRecord("Version", Version);
            html.TableKeyValueRecord(JsonKeyId, _id);
            // With no object id, or with type Null, a "System" row with a non-breaking space is
            // shown. Otherwise the label is built from the type name plus "-ID". Only Feeder ids
            // become a monitor anchor to FeederDivisionJob; other types show the plain number.
            if(!_objectId.HasValue || _objectType.Equals(AvailableObjectType.Null)) html.TableKeyValueRecord("System", "&nbsp;");
            else html.TableKeyValueRecord(string.Format("{0}-ID", _objectType), _objectType.Equals(AvailableObjectType.Feeder)
                ? MonitorQuerySingleton.GetMonitorAnchor(FeederDivisionJob.Instance, _objectId.Value)
                : _objectId.Value.ToString());
            html.TableKeyValueRecord("Alias", _alias);
            html.TableKeyValueRecord("Name", _name);
            html.TableKeyValueRecord("Change-Date (UTC)", _changeDate);
            return html.ToString();
        }

        #endregion

        #region IMonitorHeaderPivoted Members

        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Opens the table and writes one header row. The rows from GetMonitorContentPivoted
            // are meant to follow it, and no closing table tag is written here.
            html.Table().Tr()
                .Th(JsonKeyId)
                .Th("Alias")
                .Th("Name")
                .TrEnd();
            return html.ToString();
        }

        #endregion // IMonitorHeaderPivoted Members

        #region IMonitorContentPivoted Members

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // Writes only a row whose three cells match the three header columns from
            // GetMonitorHeaderPivoted.
            html.Tr()
                .Td(_id)
                .Td(_alias)
                .Td(_name)
                .TrEnd();
            return html.ToString();
        }

        #endregion //IMonitorContentPivoted Members
        #region IEquatable<FeederGlimpseEvent> Members

        public bool Equals(FeederGlimpseEvent other)
        {
            // The base comparison runs first, so records whose base class data differs are unequal
            // even when every field here matches. ObjectUtility.Equals is used to compare the
            // nullable ObjectId.
            bool result = base.Equals(other)
                          && _changeDate.Equals(other._changeDate)
                          && _id.Equals(other._id)
                          && _isActive.Equals(other._isActive)
                          && string.Equals(_alias, other._alias)
                          && string.Equals(_name, other._name)
                          && _objectType.Equals(other._objectType)
                          && ObjectUtility.Equals(_objectId, other._objectId)
                ;
            return result;
        }

        #endregion


        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Version is drawn first, and the remaining values follow from the same parameter
            // dictionary.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            Alias = RandomizeUtility.RandomString(parameters, RandomizeAlias);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            // Name is assigned straight to the field, so the Name setter with its length 64 is not
            // applied here, unlike Alias just above.
            _name = RandomizeUtility.RandomString(parameters, RandomizeName);
            // The type is drawn as a byte and cast to the enum.
            _objectType = (AvailableObjectType) RandomizeUtility.RandomByte(parameters, RandomizeObjectType);
            // Only Feeder records get an object id, drawn from 1 to 1000 by default. Every other
            // type gets null, so the monitor output shows the "System" row for it.
            if(_objectType.Equals(AvailableObjectType.Feeder))
            {
                _objectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
            }
            else
            {
                _objectId = null;
            }
        }

        #endregion
    }
}
