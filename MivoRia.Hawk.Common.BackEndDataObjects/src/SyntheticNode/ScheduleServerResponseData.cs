/*
 * Carries the result the schedule server reports for one test run and moves it between in-memory
 * form and several wire formats. It always holds a test id, a monitor type and a report window;
 * depending on the record's version it also holds global variables, an instantaneous flag and a
 * group number. Objects are filled from a Results object through Update, copied deeply through the
 * copy constructor, or read back from the custom binary layout or a JSON array. The static
 * ConvertToByteArray and ConvertFromStreamAsync methods turn whole lists into Binary, MessagePack
 * or ProtoBuf bytes and back. Binary and JSON Write and Read, Randomize and Update all gate the
 * newer fields on Version in the same nested order, so each layout stays aligned across versions.
 */
namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Threading.Tasks;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Monitor;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.BackEndDataObjects.Common;
    using MivoRia.Hawk.Common.BackEndDataObjects.DataContract.SyntheticNode;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;
    using ProtoBuf;
    using SerializationContext = MivoRia.Common.Core.IO.SerializationContext;

    /// <summary>
    /// Used by the scheduler to send a response to the scheduler.
    /// </summary>
    /// <seealso cref="ScheduleServerConfigurationChangeData" />.
    [Serializable]
    [DataContract]
    [CPDataContract(38)]
    public class ScheduleServerResponseData : BaseVersionedData, ICloneable, IEquatable<ScheduleServerResponseData>, IJsonReaderWriter, IRandomize
    {
        // Versions: 2 adds the global variables, 3 the instantaneous flag, 4 the group number.
        private const byte VersionV1 = 1, VersionV2 = 2, VersionV3 = 3, VersionV4 = 4;

        /// <summary>
        /// Newest layout; the binary and JSON writers emit the group number only when Version has
        /// reached this value.
        /// </summary>
        public const byte CurrentVersionValue = VersionV4;

        public const string ClassName = "ScheduleServerResponseData";

        public const string RandomizeVersionKey = "ScheduleServerResponseData.Version";

        public const string RandomizeCountGlobalVariablesKey = "ScheduleServerResponseData.CountGlobalVariables";

        public const string RandomizeGroupNumberKey = "ScheduleServerResponseData.GroupNumber";

        public const string RandomizeIsInstantaneousKey = "ScheduleServerResponseData.IsInstantaneous";

        public const string RandomizeMonitorTypeKey = "ScheduleServerResponseData.MonitorType";

        public const string RandomizeReportWindowUtcKey = "ScheduleServerResponseData.ReportWindowUtc";

        public const string RandomizeTestIdKey = "ScheduleServerResponseData.TestId";

        /// <summary>
        /// Element counts of the JSON array for each version; JsonSize picks one, and both the list
        /// capacity in Write(out JsonObject) and the length check in Read(JsonObject) depend on it.
        /// </summary>
        private const int JsonSizeV1 = 4; // Version, TestId, MonitorType, ReportWindowUtc.

        private const int JsonSizeV2 = JsonSizeV1 + 1; // ListGlobalVariables.

        private const int JsonSizeV3 = JsonSizeV2 + 1; // IsInstantaneous

        private const int JsonSizeV4 = JsonSizeV3 + 1; // GroupNumber

        /// <summary>
        /// Byte keys used by the CPMember attributes below to identify members in byte-keyed
        /// serialization, so an existing value should not be renumbered or reused while data
        /// written with it is still read.
        /// </summary>
        private const byte ByteKeyIsInstantaneous = 1;

        private const byte ByteKeyListGlobalVariables = 2;

        private const byte ByteKeyMonitorType = 3;

        private const byte ByteKeyMonitorGroup = 4;

        private const byte ByteKeyReportWindowUtc = 5;

        private const byte ByteKeyTest = 6;

        /// <summary>
        /// Paired with the public Randomize key constants above and passed to the
        /// parameters.RandomX calls in Randomize.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, VersionV4);

        private static readonly RandomizeParameter RandomizeCountGlobalVariables = new RandomizeParameter(RandomizeCountGlobalVariablesKey, 0, 0, 0, 1, 2, 3);

        private static readonly RandomizeParameter RandomizeGroupNumber = new RandomizeParameter(RandomizeGroupNumberKey, 0, 4);

        private static readonly RandomizeParameter RandomizeIsInstantaneous = new RandomizeParameter(RandomizeIsInstantaneousKey, 0, 0, 0, 0, 1);

        private static readonly RandomizeParameter RandomizeMonitorType = new RandomizeParameter(RandomizeMonitorTypeKey, 0, 2, 3, 8, 9, 10, 12, 13, 15, 16);

        private static readonly RandomizeParameter RandomizeReportWindowUtc = new RandomizeParameter(RandomizeReportWindowUtcKey, 1, 500);

        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 1, 1000);

        /// <summary>
        /// Backing fields read and written directly by the serializers. _listGlobalVariables,
        /// _isInstantaneous and _groupNumber are the version-gated ones; both Read methods reset
        /// them to null, false and null before parsing, so an older record never keeps values from
        /// an earlier read.
        /// </summary>
        private AvailableMonitorType _monitorType;

        private bool _isInstantaneous;

        /// <summary>
        /// Null means no explicit group, and GroupNumberToUse then derives one from the monitor
        /// type.
        /// </summary>
        private byte? _groupNumber;

        private DateTime _reportWindowUtc;

        private List<GlobalVariableData> _listGlobalVariables;

        private long _testId;

        /// <summary>The count global variables.</summary>
        public byte CountGlobalVariables
        {
            get
            {
                // A null list counts as zero. The cast keeps only the low byte, so a list of 256
                // items would report 0. The byte-keyed member for the list is declared with Max =
                // byte.MaxValue.
                return (byte)(_listGlobalVariables == null ? 0 : _listGlobalVariables.Count);
            }
        }

        [DataMember]
        [CPMember(ByteKeyMonitorGroup)]
        public byte? GroupNumber
        {
            get
            {
                return _groupNumber;
            }

            set
            {
                _groupNumber = value;
            }
        }

        /// <summary>
        /// The Group Number for the responses to be written to.
        /// </summary>
        public byte GroupNumberToUse
        {
            get
            {
                // An explicit group number wins, so a record with group 2 yields 2 whatever its
                // type. Without one, the monitor type is mapped through
                // SyntheticUtility.GetMonitorTypeQueue.
                return _groupNumber.HasValue ? _groupNumber.Value : (byte)SyntheticUtility.GetMonitorTypeQueue(_monitorType);
            }
        }

        [DataMember]
        public string Id
        {
            get
            {
                // Built from the flag and the test id; for example, test 42 gives "I42" when
                // instantaneous and "S42" otherwise.
                return string.Format(CultureInfo.InvariantCulture, "{0}{1}", _isInstantaneous ? "I" : "S", _testId);
            }
        }

        [DataMember]
        [CPMember(ByteKeyIsInstantaneous)]
        public bool IsInstantaneous
        {
            get
            {
                return _isInstantaneous;
            }

            set
            {
                _isInstantaneous = value;
            }
        }

        [DataMember]
        public List<GlobalVariableData> ListGlobalVariables
        {
            get
            {
                return _listGlobalVariables;
            }

            set
            {
                _listGlobalVariables = value;
            }
        }

        /// <summary>
        /// Byte-keyed counterpart of ListGlobalVariables, which has no CPMember key of its own.
        /// </summary>
        [CPMember(ByteKeyListGlobalVariables, Max = byte.MaxValue)]
        public List<GlobalVariableDataContract> ListGlobalVariablesDataContract
        {
            get
            {
                // The getter builds a fresh list of GlobalVariableDataContract wrappers on every
                // call, so edits to the returned list do not reach this object. A null list stays
                // null.
                var listGlobalVariables = _listGlobalVariables;
                return listGlobalVariables == null ? null : listGlobalVariables.Select(gv => new GlobalVariableDataContract(gv)).ToList();
            }

            set
            {
                // The setter unwraps each contract's Data into a new list, again turning null into
                // null.
                _listGlobalVariables = value == null ? null : value.Select(dc => dc.Data).ToList();
            }
        }

        [DataMember]
        [CPMember(ByteKeyMonitorType, IsRequired = true)]
        public AvailableMonitorType MonitorType
        {
            get
            {
                return _monitorType;
            }

            set
            {
                _monitorType = value;
            }
        }

        [DataMember]
        [CPMember(ByteKeyReportWindowUtc, IsRequired = true)]
        public DateTime ReportWindowUtc
        {
            get
            {
                return _reportWindowUtc;
            }

            set
            {
                _reportWindowUtc = value;
            }
        }

        [DataMember]
        [CPMember(ByteKeyTest, IsRequired = true)]
        public long TestId
        {
            get
            {
                return _testId;
            }

            set
            {
                _testId = value;
            }
        }

        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                // Any version above 4 also maps to the V4 size. For example, Version 3 gives 6
                // elements: version, test id, monitor type, report window, global variables and
                // the flag.
                var version = Version;
                if (version <= VersionV1)
                {
                    return JsonSizeV1;
                }

                if (version <= VersionV2)
                {
                    return JsonSizeV2;
                }

                if (version <= VersionV3)
                {
                    return JsonSizeV3;
                }

                return JsonSizeV4;
            }
        }

        public ScheduleServerResponseData()
        {
        }

        public ScheduleServerResponseData(Results results)
        {
            // Update decides which gated fields to take from the Version the base class holds at
            // this point.
            Update(results);
        }

        /// <summary>
        /// Leaves the global variables null. A null group number makes GroupNumberToUse fall back
        /// to the monitor-type queue.
        /// </summary>
        public ScheduleServerResponseData(long testId, AvailableMonitorType monitorType, DateTime reportWindowUtc, bool isInstantaneous = false, byte? groupNumber = null)
        {
            _testId = testId;
            _monitorType = monitorType;
            _reportWindowUtc = reportWindowUtc;
            _isInstantaneous = isInstantaneous;
            _groupNumber = groupNumber;
        }

        public ScheduleServerResponseData(ScheduleServerResponseData copyFrom)
            : base(copyFrom)
        {
            _monitorType = copyFrom._monitorType;
            _reportWindowUtc = copyFrom._reportWindowUtc;
            _testId = copyFrom._testId;
            _isInstantaneous = copyFrom._isInstantaneous;
            _groupNumber = copyFrom._groupNumber;
            var count = copyFrom.CountGlobalVariables;
            if (0 < count)
            {
                _listGlobalVariables = new List<GlobalVariableData>(count);
                for (byte index = 0; index < count; index++)
                {
                    _listGlobalVariables.Add(new GlobalVariableData(copyFrom._listGlobalVariables[index], false));
                }
            }
        }

        /// <summary>Per version exclude parameter keys.</summary>
        /// <param name="version">The version.</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns>The parameters.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, passing this type's current version and its version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>All the results, from the first, in the binary format.</summary>
        public static byte[] ConvertToByteArray(IList<Results> listResults) => ConvertToByteArray(listResults, 0);

        public static byte[] ConvertToByteArray(IList<Results> listResults, int index, bool isMessagePack = false)
        {
            // Maps the flag to MessagePack or Binary only; ProtoBuf is reachable solely through
            // the overload that takes the format.
            return ConvertToByteArray(listResults, index, isMessagePack ? BinarySerializationFormat.MessagePack : BinarySerializationFormat.Binary);
        }

        public static byte[] ConvertToByteArray(IList<Results> listResults, int index, BinarySerializationFormat binarySerializationFormat)
        {
            byte[] ret;
            using (var stream = new MemoryStream(1024))
            {
                var writer = new BinaryWriter(stream);
                // One instance is reused for every record, and Update overwrites its fields on
                // each pass.
                var scheduleServerResponseData = new ScheduleServerResponseData();
                var count = listResults.Count;
                // Binary and MessagePack start with the number of records that follow; with 5
                // results and index 2 the prefix is 3. ProtoBuf writes no prefix, because its
                // records are serialized together after the loop.
                if (binarySerializationFormat == BinarySerializationFormat.MessagePack)
                {
                    JsonObject.StartWriteMessagePackArray(writer, count - index);
                }
                else if (binarySerializationFormat == BinarySerializationFormat.Binary)
                {
                    writer.Write(count - index);
                }

                List<ScheduleServerResponseData> listRecords = null;
                if (binarySerializationFormat == BinarySerializationFormat.ProtoBuf)
                {
                    listRecords = new List<ScheduleServerResponseData>(count);
                }

                while (index < count)
                {
                    scheduleServerResponseData.Update(listResults[index]);
                    switch (binarySerializationFormat)
                    {
                        case BinarySerializationFormat.MessagePack:
                            SerializationLinker<ScheduleServerResponseData>.SerializeByteKeys(writer, scheduleServerResponseData, SerializationContext.CreateDecouplingSerializationContext(), false);
                            break;

                        case BinarySerializationFormat.ProtoBuf:
                            // Copied because the reused instance is overwritten on the next pass.
                            // Adding it directly would leave every list entry referring to the
                            // same object holding the last result.
                            listRecords.Add(new ScheduleServerResponseData(scheduleServerResponseData));
                            break;

                        default:
                            // Every format other than MessagePack and ProtoBuf lands here and uses
                            // the versioned binary Write.
                            scheduleServerResponseData.Write(writer);
                            break;
                    }

                    index++;
                }

                if (binarySerializationFormat == BinarySerializationFormat.ProtoBuf)
                {
                    var listScheduleServerResponseData = new ListScheduleServerResponseData();
                    listScheduleServerResponseData.Items = listRecords;
                    // Written once, as a single wrapper object that holds all collected records.
                    ProtoBufSerializer.Serialize(stream, listScheduleServerResponseData, false);
                }

                ret = stream.ToArray();
            }

            return ret;
        }

        public static Task<List<ScheduleServerResponseData>> ConvertFromByteArrayAsync(byte[] data, bool isMessagePack)
        {
            // The stream wraps the array, so ConvertFromStreamAsync takes the MemoryStream path
            // and skips its copy.
            var memoryStream = new MemoryStream(data);
            return ConvertFromStreamAsync(memoryStream, isMessagePack);
        }

        /// <summary>Convert bytes to  Customer Schedule Server Response Data list.</summary>
        /// <param name="inputStream">The input Stream.</param>
        /// <param name="isMessagePack">Whether the data is MessagePack.</param>
        /// <returns>The list.</returns>
        public static async Task<List<ScheduleServerResponseData>> ConvertFromStreamAsync(Stream inputStream, bool isMessagePack)
        {
            return isMessagePack
                ? await ConvertFromStreamAsync(inputStream, BinarySerializationFormat.MessagePack)
                : await ConvertFromStreamAsync(inputStream, BinarySerializationFormat.Binary);
        }

        /// <summary>Convert bytes to  Customer Schedule Server Response Data list.</summary>
        /// <param name="inputStream">The input Stream.</param>
        /// <param name="binarySerializationFormat">The binary serialization format.</param>
        /// <returns>The list.</returns>
        public static async Task<List<ScheduleServerResponseData>> ConvertFromStreamAsync(Stream inputStream, BinarySerializationFormat binarySerializationFormat)
        {
            // A stream that is not a MemoryStream is first copied into memory and rewound. A
            // MemoryStream passed in is read from its current position.
            var ms = inputStream as MemoryStream;
            if (ms == null)
            {
                ms = new MemoryStream();
                await inputStream.CopyToAsync(ms);
                ms.Position = 0;
            }

            var reader = new BinaryReader(ms);
            List<ScheduleServerResponseData> listRecords = null;
            switch (binarySerializationFormat)
            {
                case BinarySerializationFormat.MessagePack:
                    // If the header does not yield an int length, no records are read and the
                    // method returns null.
                    if (JsonObject.ReadMessagePackArrayLength(reader, true) is int count)
                    {
                        listRecords = new List<ScheduleServerResponseData>(count);
                        for (var index = 0; index < count; index++)
                        {
                            listRecords.Add(SerializationLinker<ScheduleServerResponseData>.DeserializeByteKeys(reader, null, false));
                        }
                    }

                    break;

                case BinarySerializationFormat.ProtoBuf:
                    // Null is returned when deserialization yields no wrapper.
                    listRecords = ProtoBufSerializer.Deserialize<ListScheduleServerResponseData>(ms, null, false)?.Items;
                    break;

                default:
                    // Counterpart of the Binary branch of ConvertToByteArray, which writes an
                    // Int32 count before the records.
                    BinaryFileUtility.ReadList4(reader, ref listRecords);
                    break;
            }

            // Callers can receive null as well as an empty list.
            return listRecords;
        }

        public override string ToString()
        {
            // Yields the Id, the monitor type as a number, the report window and, only when set,
            // the group. For example, "S42,3,<window>,2". Global variables are left out.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}{3}", Id, (byte)_monitorType, _reportWindowUtc.GetString(), _groupNumber.HasValue ? string.Format(CultureInfo.InvariantCulture, ",{0}", _groupNumber.Value) : string.Empty);
        }

        public object Clone()
        {
            return new ScheduleServerResponseData(this);
        }

        public override void Write(BinaryWriter writer)
        {
            // Field order must match Read exactly. Each newer field is nested under the previous
            // version check, so a version 3 record writes the global variables and the flag but no
            // group number.
            base.Write(writer);
            writer.Write(_testId);
            writer.Write((byte)_monitorType);
            BinaryFileUtility.WriteDateTime(writer, _reportWindowUtc);
            var version = Version;
            if (VersionV2 <= version)
            {
                BinaryFileUtility.WriteCollection1(writer, _listGlobalVariables);
                if (VersionV3 <= version)
                {
                    writer.Write(_isInstantaneous);
                    if (VersionV4 <= version)
                    {
                        BinaryFileUtility.WriteNullable(writer, _groupNumber);
                    }
                }
            }

            // The end-of-record marker follows the last field of whatever version was written.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        public override void Read(BinaryReader reader)
        {
            base.Read(reader);
            _testId = reader.ReadInt64();
            _monitorType = (AvailableMonitorType)reader.ReadByte();
            BinaryFileUtility.ReadDateTime(reader, ref _reportWindowUtc);
            // Version is taken after base.Read has consumed the base part of the record, and it
            // drives which fields follow.
            var version = Version;
            // Reset before the gated reads, so a version 1 record read into a reused object does
            // not keep values from an earlier record.
            _listGlobalVariables = null;
            _isInstantaneous = false;
            _groupNumber = null;
            if (VersionV2 <= version)
            {
                BinaryFileUtility.ReadList1(reader, ref _listGlobalVariables);
                if (VersionV3 <= version)
                {
                    _isInstantaneous = reader.ReadBoolean();
                    if (VersionV4 <= version)
                    {
                        BinaryFileUtility.ReadNullable(reader, out _groupNumber);
                    }
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Write(out JsonObject writer)
        {
            // The capacity from JsonSize equals the number of elements added below for the current
            // version.
            var list = new List<JsonObject>(JsonSize);
            list.Add(new JsonObject((long)Version));
            list.Add(new JsonObject(_testId));
            // The monitor type is widened through byte to long, matching the cast back in
            // Read(JsonObject).
            list.Add(new JsonObject((long)(byte)_monitorType));
            list.Add(new JsonObject(_reportWindowUtc));
            var version = Version;
            if (VersionV2 <= version)
            {
                list.Add(JsonObject.ConvertListToJsonObject(_listGlobalVariables));
                if (VersionV3 <= version)
                {
                    list.Add(new JsonObject(_isInstantaneous));
                    if (VersionV4 <= version)
                    {
                        // A missing group number is written as JSON null rather than omitted, so
                        // the array length still equals JsonSizeV4.
                        list.Add(_groupNumber.HasValue ? new JsonObject((long)_groupNumber.Value) : JsonObject.Null);
                    }
                }
            }

            writer = new JsonObject(list);
        }

        public void Read(JsonObject reader)
        {
            // This first check requires only the four V1 elements, because Version is not known
            // until the first element is read. The next check validates against the size for that
            // version.
            reader.ValidateArray(JsonSizeV1);
            var args = reader.ArrayObject;
            var index = 0;
            Version = (byte)args[index++].IntegerObject;
            reader.ValidateArray(JsonSize);
            _testId = args[index++].IntegerObject;
            _monitorType = (AvailableMonitorType)args[index++].IntegerObject;
            _reportWindowUtc = args[index++].DateTimeObject;
            var version = Version;
            // Reset so that fields absent from an older version fall back to their defaults.
            _listGlobalVariables = null;
            _isInstantaneous = false;
            _groupNumber = null;
            if (VersionV2 <= version)
            {
                JsonObject.ConvertJsonObjectToList(args[index++], ref _listGlobalVariables);
                if (VersionV3 <= version)
                {
                    _isInstantaneous = args[index++].BooleanObject;
                    if (VersionV4 <= version)
                    {
                        var jsonObject = args[index++];
                        // Anything other than an integer, such as the null written for a missing
                        // group, leaves the group number null.
                        if (jsonObject.IsInteger)
                        {
                            _groupNumber = (byte)jsonObject.IntegerObject;
                        }
                    }
                }
            }
        }

        public override string GetMonitorHeader(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // The column order here must match the cells emitted by GetMonitorContent.
            html.Table().Tr().Th("ID").Th("Group-Number").Th("Monitor-Type").Th("Report-Window (UTC)").Th("Global-Variables").TrEnd();
            return html.ToString();
        }

        public override string GetMonitorContent(MonitorFormat format)
        {
            var html = new HtmlWriter();
            // A missing group shows a non-breaking space so the cell still renders. The global
            // variables are formatted by MonitorQuerySingleton.GetMonitorHeaderContentFooter.
            html.Tr().Td(Id).Td(_groupNumber.HasValue ? _groupNumber.Value.ToString(CultureInfo.InvariantCulture) : "&nbsp;").Td(_monitorType).Td(_reportWindowUtc.GetString(DateTimeUtility.Format.DateTimeFull)).Td(MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGlobalVariables, -1)).TrEnd();
            return html.ToString();
        }

        public bool Equals(ScheduleServerResponseData other)
        {
            // Scalar fields and list counts are compared first. A null list and an empty list both
            // count as 0 and so compare equal.
            var ret = base.Equals(other) && _testId.Equals(other._testId) && _groupNumber.Equals(other._groupNumber) && _monitorType.Equals(other._monitorType) && _reportWindowUtc.Equals(other._reportWindowUtc) && CountGlobalVariables.Equals(other.CountGlobalVariables) && _isInstantaneous.Equals(other._isInstantaneous);
            var count = CountGlobalVariables;
            if (ret && 0 < count)
            {
                for (byte index = 0; index < count; index++)
                {
                    // Entries are compared pairwise in order, and the first mismatch ends the loop
                    // with false.
                    ret = _listGlobalVariables[index].Equals(other._listGlobalVariables[index]);
                    if (!ret)
                    {
                        break;
                    }
                }
            }

            return ret;
        }

        [SuppressMessage("Microsoft.Usage", "CA1806")]
        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Clear runs first, so fields that a lower drawn version skips end up at their
            // defaults rather than at earlier values.
            Clear();
            Version = parameters.RandomByte(RandomizeVersion);
            _testId = parameters.RandomLong(RandomizeTestId);
            _monitorType = (AvailableMonitorType)parameters.RandomByte(RandomizeMonitorType);
            _reportWindowUtc = parameters.RandomDateTime(RandomizeReportWindowUtc);
            var version = Version;
            if (VersionV2 <= version)
            {
                // The number of global variables is drawn from its own parameter before the list
                // is filled.
                RandomizeUtility.RandomizeList(ref _listGlobalVariables, parameters.RandomByte(RandomizeCountGlobalVariables), true);
                if (VersionV3 <= version)
                {
                    _isInstantaneous = parameters.RandomBoolean(RandomizeIsInstantaneous);
                    if (VersionV4 <= version)
                    {
                        _groupNumber = parameters.RandomByte(RandomizeGroupNumber);
                    }
                }
            }
        }

        public void Clear()
        {
            // Resets every field declared in this class. Version lives in the base class and is
            // left unchanged.
            _testId = 0;
            _groupNumber = null;
            _monitorType = default;
            _reportWindowUtc = DateTime.MinValue;
            _listGlobalVariables = null;
            _isInstantaneous = false;
        }

        public void Update(Results results)
        {
            if (results == null)
            {
                // A null Results is rejected before any field is touched.
                throw new ArgumentNullException("results");
            }

            _monitorType = results.MonitorTypeValue;
            _reportWindowUtc = results.ReportTimestamp;
            _testId = results.TestId;
            _listGlobalVariables = null;
            _groupNumber = null;
            // Version is not changed here, so whoever set it beforehand decides which of the gated
            // fields are copied from the results.
            var version = Version;
            if (VersionV2 <= version)
            {
                // Without primary synthetic results, the global variables stay null.
                var primaryData = results.PrimaryBaseSyntheticNodeTestResults;
                if (primaryData != null)
                {
                    _listGlobalVariables = primaryData.ListGlobalVariables;
                }

                if (VersionV3 <= version)
                {
                    _isInstantaneous = results.IsInstantaneous;
                    if (VersionV4 <= version)
                    {
                        // The group number comes from the same primary synthetic results; when
                        // there are none it stays null.
                        var synthetic = results.PrimaryBaseSyntheticNodeTestResults;
                        if (synthetic != null)
                        {
                            _groupNumber = synthetic.GroupNumber;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Wrapper that gives both ProtoBuf branches one root object. Its member number 1 is what
        /// existing serialized data refers to.
        /// </summary>
        [ProtoContract]
        public class ListScheduleServerResponseData
        {
            [ProtoMember(1)]
            public List<ScheduleServerResponseData> Items { get; set; }
        }
    }
}
