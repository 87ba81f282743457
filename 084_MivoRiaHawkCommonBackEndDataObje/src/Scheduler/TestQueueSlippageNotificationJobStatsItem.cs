/*
 * Holds per-node, per-group slippage counts for a test-queue notification job: OK, request,
 * response, retried and recovered counts, plus a capped sorted set of test ids that hit response
 * slippage. Counts build up from a live queue through IncrementSlippage, or from stored items
 * through Aggregate. They leave as a versioned binary record, a compact JSON object (counts only)
 * or an HTML/CSV monitor row whose columns line up with GetMonitorHeader. Read, Write and
 * Randomize all follow the same version gates, so a record of any version from 1 to 4 round-trips
 * with the fields that version carries. Equals and CompareTo let items be matched and sorted by
 * node name, node id and group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    [Serializable]
    public class TestQueueSlippageNotificationJobStatsItem : BaseVersionedData,
                                                             ICloneable,
                                                             IComparable<TestQueueSlippageNotificationJobStatsItem>,
                                                             IEquatable<TestQueueSlippageNotificationJobStatsItem>,
                                                             IJsonReaderWriter,
                                                             IKey,
                                                             IRandomize
    {
        #region Constants

        /// <summary>
        /// Binary layout version written by default; each step adds fields: 2 adds the recovered
        /// count, 3 adds the OK count, 4 adds the response test-id list.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        public const string ClassName = "TestQueueSlippageNotificationJobStatsItem";
        /// <summary>
        /// Keys under which callers can override the matching RandomizeParameter defaults passed to
        /// Randomize.
        /// </summary>
        public const string RandomizeVersionKey = ClassName + ".Version";
        public const string RandomizeCountOKKey = ClassName + ".CountOK";
        public const string RandomizeCountSlippageRecoveredKey = ClassName + ".CountSlippageRecovered";
        public const string RandomizeCountSlippageRequestKey = ClassName + ".CountSlippageRequest";
        public const string RandomizeCountSlippageResponseKey = ClassName + ".CountSlippageResponse";
        public const string RandomizeCountSlippageRetriedKey = ClassName + ".CountSlippageRetried";
        public const string RandomizeGroupNumberKey = ClassName + ".GroupNumber";
        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";
        public const string RandomizeTestIdKey = ClassName + ".TestId";

        /// <summary>
        /// Single-letter JSON property names keep serialized items small; Write and Read must use
        /// the same letters.
        /// </summary>
        private const string JsonKeyGroupNumber = "g";
        private const string JsonKeyNodeId = "n";
        private const string JsonKeyCountOK = "k";
        private const string JsonKeyCountSlippageRecovered = "c";
        private const string JsonKeyCountSlippageRequest = "q";
        private const string JsonKeyCountSlippageResponse = "s";
        private const string JsonKeyCountSlippageRetried = "t";

        // randomize
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
        /// <summary>
        /// Default value ranges for Randomize; the version default is CurrentVersionValue, so
        /// random items use the newest layout unless overridden.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountOK = new RandomizeParameter(RandomizeCountOKKey, 1, 100);
        private static readonly RandomizeParameter RandomizeCountSlippageRecovered = new RandomizeParameter(RandomizeCountSlippageRecoveredKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountSlippageRequest = new RandomizeParameter(RandomizeCountSlippageRequestKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountSlippageResponse = new RandomizeParameter(RandomizeCountSlippageResponseKey, 1, 10);
        private static readonly RandomizeParameter RandomizeCountSlippageRetried = new RandomizeParameter(RandomizeCountSlippageRetriedKey, 1, 10);
        private static readonly RandomizeParameter RandomizeGroupNumber = new RandomizeParameter(RandomizeGroupNumberKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 50);
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 10000, 9999);

        #endregion

        #region Fields

        // persistent
        private byte _groupNumber;
        private int _countOK;
        private int _countSlippageRecovered;
        private int _countSlippageRequest;
        private int _countSlippageResponse;
        private int _countSlippageRetried;
        private short _syntheticLocationId;
        /// <summary>
        /// Test ids that saw response slippage, kept in ascending order; every value stored here is
        /// true, so only the keys matter. Stays null until a first id is added, and is limited to
        /// TestQueueSlippageNotificationJob.MaxTestIds by IncrementSlippage and Aggregate.
        /// </summary>
        private SortedDictionary<long, bool> _dictionaryResponseSlippageTestIds;

        // runtime
        private bool _isBinarySerialized;
        /// <summary>
        /// Display name, not persisted by Write; SyntheticLocationInfo falls back to the numeric id
        /// when it is empty.
        /// </summary>
        private string _syntheticLocationName;

        #endregion

        #region Properties

        public int CountOK { get => _countOK; set => _countOK = value; }

        /// <summary>
        /// The sum is done in long and clamped, so two counts near int.MaxValue give int.MaxValue
        /// instead of wrapping negative.
        /// </summary>
        public int CountOKPlusSlippageRecovered => (int)Math.Min(int.MaxValue, (long)_countOK + _countSlippageRecovered);

        public int CountSlippageRecovered { get => _countSlippageRecovered; set => _countSlippageRecovered = value; }

        public int CountSlippageRequest { get => _countSlippageRequest; set => _countSlippageRequest = value; }

        public int CountSlippageResponse { get => _countSlippageResponse; set => _countSlippageResponse = value; }

        /// <summary>
        /// Returns 0 when the set was never created, so callers can test this instead of checking
        /// for null.
        /// </summary>
        public byte CountSlippageResponseTestIds => (byte)(_dictionaryResponseSlippageTestIds != null ? _dictionaryResponseSlippageTestIds.Count : 0);

        public int CountSlippageRetried { get => _countSlippageRetried; set => _countSlippageRetried = value; }

        internal IDictionary<long, bool> DictionaryResponseSlippageTestIds => _dictionaryResponseSlippageTestIds;

        public bool HasCountOK => 0 < _countOK;

        public bool HasCountOKOrSlippageRecovered => HasCountOK || 0 < _countSlippageRecovered;

        /// <summary>
        /// True only when request slippage is the sole thing counted, for example request 3 with
        /// every other count 0.
        /// </summary>
        public bool HasSlippageRequestOnly => 0 < _countSlippageRequest && _countSlippageResponse == 0 && _countOK == 0 && _countSlippageRecovered == 0 && _countSlippageRetried == 0;

        public bool HasSlippageRequestOrResponse => 0 < _countSlippageRequest || 0 < _countSlippageResponse;

        public byte GroupNumber { get => _groupNumber; set => _groupNumber = value; }

        /// <summary>
        /// Packs group and node id into one int, for example group 2 and node 5 give 131077.
        /// </summary>
        public int KeyNumeric => GetKeyNumeric(_groupNumber, _syntheticLocationId);

        public short SyntheticLocationId { get => _syntheticLocationId; set => _syntheticLocationId = value; }

        public double SlippagePercentage => GetSlippagePercentage(_countSlippageRequest, _countSlippageResponse, _countSlippageRecovered, _countOK);

        /// <summary>
        /// Gives "name [id]" when a name is set, for example "Node A [12]", otherwise just "12".
        /// </summary>
        public string SyntheticLocationInfo => !string.IsNullOrEmpty(_syntheticLocationName) ? string.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _syntheticLocationName, _syntheticLocationId) : _syntheticLocationId.ToString(CultureInfo.InvariantCulture);

        public string SyntheticLocationName { get => _syntheticLocationName; set => _syntheticLocationName = value; }

        public override byte CurrentVersion => CurrentVersionValue;

        public object Key => KeyNumeric;

        #endregion

        #region Constructors

        public TestQueueSlippageNotificationJobStatsItem() { }

        public TestQueueSlippageNotificationJobStatsItem(byte GroupNumber, short syntheticLocationId)
        {
            _groupNumber = GroupNumber;
            _syntheticLocationId = syntheticLocationId;
        }

        /// <summary>
        /// Copies counts, key and name; when includeSlippageResponseTestIds is false the test-id
        /// set is left null, otherwise it is copied into a new dictionary, so the copy and the
        /// source never share one.
        /// </summary>
        public TestQueueSlippageNotificationJobStatsItem(TestQueueSlippageNotificationJobStatsItem copyFrom, bool includeSlippageResponseTestIds = true) : base(copyFrom)
        {
            _countOK = copyFrom._countOK;
            _countSlippageRecovered = copyFrom._countSlippageRecovered;
            _countSlippageRequest = copyFrom._countSlippageRequest;
            _countSlippageResponse = copyFrom._countSlippageResponse;
            _countSlippageRetried = copyFrom._countSlippageRetried;
            _groupNumber = copyFrom._groupNumber;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticLocationName = copyFrom._syntheticLocationName;

            if (includeSlippageResponseTestIds)
            {
                byte countSlippageResponseTestIds = copyFrom.CountSlippageResponseTestIds;
                // An empty or missing source set leaves this copy's set null rather than empty.
                if (0 < countSlippageResponseTestIds)
                {
                    _dictionaryResponseSlippageTestIds = new SortedDictionary<long, bool>();
                    foreach (KeyValuePair<long, bool> item in copyFrom._dictionaryResponseSlippageTestIds)
                    {
                        _dictionaryResponseSlippageTestIds.Add(item.Key, item.Value);
                    }
                }
            }
        }

        #endregion

        #region Operators/Methods

        /// <summary>
        /// Hands version filtering of the randomize parameters to RandomizeUtility, using this
        /// class's current version and version key.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Shifts the first argument into the upper 16 bits and adds the id, for example 3 and 7
        /// give 196608 + 7 = 196615.
        /// </summary>
        public static int GetKeyNumeric(byte monitorTypeId, short syntheticLocationId)
        {
            return (monitorTypeId << 16) + syntheticLocationId;
        }

        /// <summary>
        /// Request and response slippage count as slipped; recovered and OK only add to the total,
        /// and retried is not counted at all. Example: request 2, response 3, recovered 5, OK 90
        /// gives 5 of 100, which is 5.0.
        /// </summary>
        public static double GetSlippagePercentage(int countSlippageRequest, int countSlippageResponse, int countSlippageRecovered, int countOK)
        {
            double slippagePercentage = 0;
            int countSlippage = countSlippageRequest + countSlippageResponse;
            int countTest = countSlippage + countSlippageRecovered + countOK;
            // A zero total returns 0 instead of dividing by zero.
            if (0 < countTest)
                slippagePercentage = 100.0 * countSlippage / countTest;
            return slippagePercentage;
        }

        public object Clone()
        {
            return new TestQueueSlippageNotificationJobStatsItem(this);
        }

        /// <summary>
        /// Orders by node name ignoring case, where a null name sorts before any non-null name,
        /// then by node id, then by group number.
        /// </summary>
        public int CompareTo(TestQueueSlippageNotificationJobStatsItem other)
        {
            int result = string.Compare(_syntheticLocationName, other._syntheticLocationName, StringComparison.OrdinalIgnoreCase);
            if (result == 0)
            {
                result = _syntheticLocationId.CompareTo(other._syntheticLocationId);
                if (result == 0)
                    result = _groupNumber.CompareTo(other._groupNumber);
            }

            return result;
        }

        /// <summary>
        /// Field order here must match Read exactly; the base record, which carries the version,
        /// goes first, and each later field is written only when the version reaches the one that
        /// added it.
        /// </summary>
        public override void Write(BinaryWriter writer)
        {
            base.Write(writer);
            byte version = Version;
            writer.Write(_syntheticLocationId);
            writer.Write(_groupNumber);
            writer.Write(_countSlippageRequest);
            writer.Write(_countSlippageResponse);
            writer.Write(_countSlippageRetried);

            if (version > 1)
            {
                writer.Write(_countSlippageRecovered);

                if (version > 2)
                {
                    writer.Write(_countOK);

                    if (version > 3)
                    {
                        // Version 4 writes a one-byte count, then each id as an eight-byte integer
                        // in ascending order, because the sorted dictionary enumerates keys in
                        // order.
                        byte countSlippageResponseTestIds = CountSlippageResponseTestIds;
                        writer.Write(countSlippageResponseTestIds);
                        if (0 < countSlippageResponseTestIds)
                        {
                            foreach (KeyValuePair<long, bool> item in _dictionaryResponseSlippageTestIds)
                            {
                                writer.Write(item.Key);
                            }
                        }
                    }
                }
            }

            // Closes the record with the marker that Read checks through ReadEndOfRecord.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        /// Node id and group are always written, but zero counts are left out and the test-id set
        /// is never written, so Read must treat a missing property as zero.
        /// </summary>
        public void Write(out JsonObject writer)
        {
            Dictionary<string, JsonObject> dictionary = new Dictionary<string, JsonObject>(11);

            // key data is numeric type
            dictionary[JsonKeyGroupNumber] = new JsonObject(_groupNumber);
            dictionary[JsonKeyNodeId] = new JsonObject(_syntheticLocationId);

            if (0 < _countOK)
                dictionary[JsonKeyCountOK] = new JsonObject(_countOK);
            if (0 < _countSlippageRecovered)
                dictionary[JsonKeyCountSlippageRecovered] = new JsonObject(_countSlippageRecovered);
            if (0 < _countSlippageRequest)
                dictionary[JsonKeyCountSlippageRequest] = new JsonObject(_countSlippageRequest);
            if (0 < _countSlippageResponse)
                dictionary[JsonKeyCountSlippageResponse] = new JsonObject(_countSlippageResponse);
            if (0 < _countSlippageRetried)
                dictionary[JsonKeyCountSlippageRetried] = new JsonObject(_countSlippageRetried);

            writer = new JsonObject(dictionary);
        }

        public override void Read(BinaryReader reader)
        {
            // Flagged before reading so that Equals also compares version data and test ids for
            // this item.
            _isBinarySerialized = true;
            // The base record must be read first because it sets the Version that decides which
            // fields follow.
            base.Read(reader);
            byte version = Version;
            _syntheticLocationId = reader.ReadInt16();
            _groupNumber = reader.ReadByte();
            _countSlippageRequest = reader.ReadInt32();
            _countSlippageResponse = reader.ReadInt32();
            _countSlippageRetried = reader.ReadInt32();

            // Fields an older version lacks are reset, so a version 1 record ends with recovered
            // 0, OK 0 and no test ids, and no stale values from an earlier read remain.
            _countSlippageRecovered = 0;
            _countOK = 0;
            _dictionaryResponseSlippageTestIds = null;

            if (version > 1)
            {
                _countSlippageRecovered = reader.ReadInt32();

                if (version > 2)
                {
                    _countOK = reader.ReadInt32();

                    if (version > 3)
                    {
                        byte countSlippageResponseTestIds = reader.ReadByte();
                        if (0 < countSlippageResponseTestIds)
                        {
                            _dictionaryResponseSlippageTestIds = new SortedDictionary<long, bool>();
                            for (byte index = 0; index < countSlippageResponseTestIds; ++index)
                            {
                                // Each id read is stored as a key; an id that appears twice
                                // collapses into one entry.
                                _dictionaryResponseSlippageTestIds[reader.ReadInt64()] = true;
                            }
                        }
                    }
                }
            }

            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        public void Read(JsonObject reader)
        {
            // Clear runs before the properties are read, so counts that Write left out because
            // they were zero come back as zero.
            reader.ValidateDictionary();

            IDictionary<string, JsonObject> dictionaryObject = reader.DictionaryObject;
            _isBinarySerialized = false;
            Clear();

            JsonObject scratch;

            if (dictionaryObject.TryGetValue(JsonKeyGroupNumber, out scratch))
                _groupNumber = (byte)scratch.IntegerObject;

            if (dictionaryObject.TryGetValue(JsonKeyNodeId, out scratch))
                _syntheticLocationId = (short)Math.Max(0, Math.Min(short.MaxValue, scratch.IntegerObject));

            if (dictionaryObject.TryGetValue(JsonKeyCountOK, out scratch))
                _countOK = (int)Math.Max(0, scratch.IntegerObject);
            if (dictionaryObject.TryGetValue(JsonKeyCountSlippageRecovered, out scratch))
                _countSlippageRecovered = (int)Math.Max(0, scratch.IntegerObject);
            if (dictionaryObject.TryGetValue(JsonKeyCountSlippageRequest, out scratch))
                _countSlippageRequest = (int)Math.Max(0, scratch.IntegerObject);
            if (dictionaryObject.TryGetValue(JsonKeyCountSlippageResponse, out scratch))
                _countSlippageResponse = (int)Math.Max(0, scratch.IntegerObject);
            if (dictionaryObject.TryGetValue(JsonKeyCountSlippageRetried, out scratch))
                _countSlippageRetried = (int)Math.Max(0, scratch.IntegerObject);
        }

        /// <summary>
        /// Default header has no test-id column and no time column; it must stay in step with the
        /// default GetMonitorContent.
        /// </summary>
        public override string GetMonitorHeader(MonitorFormat format)
        {
            return GetMonitorHeader(format, false, false);
        }

        public string GetMonitorHeader(MonitorFormat format, bool showTestIds, bool isSingleTable)
        {
            // Every format except CSV is rendered as an HTML table row; the column order must
            // match GetMonitorContent.
            if (format != MonitorFormat.CSV)
            {
                HtmlWriter html = new HtmlWriter();
                html.Table().Tr();
                if (isSingleTable)
                    html.Th("Time-Interval");
                html.Th("Node").Th("Group<br>Number").Th("Request<br/>Slippage").Th("Response<br/>Slippage").Th("Retried<br/>Slippage").Th("Recovered<br/>Slippage").Th("OK");
                if (showTestIds)
                    html.Th("Response<br/>Slippage<br/>Test-Ids");
                html.TrEnd();
                return html.ToString();
            }
            else
            {
                StringBuilder header = new StringBuilder();
                if (isSingleTable)
                    header.Append("Time-Interval,");
                header.Append("Node,Group-Number,Request-Slippage,Response-Slippage,Retried-Slippage,Recovered-Slippage,OK");
                if (showTestIds)
                    header.Append(",Response-Slippage-Test-Ids");
                header.Append("\r\n");
                return header.ToString();
            }
        }

        /// <summary>
        /// Same column choices as the default header: no test ids and no time interval.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            return GetMonitorContent(format, false, false, null);
        }

        /// <summary>
        /// Format content
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, bool showTestIds, bool showTestIdsWithAnchors, DateTime? timeInterval)
        {
            if (format != MonitorFormat.CSV)
            {
                HtmlWriter html = new HtmlWriter();
                html.Tr();
                if (timeInterval.HasValue)
                    html.Td(Logger.GetUtcPlusLocalTimestampString(timeInterval.Value));
                // Zero counts show as a non-breaking space so empty cells keep their layout;
                // non-zero counts use "n0" with the invariant culture, for example 12345 becomes
                // "12,345".
                html.Td(HtmlUtility.Nobr(SyntheticLocationInfo)).Td(_groupNumber, "center").Td(0 < _countSlippageRequest ? _countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").Td(0 < _countSlippageResponse ? _countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").Td(0 < _countSlippageRetried ? _countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").Td(0 < _countSlippageRecovered ? _countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right").Td(0 < _countOK ? _countOK.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;", "right");
                if (showTestIds)
                {
                    byte countSlippageResponseTestIds = CountSlippageResponseTestIds;
                    if (0 < countSlippageResponseTestIds)
                    {
                        html.Td().Nobr();
                        byte testIdsAdded = 0;
                        foreach (KeyValuePair<long, bool> item in _dictionaryResponseSlippageTestIds)
                        {
                            // The post-increment puts a ", " separator before every id except the
                            // first.
                            if (1 <= testIdsAdded++)
                                html.Append(", ");
                            // With anchors each id is rendered as a monitor link to the feeder
                            // test job; otherwise it is plain text.
                            if (showTestIdsWithAnchors)
                                html.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob<ScheduleServerFeederTest>.Instance, item.Key));
                            else
                                html.Append(item.Key.ToString(CultureInfo.InvariantCulture));
                        }
                        html.NobrEnd().TdEnd();
                    }
                    else
                    {
                        // An empty cell keeps the row's column count equal to the header when test
                        // ids are requested but none were recorded.
                        html.Td("&nbsp;");
                    }
                }
                html.TrEnd();
                return html.ToString();
            }
            else
            {
                StringBuilder message = new StringBuilder();

                if (timeInterval.HasValue)
                    message.Append($"\"{Logger.GetUtcPlusLocalTimestampString(timeInterval.Value)}\",");

                // Text fields are quoted because "n0" output can contain commas, for example
                // "12,345", which would otherwise split a CSV field; zero counts become empty
                // quoted fields.
                message.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\",{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"", SyntheticLocationInfo, _groupNumber, 0 < _countSlippageRequest ? _countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture) : string.Empty, 0 < _countSlippageResponse ? _countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture) : string.Empty, 0 < _countSlippageRetried ? _countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture) : string.Empty, 0 < _countSlippageRecovered ? _countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture) : string.Empty, 0 < _countOK ? _countOK.ToString("n0", CultureInfo.InvariantCulture) : string.Empty);

                if (showTestIds)
                {
                    byte countSlippageResponseTestIds = CountSlippageResponseTestIds;
                    if (0 < countSlippageResponseTestIds)
                    {
                        // All ids go inside one quoted field, since they are joined with ", ".
                        message.Append(",\"");
                        byte testIdsAdded = 0;
                        foreach (KeyValuePair<long, bool> item in _dictionaryResponseSlippageTestIds)
                        {
                            if (1 <= testIdsAdded++)
                                message.Append(", ");
                            message.Append(item.Key.ToString(CultureInfo.InvariantCulture));
                        }
                        message.Append("\"");
                    }
                    else
                    {
                        // An empty field keeps the CSV row's column count equal to the header.
                        message.Append(",");
                    }
                }

                message.Append("\r\n");
                return message.ToString();
            }
        }

        public bool Equals(TestQueueSlippageNotificationJobStatsItem other)
        {
            // When either side was read from binary, base version data and the test-id set are
            // also compared; items read from JSON, which carries no test ids, are compared on key
            // and counts only.
            bool binarySerialized = _isBinarySerialized || other._isBinarySerialized;
            bool equal = (!binarySerialized || base.Equals((BaseVersionedData)other)) && _syntheticLocationId.Equals(other._syntheticLocationId) && _groupNumber.Equals(other._groupNumber) && _countSlippageRequest.Equals(other._countSlippageRequest) && _countSlippageResponse.Equals(other._countSlippageResponse) && _countSlippageRetried.Equals(other._countSlippageRetried) && _countSlippageRecovered.Equals(other._countSlippageRecovered) && _countOK.Equals(other._countOK) && (!binarySerialized || CountSlippageResponseTestIds.Equals(other.CountSlippageResponseTestIds));
            byte count = CountSlippageResponseTestIds;
            // With equal counts, every id here must also be present in the other item; because the
            // counts already match, this amounts to both sets being equal.
            if (equal && 0 < count && binarySerialized)
            {
                foreach (KeyValuePair<long, bool> item in _dictionaryResponseSlippageTestIds)
                {
                    equal = other._dictionaryResponseSlippageTestIds.ContainsKey(item.Key);
                    if (!equal)
                        break;
                }
            }

            return equal;
        }

        public void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // The version is chosen first because, as in Read, it decides which later fields are
            // filled and which are reset to zero or null.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            byte version = Version;
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeGroupNumber);
            _countSlippageRequest = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRequest);
            _countSlippageResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageResponse);
            _countSlippageRetried = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRetried);

            _countSlippageRecovered = 0;
            _countOK = 0;
            _dictionaryResponseSlippageTestIds = null;

            if (version > 1)
            {
                _countSlippageRecovered = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRecovered);

                if (version > 2)
                {
                    _countOK = RandomizeUtility.RandomInt(parameters, RandomizeCountOK);

                    if (version > 3)
                    {
                        if (0 < _countSlippageResponse)
                        {
                            _dictionaryResponseSlippageTestIds = new SortedDictionary<long, bool>();
                            // Draws at most min(255, response count) ids; a repeated draw
                            // overwrites the same key, so the set can end up smaller than the
                            // number of draws.
                            for (byte index = (byte)Math.Min(byte.MaxValue, _countSlippageResponse); index > 0; --index)
                            {
                                _dictionaryResponseSlippageTestIds[RandomizeUtility.RandomLong(parameters, RandomizeTestId)] = true;
                            }
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Resets counts, group and test ids; the node id and node name are not touched.
        /// </summary>
        public void Clear()
        {
            _groupNumber = 0;
            _countOK = 0;
            _countSlippageRecovered = 0;
            _countSlippageRequest = 0;
            _countSlippageResponse = 0;
            _countSlippageRetried = 0;
            _dictionaryResponseSlippageTestIds = null;
        }

        /// <summary>
        /// Count from a live test queue
        /// </summary>
        public void IncrementSlippage(ScheduleSlippage slippage, long testId, int count = 1)
        {
            // A slippage value not listed here leaves every count unchanged.
            switch (slippage)
            {
                case ScheduleSlippage.OK:
                    _countOK += count;
                    break;
                case ScheduleSlippage.Request:
                    _countSlippageRequest += count;
                    break;
                case ScheduleSlippage.Response:
                    // The count always rises by count, but the test id is kept only while the set
                    // is below TestQueueSlippageNotificationJob.MaxTestIds, and the same id added
                    // twice is stored once.
                    _countSlippageResponse += count;
                    if (_dictionaryResponseSlippageTestIds == null)
                        _dictionaryResponseSlippageTestIds = new SortedDictionary<long, bool>();
                    if (_dictionaryResponseSlippageTestIds.Count < TestQueueSlippageNotificationJob.MaxTestIds)
                        _dictionaryResponseSlippageTestIds[testId] = true;
                    break;
                case ScheduleSlippage.Retried:
                    _countSlippageRetried += count;
                    break;
                case ScheduleSlippage.Recovered:
                    _countSlippageRecovered += count;
                    break;
            }
        }

        /// <summary>
        /// Add data from a stats file item
        /// </summary>
        internal void Aggregate(TestQueueSlippageNotificationJobStatsItem statsItem)
        {
            // Counts are summed as plain int additions.
            _countOK += statsItem._countOK;
            _countSlippageRecovered += statsItem._countSlippageRecovered;
            _countSlippageRequest += statsItem._countSlippageRequest;
            _countSlippageResponse += statsItem._countSlippageResponse;
            _countSlippageRetried += statsItem._countSlippageRetried;
            if (statsItem._dictionaryResponseSlippageTestIds != null)
            {
                if (_dictionaryResponseSlippageTestIds == null)
                    _dictionaryResponseSlippageTestIds = new SortedDictionary<long, bool>();
                foreach (KeyValuePair<long, bool> item in statsItem._dictionaryResponseSlippageTestIds)
                {
                    // Ids are merged in ascending order until the set reaches MaxTestIds; the loop
                    // then stops, so remaining ids from the other item are dropped even if some
                    // are already present here.
                    if (_dictionaryResponseSlippageTestIds.Count < TestQueueSlippageNotificationJob.MaxTestIds)
                        _dictionaryResponseSlippageTestIds[item.Key] = true;
                    else
                        break;
                }
            }
        }
    }
}
