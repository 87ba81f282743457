/*
 * Represents one interval of test report data marked as invalid. It holds match criteria (object
 * type, object id, synthetic location, monitor type flags) in a ReportFeederDataIntervalMatch,
 * plus a reason, bit flags, a cleanup date and a revoke flag. The data can be written and read as
 * JSON through shared dictionaries, as a fixed-order binary record, and as HTML monitor rows or
 * pivoted table cells. Matching queries go to the match record. IsInvalidData and IsActive add the
 * revoke and cleanup-date rules on top of the base class. Randomize fills the instance for tests,
 * with the bit flags tied to the base Version in the same way as the binary layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    //
    // Define a single invalid test record data interval
    //
    // If RevokeCleanup = false (default) :
    // Any test report data matching the following will be cleaned up:
    //
    // 1. "IntervalStart" <= Test Report Interval
    // 2. "IntervalEnd" > Test Report Interval
    // 3. "ObjectTypeId" matches or "ObjectTypeId" == AllRuleObjectType
    // 4. "ObjectId" matches or "ObjectId" == 0
    // 5. "SyntheticLocationId" matches or "SyntheticLocationId" == 0
    // 6. "MonitorTypeId" matches or "MonitorTypeId" == 0
    //
    // If RevokeCleanup = true :
    //
    // This entry is excluded from any clean up
    //
    [DataContract]
    public class ReportFeederInvalidTestReportDataInterval : ReportFeederDataIntervalBase, IEquatable<ReportFeederInvalidTestReportDataInterval>
    {
        //
        // Version
        //
        public const byte CurrentInvalidDataVersionValue = 1;

        //
        // Class name
        //
        public const string ClassName = "ReportFeederInvalidTestReportDataInterval";

        //
        // Randomization test parameters and keys
        //
        public const string RandomizeInvalidDataVersionKey = ClassName + ".InvalidDataVersion";
        /// <summary>
        /// The key is the class name plus a property suffix, for example
        /// "ReportFeederInvalidTestReportDataInterval.InvalidDataVersion", so each randomized
        /// property has its own entry in a parameters dictionary.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInvalidDataVersion = new RandomizeParameter(RandomizeInvalidDataVersionKey, CurrentInvalidDataVersionValue);

        public const string RandomizeCleanupDateKey = ClassName + ".CleanupDate";
        private static readonly RandomizeParameter RandomizeCleanupDate = new RandomizeParameter(RandomizeCleanupDateKey, 1, 100);

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public const string RandomizeInvalidTestReportDataBitFlagsKey = ClassName + ".InvalidTestReportDataBitFlags";
        private static readonly RandomizeParameter RandomizeInvalidTestReportDataBitFlags = new RandomizeParameter(RandomizeInvalidTestReportDataBitFlagsKey, 0, 0, 1);

        public const string RandomizeInvalidTestReportDataReasonIdKey = ClassName + ".InvalidTestReportDataReasonId";
        private static readonly RandomizeParameter RandomizeInvalidTestReportDataReasonId = new RandomizeParameter(RandomizeInvalidTestReportDataReasonIdKey, 0, 1);

        public const string RandomizeRevokeCleanupKey = ClassName + ".RevokeCleanup";
        private static readonly RandomizeParameter RandomizeRevokeCleanup = new RandomizeParameter(RandomizeRevokeCleanupKey, 0, 0, 0, 0, 1);

        //
        // Json keys
        //
        // Json is backward compatible e.g. new properties just need to be added
        // There is no need to re-version if json only or mix json with protobuf version
        //
        // BF = Bit flags
        // C = Cleanup date
        // IT = Invalid test report data Reason
        // RC = Revoke cleanup
        //
        private const string JsonKeyBitFlags = "BF";
        /// <summary>
        /// Base entries, these four entries and the match record's entries all go into one
        /// dictionary. These short keys must therefore not clash with keys used by the base class
        /// or ReportFeederDataIntervalMatch. Renaming a key means JSON written earlier can no
        /// longer be read under it.
        /// </summary>
        private const string JsonKeyCleanupDate = "C";
        private const string JsonKeyInvalidTestReportDataReason = "IT";
        private const string JsonKeyRevokeCleanup = "RC";

        //
        // Data
        //
        private byte _invalidDataVersion = CurrentInvalidDataVersionValue; // set for future upgrades

        /// <summary>
        /// Holds the matching criteria. ObjectType, ObjectTypeId, ObjectId, MonitorTypeBitFlags and
        /// SyntheticLocationId all read and write this instance. The data constructor replaces it,
        /// and the copy constructor builds a separate instance from the source's record.
        /// </summary>
        private ReportFeederDataIntervalMatch _matchRecord = new ReportFeederDataIntervalMatch();

        private AvailableInvalidTestReportDataReason _invalidTestReportDataReason;
        private AvailableInvalidTestReportDataFlagsBitwise _bitFlags;
        /// <summary>
        /// DateTime.MinValue means no cleanup date. IsActive and both monitor outputs test for
        /// exactly that value.
        /// </summary>
        private DateTime _cleanupDate;
        private bool _revokeCleanup;

        /// <summary>
        /// Serialized as a data member. In the binary record it is written and read only when
        /// Version is greater than 1.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public AvailableInvalidTestReportDataFlagsBitwise BitFlags
        {
            get
            {
                return _bitFlags;
            }
            set
            {
                _bitFlags = value;
            }
        }

        //
        // Track what kind of object is for the division
        //
        public AvailableObjectType ObjectType
        {
            get
            {
                return _matchRecord.ObjectType;
            }
        }

        public byte ObjectTypeId
        {
            get
            {
                return _matchRecord.ObjectTypeId;
            }
            set
            {
                _matchRecord.ObjectTypeId = value;
            }
        }

        [DataMember]
        public DateTime CleanupDate
        {
            get
            {
                return _cleanupDate;
            }
            set
            {
                _cleanupDate = value;
            }
        }

        [DataMember]
        public AvailableInvalidTestReportDataReason InvalidTestReportDataReason
        {
            get
            {
                return _invalidTestReportDataReason;
            }
            set
            {
                _invalidTestReportDataReason = value;
            }
        }

        public bool CleanupHardFailuresOnly
        {
            get
            {
                // Masks the flags with the CleanupHardFailuresOnly bit, so any other bits set
                // alongside it do not matter. For example, flags holding only that bit give a
                // nonzero masked value and return true, while None gives 0 and returns false.
                // IsInvalidFailure uses this result.
                return 0 < (_bitFlags & AvailableInvalidTestReportDataFlagsBitwise.CleanupHardFailuresOnly);
            }
        }

        [DataMember]
        public bool RevokeCleanup
        {
            get
            {
                return _revokeCleanup;
            }
            set
            {
                _revokeCleanup = value;
            }
        }


        public byte InvalidDataVersion
        {
            get
            {
                return _invalidDataVersion;
            }
            set
            {
                // Values pass through ValidateVersionForReading against the current version.
                // Randomize also assigns through this setter, so randomized versions get the same
                // handling.
                _invalidDataVersion = ValidateVersionForReading(value, CurrentInvalidDataVersionValue);
            }
        }

        public long ObjectId
        {
            get
            {
                return _matchRecord.ObjectId;
            }
            set
            {
                _matchRecord.ObjectId = value;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public long MonitorTypeBitFlags
        {
            get
            {
                return _matchRecord.MonitorTypeBitFlags;
            }
            set
            {
                _matchRecord.MonitorTypeBitFlags = value;
            }
        }

        public int SyntheticLocationId
        {
            get
            {
                return _matchRecord.SyntheticLocationId;
            }
            set
            {
                _matchRecord.SyntheticLocationId = value;
            }
        }

        //
        // Attempt to construct capacity
        //
        public override int DictionaryCapacity
        {
            get
            {
                // Example: if the base reports 10 and the match record reports 5, the capacity is
                // 10 + 8 + 5 - 1 = 22.
                return
                    base.DictionaryCapacity + // base class
                    8 + // 8 local members
                    _matchRecord.DictionaryCapacity - 1; // minus 1 for null count
            }
        }

        [DataMember]
        public override bool IsActive
        {
            get
            {
                // A revoked entry that has a cleanup date is inactive even when the base is
                // active. A revoked entry whose date is still DateTime.MinValue follows the base
                // value. Because the setter only writes the base, reading right after setting true
                // can still return false. WriteNoVersion stores this computed value.
                return base.IsActive && (!_revokeCleanup || _cleanupDate.Equals(DateTime.MinValue));
            }
            set
            {
                base.IsActive = value;
            }
        }

        //
        // Constructors
        //
        public ReportFeederInvalidTestReportDataInterval()
            : base()
        {
        }

        public ReportFeederInvalidTestReportDataInterval(int id)
            : base(id)
        {
        }

        /// <summary>
        /// Builds from the stored record. Missing nullable columns become 0, false or
        /// DateTime.MinValue through GetValueOrDefault. The invalid-data version is reset to the
        /// current value instead of being taken from the record.
        /// </summary>
        public ReportFeederInvalidTestReportDataInterval(InvalidTestReportDataInterval data)
            : base(data)
        {
            _invalidDataVersion = CurrentInvalidDataVersionValue;
            _matchRecord = new ReportFeederDataIntervalMatch();

            _invalidTestReportDataReason = (AvailableInvalidTestReportDataReason)data.InvalidTestReportDataReasonId;
            _bitFlags = (AvailableInvalidTestReportDataFlagsBitwise)data.InvalidTestReportDataBitFlags.GetValueOrDefault();
            _cleanupDate = data.CleanupDate.GetValueOrDefault();
            _revokeCleanup = data.RevokeCleanup.GetValueOrDefault();
            _matchRecord.ObjectTypeId = data.ObjectTypeId.GetValueOrDefault();
            _matchRecord.ObjectId = data.ObjectId.GetValueOrDefault();
            _matchRecord.MonitorTypeBitFlags = data.MonitorTypeBitFlags.GetValueOrDefault();
            _matchRecord.SyntheticLocationId = data.SyntheticLocationId.GetValueOrDefault();
        }

        /// <summary>
        /// Copies the local fields after the base copy. The match record is rebuilt as its own
        /// instance rather than shared with the source.
        /// </summary>
        public ReportFeederInvalidTestReportDataInterval(ReportFeederInvalidTestReportDataInterval copyFrom)
            : base(copyFrom)
        {
            _invalidTestReportDataReason = copyFrom._invalidTestReportDataReason;
            _bitFlags = copyFrom._bitFlags;
            _cleanupDate = copyFrom._cleanupDate;
            _revokeCleanup = copyFrom._revokeCleanup;

            _matchRecord = new ReportFeederDataIntervalMatch(copyFrom._matchRecord);
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // The base parameters are always requested for base version 3, whatever version is
            // passed. Only this class's invalid-data version key is then handled against the
            // caller's version.
            IDictionary<string, RandomizeParameter> clone = ReportFeederDataIntervalBase.GetVersionParameters(3, parameters);

            return RandomizeUtility.GetVersionParameters(version, clone, CurrentInvalidDataVersionValue, RandomizeInvalidDataVersionKey);
        }

        public override object Clone()
        {
            // Cloning goes through the copy constructor, so it copies the same fields that
            // constructor copies.
            return new ReportFeederInvalidTestReportDataInterval(this);
        }

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);

            // Entries are added in this order: base entries, then the four local entries, then the
            // match record's entries.
            base.Write(writer);

            // Enum values are widened to long for the JSON entries.
            builder.
                AddEntry(JsonKeyBitFlags, (long)_bitFlags).
                AddEntry(JsonKeyCleanupDate, _cleanupDate).
                AddEntry(JsonKeyInvalidTestReportDataReason, (long)_invalidTestReportDataReason).
                AddEntry(JsonKeyRevokeCleanup, _revokeCleanup);

            _matchRecord.Write(writer);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);

            base.Read(reader);

            // Both enums are read back as bytes and cast, matching the byte-sized values Randomize
            // and the binary record use for them.
            _bitFlags = (AvailableInvalidTestReportDataFlagsBitwise)deserializer.GetByte(JsonKeyBitFlags);
            _cleanupDate = deserializer.GetDateTime(JsonKeyCleanupDate);
            _invalidTestReportDataReason = (AvailableInvalidTestReportDataReason)deserializer.GetByte(JsonKeyInvalidTestReportDataReason);
            _revokeCleanup = deserializer.GetBool(JsonKeyRevokeCleanup);

            _matchRecord.Read(reader);
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // Rows from the base come first, followed by the version row, then the match record's
            // rows, then the local rows.
            writer.Append(base.GetMonitorContent(format));
            writer.TableKeyValueRecord("Invalid-Data-Version", InvalidDataVersion);

            // These all have row and cells that are appended
            writer.Append(_matchRecord.GetMonitorContent(format));

            writer.
                TableKeyValueRecord("Invalid-Test-Report-Data-Reason", _invalidTestReportDataReason).
                TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<AvailableInvalidTestReportDataFlagsBitwise>((long)_bitFlags, false, true)).
                TableKeyValueRecord("Cleanup-Date (UTC)", (_cleanupDate.Equals(DateTime.MinValue) == false ? DateTimeUtility.GetString(_cleanupDate, DateTimeUtility.Format.YearMonthDayDashHourMinute) : "&nbsp;")).
                TableKeyValueRecord("Revoke-Cleanup?", _revokeCleanup);

            return writer.ToString();
        }

        public bool Equals(ReportFeederInvalidTestReportDataInterval other)
        {
            // Compares base state first, then each local field, then the match record. The &&
            // chain stops at the first difference.
            bool results =
                base.Equals(other) &&
                (_invalidDataVersion.Equals(other._invalidDataVersion)) &&
                (_invalidTestReportDataReason.Equals(other._invalidTestReportDataReason)) &&
                (_bitFlags.Equals(other._bitFlags)) &&
                (_cleanupDate.Equals(other._cleanupDate)) &&
                (_revokeCleanup.Equals(other._revokeCleanup)) &&
                (_matchRecord.Equals(other._matchRecord));

            return results;
        }

        public override void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Base state is randomized first, and Version is read only afterwards to decide about
            // the bit flags.
            base.Randomize(parameters);

            // Note: Don't randomize version. Conditions for randomizing .revision numbers only.

            InvalidDataVersion = RandomizeUtility.RandomByte(parameters, RandomizeInvalidDataVersion);

            _invalidTestReportDataReason = (AvailableInvalidTestReportDataReason)RandomizeUtility.RandomByte(parameters, RandomizeInvalidTestReportDataReasonId);
            _cleanupDate = RandomizeUtility.RandomDateTime(parameters, RandomizeCleanupDate);
            _revokeCleanup = RandomizeUtility.RandomBoolean(parameters, RandomizeRevokeCleanup);

            // Flags are cleared before the version check, so for Version 1 they stay None. This
            // matches the binary layout, which carries flags only above version 1.
            _bitFlags = AvailableInvalidTestReportDataFlagsBitwise.None;

            // Randomizes the match record from the same parameters dictionary, so it shares the
            // caller's keys and settings.
            _matchRecord.Randomize(parameters);

            // Bit masks
            byte currentVersion = Version;

            if (currentVersion > 1)
            {
                _bitFlags = (AvailableInvalidTestReportDataFlagsBitwise)RandomizeUtility.RandomInt(parameters, RandomizeInvalidTestReportDataBitFlags);
            }
        }

        public override bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, List<int> listFolderIds, long testId)
        {
            return _matchRecord.IsMatch(divisionObjectType, divisionObjectId, divisionId, productId, listFolderIds, testId);
        }

        public override bool IsCustomDataMatch(int productId, long testId)
        {
            return _matchRecord.IsCustomDataMatch(productId, testId);
        }

        [SuppressMessage("Microsoft.Design", "CA1045")]
        public override bool IsInvalidSyntheticLocationMonitorTypeFailure(int syntheticLocationId, byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
        {
            // All three checks must pass, and the && chain stops at the first failure. Example:
            // when CleanupHardFailuresOnly is set and isFailure is false, IsInvalidFailure returns
            // false, so location and monitor type are never checked and the result is false.
            bool results = IsInvalidFailure(isFailure) && IsInvalidSyntheticLocation(syntheticLocationId) && IsInvalidMonitorType(monitorTypeId);

            // The reason is written only on a match. Otherwise the caller's ref value is left as
            // it was passed.
            if (results)
                reason = _invalidTestReportDataReason;

            return results;
        }

        [SuppressMessage("Microsoft.Design", "CA1045")]
        public override bool IsInvalidData(DateTime reportInterval, int syntheticLocationId, byte monitorTypeId, bool isFailure, ref AvailableInvalidTestReportDataReason? reason)
        {
            // A revoked entry never reports invalid data. The base check is then skipped and
            // reason is left unchanged.
            return (_revokeCleanup == false && base.IsInvalidData(reportInterval, syntheticLocationId, monitorTypeId, isFailure, ref reason));
        }

        /// <summary>
        /// Header cells must stay in the same order as the cells in
        /// GetMonitorContentPivotedNoEndOfRecord: match record columns first, then the five local
        /// columns.
        /// </summary>
        protected override string GetMonitorHeaderPivotedNoEndOfRecord(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            _matchRecord.GetMonitorHeaderPivotedCells(writer, format);

            writer.
                Th("Invalid-Data-Version").
                Th("Invalid-Test-Report-Data-Reason").
                Th("Bit-Flags").
                Th("Cleanup-Date (UTC)").
                Th("Revoke-Cleanup?");

            return writer.ToString();
        }

        protected override string GetMonitorContentPivotedNoEndOfRecord(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();

            // The match record's cells are written first so they line up with its header cells.
            _matchRecord.GetMonitorContentPivotedCells(writer, format);

            writer.
                Td(_invalidDataVersion).
                Td(_invalidTestReportDataReason).
                Td(EnumerationUtility.GetBitFlagsString<AvailableInvalidTestReportDataFlagsBitwise>((long)_bitFlags, false, true)).
                Td(_cleanupDate.Equals(DateTime.MinValue) == false ? DateTimeUtility.GetString(_cleanupDate, DateTimeUtility.Format.YearMonthDayDashHourMinute) : "&nbsp;").
                Td(_revokeCleanup);

            return writer.ToString();
        }

        public bool IsInvalidSyntheticLocation(int syntheticLocationId)
        {
            return _matchRecord.IsInvalidSyntheticLocation(syntheticLocationId);
        }

        public bool IsInvalidMonitorType(byte monitorTypeId)
        {
            return _matchRecord.IsInvalidMonitorType(monitorTypeId);
        }

        public bool IsInvalidFailure(bool isFailure)
        {
            // Returns true for any failure. A non-failure counts only when the hard-failures-only
            // flag is clear: isFailure=false with the flag set gives false, and with the flag
            // clear gives true.
            return isFailure || CleanupHardFailuresOnly == false;
        }


        /// <summary>
        /// Writes a fixed-order binary record that ReadNoVersion must consume field by field in the
        /// same order. No version is written here, so the reader's Version must already equal the
        /// writer's for the trailing flags to be read consistently.
        /// </summary>
        internal void WriteNoVersion(BinaryWriter writer)
        {
            // Item id (to be removed)
            writer.Write(Id);

            //
            // Match record
            // 
            writer.Write(_matchRecord.ObjectTypeId);
            // Match fields are written with fixed widths: object id as 8 bytes, synthetic location
            // as 2 bytes and monitor type flags as 4 bytes. ReadNoVersion reads them with the same
            // sizes.
            writer.Write(_matchRecord.ObjectId);
            writer.Write((Int16)_matchRecord.SyntheticLocationId);
            writer.Write((Int32)_matchRecord.MonitorTypeBitFlags);

            //
            // Other data
            //

            // Intervals
            BinaryFileUtility.WriteDateTime(writer, IntervalStart);
            // Interval bounds come from the base class and are written through BinaryFileUtility,
            // which ReadNoVersion mirrors with ReadDateTime.
            BinaryFileUtility.WriteDateTime(writer, IntervalEnd);

            // Invalid test report data reason
            writer.Write((byte)_invalidTestReportDataReason);

            // Active
            writer.Write(IsActive);

            // Cleanup date
            BinaryFileUtility.WriteDateTime(writer, _cleanupDate);

            // Revoke cleanup
            writer.Write(_revokeCleanup);

            // Change date
            BinaryFileUtility.WriteDateTime(writer, ChangeDate);

            // The flags are an optional 4-byte tail that is present only for versions above 1.
            if (Version > 1)
                writer.Write((Int32)_bitFlags);

            // Closes the record with the marker that ReadEndOfRecord expects.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Reads the layout written by WriteNoVersion. Version must already hold the value used
        /// when writing, because it decides whether the flags tail is read.
        /// </summary>
        internal void ReadNoVersion(BinaryReader reader)
        {
            // One scratch value is reused for each date that is assigned through a base property.
            // The cleanup date is read directly into its field.
            DateTime dateTime = new DateTime();

            // Item id (to be removed)
            Id = reader.ReadInt32();

            //
            // Match record
            //
            _matchRecord.ObjectTypeId = reader.ReadByte();
            _matchRecord.ObjectId = reader.ReadInt64();
            _matchRecord.SyntheticLocationId = reader.ReadInt16();
            _matchRecord.MonitorTypeBitFlags = reader.ReadInt32();

            //
            // Other data
            //

            // Intervals
            BinaryFileUtility.ReadDateTime(reader, ref dateTime);
            // Each date is copied into its property right after it is read, before the scratch
            // value is overwritten by the next read.
            IntervalStart = dateTime;
            BinaryFileUtility.ReadDateTime(reader, ref dateTime);
            IntervalEnd = dateTime;

            // Invalid test report data reason
            _invalidTestReportDataReason = (AvailableInvalidTestReportDataReason)reader.ReadByte();

            // Active
            IsActive = reader.ReadBoolean();

            // Cleanup date
            BinaryFileUtility.ReadDateTime(reader, ref _cleanupDate);

            // Revoke cleanup
            _revokeCleanup = reader.ReadBoolean();

            // Change date
            BinaryFileUtility.ReadDateTime(reader, ref dateTime);
            ChangeDate = dateTime;

            // Flags are reset first, so a Version 1 record does not keep flags left over from
            // earlier state.
            _bitFlags = AvailableInvalidTestReportDataFlagsBitwise.None;

            if (Version > 1)
                _bitFlags = (AvailableInvalidTestReportDataFlagsBitwise)reader.ReadInt32();

            // Consumes the end-of-record marker that WriteNoVersion appends after the last field.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }
    }
}
