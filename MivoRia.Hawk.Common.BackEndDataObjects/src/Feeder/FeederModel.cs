/*
 * Holds one feeder record, made of an id, a name, a JSON specification, active and internal flags
 * and a change date, and moves it between storage forms. Records come from a database row, a copy,
 * or random generation driven by keyed RandomizeParameter defaults. The same fields go to and from
 * a key/value JSON map and a binary stream, which is laid out field by field for version 1 and as
 * BSON for later versions, and they are shown in HTML tables for monitor pages. Equals and Clone
 * cover all six fields, while IsDataValid checks a subset.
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
    /// <summary>
    /// Provides the back-end data model for the proxy test-node
    /// </summary>
    [Serializable]
    [DataContract]
    public class FeederModel : BaseVersionedData,
        ICloneable,
        IDataValidator,
        IEquatable<FeederModel>,
        IIsActive,
        IKey,
        IName,
        IRandomize,
        IMonitorHeaderContentFooterPivoted
    {
        /// <summary>
        /// The current version of this object
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// The class name associated with this object
        /// </summary>
        public const String ClassName = nameof(FeederModel);

        /// <summary>
        /// The randomize key for the version member
        /// </summary>
        public const String RandomizeVersionKey = ClassName + "." + nameof(Version);

        /// <summary>
        /// The randomize key for the change-date member
        /// </summary>
        public const String RandomizeChangeDateKey = ClassName + "." + nameof(ChangeDate);

        /// <summary>
        /// The randomize key for the name member
        /// </summary>
        public const String RandomizeNameKey = ClassName + "." + nameof(Name);

        /// <summary>
        /// The randomize key for the id member
        /// </summary>
        public const String RandomizeIdKey = ClassName + "." + nameof(Id);

        /// <summary>
        /// The randomize key for the is-active member
        /// </summary>
        public const String RandomizeIsActiveKey = ClassName + "." + nameof(IsActive);

        /// <summary>
        /// The randomize key for the is-internal member
        /// </summary>
        public const String RandomizeIsInternalKey = ClassName + "." + nameof(IsInternal);

        /// <summary>
        /// The randomize key for the specification member
        /// </summary>
        public const String RandomizeSpecificationKey = ClassName + "." + nameof(Specification);


        /// <summary>
        /// Short keys for the JSON map form; Read must use the same keys as Write for a round trip,
        /// and GetMonitorContent also uses the id key as a row label.
        /// </summary>
        private const String JsonKeyChangeDate = "CD";
        private const String JsonKeyId = "ID";
        private const String JsonKeyIsActive = "A";
        private const String JsonKeyIsInternal = "II";
        private const String JsonKeyName = "N";
        private const String JsonKeySpecification = "S";


        /// <summary>
        /// Default randomize parameters, each registered under one of the keys above, such as
        /// "FeederModel.Name"; the version default is fixed at the current version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion =
            new RandomizeParameter(RandomizeVersionKey, (byte)FeederModel.CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);

        private static readonly RandomizeParameter RandomizeName =
            new EnglishStringRandomizeParameter(RandomizeNameKey, 1, 10);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);

        /// <summary>
        /// IsActive is drawn from a list in which four of the five values are 1, and IsInternal
        /// from 0 and 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeIsActive =
            new RandomizeParameter(RandomizeIsActiveKey, new long[] { 1, 1, 1, 1, 0 });

        private static readonly RandomizeParameter RandomizeIsInternal =
            new RandomizeParameter(RandomizeIsInternalKey, new long[] { 0, 1 });

        private static readonly RandomizeParameter RandomizeSpecification =
            new EnglishStringRandomizeParameter(RandomizeSpecificationKey, 1, 10);

        /// <summary>
        /// Backing fields are read and written directly by serialization, equality, randomization
        /// and the constructors, all of which bypass the property setters.
        /// </summary>
        private DateTime _changeDate;
        private short _id;
        private bool _isActive;
        private bool _isInternal;
        private String _name;
        private String _specification;

        /// <summary>
        /// The time the data has been changed (updated/inserted)
        /// </summary>
        [IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set
            {
                _changeDate = value;
            }
        }

        /// <summary>
        /// The ID associated with this object
        /// </summary>
        [DataMember]
        public short Id
        {
            get { return _id; }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// The name of this test-node
        /// </summary>
        [DataMember]
        public String Name
        {
            get { return _name; }
            set
            {
                // Null becomes an empty string, and the value then goes through
                // ConfigParameter.SetMember with a limit of 255 under the name's randomize key.
                ConfigParameter.SetMember(ref _name, value ?? String.Empty, 255, RandomizeNameKey);
            }
        }

        /// <summary>
        /// The JSON encoded specification
        /// </summary>
        [DataMember]
        public String Specification
        {
            get { return _specification; }
            set
            {
                // Null becomes an empty string; any other value has its JSON whitespace removed
                // before it reaches SetMember with a limit of 8000, so the stored text is the
                // compacted form.
                if (null == value)
                {
                    value = String.Empty;
                }
                else
                {
                    value = JsonObject.RemoveWhiteSpacesInJson(value);
                }

                ConfigParameter.SetMember(ref _specification,value, 8000, RandomizeSpecificationKey);
            }
        }

        /// <summary>
        /// Is this feeder internal?
        /// </summary>
        [DataMember]
        public bool IsInternal
        {
            get
            {
                return _isInternal;
            }
            set
            {
                _isInternal = value;
            }
        }


        #region BaseVersionedData overrides

        /// <inheritdoc/>
        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        /// <inheritdoc/>
        public override int DictionaryCapacity
        {
            get
            {
                return 13;
            }
        }

        #endregion

        #region IIsActive implementation

        /// <inheritdoc/>
        [IgnoreDataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                _isActive = value;
            }
        }

        #endregion

        #region IKey Members

        /// <inheritdoc/>
        public Object Key
        {
            // The key is the boxed short id; a boxed Int32 with the same value does not equal it
            // under Object.Equals.
            get { return _id; }
        }

        #endregion


        /// <summary>
        /// Default Constructor.
        /// </summary>
        public FeederModel()
        {
        }

        /// <summary>
        /// Constructor with an id
        /// </summary>
        /// <param name="id">The id</param>
        public FeederModel(short id)
        {
            // Only the id is set and IsActive stays false, so IsDataValid accepts this record for
            // any positive id even without a name.
            _id = id;
        }

        /// <summary>
        /// Constructor with data from server.
        /// </summary>
        /// <param name="data">The test-node from the server</param>
        public FeederModel(Model data)
        {
            // Rows from the database are always marked active, and the fields are assigned
            // directly, bypassing the null handling, whitespace removal and length limits in the
            // Name and Specification setters.
            _isActive = true;
            _changeDate = data.ChangeDate;
            _name = data.Name;
            _id = data.Id;
            _isInternal = data.IsInternal;
            _specification = data.Specification;
        }

        /// <summary>
        /// The copy constructor
        /// </summary>
        /// <param name="copyFrom">The original to copy from</param>
        public FeederModel(FeederModel copyFrom)
        {
            // Copies each field declared here; all of them are value types or strings, so the copy
            // shares no mutable state of this class with the original.
            _changeDate = copyFrom._changeDate;
            _name = copyFrom._name;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _isInternal = copyFrom._isInternal;
            _specification = copyFrom._specification;
        }

        /// <summary>
        /// Utility method to ensure that all parameters are valid, this will generate an array of valid random parameters
        /// </summary>
        /// <param name="version">The version of the random parameters to return</param>
        /// <param name="parameters">Augments the existing parameters</param>
        /// <returns>An array of random parameters</returns>
        public static IDictionary<String, RandomizeParameter> GetVersionParameters(Byte version,
            IDictionary<String, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility with this class's current version and version key.
            return RandomizeUtility.GetVersionParameters(version, parameters, (byte)FeederModel.CurrentVersionValue,
                RandomizeVersionKey);
        }

        /// <summary>
        /// Verifies that the data are valid
        /// </summary>
        /// <returns>Tells whether the data are valid</returns>
        public Boolean IsDataValid()
        {
            // An id of zero or below is always invalid, so FeederModel(0) fails while
            // FeederModel(5) passes.
            if (0 >= _id)
            {
                return false;
            }

            // Only active records must have a non-empty name and a change date other than
            // DateTime.MinValue; an active record with an empty name fails here.
            if (_isActive)
            {
                if (String.IsNullOrEmpty(_name) || _changeDate.Equals(DateTime.MinValue))
                {
                    return false;
                }
            }

            return true;
        }

        #region ICloneable Interface

        /// <summary>
        /// Deep clones this test-node
        /// </summary>
        /// <returns>A clone of the test-node</returns>
        public Object Clone()
        {
            // Delegates to the copy constructor.
            return new FeederModel(this);
        }

        #endregion

        #region BinaryReaderWriter overrides

        /// <inheritdoc/>
        public override void Write(IDictionary<String, JsonObject> writer)
        {
            // Entries are written under the short keys, each with the same default that Read uses
            // for that key, and the specification is compacted again before writing.
            JsonSerializationBuilder storeWriter = new JsonSerializationBuilder(writer);

            storeWriter.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
                .AddEntry(JsonKeyId, _id, (short)0)
                .AddEntry(JsonKeyIsActive, _isActive, false)
                .AddEntry(JsonKeyIsInternal, _isInternal, false)
                .AddEntry(JsonKeyName, _name)
                .AddEntry(JsonKeySpecification, JsonObject.RemoveWhiteSpacesInJson(_specification));
        }

        /// <inheritdoc/>
        public override void Read(IDictionary<String, JsonObject> reader)
        {
            // Missing keys fall back to the defaults shown; the strings are stored as read,
            // without passing through the setters.
            JsonDeserializer storeReader = new JsonDeserializer(reader);

            _changeDate = storeReader.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _id = storeReader.GetShort(JsonKeyId, 0);
            _isActive = storeReader.GetBool(JsonKeyIsActive, false);
            _isInternal = storeReader.GetBool(JsonKeyIsInternal, false);
            _name = storeReader.GetString(JsonKeyName);
            _specification = storeReader.GetString(JsonKeySpecification);

        }

        /// <inheritdoc/>
        public override void Write(BinaryWriter writer)
        {
            // The base data is written first, and Read calls base.Read first, so both sides keep
            // the same order.
            base.Write(writer);

            var version = Version;
            // Versions above 1 write the whole object as BSON; version 1 writes fixed fields in
            // the order Read expects: change date, name, id as Int16, the two flags,
            // specification, then an end-of-record marker.
            if (1 < version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                BinaryFileUtility.WriteDateTime(writer, _changeDate);
                BinaryFileUtility.WriteVarString1(writer, _name);
                writer.Write(_id);
                writer.Write(_isActive);
                writer.Write(_isInternal);
                BinaryFileUtility.WriteVarString2(writer, JsonObject.RemoveWhiteSpacesInJson(_specification));
                BinaryFileUtility.WriteEndOfRecord(writer);
            }
        }

        /// <inheritdoc/>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var version = Version;
            if (1 < version)
            {
                // The BSON form holds the whole record, so the field-by-field reading below is
                // skipped.
                JsonObject.ReadBson(this, reader);
                return;
            }

            // Must match Write's version 1 order exactly; changing the order on either side shifts
            // every later field.
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            _id = reader.ReadInt16();
            _isActive = reader.ReadBoolean();
            _isInternal = reader.ReadBoolean();
            BinaryFileUtility.ReadVarString2(reader, ref _specification);
            BinaryFileUtility.ReadEndOfRecord(reader);

        }

        #endregion

        #region IMonitorQuery BaseVersionedData overrides

        /// <inheritdoc/>
        public override String GetMonitorContent(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            // Labels the id row with the JSON key text and renders the specification through
            // GetJsonSpecification, so a derived class can change what is shown.
            htmlWriter.TableKeyValueRecord(nameof(Version), Version);
            htmlWriter.TableKeyValueRecord(JsonKeyId, _id);
            htmlWriter.TableKeyValueRecord(nameof(Name), _name);
            htmlWriter.TableKeyValueRecord("Is-Internal", _isInternal);
            htmlWriter.TableKeyValueRecord(nameof(Specification), this.GetJsonSpecification(format));
            htmlWriter.TableKeyValueRecord("Change-Date (UTC)",
                _changeDate.GetString(DateTimeUtility.Format.DateTimeF));

            return htmlWriter.ToString();
        }

        #endregion

        #region IMonitorHeaderContentFooterPivoted implementation

        /// <inheritdoc/>
        public String GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();
            
            // Opens a table and its header row; the column order must match the cells that
            // GetMonitorContentPivoted writes for each record.
            htmlWriter.Table().Tr().Th(JsonKeyId).Th(nameof(Name)).Th("Is-Internal").Th(nameof(Specification)).TrEnd();

            return htmlWriter.ToString();

        }

        /// <inheritdoc/>
        public String GetMonitorContentPivoted(MonitorFormat format)
        {
            var htmlWriter = new HtmlWriter();

            // Shows the raw specification rather than the GetJsonSpecification result used by
            // GetMonitorContent.
            htmlWriter.Tr().Td(_id).Td(_name).Td(_isInternal).Td(_specification).TrEnd();

            return htmlWriter.ToString();
        }
            
        #endregion

        #region IEquatable implementation

        /// <inheritdoc/>
        public bool Equals(FeederModel other)
        {
            // Compares the base data and then all six fields, including ChangeDate and IsActive,
            // which are marked IgnoreDataMember; the static string comparisons are ordinal and
            // treat two nulls as equal.
            var eq =
            base.Equals(other) &&
            _changeDate.Equals(other._changeDate) &&
            string.Equals(_name, other._name) &&
            _id.Equals(other._id) &&
            _isActive.Equals(other._isActive) &&
            _isInternal.Equals(other._isInternal) &&
            string.Equals(_specification, other._specification);

            return eq;
        }
        #endregion

        #region IRandomize implementation

        /// <inheritdoc/>
        public void Randomize(IDictionary<String, RandomizeParameter> parameters)
        {
            // The version is randomized first, then each field comes from RandomizeUtility with
            // its matching default parameter.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            _name = RandomizeUtility.RandomString(parameters, RandomizeName);
            _id = RandomizeUtility.RandomShort(parameters, RandomizeId);
            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _isInternal = RandomizeUtility.RandomBoolean(parameters, RandomizeIsInternal);
            _specification = RandomizeUtility.RandomString(parameters, RandomizeSpecification);
        }

        #endregion

        #region Virtual functions

        /// <summary>
        /// Virtual function that is called to deriving classes to dervie the JSON string to apply to this
        /// </summary>
        /// <param name="format">The format of the JSON</param>
        /// <returns>The JSON to apply to the data</returns>
        protected virtual String GetJsonSpecification(MonitorFormat format)
        {
            // The base behavior returns the stored specification unchanged and ignores the format.
            return _specification;
        }

        #endregion

    }
}
