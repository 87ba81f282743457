/*
 * Describes an object to match, given by an object-type id and an object id, together with a
 * synthetic location id and monitor-type bit flags; a value of zero in either of the last two
 * means all. The record writes itself to a JSON dictionary under short keys and renders as an HTML
 * key/value table or as a pivoted row, where ids link to the matching feeder job. IsMatch,
 * IsCustomDataMatch, IsInvalidSyntheticLocation and IsInvalidMonitorType test the record against a
 * caller's division, product, folders, test, location or monitor type. Randomize draws some fields
 * with a different width depending on the version it picks.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Reporting
{
    public class ReportFeederDataIntervalMatch : BaseVersionedData, ICloneable, IEquatable<ReportFeederDataIntervalMatch>, IMonitorHeaderContentFooterPivoted, IRandomize
    {
        public const string ClassName = "ReportFeederDataIntervalMatch";

        /// <summary>
        /// Randomize reads this version number: versions above 1 draw the flags as long, and
        /// versions above 2 draw the location as int.
        /// </summary>
        public const byte CurrentVersionValue = 3;

        public const string RandomizeVersionKey = "ReportFeederDataIntervalMatch.Version";

        public const string RandomizeMonitorTypeBitFlagsKey = "ReportFeederDataIntervalMatch.MonitorTypeBitFlags";

        public const string RandomizeObjectIdKey = "ReportFeederDataIntervalMatch.ObjectId";

        public const string RandomizeObjectTypeIdKey = "ReportFeederDataIntervalMatch.ObjectTypeId";

        public const string RandomizeSyntheticLocationIdKey = "ReportFeederDataIntervalMatch.SyntheticLocationId";

        /// <summary>
        /// Shown in place of the synthetic location or the monitor-type flags when that value is
        /// not positive, because zero means the field does not restrict anything.
        /// </summary>
        private const string ALL = "ALL";

        private const string JsonKeyMonitorTypeBitFlags = "MT";

        private const string JsonKeyObjectId = "OI";

        private const string JsonKeyObjectTypeId = "OT";

        private const string JsonKeySyntheticLocationId = "SL";

        private byte _objectTypeId;

        private long _objectId;

        private long _monitorTypeBitFlags;

        private int _syntheticLocationId;

        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);

        private static readonly RandomizeParameter RandomizeMonitorTypeBitFlags = new RandomizeParameter(RandomizeMonitorTypeBitFlagsKey, 0, 1, 2, 4, 8, 13);

        private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, 1, 10);

        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 0, 4);

        /// <summary>
        /// The byte is cast with no check, so an id that names no enum member produces an unnamed
        /// value; that value falls to the default branch in the display switches and never matches
        /// in IsMatch.
        /// </summary>
        public AvailableObjectType ObjectType
        {
            get
            {
                return (AvailableObjectType)_objectTypeId;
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
        public long ObjectId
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
        [SuppressMessage("Microsoft.Naming", "CA1726")]
        public long MonitorTypeBitFlags
        {
            get
            {
                return _monitorTypeBitFlags;
            }

            set
            {
                _monitorTypeBitFlags = value;
            }
        }

        [DataMember]
        public int SyntheticLocationId
        {
            get
            {
                return _syntheticLocationId;
            }

            set
            {
                _syntheticLocationId = value;
            }
        }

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
                return 9;
            }
        }

        public ReportFeederDataIntervalMatch()
        {
        }

        public ReportFeederDataIntervalMatch(byte objectTypeId, long objectId, int syntheticLocationId, long monitorTypeBitFlags)
        {
            _objectTypeId = objectTypeId;
            _objectId = objectId;
            _syntheticLocationId = syntheticLocationId;
            _monitorTypeBitFlags = monitorTypeBitFlags;
        }

        /// <summary>
        /// Only the object type and id are taken over; the synthetic location and the flags stay 0,
        /// which the match methods treat as all and the displays show as ALL.
        /// </summary>
        public ReportFeederDataIntervalMatch(SLAPurgeItemMatch data)
        {
            _objectTypeId = data.ObjectTypeId;
            _objectId = data.ObjectId;
        }

        public ReportFeederDataIntervalMatch(ReportFeederDataIntervalMatch copyFrom)
        {
            _objectTypeId = copyFrom._objectTypeId;
            _objectId = copyFrom._objectId;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _monitorTypeBitFlags = copyFrom._monitorTypeBitFlags;
        }

        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Returns a new instance built by the copy constructor, which copies the four fields.
        /// </summary>
        public virtual object Clone()
        {
            return new ReportFeederDataIntervalMatch(this);
        }

        /// <summary>
        /// Read and Write share the four short keys, and each entry here has a zero default that
        /// matches the default Read uses for that key; renaming a key stops earlier output from
        /// being read back.
        /// </summary>
        public override void Write(IDictionary<string, JsonObject> writer)
        {
            JsonSerializationBuilder builder = new JsonSerializationBuilder(writer);
            builder
                .AddEntry(JsonKeyMonitorTypeBitFlags, _monitorTypeBitFlags, 0L)
                .AddEntry(JsonKeyObjectId, _objectId, 0L)
                .AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte)0)
                .AddEntry(JsonKeySyntheticLocationId, _syntheticLocationId, 0);
        }

        /// <summary>
        /// Each value comes back as zero when its key is absent, which gives the same result as a
        /// record built with the default constructor.
        /// </summary>
        public override void Read(IDictionary<string, JsonObject> reader)
        {
            JsonDeserializer deserializer = new JsonDeserializer(reader);
            _monitorTypeBitFlags = deserializer.GetLong(JsonKeyMonitorTypeBitFlags, 0L);
            _objectId = deserializer.GetLong(JsonKeyObjectId, 0L);
            _objectTypeId = deserializer.GetByte(JsonKeyObjectTypeId, 0);
            _syntheticLocationId = deserializer.GetInt(JsonKeySyntheticLocationId, 0);
        }

        public virtual string GetMonitorHeaderPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Table().Tr();
            GetMonitorHeaderPivotedCells(writer, format);
            writer.TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// These four columns must stay in the same order as the cells written by
        /// GetMonitorContentPivotedCells.
        /// </summary>
        public void GetMonitorHeaderPivotedCells(HtmlWriter writer, MonitorFormat format)
        {
            writer
                .Th("Object-Type")
                .Th("Object-ID")
                .Th("Synthetic-Location-ID")
                .Th("Monitor-Type-Bit-Flags");
        }

        /// <summary>
        /// For CLIENT, DIVISION, PRODUCT and TEST the object id is shown as a monitor link to the
        /// matching feeder job. Any other type shows the plain id, or &amp;nbsp; when the id is not
        /// positive.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.TableKeyValueRecord("Version", Version);
            AvailableObjectType objectType = (AvailableObjectType)_objectTypeId;
            writer.TableKeyValueRecord("Object-Type", objectType);
            switch (objectType)
            {
                case AvailableObjectType.CLIENT:
                    writer.TableKeyValueRecord("Client-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId));
                    break;
                case AvailableObjectType.DIVISION:
                    writer.TableKeyValueRecord("Division-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _objectId));
                    break;
                case AvailableObjectType.PRODUCT:
                    writer.TableKeyValueRecord("Product-ID", MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _objectId));
                    break;
                case AvailableObjectType.TEST:
                    writer.TableKeyValueRecord("Test-ID", MonitorQuerySingleton.GetMonitorAnchor(ReportFeederTestFlyweightJob.Instance, _objectId));
                    break;
                default:
                    writer.TableKeyValueRecord("Object-ID", 0L < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
                    break;
            }
            writer.TableKeyValueRecord("Synthetic-Location-ID", 0 < _syntheticLocationId ? MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId) : ALL);
            writer.TableKeyValueRecord("Monitor-Type-Bit-Flags", 0L < _monitorTypeBitFlags ? SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags) : ALL);
            return writer.ToString();
        }

        public virtual string GetMonitorContentPivoted(MonitorFormat format)
        {
            HtmlWriter writer = new HtmlWriter();
            writer.Tr();
            GetMonitorContentPivotedCells(writer, format);
            writer.TrEnd();
            return writer.ToString();
        }

        /// <summary>
        /// The id cell is opened empty with Td(), then filled with Append and closed with TdEnd, so
        /// that it can hold either a link or plain text.
        /// </summary>
        public void GetMonitorContentPivotedCells(HtmlWriter writer, MonitorFormat format)
        {
            AvailableObjectType objectType = (AvailableObjectType)_objectTypeId;
            writer.Td(objectType).Td();
            switch (objectType)
            {
                case AvailableObjectType.CLIENT:
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederClientJob.Instance, _objectId));
                    break;
                case AvailableObjectType.DIVISION:
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(ReportFeederDivisionJob.Instance, _objectId));
                    break;
                case AvailableObjectType.PRODUCT:
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederProductJob.Instance, _objectId));
                    break;
                case AvailableObjectType.TEST:
                    writer.Append(MonitorQuerySingleton.GetMonitorAnchor(ReportFeederTestFlyweightJob.Instance, _objectId));
                    break;
                default:
                    writer.Append(0L < _objectId ? _objectId.ToString(CultureInfo.InvariantCulture) : "&nbsp;");
                    break;
            }
            writer
                .TdEnd()
                .Td(0 < _syntheticLocationId ? MonitorQuerySingleton.GetMonitorAnchor(FeederSyntheticLocationJob.Instance, _syntheticLocationId) : ALL)
                .Td(0L < _monitorTypeBitFlags ? SyntheticUtility.GetMonitorTypeBitFlagsString(_monitorTypeBitFlags): ALL);
        }

        public bool Equals(ReportFeederDataIntervalMatch other)
        {
            return base.Equals(other)
                && _objectTypeId.Equals(other._objectTypeId)
                && _objectId.Equals(other._objectId)
                && _syntheticLocationId.Equals(other._syntheticLocationId)
                && _monitorTypeBitFlags.Equals(other._monitorTypeBitFlags);
        }

        /// <summary>
        /// The version is drawn first because the draws that follow depend on it. For example,
        /// version 2 draws the location as a short and the flags as a long, while version 3 draws
        /// both through their wider types, int and long.
        /// </summary>
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
            _objectId = RandomizeUtility.RandomLong(parameters, RandomizeObjectId);
            _syntheticLocationId = 2 < version ? RandomizeUtility.RandomInt(parameters, RandomizeSyntheticLocationId) : RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _monitorTypeBitFlags = 1 < version ? RandomizeUtility.RandomLong(parameters, RandomizeMonitorTypeBitFlags) : RandomizeUtility.RandomInt(parameters, RandomizeMonitorTypeBitFlags);
        }

        /// <summary>
        /// Decides by this record's object type. GLOBAL_SUPER_USER matches everything; TOPOLOGY
        /// matches when divisionObjectType is TOPOLOGY; CLIENT also needs divisionObjectId to equal
        /// the id; PRODUCT and TEST match an equal id or a caller value of 0. Any type not listed
        /// returns false. For example, PRODUCT with id 7 matches productId 7 or 0, but not
        /// productId 5.
        /// </summary>
        public bool IsMatch(AvailableObjectType divisionObjectType, long divisionObjectId, int divisionId, int productId, List<int> listFolderIds, long testId)
        {
            bool result = false;
            AvailableObjectType objectType = this.ObjectType;
            switch (objectType)
            {
                case AvailableObjectType.GLOBAL_SUPER_USER:
                    result = true;
                    break;
                case AvailableObjectType.TOPOLOGY:
                    result = objectType.Equals(divisionObjectType);
                    break;
                case AvailableObjectType.CLIENT:
                    result = objectType.Equals(divisionObjectType)
                        && divisionObjectId.Equals(_objectId);
                    break;
                case AvailableObjectType.DIVISION:
                    // The cast keeps only the low 32 bits of the id before comparing it with the
                    // int divisionId.
                    result = divisionId.Equals((int)_objectId);
                    break;
                case AvailableObjectType.REAL_USER_FOLDER:
                    // A null or empty folder list leaves the result false, and the loop stops at
                    // the first folder id that equals the object id.
                    for (int i = 0, n = (null == listFolderIds) ? 0 : listFolderIds.Count; i < n; i++)
                    {
                        result = ((long)listFolderIds[i]).Equals(_objectId);
                        if (result)
                        {
                            break;
                        }
                    }
                    break;
                case AvailableObjectType.PRODUCT:
                    result = productId.Equals((int)_objectId)
                        || 0 == productId;
                    break;
                case AvailableObjectType.TEST:
                    result = testId.Equals(_objectId)
                        || 0L == testId;
                    break;
            }
            return result;
        }

        /// <summary>
        /// Starts from true, so only PRODUCT and TEST records can fail the check. Unlike IsMatch, a
        /// caller value of 0 is not a wildcard here: a TEST record with id 9 fails for testId 0.
        /// </summary>
        public bool IsCustomDataMatch(int productId, long testId)
        {
            bool result = true;
            switch (this.ObjectType)
            {
                case AvailableObjectType.PRODUCT:
                    result = ((long)productId).Equals(_objectId);
                    break;
                case AvailableObjectType.TEST:
                    result = testId.Equals(_objectId);
                    break;
            }
            return result;
        }

        /// <summary>
        /// Returns true when this record's location is 0 (all) or equals the given id. For example,
        /// a stored 0 passes every location, while a stored 3 passes only 3.
        /// </summary>
        public bool IsInvalidSyntheticLocation(int syntheticLocationId)
        {
            return 0 == _syntheticLocationId
                || _syntheticLocationId.Equals(syntheticLocationId);
        }

        /// <summary>
        /// Returns true when the flags are 0 (all) or share at least one set bit with the flags
        /// that SyntheticUtility produces for monitorTypeId.
        /// </summary>
        public bool IsInvalidMonitorType(byte monitorTypeId)
        {
            return 0L == _monitorTypeBitFlags
                || 0L < (_monitorTypeBitFlags & SyntheticUtility.ConvertMonitorTypeToMonitorTypeBitFlags(monitorTypeId));
        }
    }
}
