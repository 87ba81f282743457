/*
 * Represents a feeder data view: an id, a name, an owner object type and id, report and metric
 * settings, flags, a change date, up to five dimensions and up to one hundred metrics, with each
 * item set held in a SortedDictionary keyed by the item's Id. Items enter through AddDimension and
 * AddMetric, which enforce those limits. The JSON reader, the legacy binary reader and Randomize
 * first gather plain lists, then pass them through CreateSortedListofDimensionsAndMetrics so the
 * same limits and key order hold. The object round-trips through a short-keyed JSON dictionary and
 * a versioned binary form, and it also renders an HTML monitor table, compares field by field and
 * fills itself with random test data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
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

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder
{
    /// <summary>
    /// Several routes here cover the same set of fields: the JSON key constants with Write and
    /// Read, the legacy binary field order, Equals and Randomize. A new field therefore has to be
    /// added to each of them, or the copies will silently disagree.
    /// </summary>
    [DataContract]
    public class FeederDataView : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, IBinaryReaderNoEndOfRecord, IBinaryReader, IBinaryWriterNoEndOfRecord, IBinaryWriter, IDataValidator, IEquatable<FeederDataView>, IIsActive, IKey, IName, IRandomize
    {
        #region Public Constants

        /// <summary>
        /// Read, Write and Randomize branch on Version. Versions 1 and below lack the report type
        /// byte, version 2 adds it, and anything above 2 goes through the BSON path instead of the
        /// fixed legacy sequence.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Version 4 of FeederDataView handles sorted metrics and dimensions, as they are keyed by his value in FeederMetricType, and FeederDimensionType enumeration.
        /// This is required to facilitate comparison between feeders report, as dimensions and metrics don't need to be sent in the metric list anymore.
        /// </summary>
        public const byte FirstVersionWithSortedMetricsAndDimensions = 4;

        /// <summary>
        /// AddDimension and AddMetric enforce these limits. Because both fit in a byte,
        /// CountDimensions and CountMetrics can cast their counts to byte without loss.
        /// </summary>
        public const int MaxDimensions = 5;
        public const int MaxMetrics = 100;

        #endregion Public Constants

        #region Private Constants

        /// <summary>
        /// Prefix for each randomize key below, giving keys such as FeederDataView.Id. The Name
        /// setter also passes the name key to ConfigParameter.SetMember.
        /// </summary>
        public const string ClassName = "FeederDataView";

        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeAdditionalMetricDataTypeKey = ClassName + ".AdditionalMetricDataType";
        public const string RandomizeChangeDateKey = ClassName + ".ChangeDate";
        public const string RandomizeCountDimensionsKey = ClassName + ".CountDimensions";
        public const string RandomizeCountMetricsKey = ClassName + ".CountMetrics";
        public const string RandomizeFlagsKey = ClassName + ".Flags";
        public const string RandomizeIdKey = ClassName + ".Id";
        public const string RandomizeIsActiveKey = ClassName + ".IsActive";
        public const string RandomizeNameKey = ClassName + ".Name";
        public const string RandomizeObjectIdKey = ClassName + ".ObjectId";
        public const string RandomizeObjectTypeIdKey = ClassName + ".ObjectTypeId";
        public const string RandomizeReportTypeKey = ClassName + ".ReportType";

        /// <summary>
        /// Short keys shared by the JSON Write and Read pair. Read looks entries up by these same
        /// constants, so renaming one means data written under the old key is no longer found.
        /// </summary>
        private const string JsonKeyAdditionalMetricDataType = "AM";
        private const string JsonKeyChangeDate = "CD";
        private const string JsonKeyFlags = "F";
        private const string JsonKeyId = "ID";
        private const string JsonKeyIsActive = "A";
        private const string JsonKeyListDimensions = "LD";
        private const string JsonKeyListMetrics = "LM";
        private const string JsonKeyName = "N";
        private const string JsonKeyObjectId = "OI";
        private const string JsonKeyObjectTypeId = "OT";
        private const string JsonKeyReportType = "RT";

        /// <summary>
        /// Default randomize settings, one per field, each tied to its key above. Randomize hands
        /// each one, together with the caller's parameter dictionary, to RandomizeUtility.
        /// RandomizeVersion is built from CurrentVersionValue.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        private static readonly RandomizeParameter RandomizeAdditionalMetricDataType = new RandomizeParameter(RandomizeAdditionalMetricDataTypeKey, 0, 0, 0, 0, 0, 0, 0, (byte)AvailablePartitionTestReportMetricDataType.ResponseTime, (byte)AvailablePartitionTestReportMetricDataType.Latency, (byte)AvailablePartitionTestReportMetricDataType.Responsiveness);
        private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
        private static readonly RandomizeParameter RandomizeCountDimensions = new RandomizeParameter(RandomizeCountDimensionsKey, 0, 3);
        private static readonly RandomizeParameter RandomizeCountMetrics = new RandomizeParameter(RandomizeCountMetricsKey, 1, 5);
        private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(RandomizeFlagsKey, 0, 0, 0, 1);
        private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, 1, 1, 1, 1, 0);
        private static readonly RandomizeParameter RandomizeName = new EnglishStringRandomizeParameter(RandomizeNameKey, RandomizeStringCase.FirstAndRestLow, 16, 32);
        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);
        /// <summary>
        /// Object types offered for random data are Undefined, FeederDivision and FeederClient.
        /// Randomize draws an ObjectId only when the drawn type byte is not 0.
        /// </summary>
        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, (byte)AvailableObjectType.Undefined, (byte)AvailableObjectType.FeederDivision, (byte)AvailableObjectType.FeederClient);
        private static readonly RandomizeParameter RandomizeReportType = new RandomizeParameter(RandomizeReportTypeKey, (byte)AvailablePartitionTestReportType.Undefined, (byte)AvailablePartitionTestReportType.AverageVsNumTests, (byte)AvailablePartitionTestReportType.AveragePerMetric, (byte)AvailablePartitionTestReportType.AveragePerMetricPerClient);

        #endregion Private Constants

        #region Private Members

        /// <summary>
        /// Bit set read and changed through GetFlag and SetFlag; the IsDistributed property is one
        /// bit of it.
        /// </summary>
        private AvailableDataViewFlags _flags;
        /// <summary>
        /// These defaults hold only until the DataView constructor, the JSON or legacy binary
        /// reader, or Randomize overwrites them.
        /// </summary>
        private AvailablePartitionTestReportMetricDataType _additionalMetricDataType = AvailablePartitionTestReportMetricDataType.None;
        private AvailablePartitionTestReportType _reportType = AvailablePartitionTestReportType.Undefined;

        private bool _isActive;

        private byte _objectTypeId;

        /// <summary>
        /// MinValue marks an unset date; IsDataValid rejects an active view that still carries it.
        /// </summary>
        private DateTime _changeDate = DateTime.MinValue;

        private int _id;

        /// <summary>
        /// Both dictionaries stay null until the first AddDimension or AddMetric call, so code
        /// reading them guards against null. Keys are the item Id cast to int, which keeps Values
        /// in ascending Id order.
        /// </summary>
        private SortedDictionary<int, FeederDataViewDimension> _listDimensionsSorted;

        private SortedDictionary<int, FeederDataViewMetric> _listMetricsSorted;

        /// <summary>
        /// Null when the view is not tied to an object. Randomize leaves it null for object type 0,
        /// and the monitor output shows an id row only when it has a value.
        /// </summary>
        private long? _objectId;

        private string _name;

        #endregion Private Members


        #region Public Properties

        [DataMember]
        public AvailablePartitionTestReportMetricDataType AdditionalMetricDataType
        {
            get
            {
                return _additionalMetricDataType;
            }
            set
            {
                _additionalMetricDataType = value;
            }
        }

        /// <summary>
        /// Returns the stored type only if it is one of the twelve listed kinds; None and any other
        /// value come back as null. GetMonitorContent uses this to skip the row.
        /// </summary>
        public AvailablePartitionTestReportMetricDataType? AdditionalMetricDataTypeNullable
        {
            get
            {
                switch (_additionalMetricDataType)
                {
                    case AvailablePartitionTestReportMetricDataType.ResponseTime:
                    case AvailablePartitionTestReportMetricDataType.NetworkTransferTime:
                    case AvailablePartitionTestReportMetricDataType.WebReadyTime:
                    case AvailablePartitionTestReportMetricDataType.RunningTime:
                    case AvailablePartitionTestReportMetricDataType.TotalTime:
                    case AvailablePartitionTestReportMetricDataType.TransferTimeToFirstByte:
                    case AvailablePartitionTestReportMetricDataType.RequestTime:
                    case AvailablePartitionTestReportMetricDataType.Responsiveness:
                    case AvailablePartitionTestReportMetricDataType.Availability:
                    case AvailablePartitionTestReportMetricDataType.Validation:
                    case AvailablePartitionTestReportMetricDataType.Latency:
                    case AvailablePartitionTestReportMetricDataType.SlaBufferInMS:

                        return _additionalMetricDataType;

                    default:

                        return null;
                }
            }
        }

        [DataMember]
        public DateTime ChangeDate
        {
            get
            {
                return _changeDate;
            }
            set
            {
                _changeDate = value;
            }
        }

        public byte CountDimensions
        {
            get
            {
                // A null dictionary counts as 0, and the byte cast is lossless because
                // AddDimension stops at MaxDimensions.
                return (byte)(_listDimensionsSorted?.Count ?? 0);
            }
        }

        public byte CountMetrics
        {
            get
            {
                // Same as for dimensions, with the count capped at MaxMetrics of 100.
                return (byte)(_listMetricsSorted?.Count ?? 0);
            }
        }

        [DataMember]
        public AvailableDataViewFlags DataViewFlags
        {
            get
            {
                return _flags;
            }
            set
            {
                _flags = value;
            }
        }

        /// <summary>
        /// Returns the live Values view of the sorted dictionary, ordered by dimension Id, or null
        /// when no dimension was ever added. That value collection is read-only, so adding through
        /// it throws; use AddDimension instead.
        /// </summary>
        [DataMember]
        public ICollection<FeederDataViewDimension> ListDimensions
        {
            get
            {
                return _listDimensionsSorted?.Values;
            }
        }

        /// <summary>
        /// Same as ListDimensions, in metric Id order; it is null until the first metric is added.
        /// </summary>
        [DataMember]
        public ICollection<FeederDataViewMetric> ListMetrics
        {
            get
            {
                return _listMetricsSorted?.Values;
            }
        }

        /// <summary>
        /// Check if this view contains session termination metrics
        /// </summary>
        public Boolean ContainsSessionTerminations
        {
            get
            {
                // Checked first because ListMetrics is null when no metric was ever added, and the
                // foreach would then throw.
                if (CountMetrics == 0)
                {
                    return false;
                }
                foreach (var sConstant in ListMetrics)
                {
                    if (sConstant.IsSessionTermination)
                        return true;
                }
                return false;
            }
        }

        [DataMember]
        public int Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        /// <summary>
        /// Not serialized on its own, since it is only a bit of DataViewFlags, which already
        /// carries it.
        /// </summary>
        [IgnoreDataMember]
        public bool IsDistributed
        {
            get
            {
                return GetFlag(AvailableDataViewFlags.IsDistributed);
            }
            set
            {
                SetFlag(AvailableDataViewFlags.IsDistributed, value);
            }
        }

        [DataMember]
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // The value is not assigned directly; it goes through ConfigParameter.SetMember
                // with 128 and RandomizeNameKey as arguments. The DataView constructor and
                // Randomize use this setter, while the readers write _name directly.
                ConfigParameter.SetMember(ref _name, value, 128, RandomizeNameKey);
            }
        }

        [DataMember]
        public long? ObjectId
        {
            get
            {
                return _objectId;
            }
            set
            {
                _objectId = value;
            }
        }

        [DataMember]
        public byte ObjectTypeId
        {
            get
            {
                return _objectTypeId;
            }
            set
            {
                _objectTypeId = value;
            }
        }

        [DataMember]
        public AvailablePartitionTestReportType ReportType
        {
            get
            {
                return _reportType;
            }
            set
            {
                _reportType = value;
            }
        }

        #endregion Public Properties


        #region Overriden Properties

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        public override int DictionaryCapacity
        {
            get
            {
                return 23;
            }
        }

        #endregion Overriden Properties


        #region IIsActive Implementation

        [DataMember]
        public bool IsActive
        {
            get
            {
                return _isActive;
            }
            set
            {
                _isActive = value;
            }
        }

        #endregion IIsActive Implementation


        #region IKey Implementation

        /// <summary>
        /// The boxed Id serves as the key, so two views with the same Id share a key even if every
        /// other field differs.
        /// </summary>
        public object Key
        {
            get
            {
                return _id;
            }
        }

        #endregion IKey Implementation


        #region Constructors

        public FeederDataView()
            : this(CurrentVersionValue)
        {
        }

        public FeederDataView(byte version)
            : base(version)
        {
        }

        /// <summary>
        /// version defaults to CurrentVersionValue. Passing 2 or lower makes the binary writer use
        /// the legacy field sequence.
        /// </summary>
        public FeederDataView(int id, byte version = CurrentVersionValue)
            : this(version)
        {
            _id = id;
        }

        /// <summary>
        /// Builds a view from the DataView entity at CurrentVersionValue. Null ObjectTypeId, Flags
        /// and AdditionalMetricDataTypeId become 0, IsActive is true only when StatusTypeId equals
        /// Active, and Name goes through its setter. Dimensions and metrics are not copied, so both
        /// stay null until AddDimension or AddMetric is called.
        /// </summary>
        public FeederDataView(DataView data)
            : this(data.Id, CurrentVersionValue)
        {
            _objectTypeId = data.ObjectTypeId ?? 0;

            _objectId = data.ObjectId;

            Name = data.Name;

            _isActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
            _flags = (AvailableDataViewFlags)(data.Flags ?? 0);
            _changeDate = data.ChangeDate;
            _additionalMetricDataType = (AvailablePartitionTestReportMetricDataType)(data.AdditionalMetricDataTypeId ?? 0);
            // A missing report type falls back to Undefined.
            _reportType = data.ReportTypeId.HasValue ? (AvailablePartitionTestReportType)data.ReportTypeId.Value : AvailablePartitionTestReportType.Undefined;
        }

        #endregion Constructors


        #region Public Static Methods

        /// <summary>
        /// Delegates to RandomizeUtility with this class's current version and its version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        #endregion Public Static Methods


        #region Public Methods

        /// <summary>
        /// An id of 0 or less is always invalid. An inactive view needs only a positive id, while
        /// an active one also needs a non-empty name and a set change date. Example: Id 7, active,
        /// Name "x", ChangeDate MinValue gives false; the same values with IsActive false give
        /// true.
        /// </summary>
        public bool IsDataValid()
        {
            return
                0 < _id &&
                (!_isActive || (!String.IsNullOrEmpty(_name) &&
                !_changeDate.Equals(DateTime.MinValue)));
        }

        #endregion Public Methods


        #region IBinaryReader/IBinaryWriter Implementation

        /// <summary>
        /// The lists are written from the sorted Values, so entries appear in ascending Id order. A
        /// dictionary that was never created is passed to AddEntry as null.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            var helper = new JsonSerializationBuilder(writer);
            var dimensions = _listDimensionsSorted?.Values;
            var metrics = _listMetricsSorted?.Values;
            helper.AddEntry(JsonKeyAdditionalMetricDataType, (Int64)_additionalMetricDataType, 0).
                AddEntry(JsonKeyChangeDate, _changeDate).
                AddEntry(JsonKeyFlags, (Int64)_flags, 0).
                AddEntry(JsonKeyId, _id, 0).
                AddEntry(JsonKeyIsActive, _isActive).
                AddEntry(JsonKeyListDimensions, dimensions).
                AddEntry(JsonKeyListMetrics, metrics).
                AddEntry(JsonKeyName, _name).
                AddEntry(JsonKeyObjectId, _objectId).
                AddEntry(JsonKeyObjectTypeId, _objectTypeId).
                AddEntry(JsonKeyReportType, (Int64)_reportType);
        }

        /// <summary>
        /// Dimensions and metrics are read into temporary lists and rebuilt at the end by
        /// CreateSortedListofDimensionsAndMetrics. That step reapplies MaxDimensions and
        /// MaxMetrics, keeps the last item when Ids repeat, and discards whatever items this object
        /// held before.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            var helper = new JsonDeserializer(reader);
            _additionalMetricDataType = (AvailablePartitionTestReportMetricDataType)helper.GetByte(JsonKeyAdditionalMetricDataType, 0);
            _changeDate = helper.GetDateTime(JsonKeyChangeDate);
            _flags = (AvailableDataViewFlags)helper.GetByte(JsonKeyFlags, 0);
            _id = helper.GetInt(JsonKeyId);
            _isActive = helper.GetBool(JsonKeyIsActive);
            helper.GetListWithObjects(JsonKeyListDimensions, out List<FeederDataViewDimension> listDimensions, null, null, true);
            helper.GetListWithObjects(JsonKeyListMetrics, out List<FeederDataViewMetric> listMetrics, null, null, true);
            _name = helper.GetString(JsonKeyName);
            _objectId = helper.GetLongNullable(JsonKeyObjectId);
            _objectTypeId = helper.GetByte(JsonKeyObjectTypeId);
            _reportType = (AvailablePartitionTestReportType)helper.GetByte(JsonKeyReportType);
            CreateSortedListofDimensionsAndMetrics(listDimensions, listMetrics);
        }

        /// <summary>
        /// Writes the record body and then the end-of-record marker. Read(BinaryReader) expects
        /// that same marker after ReadNoEndOfRecord.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            WriteNoEndOfRecord(writer);
            writer.WriteEndOfRecord();
        }

        /// <summary>
        /// base.Write runs first and Version is read afterwards, so the branch follows the version
        /// this object carries. Versions above 2 delegate the body to WriteBson. Lower versions
        /// write a fixed sequence that ReadNoEndOfRecord mirrors field for field; the marker-free
        /// form lets further data follow before the end of record.
        /// </summary>
        public virtual void WriteNoEndOfRecord(BinaryWriter writer)
        {
            base.Write(writer);

            byte version = Version;

            if (version > 2)
            {
                this.WriteBson(writer, false);
            }
            else
            {
                // The order and widths below form the legacy layout. Changing either makes
                // existing version 1 and 2 records unreadable.
                writer.Write(_id);

                writer.Write(_objectTypeId);

                writer.WriteNullable(_objectId);

                writer.WriteVarString1(_name);

                writer.Write(_isActive);

                // Flags are written as a four-byte int, matching the ReadInt32 in the reader.
                writer.Write((int)_flags);

                writer.Write((byte)_additionalMetricDataType);

                writer.WriteDateTime(_changeDate);

                // Both collections are written from the sorted values, so legacy records hold them
                // in Id order. A null dictionary is passed to WriteCollection1 as null.
                writer.WriteCollection1(_listDimensionsSorted?.Values);

                writer.WriteCollection1(_listMetricsSorted?.Values);

                // Version 2 appends the report type byte; versions 1 and below stop before it.
                if (version > 1)
                {
                    writer.Write((byte)_reportType);
                }
            }
        }

        public override void Read(BinaryReader reader)
        {
            ReadNoEndOfRecord(reader);
            reader.ReadEndOfRecord();
        }

        /// <summary>
        /// Mirrors WriteNoEndOfRecord. base.Read runs first, so Version holds the record's value
        /// before the branch chooses BSON or the legacy sequence.
        /// </summary>
        public virtual void ReadNoEndOfRecord(BinaryReader reader)
        {
            base.Read(reader);

            byte version = Version;

            if (version > 2)
            {
                this.ReadBson(reader);
            }
            else
            {
                _id = reader.ReadInt32();

                _objectTypeId = reader.ReadByte();

                reader.ReadNullable(out _objectId);

                reader.ReadVarString1(ref _name);

                _isActive = reader.ReadBoolean();

                _flags = (AvailableDataViewFlags)reader.ReadInt32();

                _additionalMetricDataType = (AvailablePartitionTestReportMetricDataType)reader.ReadByte();

                reader.ReadDateTime(ref _changeDate);

                // The lists start empty and are filled by ReadList1, then handed to
                // CreateSortedListofDimensionsAndMetrics. That call rebuilds the dictionaries and
                // drops any items past the limits.
                var listDimensions = new List<FeederDataViewDimension>();

                var listMetrics = new List<FeederDataViewMetric>();

                reader.ReadList1(ref listDimensions);

                reader.ReadList1(ref listMetrics);

                CreateSortedListofDimensionsAndMetrics(listDimensions, listMetrics);

                // Records at version 1 or below carry no report type, so the field is reset to
                // Undefined instead of keeping an earlier value.
                _reportType = AvailablePartitionTestReportType.Undefined;
                if (version > 1)
                {
                    _reportType = (AvailablePartitionTestReportType)reader.ReadByte();
                }
            }
        }

        /// <summary>
        /// Builds an HTML key/value table of the fields. The object id appears, as a monitor link,
        /// only for FeederClient and FeederDivision types. The dimension and metric rows put their
        /// count in the label and show a non-breaking space when empty. format is used only by the
        /// nested pivoted listings.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();

            html.TableKeyValueRecord("Version", Version);

            html.TableKeyValueRecord("ID", _id);

            html.TableKeyValueRecord("Name", _name);

            html.TableKeyValueRecord("Object-Type", (AvailableObjectType)_objectTypeId);

            if (_objectId != null)
            {
                switch ((AvailableObjectType)_objectTypeId)
                {
                    case AvailableObjectType.FeederClient:
                        html.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId.Value));
                        break;

                    case AvailableObjectType.FeederDivision:
                        html.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _objectId.Value));
                        break;
                }
            }

            html.TableKeyValueRecord("Is-Active?", _isActive);

            html.TableKeyValueRecord("Flags", EnumerationUtility.GetBitFlagsString<AvailableDataViewFlags>((long)_flags, false, true));

            AvailablePartitionTestReportMetricDataType? additionalMetricDataType = AdditionalMetricDataTypeNullable;
            if (additionalMetricDataType != null)
            {
                html.TableKeyValueRecord("Additional-Metric-Data-Type", additionalMetricDataType);
            }

            html.TableKeyValueRecord("Report-Type", _reportType);

            // The row is labelled UTC, but the stored value is formatted with ForXml4 as it is,
            // with no conversion here.
            html.TableKeyValueRecord("Change-Date (UTC)", DateTimeUtility.GetString(_changeDate, DateTimeUtility.Format.ForXml4));

            html.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Dimensions ({0})", CountDimensions), 0 < CountDimensions ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listDimensionsSorted?.Values) : "&nbsp;");

            html.TableKeyValueRecord(string.Format(CultureInfo.InvariantCulture, "Metrics ({0})", CountMetrics), 0 < CountMetrics ? MonitorQuerySingleton.GetMonitorHeaderContentFooterPivoted(format, _listMetricsSorted?.Values) : "&nbsp;");

            return html.ToString();
        }

        #endregion IBinaryReader/IBinaryWriter Implementation


        #region IEquatable<FeederDataView> Implementation

        /// <summary>
        /// Compares the base fields, the scalars and the name first, then the dimension and metric
        /// counts, and finally the items pairwise in Id order. A null list and an empty one both
        /// count as 0 and so compare equal. When a count is 0 the dictionaries are never touched,
        /// which avoids dereferencing a null one.
        /// </summary>
        public bool Equals(FeederDataView other)
        {
            bool retVal = base.Equals(other) &&
                          _isActive.Equals(other._isActive) &&
                          _changeDate.Equals(other._changeDate) &&
                          _objectTypeId.Equals(other._objectTypeId) &&
                          ObjectUtility.Equals(_objectId, other._objectId) &&
                          _id.Equals(other._id) &&
                          _flags.Equals(other._flags) &&
                          _additionalMetricDataType.Equals(other._additionalMetricDataType) &&
                          _reportType.Equals(other._reportType) &&
                          string.Equals(_name, other._name);

            byte count = CountDimensions;

            if (retVal)
            {
                // SequenceEqual walks both value sets in key order using each item's own equality.
                // The same items under the same Ids therefore match whatever order they were added
                // in.
                retVal = (other.CountDimensions == count) && ((0 == count) || _listDimensionsSorted.Values.SequenceEqual(other._listDimensionsSorted.Values));
            }

            count = CountMetrics;

            if (retVal)
            {
                retVal = (other.CountMetrics == count) && ((0 == count) || _listMetricsSorted.Values.SequenceEqual(other._listMetricsSorted.Values));
            }

            return retVal;
        }

        #endregion IEquatable<FeederDataView> Implementation


        #region IRandomize Implementation

        /// <summary>
        /// Version is drawn first because the report type below depends on it. Every other field
        /// comes from RandomizeUtility using the caller's parameters and the matching default
        /// above. The lists are drawn as plain lists of random length and passed through
        /// CreateSortedListofDimensionsAndMetrics, so items sharing an Id collapse to one.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;

            _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
            _flags = (AvailableDataViewFlags)RandomizeUtility.RandomInt(parameters, RandomizeFlags);
            _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);

            _objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
            // An object id is drawn only for a non-zero object type; type 0 leaves ObjectId null.
            _objectId = (0 != _objectTypeId) ? RandomizeUtility.RandomInt(parameters, RandomizeObjectId) : (long?)null;

            _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
            // The name goes through the Name setter, as it does in the DataView constructor.
            Name = RandomizeUtility.RandomString(parameters, RandomizeName);

            _additionalMetricDataType = (AvailablePartitionTestReportMetricDataType)RandomizeUtility.RandomByte(parameters, RandomizeAdditionalMetricDataType);

            var listDimensions = new List<FeederDataViewDimension>();
            RandomizeUtility.RandomizeList(ref listDimensions, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountDimensions));

            var listMetrics = new List<FeederDataViewMetric>();
            RandomizeUtility.RandomizeList(ref listMetrics, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountMetrics));

            CreateSortedListofDimensionsAndMetrics(listDimensions, listMetrics);

            // Versions 1 and below get Undefined, matching what the legacy reader produces for
            // them.
            _reportType = AvailablePartitionTestReportType.Undefined;
            if (version > 1)
            {
                _reportType = (AvailablePartitionTestReportType)RandomizeUtility.RandomByte(parameters, RandomizeReportType);
            }
        }

        #endregion IRandomize Implementation


        #region FeederDataView Specific Methods

        /// <summary>
        /// True when any bit of the given mask is set, not only when all of them are. Example: for
        /// a mask of two flags with just one of them set, the result is true.
        /// </summary>
        public bool GetFlag(AvailableDataViewFlags flags)
        {
            return 0 < (_flags & flags);
        }

        public void SetFlag(AvailableDataViewFlags flags, bool add)
        {
            if (add)
            {
                _flags |= flags;
            }
            else
            {
                // Subtracting the masked bits clears exactly those bits that are set and leaves
                // the rest. Example: flags 5 (binary 101) with mask 6 (binary 110) gives 5 & 6 =
                // 4, so the result is 1. Mask bits that were already clear are never subtracted,
                // so the value cannot go below zero.
                _flags -= _flags & flags;
            }
        }

        /// <summary>
        /// Empties the dictionary but keeps it allocated; does nothing when no dimension was ever
        /// added.
        /// </summary>
        public void ClearDimensions()
        {
            _listDimensionsSorted?.Clear();
        }

        public void ClearMetrics()
        {
            _listMetricsSorted?.Clear();
        }

        /// <summary>
        /// Add a feeder dimension to the collection
        /// </summary>
        public bool AddDimension(DataViewDimension item)
        {
            // Wraps the entity in a FeederDataViewDimension and applies the same limit and
            // replacement rules as the overload below.
            return AddDimension(new FeederDataViewDimension(item));
        }

        /// <summary>
        /// Add a feeder dimension to the collection
        /// </summary>
        public bool AddDimension(FeederDataViewDimension item)
        {
            // A null item throws instead of being stored. This also applies to null elements in
            // lists passed to CreateSortedListofDimensionsAndMetrics.
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (_listDimensionsSorted == null)
            {
                _listDimensionsSorted = new SortedDictionary<int, FeederDataViewDimension>();
            }

            // The limit is checked on the count before the key is considered. A full set of five
            // refuses even an item whose Id is already stored. Below the limit, an existing Id is
            // replaced rather than added, and true is returned either way. Example: with Ids 1 to
            // 4 stored, adding Id 2 replaces that entry and the count stays 4.
            bool retVal = _listDimensionsSorted.Count < MaxDimensions;

            if (retVal)
            {
                _listDimensionsSorted[(int)item.Id] = item;
            }

            return retVal;
        }

        /// <summary>
        /// Add a feeder metric to the collection
        /// </summary>
        public bool AddMetric(DataViewMetric item)
        {
            // Wraps the entity in a FeederDataViewMetric and applies the same rules as the
            // overload below.
            return AddMetric(new FeederDataViewMetric(item));
        }

        /// <summary>
        /// Add a feeder metric to the collection
        /// </summary>
        public bool AddMetric(FeederDataViewMetric item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            if (_listMetricsSorted == null)
            {
                _listMetricsSorted = new SortedDictionary<int, FeederDataViewMetric>();
            }

            // As with dimensions, the cap of 100 is checked on the count alone. Once 100 metrics
            // are held, even a replacement is refused; below that, an equal Id overwrites the
            // stored metric.
            bool retVal = _listMetricsSorted.Count < MaxMetrics;

            if (retVal)
            {
                _listMetricsSorted[(int)item.Id] = item;
            }

            return retVal;
        }

        /// <summary>
        /// Before sending a metric to the Portal, the device needs to collect filters for available dimensions.
        /// </summary>
        public void AssignDimensionFilters()
        {
            // Visits dimensions in ascending Id order; nothing happens when none were ever added.
            if (_listDimensionsSorted != null)
            {
                foreach (FeederDataViewDimension dimension in _listDimensionsSorted.Values)
                {
                    dimension.AssignFilter();
                }
            }
        }

        #endregion FeederDataView Specific Methods


        #region Private Methods

        /// <summary>
        /// There are three lists
        /// - unsorted dimensions
        /// - unsorted metrics
        /// - sorted elements from the above list
        ///
        /// Each class that derives from this class is capable to handle all three lists from above. I.e.
        /// - this method
        /// - BinaryFileUtility.WriteCollection"LIST"
        /// - BinaryFileUtility.ReadCollection"LIST"
        /// handles all three lists, and managed the data correctly.
        /// </summary>
        private void CreateSortedListofDimensionsAndMetrics(List<FeederDataViewDimension> listDimensions, List<FeederDataViewMetric> listMetrics)
        {
            // A null input list counts as empty. Each target dictionary is cleared rather than
            // replaced, so an existing one is reused and a null one stays null until AddDimension
            // or AddMetric creates it. The return values of those calls are ignored, so entries
            // past the limits are silently dropped and a later item with a repeated Id replaces
            // the earlier one.
            int count = listDimensions?.Count ?? 0;

            _listDimensionsSorted?.Clear();

            for (int index = 0; index < count; ++index)
            {
                AddDimension(listDimensions[index]);
            }

            count = listMetrics?.Count ?? 0;

            _listMetricsSorted?.Clear();

            for (int index = 0; index < count; ++index)
            {
                AddMetric(listMetrics[index]);
            }
        }

        #endregion Private Methods
    }
}
