/*
 * Holds one glimpse provider record: an integer id, a name, an active flag and a change date. It
 * can be built from a `GlimpseProvider` entity, copied from another instance, or filled with
 * random values. It writes and reads itself in two ways: as a JSON dictionary with short keys, or
 * in binary form. In binary form, any version above 1 goes through `JsonObject` BSON, and version
 * 1 uses a fixed field-by-field layout. `IsDataValid` always needs a positive id, and an active
 * record also needs a name and a change date. The monitor methods render these fields as HTML
 * key/value rows or as pivoted table rows.
 */
using System;
using System.Collections.Generic;
using System.IO;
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

    [DataContract]
    [Serializable]
    public class FeederGlimpseProvider : BaseVersionedData, ICloneable, IDataValidator, IEquatable<FeederGlimpseProvider>,
        IIsActive, IKey, IName, IRandomize, IMonitorHeaderContentFooterPivoted
    {
        /// <summary>
        /// With the current value of 2, the binary `Write` and `Read` both take the BSON branch,
        /// because they test for a version above 1. The field-by-field layout is only used for
        /// version 1 data.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        public const string ClassName = "FeederGlimpseProvider";

        /// <summary>
        /// These keys become names such as "FeederGlimpseProvider.Name". `Randomize` looks up
        /// values under them, and the `Name` setter also passes `RandomizeNameKey` to
        /// `ConfigParameter.SetMember`.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeNameKey = ClassName + ".Name";

        /// <summary>
        /// These short keys are what the dictionary `Write` and `Read` agree on. Renaming one means
        /// data written earlier can no longer be read back under that field. `JsonKeyId` also
        /// serves as the "ID" label in the monitor output.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyName = "N";

        /* Random parameters. */
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0L, 100L);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1L, 1L, 1L, 1L, 0L);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);

        /* Class member variables. */
        private bool _isActive;
        private DateTime _changeDate;
        private int _id;
        private string _name;


        /// <summary>
        /// `ChangeDate` and `IsActive` are excluded from `DataContract` serialization. They are
        /// still included by the JSON-dictionary and binary `Write`/`Read`.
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

        [DataMember]
        public string Name
        {
            get { return _name; }
            set
            {
                // A null name is stored as an empty string before `SetMember` applies the 255
                // argument and the randomize key. The constructors and `Read` assign `_name`
                // directly, so they skip this setter.
                ConfigParameter.SetMember(ref _name, value ?? string.Empty, 255,
                    RandomizeNameKey, ConfigParameter.SetMemberOptions.None);
            }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        /// <summary>
        /// Returns `_id` boxed as an object, so two records with the same id have equal keys.
        /// </summary>
        public object Key
        {
            get { return _id; }
        }

        /// <summary>
        /// All fields keep their defaults here. Because `_id` stays 0, `IsDataValid` returns false
        /// until an id is set.
        /// </summary>
        public FeederGlimpseProvider()
        {
            // Nothing to do.
        }

        public FeederGlimpseProvider(int id)
        {
            _id = id;
        }

        /// <summary>
        /// The active flag is always set to true, whatever state the entity is in. The other three
        /// fields are taken from the entity.
        /// </summary>
        public FeederGlimpseProvider(GlimpseProvider data)
        {
            _isActive = true;
            _changeDate = data.ChangeDate;
            _id = data.Id;
            _name = data.Name;
        }
        
        /// <summary>
        /// Copies only this class's four fields. Base-class state comes from the base default
        /// constructor, and `Clone` relies on this constructor.
        /// </summary>
        public FeederGlimpseProvider(FeederGlimpseProvider copyFrom)
        {
            _changeDate = copyFrom._changeDate;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _name = copyFrom._name;
        }


        /// <summary>
        /// Hands the requested version to `RandomizeUtility`, together with `CurrentVersionValue`
        /// and the version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }


        /// <summary>
        /// Example: id 5, inactive, null name is valid. Id 5, active, empty name is invalid. Id 5,
        /// active, name "x", `ChangeDate` equal to `DateTime.MinValue` is invalid. Id 0 is invalid
        /// in every case.
        /// </summary>
        public bool IsDataValid()
        {
            return (0 < _id) &&
                (!_isActive ||
                (!string.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue)));
        }

        #region ICloneable Members

        public object Clone()
        {
            return new FeederGlimpseProvider(this);
        }

        #endregion

        #region BaseVersionedData implementation

        /// <summary>
        /// The change date and the active flag are passed defaults (`default(DateTime)` and false),
        /// but id and name are passed none. `Read` uses the same four keys, and falls back to
        /// `default(DateTime)` for the change date.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            // Version is not serialized via anything but the @version tag.

            var json = new JsonSerializationBuilder(writer);

            json.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime));
            json.AddEntry(JsonKeyId, _id);
            json.AddEntry(JsonKeyIsActive, _isActive, false);
            json.AddEntry(JsonKeyName, _name);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            // Version is not serialized via anything but the @version tag.

            var json = new JsonDeserializer(reader);

            _changeDate = json.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _id = json.GetInt(JsonKeyId);
            _isActive = json.GetBool(JsonKeyIsActive);
            _name = json.GetString(JsonKeyName);
        }

        public override void Write(BinaryWriter writer)
        {
            // The base class writes its part first. `Version` is only tested afterwards, so the
            // layout chosen below must match the one that `Read` chooses after `base.Read`.
            base.Write(writer);

            var version = Version;
            if (1 < version)
            {
                JsonObject.WriteBson(this, writer, true);
                return;
            }

            // Version-1 layout, in this order: date, Int32 id, Boolean flag, string, end-of-record
            // marker. `Read` consumes the fields in exactly this order, so the two methods must
            // change together.
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            writer.Write(_id);
            writer.Write(_isActive);
            BinaryFileUtility.WriteVarString1(writer, _name);
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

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


        #region IMonitorQuery Members

        /// <summary>
        /// Lists version, id, name and change date. The active flag is not shown.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var result = new HtmlWriter();
            
            result.TableKeyValueRecord("Version", Version);
            result.TableKeyValueRecord(JsonKeyId, _id);
            result.TableKeyValueRecord("Name", _name);
            result.TableKeyValueRecord("Change-Date (UTC)", _changeDate);
            return result.ToString();
        }

        #endregion
        #region IMonitorHeaderContentFooter Members

        /// <summary>
        /// The header row's two columns (id, name) must stay in the same order as the cells that
        /// `GetMonitorContentPivoted` writes for each record.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var result = new HtmlWriter();

            result.Table()
                .Tr().Th(JsonKeyId).Th("Name").TrEnd();

            return result.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var result = new HtmlWriter();

            result.Tr().Td(_id).Td(_name).TrEnd();

            return result.ToString();
        }

        #endregion

        #region IEquatable<FeederGlimpseProvider>

        /// <summary>
        /// Checks base-class state first, then all four fields. `string.Equals` is ordinal and
        /// treats null and empty as different, so a name read from data can differ from one set
        /// through the `Name` setter.
        /// </summary>
        public bool Equals(FeederGlimpseProvider other)
        {
            var allEqual = base.Equals(other)
                && _changeDate.Equals(other._changeDate)
                && _id.Equals(other._id)
                && _isActive.Equals(other._isActive)
                && string.Equals(_name, other._name);

            return allEqual;
        }

        #endregion

        #region IRandomize implementation

        /// <summary>
        /// Each field, including `Version`, is taken from `RandomizeUtility` using the parameters
        /// dictionary and that field's static parameter.
        /// </summary>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _name = RandomizeUtility.RandomString(parameters, RandomizeName);
        }

        #endregion
    }
}
