/*
 * Holds one synthetic monitor set for the feeder (id, name, active state, jobs per core,
 * monitor-type bits, set flags, group number and change date) and moves it between an entity,
 * several serialized forms and HTML monitor views. Binary Read/Write use a fixed field order for
 * versions 0 and 1 and BSON for any other version. Two keyed dictionary formats, one with string
 * keys and one with byte keys, carry all eight fields, while a five-element positional array
 * carries only the version and the vital fields. Read(BinaryReader) and Read(JsonObject) set a
 * flag that Equals uses to decide whether identity fields take part in comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ByteType = System.Byte;
using MsgPackByteType = System.Byte;

// ReSharper disable RedundantNameQualifier
// ReSharper disable RedundantUsingDirective
// ReSharper disable UnusedMemberInSuper.Global
// ReSharper disable UnusedMemberInSuper.Global
// ReSharper disable UnusedMember.Global

#pragma warning disable 1591
// ReSharper disable CheckNamespace
namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
    /// <summary>
    /// The CPMember attributes on the properties reuse the same ByteKey constants as the byte-keyed
    /// dictionary Read/Write, so a key number must stay tied to one field in both places.
    /// </summary>
    [CPDataContract(8), DataContract]
    public class FeederSyntheticMonitorSet : BaseVersionedData, ICloneable, IComparable <FeederSyntheticMonitorSet>, IDataValidator, IEquatable <FeederSyntheticMonitorSet>, IIsActive, IJsonReaderWriter, IJsonReaderWriterByteDictionary, IKey, IMonitorHeaderContentFooterPivoted, IName, IRandomize {
        /// <summary>
        /// Versions 0 and 1 select the fixed binary layout in Write(BinaryWriter) and
        /// Read(BinaryReader); any other value, including this current value of 3, goes through
        /// BSON.
        /// </summary>
        public const ByteType CurrentVersionValue = 3;
        // ReSharper disable once CommentTypo
        public const String ClassName = nameof (FeederSyntheticMonitorSet);
        /// <summary>
        /// Each randomize key is the class name, a dot and the field, e.g.
        /// "FeederSyntheticMonitorSet.Id"; Randomize passes the parameters dictionary together with
        /// the matching RandomizeParameter to RandomizeUtility.
        /// </summary>
        public const String RandomizeVersionKey = ClassName + ".Version";
        public const String RandomizeChangeDateKey = ClassName + ".ChanageDate";
        public const String RandomizeFlagsKey = ClassName + ".Flags";
        public const String RandomizeGroupNumberKey = ClassName + ".GroupNumber";
        public const String RandomizeIdKey = ClassName + ".Id";
        public const String RandomizeIsActiveKey = ClassName + ".IsActive";
        public const String RandomizeIsInternalKey = ClassName + ".IsInternal";
        public const String RandomizeJobsPerCoreKey = ClassName + ".JobsPerCore";
        public const String RandomizeMonitorTypeBitFlagsKey = ClassName + ".MonitorTypeBitFlags";
        public const String RandomizeNameKey = ClassName + ".Name";
        private static readonly ConfigParameterIntegerLimits GroupNumberLimits = new ConfigParameterIntegerLimits (GroupNumberMin, 0, GroupNumberMax);
        private static readonly ConfigParameterIntegerLimits JobsPerCoreLimits = new ConfigParameterIntegerLimits (JobsPerCoreMin, 1, JobsPerCoreMax);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter (RandomizeChangeDateKey, 0L, 100L);
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter (RandomizeFlagsKey, new Int64 [] { 0, 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizeGroupNumber = new RandomizeParameter (RandomizeGroupNumberKey, GroupNumberMin, GroupNumberMax);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter (RandomizeIdKey, 1L, 100L);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter (RandomizeIsActiveKey, new Int64 [] { 0, 0, 0, 0, 1 });
        private static readonly RandomizeParameter RandomizeIsInternal = new RandomizeParameter (RandomizeIsInternalKey, new Int64 [] { 0, 0, 1, 1, 1 });
        private static readonly RandomizeParameter RandomizeJobsPerCore = new RandomizeParameter (RandomizeJobsPerCoreKey, JobsPerCoreMin, JobsPerCoreMax);
        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter (RandomizeMonitorTypeBitFlagsKey, 1L, (Int64) Int32.MaxValue);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter (RandomizeNameKey, RandomizeStringCase.FirstLetterUppercase, 8, 24);
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter (RandomizeVersionKey, CurrentVersionValue);
        private const Int32 GroupNumberMin = 0;
        private const Int32 GroupNumberMax = 10;
        private const Int32 JobsPerCoreMin = 1;
        private const Int32 JobsPerCoreMax = 16;
        /// <summary>
        /// Element count of the positional array written by Write(out JsonObject) and checked by
        /// Read(JsonObject): the version plus four vital fields.
        /// </summary>
        private const Int32 JsonSizeV1 = 5;
        private const String JsonKeyChangeDate = @"CD";
        private const String JsonKeyFlags = @"F";
        private const String JsonKeyGroupNumber = @"GN";
        private const String JsonKeyId = @"ID";
        private const String JsonKeyIsActive = @"A";
        private const String JsonKeyJobsPerCore = @"JP";
        private const String JsonKeyMonitorTypeBitFlags = @"MT";
        private const String JsonKeyName = @"N";
        public const String DeprecatedJsonKeySyntheticNetworkType = @"SNT";
        private const MsgPackByteType ByteKeyChangeDate = 1;
        private const MsgPackByteType ByteKeyFlags = 2;
        private const MsgPackByteType ByteKeyGroupNumber = 3;
        private const MsgPackByteType ByteKeyId = 4;
        private const MsgPackByteType ByteKeyIsActive = 5;
        private const MsgPackByteType ByteKeyJobsPerCore = 6;
        private const MsgPackByteType ByteKeyMonitorTypeBitFlags = 7;
        private const MsgPackByteType ByteKeyName = 8;
        public const MsgPackByteType DeprecatedByteKeySyntheticNetworkType = 9;
        private AvailableSyntheticMonitorSetFlags _flags;
        private Boolean _isActive;
        private Byte _jobsPerCore;
        private Byte _groupNumber;
        private DateTime _changeDate;
        private Int32 _id;
        private Int64 _monitorTypeBitFlags;
        private String _name;
        /// <summary>
        /// Set true by Read(BinaryReader) and false by Read(JsonObject); Equals compares identity
        /// fields only when either side has it set. A new instance, including one made by the copy
        /// constructor, starts false, and the dictionary reads leave it unchanged.
        /// </summary>
        private Boolean _isBinarySerialized;
        [CPMember(ByteKeyChangeDate), DataMember]
        public DateTime ChangeDate { get => _changeDate; set => _changeDate = value; }
        [CPMember(ByteKeyFlags), DataMember]
        public AvailableSyntheticMonitorSetFlags Flags { get => _flags; set => _flags = value; }
        [CPMember(ByteKeyGroupNumber, Min = GroupNumberMin, Max = GroupNumberMax), DataMember]
        public Byte GroupNumber { get => _groupNumber; set => _groupNumber = value; }
        [CPMember(ByteKeyId, IsRequired = true), DataMember]
        public Int32 Id { get => _id; set => _id = value; }
        [DataMember]
        public System.Boolean IsHeavy { get => 0 < (_flags & AvailableSyntheticMonitorSetFlags.ExecuteInSandbox); set => SetMonitorSetFlags (value, AvailableSyntheticMonitorSetFlags.ExecuteInSandbox); }
        [DataMember]
        public System.Boolean IsInternal { get => 0 < (_flags & AvailableSyntheticMonitorSetFlags.Internal); set => SetMonitorSetFlags (value, AvailableSyntheticMonitorSetFlags.Internal); }
        [CPMember(ByteKeyJobsPerCore, Min = JobsPerCoreMin, Max = JobsPerCoreMax), DataMember]
        public Byte JobsPerCore { get => _jobsPerCore; set => _jobsPerCore = JobsPerCoreLimits.Validate (value); }
        [CPMember(ByteKeyMonitorTypeBitFlags), DataMember]
        public Int64 MonitorTypeBitFlags { get => _monitorTypeBitFlags; set => _monitorTypeBitFlags = value; }
        [CPMember(ByteKeyName, Max = 128), DataMember]
        public String Name { get => _name; set => ConfigParameter.SetMember (ref _name, value, 128, RandomizeNameKey); }
        [CPMember(ByteKeyIsActive), DataMember]
        public Boolean IsActive { get => _isActive; set => _isActive = value; }
        public override Byte CurrentVersion => CurrentVersionValue;
        public override Int32 DictionaryCapacity => 17;
        public Int32 JsonSize => JsonSizeV1;
        /// <summary>
        /// The boxed Id serves as the object key, so two sets with equal Id give equal keys.
        /// </summary>
        public Object Key => _id;
        public FeederSyntheticMonitorSet () { }
        /// <summary>
        /// A StatusTypeId of 0 means active; any other value gives inactive. A null
        /// MoniorSetBitFlags gives no flags. GroupNumber is not taken from the entity and stays 0.
        /// JobsPerCore goes through the property, so its range check applies.
        /// </summary>
        public FeederSyntheticMonitorSet (SyntheticMonitorSet data) {
            _id = data.Id;
            _name = data.Name;
            _isActive = (0 == data.StatusTypeId);
            JobsPerCore = data.JobsPerCore;
            _monitorTypeBitFlags = data.MonitorTypeBitFlags;
            _flags = (AvailableSyntheticMonitorSetFlags) data.MoniorSetBitFlags.GetValueOrDefault ();
            _changeDate = data.ChangeDate;
        }
        /// <summary>
        /// Builds a set from vital fields only and marks it active. Id stays 0 and Name stays null,
        /// so IsDataValid returns false (0 &lt; Id fails) until they are set.
        /// </summary>
        public FeederSyntheticMonitorSet (Byte groupNumber, Int64 monitorTypeBitFlags, AvailableSyntheticMonitorSetFlags flags, Byte jobsPerCore) {
            GroupNumber = groupNumber;
            JobsPerCore = jobsPerCore;
            _monitorTypeBitFlags = monitorTypeBitFlags;
            _flags = flags;
            _isActive = true;
        }
        /// <summary>
        /// Copies every field except _isBinarySerialized, which starts false in the copy.
        /// </summary>
        public FeederSyntheticMonitorSet (FeederSyntheticMonitorSet copyFrom) : base (copyFrom) {
            _changeDate = copyFrom._changeDate;
            _flags = copyFrom._flags;
            _groupNumber = copyFrom._groupNumber;
            _id = copyFrom._id;
            _isActive = copyFrom._isActive;
            _jobsPerCore = copyFrom._jobsPerCore;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
            _name = copyFrom._name;
        }
        /// <summary>
        /// The parameter named flags fills MonitorTypeBitFlags, while monitorSetBitFlags fills
        /// Flags. jobsPerCore is stored as given, without the range check the property applies.
        /// </summary>
        public FeederSyntheticMonitorSet (Int32 id, Int64 flags, Byte jobsPerCore, String name, Int32 monitorSetBitFlags = 0) {
            _monitorTypeBitFlags = flags;
            _isActive = true;
            _jobsPerCore = jobsPerCore;
            _name = name;
            _flags = (AvailableSyntheticMonitorSetFlags) monitorSetBitFlags;
            _id = id;
        }
        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and version key.
        /// </summary>
        public static IDictionary <String, RandomizeParameter> GetVersionParameters (Byte version, IDictionary <String, RandomizeParameter> parameters) => RandomizeUtility.GetVersionParameters (version, parameters, CurrentVersionValue, RandomizeVersionKey);
        /// <summary>
        /// An Id of 0 or below always makes the set invalid. Inactive sets need nothing else;
        /// active ones also need a non-empty Name and a ChangeDate other than DateTime.MinValue.
        /// Example: Id 5, active, Name "Alpha" and an unset ChangeDate gives false.
        /// </summary>
        public Boolean IsDataValid () => 0 < _id && (!_isActive || (!String.IsNullOrEmpty (_name) && !_changeDate.Equals (DateTime.MinValue)));
        /// <summary>
        /// Goes through the copy constructor, so the clone starts with _isBinarySerialized false.
        /// </summary>
        public Object Clone () => new FeederSyntheticMonitorSet (this);
        #region JSON
        /// <summary>
        /// Writes all eight fields under short string keys, with Flags widened to Int64. Read must
        /// use the same keys.
        /// </summary>
        public override void Write (IDictionary <String, JsonObject> writer) => new JsonSerializationBuilder (writer).AddEntry (JsonKeyChangeDate, _changeDate).AddEntry (JsonKeyFlags, (Int64) _flags).AddEntry (JsonKeyGroupNumber, _groupNumber).AddEntry (JsonKeyId, _id).AddEntry (JsonKeyIsActive, _isActive).AddEntry (JsonKeyJobsPerCore, _jobsPerCore).AddEntry (JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags).AddEntry (JsonKeyName, _name);
        /// <summary>
        /// Reads the same eight keys and assigns fields directly, so JobsPerCore's range check does
        /// not run and _isBinarySerialized keeps its current value.
        /// </summary>
        public override void Read (IDictionary <String, JsonObject> reader) {
            var a = new JsonDeserializer (reader);
            _changeDate = a.GetDateTime (JsonKeyChangeDate);
            _flags = (AvailableSyntheticMonitorSetFlags) a.GetByte (JsonKeyFlags);
            _groupNumber = a.GetByte (JsonKeyGroupNumber);
            _id = a.GetInt (JsonKeyId);
            _isActive = a.GetBool (JsonKeyIsActive);
            _jobsPerCore = a.GetByte (JsonKeyJobsPerCore);
            _monitorTypeBitFlags = a.GetLong (JsonKeyMonitorTypeBitFlags);
            _name = a.GetString (JsonKeyName);
        }
        /// <summary>
        /// Byte-keyed counterpart of the string-keyed write: the same eight fields, keyed by the
        /// ByteKey constants that also appear in the CPMember attributes.
        /// </summary>
        public void Write (IDictionary <MsgPackByteType, JsonObject> writer) => new JsonSerializationBuilderGeneric <MsgPackByteType> (writer).AddEntry (ByteKeyChangeDate, _changeDate).AddEntry (ByteKeyFlags, (Int64) _flags).AddEntry (ByteKeyGroupNumber, _groupNumber).AddEntry (ByteKeyId, _id).AddEntry (ByteKeyIsActive, _isActive).AddEntry (ByteKeyJobsPerCore, _jobsPerCore).AddEntry (ByteKeyMonitorTypeBitFlags, _monitorTypeBitFlags).AddEntry (ByteKeyName, _name);
        /// <summary>
        /// Mirrors the string-keyed Read: direct assignments, no range check, binary flag
        /// untouched.
        /// </summary>
        public void Read (IDictionary <MsgPackByteType, JsonObject> reader) {
            var a = new JsonByteDeserializer (reader);
            _changeDate = a.GetDateTime (ByteKeyChangeDate);
            _flags = (AvailableSyntheticMonitorSetFlags) a.GetByte (ByteKeyFlags);
            _groupNumber = a.GetByte (ByteKeyGroupNumber);
            _id = a.GetInt (ByteKeyId);
            _isActive = a.GetBool (ByteKeyIsActive);
            _jobsPerCore = a.GetByte (ByteKeyJobsPerCore);
            _monitorTypeBitFlags = a.GetLong (ByteKeyMonitorTypeBitFlags);
            _name = a.GetString (ByteKeyName);
        }
        #endregion
        /// <summary>
        /// Orders only by GroupNumber, so sets in the same group compare as 0 whatever their Id or
        /// other fields.
        /// </summary>
        public Int32 CompareTo (FeederSyntheticMonitorSet other) => _groupNumber.CompareTo (other._groupNumber);
        /// <summary>
        /// base.Write runs first. For versions 0 and 1, it then writes id, name, active, jobs per
        /// core, monitor-type bits, flags as one byte, group number and change date, followed by an
        /// end-of-record marker. Read(BinaryReader) consumes exactly this order, so any change here
        /// must be mirrored there. Other versions hand the whole object to JsonObject.WriteBson.
        /// </summary>
        public override void Write (BinaryWriter writer) {
            base.Write (writer);
            switch (Version) {
            case 0:
            case 1:
                writer.Write (_id);
                writer.WriteVarString1 (_name);
                writer.Write (_isActive);
                writer.Write (_jobsPerCore);
                writer.Write (_monitorTypeBitFlags);
                writer.Write ((Byte)_flags);
                writer.Write (_groupNumber);
                writer.WriteDateTime (_changeDate);
                writer.WriteEndOfRecord ();
                break;
            default:
                JsonObject.WriteBson (this, writer, true, 4);
                break;
            }
        }
        /// <summary>
        /// Marks the instance as binary-read before anything else, so Equals will compare the
        /// identity fields. The branch uses Version as it stands after base.Read returns.
        /// </summary>
        public override void Read (BinaryReader reader) {
            _isBinarySerialized = true;
            base.Read (reader);
            switch (Version) {
            case 0:
            case 1:
                // Same order as Write(BinaryWriter); reading a field out of place would shift
                // every later field.
                _id = reader.ReadInt32 ();
                reader.ReadVarString1 (ref _name);
                _isActive = reader.ReadBoolean ();
                _jobsPerCore = reader.ReadByte ();
                _monitorTypeBitFlags = reader.ReadInt64 ();
                _flags = (AvailableSyntheticMonitorSetFlags)reader.ReadByte ();
                _groupNumber = reader.ReadByte ();
                reader.ReadDateTime (ref _changeDate);
                reader.ReadEndOfRecord ();
                break;
            default:
                JsonObject.ReadBson (this, reader, true);
                break;
            }
        }
        /// <summary>
        /// Header row for the pivoted table. Its eight columns must line up with the cells written
        /// by GetMonitorContentPivoted.
        /// </summary>
        public String GetMonitorHeaderPivoted (MonitorFormat format) {
            var a = new MivoRia.Common.Core.Web.HtmlWriter ();
            a.Table ().Tr ().Th (JsonKeyId).Th (nameof (Name)).Th ("Is-Active?");
            a.Th ("Jobs-per-Core").Th ("Monitor-Type-Bit-Flags").Th ("Monitor-Set-Bit-Flags").Th ("Group-Number").Th ("Change-Date (UTC)").TrEnd ();
            return a.ToString ();
        }
        /// <summary>
        /// Key/value rows for one set, starting with Version, which the pivoted view leaves out. A
        /// null name renders as a non-breaking space.
        /// </summary>
        public override String GetMonitorContent (MonitorFormat format) {
            var a = new MivoRia.Common.Core.Web.HtmlWriter ();
            a.TableKeyValueRecord (nameof (Version), Version);
            a.TableKeyValueRecord (JsonKeyId, _id);
            a.TableKeyValueRecord (nameof (Name), _name ?? "&nbsp;");
            a.TableKeyValueRecord ("Is-Active", _isActive);
            a.TableKeyValueRecord ("Jobs-per-Core", _jobsPerCore);
            a.TableKeyValueRecord ("Monitor-Type-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableMonitorTypeFlags> (_monitorTypeBitFlags, false, true));
            a.TableKeyValueRecord ("Monitor-Set-Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableSyntheticMonitorSetFlags> ((Int64) _flags));
            a.TableKeyValueRecord ("Group-Number", _groupNumber);
            // The change-date row is omitted entirely when the date is still DateTime.MinValue.
            if (!_changeDate.Equals (DateTime.MinValue)) {
                a.TableKeyValueRecord ("Change-Date (UTC)", _changeDate.GetString (DateTimeUtility.Format.FullWordDayOfWeekMonthDay24HourMinuteSecondTimeZoneNameCommaYear));
            }
            return a.ToString ();
        }
        /// <summary>
        /// One table row in the same column order as GetMonitorHeaderPivoted. Numeric cells are
        /// right-aligned, and an unset name or change date becomes a non-breaking space so the cell
        /// still renders.
        /// </summary>
        public String GetMonitorContentPivoted (MonitorFormat format) {
            var a = new MivoRia.Common.Core.Web.HtmlWriter ();
            a.Tr ();
            a.Td (_id, "right").Td (_name ?? ("&nbsp;")).Td (_isActive);
            a.Td (_jobsPerCore, "right").Td (EnumerationUtility.GetBitFlagsString<AvailableMonitorTypeFlags> (_monitorTypeBitFlags, false, true));
            a.Td (EnumerationUtility.GetBitFlagsString<AvailableSyntheticMonitorSetFlags> ((Int64) _flags));
            a.Td (_groupNumber, "right");
            a.Td (_changeDate.Equals (DateTime.MinValue) ? ("&nbsp;") : _changeDate.GetString (DateTimeUtility.Format.FullWordDayOfWeekMonthDay24HourMinuteSecondTimeZoneNameCommaYear));
            a.TrEnd ();
            return a.ToString ();
        }
        /// <summary>
        /// Base fields and the four vital fields always count. Id, Name, IsActive and ChangeDate
        /// count only when either side came from Read(BinaryReader), because Read(JsonObject)
        /// carries vital fields only. Example: two sets read from positional arrays with different
        /// Ids but equal vital fields are equal here, as long as base.Equals agrees.
        /// </summary>
        public Boolean Equals (FeederSyntheticMonitorSet other) {
            var a = (_isBinarySerialized || other._isBinarySerialized);
            var b = base.Equals (other) && (!a || (_id.Equals (other._id) && (String.Equals (_name, other._name)) && _isActive.Equals (other._isActive) && _changeDate.Equals (other._changeDate))) && EqualsVitalFields (other);
            return b;
        }
        /// <summary>
        /// Vital fields are JobsPerCore, MonitorTypeBitFlags, Flags and GroupNumber, the same ones
        /// the positional array carries.
        /// </summary>
        public Boolean EqualsVitalFields (FeederSyntheticMonitorSet other) {
            var a = _jobsPerCore.Equals (other._jobsPerCore) && _monitorTypeBitFlags.Equals (other._monitorTypeBitFlags) && _flags.Equals (other._flags) && _groupNumber.Equals (other._groupNumber);
            return a;
        }
        /// <summary>
        /// Name, JobsPerCore and GroupNumber go through their properties, so the name bound and the
        /// jobs-per-core range apply; the other fields are set directly.
        /// </summary>
        public void Randomize (IDictionary <String, RandomizeParameter> parameters) {
            Version = RandomizeUtility.RandomByte (parameters, RandomizeVersion);
            _id = RandomizeUtility.RandomInt (parameters, RandomizeId);
            Name = RandomizeUtility.RandomString (parameters, RandomizeName);
            _isActive = RandomizeUtility.RandomBoolean (parameters, RandomizeIsActive);
            JobsPerCore = RandomizeUtility.RandomByte (parameters, RandomizeJobsPerCore);
            _monitorTypeBitFlags = RandomizeUtility.RandomLong (parameters, RandomizeMonitorTypeBitFlags);
            _flags = (AvailableSyntheticMonitorSetFlags)RandomizeUtility.RandomByte (parameters, RandomizeFlags);
            GroupNumber = RandomizeUtility.RandomByte (parameters, RandomizeGroupNumber);
            _changeDate = RandomizeUtility.RandomDateTime (parameters, RandomizeChangeDate);
        }
        /// <summary>
        /// Sets or clears one bit without touching the rest. For example, with Flags holding
        /// Internal, turning IsHeavy on gives Internal plus ExecuteInSandbox.
        /// </summary>
        private void SetMonitorSetFlags (Boolean value, AvailableSyntheticMonitorSetFlags flag) {
            if (value) {
                _flags |= flag;
            } else {
                _flags &= ~flag;
            }
        }
        /// <summary>
        /// Positional array in the order Version, GroupNumber, MonitorTypeBitFlags, JobsPerCore,
        /// Flags. Read(JsonObject) indexes in this order and checks the length against JsonSize, so
        /// adding an element means changing both methods and JsonSizeV1.
        /// </summary>
        public void Write (out JsonObject writer) {
            var a = new List <JsonObject> (JsonSize);
            a.Add (new JsonObject (Version));
            a.Add (new JsonObject (_groupNumber));
            a.Add (new JsonObject (_monitorTypeBitFlags));
            a.Add (new JsonObject (_jobsPerCore));
            a.Add (new JsonObject ((Int64) _flags));
            writer = new JsonObject (a);
        }
        /// <summary>
        /// Clears the binary flag so Equals ignores the identity fields this format does not carry;
        /// Id, Name, IsActive and ChangeDate keep whatever values they already had. ValidateArray
        /// checks the element count against JsonSize before any index is read.
        /// </summary>
        public void Read (JsonObject reader) {
            _isBinarySerialized = false;
            reader.ValidateArray (JsonSize);
            var a = reader.ArrayObject;
            var i = 0;
            Version = (Byte) a [i++].IntegerObject;
            GroupNumber = (Byte) a [i++].IntegerObject;
            _monitorTypeBitFlags = a [i++].IntegerObject;
            // Assigns through the property, so the 1 to 16 range check runs for this field, unlike
            // the dictionary reads.
            JobsPerCore = (Byte) a [i++].IntegerObject;
            _flags = (AvailableSyntheticMonitorSetFlags) (Int32) a [i++].IntegerObject;
        }
    }
}
// ReSharper restore CheckNamespace
#pragma warning restore 1591
