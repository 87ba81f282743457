/*
 * Holds one synthetic monitor package: its id, name, active flag, owning object type and id,
 * jobs-per-core and monitor-type overrides, change date, up to five monitor-set ids, and three
 * storage periods in days. An instance can be built from the entity-framework row and written to
 * or read from a JSON dictionary or a binary stream. In the binary form, versions 1 and 2 are
 * written field by field and version 3 and up go through BSON. It can also render itself as HTML
 * monitor rows, compare itself field by field, and fill itself with random values for tests. The
 * setters for jobs-per-core, name and storage days pass values through limits, but every Read
 * method assigns the fields directly. The limits therefore apply only to values set through
 * properties, the entity constructor and Randomize.
 */
using System;
using System.Collections.Generic;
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
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Data contract members are the public properties, while the JSON and binary paths below work
    /// on the private fields and their own key names.
    /// </summary>
    [DataContract]
    public class FeederSyntheticMonitorPackage : BaseVersionedData, IDataValidator, IEquatable<FeederSyntheticMonitorPackage>, IIsActive, IKey, IMonitorContentPivoted, IMonitorContent, IName, IRandomize
    {
        /// <summary>
        /// Binary Write and Read switch to BSON for any version above 2, so raising this value
        /// changes the binary layout only if new branches are added for it.
        /// </summary>
        public const byte CurrentVersionValue = 3;
        /// <summary>
        /// CountMonitorSets caps what is written and shown at this many ids, and AddMonitorSetId
        /// uses it to decide whether one more id fits.
        /// </summary>
        public const byte MaxMonitorSets = 5;
        public const string ClassName = "FeederSyntheticMonitorPackage";
        /// <summary>
        /// Each key is ClassName plus a member suffix, and the key is used to look up the matching
        /// entry in the parameter dictionary passed to Randomize.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeJobsPerCoreOtherKey = ClassName + ".JobsPerCoreOther";
        public const string RandomizeMonitorTypeBitFlagsOtherKey = ClassName + ".MonitorTypeBitFlagsOther";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
        public const string RandomizeObjectTypeKey = ClassName + ".ObjectType";
        public const string RandomizeStorageDaysCaptureDataKey = ClassName + ".StorageDaysCaptureData";
        public const string RandomizeStorageDaysReportDataKey = ClassName + ".StorageDaysReportData";
        public const string RandomizeStorageDaysWaterfallDataKey = ClassName + ".StorageDaysWaterfallData";

        /// <summary>
        /// By default a randomized instance carries the current version, so the version-3 branches
        /// are the ones exercised unless the dictionary overrides this key.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 1, 100);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 100);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeJobsPerCoreOther = new RandomizeParameter(RandomizeJobsPerCoreOtherKey, 0, 0, 0, 0, 0, 1, 2, 4, 8, 16);
        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlagsOther = new RandomizeParameter(RandomizeMonitorTypeBitFlagsOtherKey, 1L, Int32.MaxValue);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.FirstUpper, 8, 24);
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
        /// <summary>
        /// The enum values are cast to int because these parameter constructors take integers, and
        /// Randomize reads the chosen value back as a byte before casting it to
        /// AvailableObjectType.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectType = new RandomizeParameter(RandomizeObjectTypeKey, 0, 0, 0, (int) AvailableObjectType.Agent, (int) AvailableObjectType.SyntheticMonitorSet);
        private static readonly RandomizeParameter RandomizeStorageDaysCaptureData = new RandomizeParameter(RandomizeStorageDaysCaptureDataKey, 5, 10, 20, 30, 60, 100);
        private static readonly RandomizeParameter RandomizeStorageDaysReportData = new RandomizeParameter(RandomizeStorageDaysReportDataKey, 30, 100, 365, 1100);
        private static readonly RandomizeParameter RandomizeStorageDaysWaterfallData = new RandomizeParameter(RandomizeStorageDaysWaterfallDataKey, 10, 30, 60, 100);

        /// <summary>
        /// DefaultInt of these limits supplies the storage values for version-1 records in binary
        /// Read and in Randomize, where no stored or drawn value exists.
        /// </summary>
        private static readonly ConfigParameterIntegerLimits JobsPerCoreLimits = new ConfigParameterIntegerLimits(0, 0, 16);
        private static readonly ConfigParameterIntegerLimits StorageDaysCaptureDataLimits = new ConfigParameterIntegerLimits(30, 5, 100);
        private static readonly ConfigParameterIntegerLimits StorageDaysReportDataLimits = new ConfigParameterIntegerLimits(1100, 30, 4000);
        public static readonly ConfigParameterIntegerLimits StorageDaysWaterfallDataLimits = new ConfigParameterIntegerLimits(100, 10, 400);

        /// <summary>
        /// Write and Read of the JSON dictionary share these keys, and the BSON form for version 3
        /// uses the same dictionary, so renaming a key stops older data from being read. SD is
        /// capture data and S is report data, so they must not be swapped.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyJobsPerCoreOther = "JP";
        private const string JsonKeyListMonitorSetIds = "LM";
        private const string JsonKeyMonitorTypeBitFlagsOther = "MT";
        private const string JsonKeyName = "N";
        private const string JsonKeyObjectId = "OI";
        private const string JsonKeyObjectType = "OT";
        private const string JsonKeyStorageDaysCaptureData = "SD";
        private const string JsonKeyStorageDaysReportData = "S";
        private const string JsonKeyStorageDaysWaterfallData = "SDW";

        private bool _isActive;
        private AvailableObjectType _objectType;
        private byte _jobsPerCoreOther;
        private DateTime _changeDate;
        private int _id;
        private int? _objectId;
        private long? _monitorTypeBitFlagsOther;
        /// <summary>
        /// The list starts with room for MaxMonitorSets ids but is not bounded by it. Binary Read
        /// clears and refills this instance, while JSON Read and the setter replace it.
        /// </summary>
        private List<int> _listMonitorSetIds = new List<int>(MaxMonitorSets);
        private string _name;
        private short _storageDaysReportData;
        private short _storageDaysWaterfallData;
        private short _storageDaysCaptureData;

        [DataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        public byte CountMonitorSets
        {
            // The list can hold more ids than MaxMonitorSets if it came through the setter or JSON
            // Read, and this cap keeps the count byte in range. For example, 7 ids yield 5, and
            // binary Write and the monitor pages then use only the first 5.
            get { return (byte) Math.Min(MaxMonitorSets, _listMonitorSetIds.Count); }
        }

        [DataMember]
        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public byte JobsPerCoreOther
        {
            get { return _jobsPerCoreOther; }
            // The limits are applied here, but the JSON and binary Read paths write
            // _jobsPerCoreOther directly and skip this check.
            set { _jobsPerCoreOther = JobsPerCoreLimits.Validate(value); }
        }

        [DataMember]
        public List<int> ListMonitorSetIds
        {
            get { return _listMonitorSetIds; }
            // The setter takes the list as given, so contract serializers hand over the ids they
            // read.
            set { _listMonitorSetIds = value; }
        }

        [DataMember]
        public Nullable<Int64> MonitorTypeBitFlagsOther
        {
            get { return _monitorTypeBitFlagsOther; }
            set { _monitorTypeBitFlagsOther = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            // The 128 limit and the trim and nullable options apply only through this setter,
            // which Randomize and callers use. The constructors and the Read paths assign _name
            // directly.
            set { ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey, ConfigParameter.SetMemberOptions.IsNullable | ConfigParameter.SetMemberOptions.TrimStartEnd); }
        }

        [DataMember]
        public Nullable<int> ObjectId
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

        [DataMember]
        public short StorageDaysCaptureData
        {
            get { return _storageDaysCaptureData; }
            set { _storageDaysCaptureData = StorageDaysCaptureDataLimits.Validate(value); }
        }

        [DataMember]
        public short StorageDaysReportData
        {
            get { return _storageDaysReportData; }
            set { _storageDaysReportData = StorageDaysReportDataLimits.Validate(value); }
        }

        [DataMember]
        public short StorageDaysWaterfallData
        {
            get { return _storageDaysWaterfallData; }
            set { _storageDaysWaterfallData = StorageDaysWaterfallDataLimits.Validate(value); }
        }

        public override byte CurrentVersion
        {
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 23; }
        }

        [DataMember]
        public bool IsActive
        {
            get { return _isActive; }
            set { _isActive = value; }
        }

        public object Key
        {
            // Boxes the int id, so two keys of equal ids compare equal through object.Equals but
            // are not the same reference.
            get { return _id; }
        }

        public FeederSyntheticMonitorPackage()
        {
        }

        /// <summary>
        /// Only the id is set, so the storage days stay 0 rather than the limits' defaults. The
        /// name stays null, which IsDataValid accepts only while the package is inactive.
        /// </summary>
        public FeederSyntheticMonitorPackage(int id)
        {
            _id = id;
        }

        /// <summary>
        /// A StatusTypeId of 0 counts as active, and any other status counts as inactive. A missing
        /// ObjectTypeId becomes type 0.
        /// </summary>
        public FeederSyntheticMonitorPackage(MivoRia.Hawk.Common.DataObjectsEF.SyntheticMonitorPackage data)
        {
            // The monitor-set ids are not taken from the row, so a package built here starts with
            // none until AddMonitorSetId or the setter fills it.
            _listMonitorSetIds = new List<int>(MaxMonitorSets);
            _id = data.Id;
            _name = data.Name;
            _isActive = (0 == data.StatusTypeId);
            _objectId = data.ObjectId;
            _objectType = (AvailableObjectType) data.ObjectTypeId.GetValueOrDefault();
            // The jobs and storage values go through their validating setters, while the other
            // columns are copied into the fields as they are.
            JobsPerCoreOther = data.JobsPerCoreOther.GetValueOrDefault();
            _monitorTypeBitFlagsOther = data.MonitorTypeBitFlagsOther;
            _changeDate = data.ChangeDate;
            StorageDaysCaptureData = data.StorageDaysCaptureData;
            StorageDaysReportData = data.StorageDaysReportData;
            StorageDaysWaterfallData = data.StorageDaysWaterfallData;
        }

        /// <summary>
        /// Trims or adjusts a randomize parameter dictionary for the given version, with this
        /// class's current version and version key supplied to the shared utility.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// A positive id is always required. An active package must also have a non-empty name and
        /// a change date other than DateTime.MinValue, while an inactive one does not. For example,
        /// an inactive package with id 5 and a null name is valid, but the same package marked
        /// active is not.
        /// </summary>
        public bool IsDataValid()
        {
            var valid = (0 < _id);
            if (valid && _isActive)
            {
                valid = (0 < _id && !String.IsNullOrEmpty(_name) && !_changeDate.Equals(DateTime.MinValue));
            }
            return valid;
        }

        /// <summary>
        /// The object type is written as an int but read back as a byte in Read, so only values up
        /// to 255 survive the round trip.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var builder = new JsonSerializationBuilder(writer);
            builder.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
                   .AddEntry(JsonKeyId, _id)
                   .AddEntry(JsonKeyIsActive, _isActive)
                   .AddEntry(JsonKeyJobsPerCoreOther, _jobsPerCoreOther)
                   .AddEntry(JsonKeyListMonitorSetIds, _listMonitorSetIds)
                   .AddEntry(JsonKeyMonitorTypeBitFlagsOther, _monitorTypeBitFlagsOther)
                   .AddEntry(JsonKeyName, _name)
                   .AddEntry(JsonKeyObjectId, _objectId, default(int?))
                   .AddEntry(JsonKeyObjectType, (int) _objectType)
                   .AddEntry(JsonKeyStorageDaysCaptureData, _storageDaysCaptureData)
                   .AddEntry(JsonKeyStorageDaysReportData, _storageDaysReportData)
                   .AddEntry(JsonKeyStorageDaysWaterfallData, _storageDaysWaterfallData);
        }

        /// <summary>
        /// Values are taken as stored, with no limits checked. A missing change date falls back to
        /// default(DateTime).
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var deserializer = new JsonDeserializer(reader);
            _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, default(DateTime));
            _id = deserializer.GetInt(JsonKeyId);
            _isActive = deserializer.GetBool(JsonKeyIsActive);
            _jobsPerCoreOther = deserializer.GetByte(JsonKeyJobsPerCoreOther);
            // The out parameter replaces the whole list instance rather than adding to the current
            // one.
            deserializer.GetList(JsonKeyListMonitorSetIds, out _listMonitorSetIds, null, true);
            _monitorTypeBitFlagsOther = deserializer.GetLongNullable(JsonKeyMonitorTypeBitFlagsOther);
            _name = deserializer.GetString(JsonKeyName);
            _objectId = deserializer.GetIntNullable(JsonKeyObjectId);
            _objectType = (AvailableObjectType) deserializer.GetByte(JsonKeyObjectType);
            _storageDaysCaptureData = deserializer.GetShort(JsonKeyStorageDaysCaptureData);
            _storageDaysReportData = deserializer.GetShort(JsonKeyStorageDaysReportData);
            _storageDaysWaterfallData = deserializer.GetShort(JsonKeyStorageDaysWaterfallData);
        }

        #region Binary Write

        /// <summary>
        /// Write the content of this object to the binary writer.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);

            // Version is taken after base.Write, and for versions above 2 the whole object is
            // written as BSON from its JSON dictionary form, so the field-by-field layout below
            // covers versions 1 and 2 only.
            var version = Version;
            if (2 < version)
            {
                JsonObject.WriteBson(this, writer, true);
                return;
            }

            writer.Write(_id);
            BinaryFileUtility.WriteVarString1(writer, _name);
            writer.Write(_isActive);
            writer.Write((byte) _objectType);
            // The object id is present in the stream only for non-System types, and Read applies
            // the same test, so both sides must agree on the type byte before this point.
            if (AvailableObjectType.System != _objectType)
            {
                BinaryFileUtility.WriteNullable(writer, _objectId);
            }
            writer.Write(_jobsPerCoreOther);
            BinaryFileUtility.WriteNullable(writer, _monitorTypeBitFlagsOther);
            BinaryFileUtility.WriteDateTime(writer, _changeDate);
            // The count is written as one byte and capped at MaxMonitorSets, so a list of 7 ids
            // writes a count of 5 followed by the first 5 ids.
            var countMonitorSets = CountMonitorSets;
            writer.Write(countMonitorSets);
            for (var i = (byte) 0; i < countMonitorSets; ++i)
            {
                writer.Write(_listMonitorSetIds[i]);
            }
            // Version 1 records end after the monitor sets, and the three storage shorts exist
            // only from version 2 on.
            if (1 < version)
            {
                writer.Write(_storageDaysCaptureData);
                writer.Write(_storageDaysReportData);
                writer.Write(_storageDaysWaterfallData);
            }

            // Marks the end of the record so that ReadEndOfRecord in Read can check the stream
            // position after the fields.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Read the content of this object from the binary reader.
        /// </summary>
        public override void Read(BinaryReader reader)
        {
            base.Read(reader);

            var version = Version;
            // This must mirror Write exactly: BSON above version 2, and otherwise the same field
            // order, because the binary layout carries no keys.
            if (2 < version)
            {
                JsonObject.ReadBson(this, reader, true);
                return;
            }

            _id = reader.ReadInt32();
            BinaryFileUtility.ReadVarString1(reader, ref _name);
            _isActive = reader.ReadBoolean();
            _objectType = (AvailableObjectType) reader.ReadByte();
            if (AvailableObjectType.System != _objectType)
            {
                BinaryFileUtility.ReadNullable(reader, out _objectId);
            }
            else
            {
                // For System types no object id was written, so the field is reset here instead of
                // keeping an earlier value.
                _objectId = null;
            }
            _jobsPerCoreOther = reader.ReadByte();
            BinaryFileUtility.ReadNullable(reader, out _monitorTypeBitFlagsOther);
            BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
            // Clearing first keeps repeated reads into the same instance from appending ids to the
            // old ones.
            _listMonitorSetIds.Clear();
            var countMonitorSets = reader.ReadByte();
            for (var i = (byte) 0; i < countMonitorSets; ++i)
            {
                _listMonitorSetIds.Add(reader.ReadInt32());
            }
            if (1 < version)
            {
                _storageDaysCaptureData = reader.ReadInt16();
                _storageDaysReportData = reader.ReadInt16();
                _storageDaysWaterfallData = reader.ReadInt16();
            }
            else
            {
                // Version 1 streams carry no storage days, so the limits' defaults fill them,
                // matching what Randomize sets for version 1.
                _storageDaysCaptureData = (short) StorageDaysCaptureDataLimits.DefaultInt;
                _storageDaysReportData = (short) StorageDaysReportDataLimits.DefaultInt;
                _storageDaysWaterfallData = (short) StorageDaysWaterfallDataLimits.DefaultInt;
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IMonitorContent

        /// <summary>
        /// The twelve header cells must stay in the same order as the cells written by
        /// GetMonitorContentPivoted, including the single Monitor-Sets column.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var results = new HtmlWriter();
            results.Table().Tr()
                   .Th(JsonKeyId)
                   .Th("Name")
                   .Th("Is-Active")
                   .Th("Object-Type")
                   .Th("Object-ID")
                   .Th("Jobs-per-Core-Other")
                   .Th("Monitor-Type-Bit-Flags-Other")
                   .Th("Change-Date (UTC)")
                   .Th("Monitor-Sets")
                   .Th("Storage-Days<br/>Capture-Data")
                   .Th("Storage-Days<br/>Report-Data")
                   .Th("Storage-Days<br/>Waterfall-Data")
                   .TrEnd();
            return results.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var results = new HtmlWriter();
            results.TableKeyValueRecord("Version", Version);
            results.TableKeyValueRecord(JsonKeyId, _id);
            results.TableKeyValueRecord("Name", _name);
            results.TableKeyValueRecord("Is-Active", _isActive);
            results.TableKeyValueRecord("Object-Type", _objectType);
            // The Object-ID row is shown only for a positive id, so null, 0 or a negative id
            // leaves the row out.
            if (0 < _objectId.GetValueOrDefault())
            {
                results.TableKeyValueRecord("Object-ID", _objectId.Value);
            }
            if (0 < _jobsPerCoreOther)
            {
                results.TableKeyValueRecord("Jobs-per-Core-Other", _jobsPerCoreOther);
            }
            if (_monitorTypeBitFlagsOther.HasValue)
            {
                // The flags are shown by the names of their bits in AvailableMonitorTypeFlags
                // rather than as a number.
                results.TableKeyValueRecord("Monitor-Type-Bit-Flags-Other", _monitorTypeBitFlagsOther.Value.GetBitFlagsString<AvailableMonitorTypeFlags>());
            }
            results.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.LongNoMsZ));

            // The monitor sets share one row: the label carries the capped count, and the cell
            // holds one anchor per set id, separated by line breaks.
            var count = CountMonitorSets;
            if (0 < count)
            {
                results.Tr().Td(String.Format(CultureInfo.InvariantCulture, "Monitor-Sets ({0})", count)).Td();
                for (var i = (byte) 0; i < count; ++i)
                {
                    if (0 < i)
                    {
                        results.Br();
                    }
                    results.Append(FeederSyntheticMonitorSetJob.Instance.GetMonitorAnchor(_listMonitorSetIds[i]));
                }
                results.TdEnd().TrEnd();
            }
            results.TableKeyValueRecord("Storage-Days-Capture-Data", _storageDaysCaptureData);
            results.TableKeyValueRecord("Storage-Days-Report-Data", _storageDaysReportData);
            results.TableKeyValueRecord("Storage-Days-Waterfall-Data", _storageDaysWaterfallData);
            return results.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var results = new HtmlWriter();
            results.Table().Tr()
                   .Td(_id, HtmlWriter.TextAlign.Right)
                   .Td(_name)
                   .Td(_isActive)
                   .Td(_objectType, HtmlWriter.TextAlign.Center)
                   .Td((0 < _objectId.GetValueOrDefault()) ? _objectId.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;")
                   .Td((0 < _jobsPerCoreOther) ? _jobsPerCoreOther.ToString(CultureInfo.InvariantCulture) : "&nbsp;", HtmlWriter.TextAlign.Right)
                   .Td((_monitorTypeBitFlagsOther.HasValue) ? _monitorTypeBitFlagsOther.Value.GetBitFlagsString<AvailableMonitorTypeFlags>() : "&nbsp;")
                   .Td(ChangeDate.GetString(DateTimeUtility.Format.LongNoMsZ))
                   .Td();
            var count = CountMonitorSets;
            if (0 < count)
            {
                for (var i = (byte) 0; i < count; ++i)
                {
                    if (0 < i)
                    {
                        results.Br();
                    }
                    results.Append(FeederSyntheticMonitorSetJob.Instance.GetMonitorAnchor(_listMonitorSetIds[i]));
                }
            }
            else
            {
                // With no monitor sets, a space fills the cell so that the column is not left
                // empty.
                results.Space();
            }
            results.TdEnd()
                   .Td(_storageDaysCaptureData, HtmlWriter.TextAlign.Right)
                   .Td(_storageDaysReportData, HtmlWriter.TextAlign.Right)
                   .Td(_storageDaysWaterfallData, HtmlWriter.TextAlign.Right)
                   .TrEnd();
            return results.ToString();
        }

        #endregion

        #region IEquatable<FeederSyntheticMonitorPackage>

        /// <summary>
        /// Compares the base data and each scalar field, but not the list of monitor-set ids, so
        /// packages that differ only in their sets count as equal.
        /// </summary>
        public bool Equals(FeederSyntheticMonitorPackage other)
        {
            var equal = base.Equals(other) &&
                        _id.Equals(other._id) &&
                        String.Equals(_name, other._name) &&
                        _isActive.Equals(other._isActive) &&
                        _jobsPerCoreOther.Equals(other._jobsPerCoreOther) &&
                        _objectType.Equals(other._objectType) &&
                        _objectId.Equals(other._objectId) &&
                        _monitorTypeBitFlagsOther.Equals(other._monitorTypeBitFlagsOther) &&
                        _storageDaysCaptureData.Equals(other._storageDaysCaptureData) &&
                        _storageDaysReportData.Equals(other._storageDaysReportData) &&
                        _storageDaysWaterfallData.Equals(other._storageDaysWaterfallData) &&
                        _changeDate.Equals(other._changeDate);
            return equal;
        }

        #endregion

        #region IRandomize

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because the storage-days branch below depends on it.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;

            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            JobsPerCoreOther = RandomizeUtility.RandomByte(parameters, RandomizeJobsPerCoreOther);
            _objectType = (AvailableObjectType) RandomizeUtility.RandomByte(parameters, RandomizeObjectType);
            // System types get no object id, which matches the binary format that skips the id for
            // System.
            _objectId = ((AvailableObjectType.System == _objectType) ? null : new int?(RandomizeUtility.RandomInt(parameters, RandomizeObjectId)));
            // Monitor flags are drawn only when jobs per core is positive. Otherwise
            // _monitorTypeBitFlagsOther keeps whatever value it had before.
            if (0 < _jobsPerCoreOther)
            {
                _monitorTypeBitFlagsOther = RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlagsOther);
            }
            // Going through the Name setter applies the 128-character limit and trimming to the
            // random string.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);

            // From version 2 on, the storage values go through their validating setters. Version 1
            // uses the limits' defaults, as binary Read does for such records.
            if (1 < version)
            {
                StorageDaysCaptureData = RandomizeUtility.RandomShort(parameters, RandomizeStorageDaysCaptureData);
                StorageDaysReportData = RandomizeUtility.RandomShort(parameters, RandomizeStorageDaysReportData);
                StorageDaysWaterfallData = RandomizeUtility.RandomShort(parameters, RandomizeStorageDaysWaterfallData);
            }
            else
            {
                _storageDaysCaptureData = (short) StorageDaysCaptureDataLimits.DefaultInt;
                _storageDaysReportData = (short) StorageDaysReportDataLimits.DefaultInt;
                _storageDaysWaterfallData = (short) StorageDaysWaterfallDataLimits.DefaultInt;
            }
        }

        #endregion

        /// <summary>
        /// Up to four ids are always accepted, but a fifth is accepted only while no monitor-type
        /// flags are set. For example, a count of 3 adds. A count of 4 adds only if
        /// _monitorTypeBitFlagsOther is null. A count of 5 or more always returns false and leaves
        /// the list unchanged.
        /// </summary>
        public bool AddMonitorSetId(int id)
        {
            var count = _listMonitorSetIds.Count;
            var success = ((count < (MaxMonitorSets - 1)) ||
                           ((count == (MaxMonitorSets - 1)) && !_monitorTypeBitFlagsOther.HasValue));
            if (success)
            {
                _listMonitorSetIds.Add(id);
            }
            return success;
        }
    }
}
