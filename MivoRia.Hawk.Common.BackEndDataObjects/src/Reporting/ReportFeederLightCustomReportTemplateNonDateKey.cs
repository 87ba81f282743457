/*
 * Holds one non-date setting of a custom report template: an id, a filter type, an order number,
 * an optional filter id and key, optional bit flags and a change date. Instances are built
 * directly, copied from a LightCustomReportTemplateNonDateKey, cloned, or filled with random
 * values whose fields depend on the chosen version. The same fields are written to and read from a
 * JSON dictionary under short keys, and to a binary stream whose layout depends on the instance's
 * Version: up to version 3 the fields are written one by one, and above it the object goes through
 * JsonObject's BSON routines. Monitor methods render the fields as HTML tables, and CompareTo
 * sorts keys by order number, then filter type, then filter id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    /// <summary>
    /// Key on non-time settings for the custom reports, based on LightCustomReportTemplateNonDateKey
    /// </summary>
    [Serializable]
    [DataContract]
    [SuppressMessage("Microsoft.Design", "CA1036")]
    public class ReportFeederLightCustomReportTemplateNonDateKey
        : BaseVersionedData,
            ICloneable,
            IComparable<ReportFeederLightCustomReportTemplateNonDateKey>,
            IEquatable<ReportFeederLightCustomReportTemplateNonDateKey>,
            IKey,
            IMonitorHeaderContentFooterPivoted,
            IMonitorHeaderPivoted,
            IMonitorHeader,
            IMonitorContentPivoted,
            IMonitorContent,
            IMonitorFooter,
            IRandomize
    {
        #region Constants

        /// <summary>
        /// Current version of this data
        /// </summary>
        public const byte CurrentVersionValue = 6;

        /// <summary>
        /// Every Randomize*Key constant below is built from this prefix, so renaming it changes all
        /// the keys that callers use in randomize parameter dictionaries.
        /// </summary>
        public const string ClassName = "ReportFeederLightCustomReportTemplateNonDateKey";

        /// <summary>
        /// Randomize version key
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Randomize change date key
        /// </summary>
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";

        /// <summary>
        /// Randomize filter-id key
        /// </summary>
        public const string RandomizeFilterIdKey = ClassName + ".FilterId";

        /// <summary>
        /// Randomize filter-key key
        /// </summary>
        public const string RandomizeFilterKeyKey = ClassName + ".FilterKey";

        /// <summary>
        /// Randomize filter-type-id key
        /// </summary>
        public const string RandomizeFilterTypeIdKey = ClassName + ".FilterTypeId";

        /// <summary>
        /// Randomize flags key
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public const string RandomizeFlagsKey = ClassName + ".Flags";

        /// <summary>
        /// Randomize id key
        /// </summary>
        public const string RandomizeIdKey = ClassName + ".Id";

        /// <summary>
        /// Randomize order-number key
        /// </summary>
        public const string RandomizeOrderNumberKey = ClassName + ".OrderNumber";

        /// <summary>
        /// These short names are the keys of the JSON dictionary in Write and Read; changing one
        /// stops Read from finding values that were stored under the old key. JsonKeyId also serves
        /// as the id column label in the monitor output.
        /// </summary>
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyFilterId = "FI";
        private const string JsonKeyFilterKey = "FK";
        private const string JsonKeyFilterType = "FT";
        private const string JsonKeyFlags = "F";
        private const string JsonKeyId = "ID";
        private const string JsonKeyOrderNumber = "ON";

        #endregion Constants

        #region Randomize Parameters

        /// <summary>
        /// RandomizeVersion is built with CurrentVersionValue, and Randomize draws its version from
        /// it before any other field.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
                                                                                             CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey,
                                                                                                1,
                                                                                                100);

        private static readonly RandomizeParameter RandomizeFilterId = new RandomizeParameter(RandomizeFilterIdKey,
                                                                                               1,
                                                                                               100);

        private static readonly RandomizeParameter RandomizeFilterKey = new EnglishStringRandomizeParameter(
            RandomizeFilterKeyKey, 1, 8);

        /// <summary>
        /// The filter type candidates are passed as long values cast from the enum, and Randomize
        /// narrows the result to a ushort or a byte depending on the version.
        /// </summary>
        private static readonly RandomizeParameter RandomizeFilterTypeId = new RandomizeParameter(
            RandomizeFilterTypeIdKey,
            (long)AvailableLightCustomReportNonDateKey.None,
            (long)AvailableLightCustomReportNonDateKey.CdnDomain,
            (long)AvailableLightCustomReportNonDateKey.RegionCdnPop,
            (long)AvailableLightCustomReportNonDateKey.NodeId,
            (long)AvailableLightCustomReportNonDateKey.HttpMeasurementsRecordDetailHeaderExtendedKeyValue,
            (long)AvailableLightCustomReportNonDateKey.MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValues,
            (long)AvailableLightCustomReportNonDateKey.MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValue
            );

        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey,
                                                                                            0,
                                                                                            1);

        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 100000,
                                                                                         999999);

        private static readonly RandomizeParameter RandomizeOrderNumber = new RandomizeParameter(
            RandomizeOrderNumberKey, 1, 100);

        #endregion Randomize Parameters

        #region Properties

        /// <summary>
        /// ChangeDate and Id are excluded from data-contract serialization, but the JSON dictionary
        /// and binary paths below still carry them.
        /// </summary>
        [IgnoreDataMember]
        public DateTime ChangeDate
        {
            get { return _changeDate; }
            set { _changeDate = value; }
        }

        [DataMember]
        public int? FilterId
        {
            get { return _filterId; }
            set { _filterId = value; }
        }

        [DataMember]
        public string FilterKey
        {
            get { return _filterKey; }
            // The setter routes through ConfigParameter.SetMember with 32 and the randomize key.
            // The data-object constructor and Randomize assign through this property, while the
            // copy constructor and Read assign _filterKey directly and bypass it.
            set { ConfigParameter.SetMember(ref _filterKey, value, 32, RandomizeFilterKeyKey); }
        }

        [DataMember]
        public AvailableLightCustomReportNonDateKey FilterType
        {
            get { return _filterType; }
            set { _filterType = value; }
        }

        /// <summary>
        /// Null and 0 both mean that no flag is set for the HasFlag* properties. Setting a bit on
        /// null creates a value, and clearing the last bit leaves 0, not null. For example, with
        /// null flags, setting HasFlagFilterBy stores FilterByValue, and clearing it again stores
        /// 0.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public int? Flags
        {
            get { return _flags; }
            set { _flags = value; }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasFlagApplyTopNonDateKeys
        {
            // Each HasFlag* property reads or writes exactly one bit of _flags through HasFlag and
            // SetFlag, so the other bits stay untouched.
            get { return HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.ApplyTopNonDateKeys); }
            set { SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.ApplyTopNonDateKeys, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasFlagFilterBy
        {
            get { return HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.FilterByValue); }
            set { SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.FilterByValue, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasFlagSortByAscending
        {
            get { return HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByValueAscending); }
            set { SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByValueAscending, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasFlagSortByDescending
        {
            get { return HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByValueDescending); }
            set { SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SortByValueDescending, value); }
        }

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public bool HasFlagSuppressSummary
        {
            get { return HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SuppressSummary); }
            set { SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise.SuppressSummary, value); }
        }

        [IgnoreDataMember]
        public long Id
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public byte OrderNumber
        {
            get { return _orderNumber; }
            set { _orderNumber = value; }
        }

        public override byte CurrentVersion
        {
            // This returns the class constant, while Write, Read and Randomize branch on the
            // instance's Version property, which may hold an older value.
            get { return CurrentVersionValue; }
        }

        public override int DictionaryCapacity
        {
            get { return 11; }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The field initializers leave FilterType at None and the nullable fields and FilterKey at
        /// null.
        /// </summary>
        public ReportFeederLightCustomReportTemplateNonDateKey()
        {
        }

        // ReSharper disable IntroduceOptionalParameters.Global
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public ReportFeederLightCustomReportTemplateNonDateKey(AvailableLightCustomReportNonDateKey filterType)
        {
            // Only the filter type is set; the id, order number and change date keep their default
            // values.
            _filterType = filterType;
        }
        // ReSharper restore IntroduceOptionalParameters.Global

        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public ReportFeederLightCustomReportTemplateNonDateKey(
            long id,
            AvailableLightCustomReportNonDateKey filterType,
            byte orderNumber,
            int? filterId,
            DateTime changeDate,
            // ReSharper disable once OptionalParameterRefOutParameter
            int? flags = null)
        {
            // FilterKey is not among the parameters, so it stays null after this constructor.
            _id = id;
            _filterType = filterType;
            _orderNumber = orderNumber;
            _filterId = filterId;
            _changeDate = changeDate;
            _flags = flags;
        }

        public ReportFeederLightCustomReportTemplateNonDateKey(LightCustomReportTemplateNonDateKey data)
        {
            _id = data.Id;
            // FilterTypeId is cast straight to the enum with no check that it names a defined
            // member.
            _filterType = (AvailableLightCustomReportNonDateKey)data.FilterTypeId;
            _orderNumber = data.OrderNumber;
            _filterId = data.FilterId;
            // This goes through the property setter so that the SetMember rule is applied to the
            // incoming key.
            FilterKey = data.FilterKey;
            _flags = data.NonDateKeyBitFlags;
            _changeDate = data.ChangeDate;
        }

        // Copy Constructor
        public ReportFeederLightCustomReportTemplateNonDateKey(ReportFeederLightCustomReportTemplateNonDateKey copyFrom)
            : base(copyFrom)
        {
            // The copy passes copyFrom to the base constructor for the versioned state, then
            // copies each field. The string reference is shared, which has no side effects because
            // strings are immutable.
            _id = copyFrom._id;
            _filterType = copyFrom._filterType;
            _orderNumber = copyFrom._orderNumber;
            _filterId = copyFrom._filterId;
            _filterKey = copyFrom._filterKey;
            _flags = copyFrom._flags;
            _changeDate = copyFrom._changeDate;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
            IDictionary<string, RandomizeParameter> parameters)
        {
            // This delegates to RandomizeUtility with this class's current version and version
            // key, so callers get the parameters for the requested version of this type.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue,
                RandomizeVersionKey);
        }

        #endregion Constructors

        #region Clone Members
        public object Clone()
        {
            // The copy constructor copies every field, so a clone compares equal to its source
            // under Equals.
            return new ReportFeederLightCustomReportTemplateNonDateKey(this);
        }
        #endregion Clone Members

        #region WriteJson Members

        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var jsonWriter = new JsonSerializationBuilder(writer);
            // The filter type is written as a long and compared against None as a long. Id and
            // order number are added without a default argument, unlike the other entries.
            jsonWriter.AddEntry(JsonKeyChangeDate, _changeDate, default(DateTime))
                      .AddEntry(JsonKeyFilterId, _filterId, default(int?))
                      .AddEntry(JsonKeyFilterKey, _filterKey, default(string))
                      .AddEntry(JsonKeyFilterType, (long)_filterType, (long)AvailableLightCustomReportNonDateKey.None)
                      .AddEntry(JsonKeyFlags, _flags, default(int?))
                      .AddEntry(JsonKeyId, _id)
                      .AddEntry(JsonKeyOrderNumber, _orderNumber);
        }

        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var jsonReader = new JsonDeserializer(reader);
            // Every field is overwritten from the dictionary, so no value from before the read
            // survives.
            _changeDate = jsonReader.GetDateTime(JsonKeyChangeDate);
            _filterId = jsonReader.GetIntNullable(JsonKeyFilterId);
            _filterKey = jsonReader.GetString(JsonKeyFilterKey);
            // The filter type is read back through GetUShort, although Write stores it as a long,
            // so this path handles the enum as an unsigned 16-bit value.
            _filterType = (AvailableLightCustomReportNonDateKey)jsonReader.GetUShort(JsonKeyFilterType);
            _flags = jsonReader.GetIntNullable(JsonKeyFlags);
            _id = jsonReader.GetLong(JsonKeyId);
            _orderNumber = jsonReader.GetByte(JsonKeyOrderNumber);
        }

        #endregion WriteJson Members

        #region Comparison Members

        public int CompareTo(ReportFeederLightCustomReportTemplateNonDateKey other)
        {
            // The keys compare by order number, then filter type, then filter id, with a null
            // filter id counting as 0. For example, (order 1, any type) sorts before (order 2),
            // and two keys with the same order and type but filter ids null and 3 compare as 0
            // against 3. Id, key, flags and change date are ignored. The other key must not be
            // null, because its fields are read directly.
            var rv = _orderNumber.CompareTo(other._orderNumber);
            if (0 == rv)
            {
                rv = _filterType.CompareTo(other._filterType);
                if (0 == rv)
                    rv = _filterId.GetValueOrDefault().CompareTo(other._filterId.GetValueOrDefault());
            }
            return rv;
        }
        #endregion Comparison Members

        #region WriteBinary Members

        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            var version = Version;
            // Versions 4 and above use BSON. Versions 1 to 3 use a fixed layout: the id as 8
            // bytes, the filter type truncated to one byte, the order number, the nullable filter
            // id from version 2, the nullable flags from version 3, the change date and an
            // end-of-record marker. For example, version 2 writes the id, type, order, filter id,
            // date and marker. FilterKey is never written on the pre-BSON path.
            if (3 < version)
            {
                JsonObject.WriteBson(this, writer, true, 4);
            }
            else
            {
                writer.Write(_id);
                writer.Write((byte)_filterType);
                writer.Write(_orderNumber);
                if (1 < version)
                {
                    writer.WriteNullable(_filterId);
                    if (2 < version)
                        writer.WriteNullable(_flags);
                }
                writer.WriteDateTime(_changeDate);
                writer.WriteEndOfRecord();
            }
        }

        public override void Read(BinaryReader reader)
        {
            // Read must mirror Write step for step for each version, because the pre-BSON layout
            // has no field tags. It starts with the base state, which supplies the Version used
            // below.
            base.Read(reader);
            var version = Version;
            if (3 < version)
            { // BSON introduced in Version 4
                JsonObject.ReadBson(this, reader, true);
            } else
            {
                _id = reader.ReadInt64();
                _filterType = (AvailableLightCustomReportNonDateKey)reader.ReadByte();
                _orderNumber = reader.ReadByte();
                // The filter id and flags are reset first so that records of version 1 or 2 leave
                // them null rather than keeping values from an earlier read on this instance.
                _filterId = null;
                _flags = null;
                if (1 < version)
                {
                    reader.ReadNullable(out _filterId);
                    if (2 < version)
                        reader.ReadNullable(out _flags);
                }
                reader.ReadDateTime(ref _changeDate);
                reader.ReadEndOfRecord();
            }
        }
        #endregion WriteBinary Members

        #region WriteMonitor Members
        /// <summary>
        /// The column order here must match the Td order in GetMonitorContentPivoted, which emits
        /// only the row. This header opens the table, so the caller places the content rows after
        /// it.
        /// </summary>
        public string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.Table().Tr()
                .Th(JsonKeyId)
                .Th("Filter-Type")
                .Th("Order-Number")
                .Th("Filter-ID")
                .Th("Filter-Key")
                .Th("Flags")
                .Th("Change-Date UTC")
                .TrEnd();
            return writer.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var writer = new HtmlWriter();
            writer.TableKeyValueRecord(JsonKeyId, _id);
            writer.TableKeyValueRecord("Filter-Type", _filterType);
            writer.TableKeyValueRecord("Order-Number", _orderNumber);
            // "&nbsp;" keeps the table cell visible when there is no filter id.
            writer.TableKeyValueRecord("Filter-ID", null != _filterId
                ? _filterId.Value.ToString(CultureInfo.InvariantCulture)
                : "&nbsp;");
            writer.TableKeyValueRecord("Filter-Key", _filterKey);
            writer.TableKeyValueRecord("Flags", null != _flags
                ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportNonDateKeyFlagsBitWise>((long)_flags.Value, false, true)
                : "&nbsp;");
            writer.TableKeyValueRecord("Change-Date (UTC)",
                _changeDate.GetString(DateTimeUtility.Format.TodayWhenPossible));
            return writer.ToString();
        }

        public string GetMonitorContentPivoted(MonitorFormat format)
        {
            var writer = new HtmlWriter();

            // Numeric cells are right-aligned, and the date is wrapped with Nobr so that it does
            // not break across lines within its cell.
            writer.Tr()
                .Td(_id, "right")
                .Td(_filterType)
                .Td(_orderNumber, "right")
                .Td(null != _filterId
                        ? _filterId.Value.ToString(CultureInfo.InvariantCulture)
                        : "&nbsp;",
                    "right")
                .Td(_filterKey)
                .Td(null != _flags
                    ? EnumerationUtility.GetBitFlagsString<AvailableLightCustomReportNonDateKeyFlagsBitWise>((long)_flags.Value, false, true)
                    : "&nbsp;")
                .Td(_changeDate.GetString(DateTimeUtility.Format.TodayWhenPossible).Nobr())
                .TrEnd();
            return writer.ToString();
        }
        #endregion WriteMonitor Members

        #region Equality Members
        public bool Equals(ReportFeederLightCustomReportTemplateNonDateKey other)
        {
            // Equality covers the base state, id, type, key, order number, filter id (null equals
            // 0) and change date. Flags are not compared, so keys that differ only in flags are
            // equal.
            return base.Equals(other)
                    && _id.Equals(other._id)
                    && _filterType.Equals(other._filterType)
                    && string.Equals(_filterKey, other._filterKey)
                    && _orderNumber.Equals(other._orderNumber)
                    && _filterId.GetValueOrDefault().Equals(other._filterId.GetValueOrDefault())
                    && _changeDate.Equals(other._changeDate);
        }
        #endregion Equality Members

        #region Randomize Members
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is drawn first because every later branch depends on it. Version 6 and
            // above draws the filter type as a ushort, and earlier versions draw it as a byte.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            var version = Version;
            _id = RandomizeUtility.RandomLong(parameters, RandomizeId);
            if (5 < version)
            {
                _filterType = (AvailableLightCustomReportNonDateKey)RandomizeUtility.RandomUShort(parameters,
                    RandomizeFilterTypeId);
            }
            else
            {
                _filterType = (AvailableLightCustomReportNonDateKey)RandomizeUtility.RandomByte(parameters,
                    RandomizeFilterTypeId);
            }
            _orderNumber = RandomizeUtility.RandomByte(parameters, RandomizeOrderNumber);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
            // The optional fields are cleared so that values from an earlier state never survive
            // into a version or filter type that does not use them.
            _filterId = null;
            _filterKey = null;
            _flags = null;
            if (1 < version)
            {
                // A filter id is drawn only for the
                // MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValues type from
                // version 2, and a filter key only from version 5, through the property so the
                // SetMember rule applies.
                if (AvailableLightCustomReportNonDateKey.MeasurementsHttpMeasurementsRecordDetailHeaderExtendedKeyValues == _filterType)
                {
                    _filterId = RandomizeUtility.RandomInt(parameters, RandomizeFilterId);
                    if (4 < version)
                        FilterKey = RandomizeUtility.RandomString(parameters, RandomizeFilterKey);
                }
                if (2 < version)
                {
                    // Flags are drawn from version 3, and a drawn 0 is turned into null, so
                    // randomized flags are either null or nonzero.
                    _flags = RandomizeUtility.RandomInt(parameters, RandomizeFlags);
                    if (0 == _flags)
                        _flags = null;
                }
            }
        }
        #endregion Randomize Members

        #region IKey Members

        public object Key
        {
            // The key is the boxed id alone, so two keys with the same id but different settings
            // share a key.
            get { return _id; }
        }
        #endregion IKey Members

        #region Helper Methods

        // HasFlag is same name as method in .NET 4 platform class Enum
        private bool HasFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise flag)
        {
            // Null flags report every flag as clear; otherwise the flag's bits are masked out of
            // _flags and checked for a positive result.
            return _flags.HasValue && 0 < (_flags.Value & (int)flag);
        }

        private void SetFlag(AvailableLightCustomReportNonDateKeyFlagsBitWise flag, bool value)
        {
            if (value)
            {
                // Setting a bit treats null as 0. For example, null with a bit worth 4 gives 4,
                // and 1 with that bit gives 5.
                _flags = _flags.GetValueOrDefault() | (int)flag;
            }
            else
            {
                // Clearing a bit on null flags leaves them null. Clearing a bit that is set keeps
                // a value, possibly 0, which the monitor output then renders through
                // GetBitFlagsString rather than as a blank cell.
                if (_flags.HasValue)
                {
                    _flags = _flags.Value & ~(int)flag;
                }
            }
        }

        #endregion Helper Methods

        #region Private Fields

        /// <summary>
        /// The None initializer gives the default constructor's filter type, and the JSON writer
        /// passes the same value as the default for its filter type entry.
        /// </summary>
        private AvailableLightCustomReportNonDateKey _filterType = AvailableLightCustomReportNonDateKey.None;
        private byte _orderNumber;
        private int? _filterId;
        private int? _flags;
        private DateTime _changeDate;

        private long _id;
        private string _filterKey;

        #endregion Private Fields

    }
}
