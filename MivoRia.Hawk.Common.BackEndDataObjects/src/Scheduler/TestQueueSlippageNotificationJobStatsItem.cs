/*
 * Keeps per-group, per-synthetic-location tallies of test-queue schedule outcomes: OK, request,
 * response, retried and recovered slippage, plus a capped set of test ids that caused response
 * slippage. Counts grow one outcome at a time through IncrementSlippage, and Aggregate folds one
 * item's counts into another. The item round-trips through a versioned binary record, where the
 * version decides which trailing fields exist, and through a compact JSON object that carries only
 * the group, the location id and the non-zero counts. GetMonitorHeader and GetMonitorContent
 * render matching CSV or HTML rows, Randomize fills fields for tests, and Equals changes depth
 * depending on whether either side was read from binary.
 */
#region USING DIRECTIVES

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

#endregion USING DIRECTIVES

namespace MivoRia.Hawk.Common.BackEndDataObjects.Scheduler
{
    #region PUBLIC CLASSES

    /// <summary>
    /// Slippage statistics for one (group number, synthetic location id) pair. KeyNumeric packs
    /// that pair into a single int, and KeyNumeric is also what the IKey Key returns. CompareTo
    /// orders items by location name, then id, then group.
    /// </summary>
    [Serializable]
    public class TestQueueSlippageNotificationJobStatsItem :
        BaseVersionedData,
        ICloneable,
        IComparable<TestQueueSlippageNotificationJobStatsItem>,
        IEquatable<TestQueueSlippageNotificationJobStatsItem>,
        IJsonReaderWriter,
        IKey,
        IRandomize
    {

        #region PUBLIC CONSTANTS

        /// <summary>
        /// Highest binary layout version. Write, Read and Randomize treat 1 as the base layout, and
        /// each higher value appends one more field group, up to the test-id list at 4.
        /// </summary>
        public const byte CurrentVersionValue = 4;

        /// <summary>
        /// Used as the prefix of every Randomize key below, so each key reads as class name, a dot,
        /// then the field name.
        /// </summary>
        public const string ClassName = "TestQueueSlippageNotificationJobStatsItem";

        //
        // Randomize related
        //

        public const string RandomizeVersionKey = ClassName + ".Version";

        /// <summary>
        /// Key under which callers can override the default OK-count parameter in the dictionary
        /// passed to Randomize.
        /// </summary>
        public const string RandomizeCountOKKey = ClassName + ".CountOK";

        public const string RandomizeCountSlippageRecoveredKey = ClassName + ".CountSlippageRecovered";

        public const string RandomizeCountSlippageRequestKey = ClassName + ".CountSlippageRequest";

        public const string RandomizeCountSlippageResponseKey = ClassName + ".CountSlippageResponse";

        public const string RandomizeCountSlippageRetriedKey = ClassName + ".CountSlippageRetried";

        public const string RandomizeGroupNumberKey = ClassName + ".GroupNumber";

        public const string RandomizeSyntheticLocationIdKey = ClassName + ".SyntheticLocationId";

        public const string RandomizeTestIdKey = ClassName + ".TestId";

        #endregion PUBLIC CONSTANTS

        #region PRIVATE CONSTANTS

        //
        // See FEEDER-5173:
        //
        // To make it as lean as possible, we shortened JSON fields
        //

        private const string JsonKeyGroupNumber = "g";

        /// <summary>
        /// JSON key for the synthetic location id. Write(out JsonObject) and Read(JsonObject) both
        /// address the id through this key.
        /// </summary>
        private const string JsonKeyNodeId = "n";

        /// <summary>
        /// The count keys below appear in JSON only when their count is positive. Read(JsonObject)
        /// leaves a count at zero when its key is absent.
        /// </summary>
        private const string JsonKeyCountOK = "k";

        private const string JsonKeyCountSlippageRecovered = "c";

        private const string JsonKeyCountSlippageRequest = "q";

        private const string JsonKeyCountSlippageResponse = "s";

        private const string JsonKeyCountSlippageRetried = "t";

        #endregion PRIVATE CONSTANTS

        #region PUBLIC PROPERTIES

        public int CountOK
        {
            get
            {
                return _countOK;
            }

            set
            {
                _countOK = value;
            }
        }

        /// <summary>
        ///     See "full impact" slippage, FEEDER-27976.
        /// </summary>
        public int CountOKPlusSlippageRecovered
        {
            get
            {
                // The sum is taken in long and clamped, so large totals cannot wrap negative.
                // Example: int.MaxValue OK plus 5 recovered returns int.MaxValue, not a negative
                // number.
                return (int) Math.Min(int.MaxValue, (long) _countOK + _countSlippageRecovered);
            }
        }

        public int CountSlippageRecovered
        {
            get
            {
                return _countSlippageRecovered;
            }

            set
            {
                _countSlippageRecovered = value;
            }
        }

        public int CountSlippageRequest
        {
            get
            {
                return _countSlippageRequest;
            }

            set
            {
                _countSlippageRequest = value;
            }
        }

        public int CountSlippageResponse
        {
            get
            {
                return _countSlippageResponse;
            }

            set
            {
                _countSlippageResponse = value;
            }
        }

        /// <summary>
        ///     Number of test ids causing response slippage.<br/>
        ///     NOTE: We are NOT proving actual test ids to ensure small size, onlt the COUNT
        ///     of items. COUNT can be zero even if <code>IncludeSlippageResponseTestIds</code> is
        ///     true.
        /// </summary>
        public byte CountSlippageResponseTestIds
        {
            get
            {
                // A null dictionary and an empty one both report 0. The count is cast to byte
                // because the binary record stores it in a single byte.
                return (byte) (_dictionaryResponseSlippageTestIds != null ? _dictionaryResponseSlippageTestIds.Count : 0);
            }
        }

        public int CountSlippageRetried
        {
            get
            {
                return _countSlippageRetried;
            }

            set
            {
                _countSlippageRetried = value;
            }
        }

        internal IDictionary <long, bool> DictionaryResponseSlippageTestIds
        {
            get
            {
                // Returns the live field rather than a copy, so callers see later increments. The
                // value is null until a response slippage or an aggregate adds an id.
                return _dictionaryResponseSlippageTestIds;
            }
        }

        /// <summary>
        ///     Determines whether there is OK.<br/>
        /// </summary>
        public bool HasCountOK
        {
            get
            {
                // Only a positive OK count makes this true. Recovered slippage is not counted
                // here; HasCountOKOrSlippageRecovered adds it.
                return (0 < _countOK);
            }
        }

        /// <summary>
        ///     <code>true</code> if we have a OK or slippage recovered.
        /// </summary>
        public bool HasCountOKOrSlippageRecovered
        {
            get
            {
                // Recovered slippage is grouped with OK here, matching how
                // CountOKPlusSlippageRecovered sums the two.
                return (HasCountOK || 0 < _countSlippageRecovered);
            }
        }

        /// <summary>
        ///     Determines whether there is exactly one slippage, and it is a REQUEST.
        /// </summary>
        public bool HasSlippageRequestOnly
        {
            get
            {
                // The counts are tested, not the number of events. Request 3 with every other
                // count at 0 gives true. Any OK, recovered, retried or response count gives false.
                return (0 < _countSlippageRequest && _countSlippageResponse == 0 && _countOK == 0 && _countSlippageRecovered == 0 && _countSlippageRetried == 0);
            }
        }

        /// <summary>
        ///     Determines whether there is exactly one slippage, and it is a REQUEST or RESPONSE.
        /// </summary>
        public bool HasSlippageRequestOrResponse
        {
            get
            {
                // Retried and recovered counts are ignored. Request 0 with response 2 gives true.
                return (0 < _countSlippageRequest || 0 < _countSlippageResponse);
            }
        }

        public byte GroupNumber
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

        public int KeyNumeric
        {
            get
            {
                // The group number fills the upper bits and the location id the lower 16 bits. See
                // GetKeyNumeric for a worked value.
                return GetKeyNumeric(_groupNumber, _syntheticLocationId);
            }
        }

        public short SyntheticLocationId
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

        /// <summary>
        ///     Returns slippage percentage (0 - 100).
        /// </summary>
        public double SlippagePercentage
        {
            get
            {
                // Retried slippage takes no part in the percentage. The worked example is at
                // GetSlippagePercentage.
                return GetSlippagePercentage(_countSlippageRequest, _countSlippageResponse, _countSlippageRecovered, _countOK);
            }
        }

        public string SyntheticLocationInfo
        {
            get
            {
                // With no name the row shows only the id, for example "12". With a name it shows
                // "name [12]".
                if (string.IsNullOrEmpty(_syntheticLocationName))
                {
                    return _syntheticLocationId.ToString(CultureInfo.InvariantCulture);
                }

                return string.Format(CultureInfo.InvariantCulture, "{0} [{1}]", _syntheticLocationName, _syntheticLocationId);
            }
        }

        /// <summary>
        ///     See <code>RobustnessManagerConfig.SyntheticLocationNames</code>.
        /// </summary>
        public string SyntheticLocationName
        {
            get
            {
                return _syntheticLocationName;
            }

            set
            {
                _syntheticLocationName = value;
            }
        }

        /// <summary>
        ///     Serialization version.
        /// </summary>
        public override byte CurrentVersion
        {
            get
            {
                // Returns the constant highest layout. Write and Read branch on the instance's
                // Version from the base class, which may be lower.
                return CurrentVersionValue;
            }
        }

        /// <summary>
        ///     Returns the numeric key.
        /// </summary>
        public object Key
        {
            get
            {
                // Boxes KeyNumeric, so equal keys compare equal as boxed ints.
                return KeyNumeric;
            }
        }

        #endregion PUBLIC PROPERTIES

        #region CONSTRUCTORS

        /// <summary>
        /// Counts start at zero, the test-id dictionary at null and the location name at null.
        /// </summary>
        public TestQueueSlippageNotificationJobStatsItem() : base()
        {
        }

        /// <summary>
        /// Sets only the identity pair. Every count starts at zero.
        /// </summary>
        public TestQueueSlippageNotificationJobStatsItem(byte GroupNumber, short syntheticLocationId) : base()
        {
            _groupNumber = GroupNumber;
            _syntheticLocationId = syntheticLocationId;
        }

        //
        // COPY CONSTRUCTOR:
        //
        // See FEEDER-27199, we switched back to session slippage.
        //
        public TestQueueSlippageNotificationJobStatsItem(TestQueueSlippageNotificationJobStatsItem copyFrom, bool includeSlippageResponseTestIds = true) : base(copyFrom)
        {
            // The name is copied even though neither serializer carries it. _isBinarySerialized is
            // not copied, so a copy always compares under the shallower JSON-style Equals rules.
            _countOK = copyFrom._countOK;
            _countSlippageRecovered = copyFrom._countSlippageRecovered;
            _countSlippageRequest = copyFrom._countSlippageRequest;
            _countSlippageResponse = copyFrom._countSlippageResponse;
            _countSlippageRetried = copyFrom._countSlippageRetried;
            _groupNumber = copyFrom._groupNumber;
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _syntheticLocationName = copyFrom._syntheticLocationName;

            // When ids are excluded, or the source has none, the copy's dictionary stays null.
            // Otherwise the copy gets its own SortedDictionary, so later changes to either item do
            // not show in the other.
            if (includeSlippageResponseTestIds)
            {
                byte count = copyFrom.CountSlippageResponseTestIds;

                if (0 < count)
                {
                    _dictionaryResponseSlippageTestIds = new SortedDictionary <long, bool>();

                    foreach (KeyValuePair <long, bool> kvp in copyFrom._dictionaryResponseSlippageTestIds)
                    {
                        _dictionaryResponseSlippageTestIds.Add(kvp.Key, kvp.Value);
                    }
                }
            }
        }

        #endregion CONSTRUCTORS

        #region PUBLIC STATIC METHODS

        /// <summary>
        ///     Gets the parameters given the version.
        /// </summary>
        public static IDictionary <string, RandomizeParameter> GetVersionParameters(byte version, IDictionary <string, RandomizeParameter> parameters)
        {
            // Delegates to RandomizeUtility, passing this class's highest version and its version
            // key.
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        ///     Returns the numeric key on certain integers.
        /// </summary>
        /// <param name="monitorTypeId">The monitor type id.</param>
        /// <param name="syntheticLocationId">The synthetic location id.</param>
        /// <returns>Numerical key to <code>this</code> instance.</returns>
        public static int GetKeyNumeric(byte monitorTypeId, short syntheticLocationId)
        {
            // The shift puts the first argument above the 16 bits the short occupies. Example:
            // group 3 and location 7 give 3 × 65536 + 7 = 196615.
            return (monitorTypeId << 16) + syntheticLocationId;
        }

        /// <summary>
        ///     Returns slippage percentage (0 - 100).
        /// </summary>
        public static double GetSlippagePercentage(int countSlippageRequest, int countSlippageResponse, int countSlippageRecovered, int countOK)
        {
            double percentage = 0;
            // Only request and response slippage count as slipped. Recovered and OK add to the
            // total but not to the numerator, and retried is not part of either.
            int countSlippage = countSlippageRequest + countSlippageResponse;
            int countTotal = countSlippage + countSlippageRecovered + countOK;

            // An all-zero item returns 0 instead of dividing by zero. Example: request 2, response
            // 1, recovered 1, OK 6 give 3 slipped out of 10, so 30.0.
            if (0 < countTotal)
            {
                percentage = (100.0 * countSlippage) / countTotal;
            }

            return percentage;
        }

        #endregion PUBLIC STATIC METHODS

        #region PUBLIC METHODS

        /// <summary>
        ///     Clone to <code>this</code> instance.
        /// </summary>
        /// <returns>Clone of <code>this</code> instance.</returns>
        public object Clone()
        {
            // Uses the copy constructor with test ids included, so the clone gets its own id
            // dictionary.
            return new TestQueueSlippageNotificationJobStatsItem(this);
        }

        /// <summary>
        ///     Compare to another instance.
        /// </summary>
        /// <param name="other">Other instance.</param>
        /// <returns>Binary comparison results.</returns>
        public int CompareTo(TestQueueSlippageNotificationJobStatsItem other)
        {
            int ret;

            // Assignment inside each condition falls through to the next key only on a tie. A null
            // name sorts before any non-null name under string.Compare.
            if (0 == (ret = string.Compare(_syntheticLocationName, other._syntheticLocationName, StringComparison.OrdinalIgnoreCase)))
            {
                if (0 == (ret = _syntheticLocationId.CompareTo(other._syntheticLocationId)))
                {
                    ret = _groupNumber.CompareTo(other._groupNumber);
                }
            }

            return ret;
        }

        /// <summary>
        ///     Writes <code>this</code> instance to the <code>writer</code>. This method is a helper
        ///     function which encapsulates logic needed by derives instances of
        ///     <code>BaseVersionedData</code>.
        /// </summary>
        /// <param name="writer">Writer to use.</param>
        public override void Write(BinaryWriter writer)
        {
            // Base fields come first, then this class's fields in a fixed order. Read must consume
            // them in exactly this order and with the same widths.
            base.Write(writer);

            // The instance's Version, not CurrentVersionValue, picks the layout. An item read as
            // version 2 is written back as version 2, without OK or test ids.
            byte version = this.Version;

            writer.Write(_syntheticLocationId);
            writer.Write(_groupNumber);
            // Version 1 ends after these three ints. Later fields are nested so that each version
            // includes all fields of the versions below it.
            writer.Write(_countSlippageRequest);
            writer.Write(_countSlippageResponse);
            writer.Write(_countSlippageRetried);

            if (1 < version)
            {
                writer.Write(_countSlippageRecovered);

                if (2 < version)
                {
                    writer.Write(_countOK);

                    if (3 < version)
                    {
                        // Only the count and the keys are written. The bool values are dropped
                        // because Read restores each one as true.
                        byte count = CountSlippageResponseTestIds;

                        writer.Write(count);

                        if (0 < count)
                        {
                            foreach (KeyValuePair <long, bool> kvp in _dictionaryResponseSlippageTestIds)
                            {
                                // Ids go out in ascending order because the dictionary is sorted.
                                writer.Write(kvp.Key);
                            }
                        }
                    }
                }
            }

            // The end-of-record marker lets ReadEndOfRecord check that Read consumed exactly what
            // was written.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <summary>
        ///     String write function.
        /// </summary>
        /// <param name="writer">The writer.</param>
        public void Write(out JsonObject writer)
        {
            // Eleven is only the initial capacity. At most seven keys are ever added.
            Dictionary <string, JsonObject> dictionary = new Dictionary <string, JsonObject>(11);

            // Require
            dictionary[JsonKeyGroupNumber] = new JsonObject(_groupNumber);
            // Group and location id are always present. The location name and the
            // response-slippage test ids are never written to JSON.
            dictionary[JsonKeyNodeId] = new JsonObject(_syntheticLocationId);

            // Zero counts are left out to keep the object small. The reader restores them as zero.
            if (0 < _countOK)
            {
                dictionary[JsonKeyCountOK] = new JsonObject(_countOK);
            }

            if (0 < _countSlippageRecovered)
            {
                dictionary[JsonKeyCountSlippageRecovered] = new JsonObject(_countSlippageRecovered);
            }

            if (0 < _countSlippageRequest)
            {
                dictionary[JsonKeyCountSlippageRequest] = new JsonObject(_countSlippageRequest);
            }

            if (0 < _countSlippageResponse)
            {
                dictionary[JsonKeyCountSlippageResponse] = new JsonObject(_countSlippageResponse);
            }

            if (0 < _countSlippageRetried)
            {
                dictionary[JsonKeyCountSlippageRetried] = new JsonObject(_countSlippageRetried);
            }

            writer = new JsonObject(dictionary);
        }

        /// <summary>
        ///     Reads <code>this</code> instance from the <code>reader</code>. This method is a helper
        ///     function which encapsulates logic needed by derives instances of
        ///     <code>BaseVersionedData</code>.
        /// </summary>
        /// <param name="reader">Reader to use.</param>
        public override void Read(BinaryReader reader)
        {
            // Marks the item as coming from binary, which makes Equals compare base fields and
            // test ids as well.
            _isBinarySerialized = true;

            base.Read(reader);

            byte version = this.Version;

            // The reads mirror Write's order and widths: short, byte, then three ints.
            _syntheticLocationId = reader.ReadInt16();
            _groupNumber = reader.ReadByte();

            _countSlippageRequest = reader.ReadInt32();
            _countSlippageResponse = reader.ReadInt32();
            _countSlippageRetried = reader.ReadInt32();

            // Fields that an older version lacks are reset here. Without this, values left from
            // earlier use of the instance would survive a read of an older record.
            _countSlippageRecovered = 0;
            _countOK = 0;
            _dictionaryResponseSlippageTestIds = null;

            if (1 < version)
            {
                _countSlippageRecovered = reader.ReadInt32();

                if (2 < version)
                {
                    _countOK = reader.ReadInt32();

                    if (3 < version)
                    {
                        // A count of 0 leaves the dictionary null, the same as a version below 4.
                        byte count = reader.ReadByte();

                        if (0 < count)
                        {
                            _dictionaryResponseSlippageTestIds = new SortedDictionary <long, bool>();

                            for (byte i = 0; i < count; i++)
                            {
                                _dictionaryResponseSlippageTestIds[reader.ReadInt64()] = true;
                            }
                        }
                    }
                }
            }

            // Checks for the marker Write appended after the last field.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        /// <summary>
        ///     String read function.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(JsonObject reader)
        {
            // Validates the input as a JSON dictionary before any field is touched.
            reader.ValidateDictionary();

            IDictionary <string, JsonObject> dictionaryJson = reader.DictionaryObject;

            // JSON carries no base fields and no test ids, so Equals must skip comparing them for
            // this item.
            _isBinarySerialized = false;

            // Resets the group, the counts and the test ids. The location id and name are left as
            // they were, so a missing location key keeps the previous id.
            Clear();

            JsonObject jsonObject;

            if (dictionaryJson.TryGetValue(JsonKeyGroupNumber, out jsonObject))
            {
                // The integer value is cast straight to byte without clamping.
                _groupNumber = (byte) jsonObject.IntegerObject;
            }

            if (dictionaryJson.TryGetValue(JsonKeyNodeId, out jsonObject))
            {
                // The id is clamped to 0 through short.MaxValue before the cast, so a negative
                // input becomes 0.
                _syntheticLocationId = (short) Math.Max(0, Math.Min(short.MaxValue, jsonObject.IntegerObject));
            }

            if (dictionaryJson.TryGetValue(JsonKeyCountOK, out jsonObject))
            {
                // Negative counts are raised to 0. The count reads below repeat the same rule.
                _countOK = (int) Math.Max(0, jsonObject.IntegerObject);
            }

            if (dictionaryJson.TryGetValue(JsonKeyCountSlippageRecovered, out jsonObject))
            {
                _countSlippageRecovered = (int) Math.Max(0, jsonObject.IntegerObject);
            }

            if (dictionaryJson.TryGetValue(JsonKeyCountSlippageRequest, out jsonObject))
            {
                _countSlippageRequest = (int) Math.Max(0, jsonObject.IntegerObject);
            }

            if (dictionaryJson.TryGetValue(JsonKeyCountSlippageResponse, out jsonObject))
            {
                _countSlippageResponse = (int) Math.Max(0, jsonObject.IntegerObject);
            }

            if (dictionaryJson.TryGetValue(JsonKeyCountSlippageRetried, out jsonObject))
            {
                _countSlippageRetried = (int) Math.Max(0, jsonObject.IntegerObject);
            }
        }

        /// <summary>
        ///     Used with HTML and CSV files. So we "codepath" differently for different media.
        /// </summary>
        /// <param name="format">HTML vs. non-HTML.</param>
        public override string GetMonitorHeader(MonitorFormat format) => this.GetMonitorHeader(format, false, false);

        /// <summary>
        /// The two flags must match the arguments given to GetMonitorContent, or header and data
        /// columns will not line up. isSingleTable corresponds to a non-null timeInterval, and
        /// showTestIds must be the same in both.
        /// </summary>
        public string GetMonitorHeader(MonitorFormat format, bool showTestIds, bool isSingleTable)
        {
            string monitorContent;

            if (format == MonitorFormat.Csv)
            {
                StringBuilder builder = new StringBuilder();

                // Fields
                // 1. [Time-Interval] - single tables, see FEEDER-24174
                // 2. Node
                // 3. Group-Number
                // 4. Request-Slippage
                // 5. Response-Slippage
                // 6. Retried-Slippage
                // 7. Recovered-Slippage - NEW
                // 8. OK - NEW
                // 9. Response-Slippage-Test-Ids - optional, appended, see FEEDER-24001

                if (isSingleTable)
                {
                    builder.Append("Time-Interval,");
                }

                // The column order here must match the value order that GetMonitorContent writes.
                builder.Append("Node,Group-Number,Request-Slippage,Response-Slippage,Retried-Slippage,Recovered-Slippage,OK");

                if (showTestIds)
                {
                    builder.Append(",Response-Slippage-Test-Ids");
                }

                // CSV rows end with CRLF, the same terminator GetMonitorContent uses.
                builder.Append("\r\n");

                monitorContent = builder.ToString();
            }
            else
            {
                // HTML output opens a table and writes one header row. The row is closed here but
                // the table is not.
                HtmlWriter html = new HtmlWriter();

                // Columns
                html.Table().Tr();

                // Single tables vs. multiple tables
                if (isSingleTable)
                {
                    html.Th("Time-Interval");
                }

                html.Th("Node").Th("Group<br>Number")
                    .Th("Request<br/>Slippage")
                    .Th("Response<br/>Slippage")
                    .Th("Retried<br/>Slippage")
                    .Th("Recovered<br/>Slippage")
                    .Th("OK");

                // See FEEDER-24001
                if (showTestIds)
                {
                    html.Th("Response<br/>Slippage<br/>Test-Ids");
                }


                html.TrEnd();

                monitorContent = html.ToString();
            }

            return monitorContent;
        }

        /// <summary>
        ///     Used with HTML and CSV files. So we "codepath" differently for different media.
        /// </summary>
        /// <param name="format">HTML vs. non-HTML.</param>
        public override string GetMonitorContent(MonitorFormat format) => this.GetMonitorContent(format, false, false, null);

        /// <summary>
        /// Produces one CSV line or one HTML row for this item. A non-null timeInterval adds a
        /// leading timestamp column.
        /// </summary>
        public string GetMonitorContent(MonitorFormat format, bool showTestIds, bool showTestIdsWithAnchors,
                                        DateTime? timeInterval)
        {
            string monitorContent;

            if (format == MonitorFormat.Csv)
            {
                StringBuilder builder = new StringBuilder();

                if (timeInterval != null)
                {
                    builder.Append("\"" + Logger.GetUtcPlusLocalTimestampString(timeInterval.Value) + "\",");
                }

                // Counts are formatted with "n0", which inserts group separators (1234 becomes
                // "1,234"), so every count is quoted to keep its commas inside one CSV field. Zero
                // counts become empty fields.
                builder.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\",{1},\"{2}\",\"{3}\",\"{4}\",\"{5}\",\"{6}\"",
                                     SyntheticLocationInfo,
                                     _groupNumber,
                                     0 < _countSlippageRequest ? _countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture) : string.Empty,
                                     0 < _countSlippageResponse ? _countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture) : string.Empty,
                                     0 < _countSlippageRetried ? _countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture) : string.Empty,
                                     0 < _countSlippageRecovered ? _countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture) : string.Empty,
                                     0 < _countOK ? _countOK.ToString("n0", CultureInfo.InvariantCulture) : string.Empty);

                if (showTestIds)
                {
                    byte count = this.CountSlippageResponseTestIds;

                    // With test ids, all ids go into one quoted field separated by ", ". Without
                    // them, a lone comma still adds the empty column so every row has the same
                    // column count.
                    if (0 < count)
                    {
                        builder.Append(",\"");

                        byte i = 0;

                        foreach (KeyValuePair <long, bool> kvp in this._dictionaryResponseSlippageTestIds)
                        {
                            if (0 < i++)
                            {
                                builder.Append(", ");
                            }

                            builder.Append(kvp.Key.ToString(CultureInfo.InvariantCulture));
                        }

                        builder.Append("\"");
                    }
                    else
                    {
                        // Keeps the empty test-id column, so this row has as many fields as rows
                        // that list ids.
                        builder.Append(",");
                    }
                }

                builder.Append("\r\n");

                monitorContent = builder.ToString();
            }
            else
            {
                // The HTML row mirrors the CSV columns. Zero counts render as &nbsp;, so the cells
                // keep their layout while showing nothing.
                HtmlWriter html = new HtmlWriter();

                html.Tr();

                if (timeInterval != null)
                {
                    html.Td(Logger.GetUtcPlusLocalTimestampString(timeInterval.Value));
                }

                // Target may be blank or zero
                html.Td(HtmlUtility.Nobr(SyntheticLocationInfo))
                    .Td(_groupNumber, "center")

                    // Optimize output format, see FEEDER-22125
                    .Td((0 < _countSlippageRequest ? _countSlippageRequest.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right")
                    .Td((0 < _countSlippageResponse ? _countSlippageResponse.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right")
                    .Td((0 < _countSlippageRetried ? _countSlippageRetried.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right")
                    .Td((0 < _countSlippageRecovered ? _countSlippageRecovered.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right")
                    .Td((0 < _countOK ? _countOK.ToString("n0", CultureInfo.InvariantCulture) : "&nbsp;"), "right");

                if (showTestIds)
                {
                    // See FEEDER-24001
                    // We only want to output if we have any slippage
                    byte count = this.CountSlippageResponseTestIds;

                    // If we have slippage, output
                    if (0 < count)
                    {
                        // All ids sit in one no-break cell, separated by commas.
                        html.Td().Nobr();

                        byte i = 0;

                        foreach (KeyValuePair <long, bool> kvp in this._dictionaryResponseSlippageTestIds)
                        {
                            if (0 < i++)
                            {
                                html.Append(", ");
                            }

                            if (showTestIdsWithAnchors)
                            {
                                // Each id is rendered as a monitor anchor from
                                // MonitorQuerySingleton instead of plain text.
                                html.Append(MonitorQuerySingleton.GetMonitorAnchor(FeederTestJob <ScheduleServerFeederTest>.Instance, kvp.Key, null));
                            }
                            else
                            {
                                html.Append(kvp.Key.ToString(CultureInfo.InvariantCulture));
                            }
                        }

                        html.NobrEnd().TdEnd();
                    }
                    else
                    {
                        // Writes an empty cell so the row still lines up with the header's test-id
                        // column.
                        html.Td("&nbsp;");
                    }
                }

                html.TrEnd();

                monitorContent = html.ToString();
            }

            return monitorContent;
        }

        /// <summary>
        /// The comparison depends on where the items came from. If either was read from binary,
        /// base fields, the test-id count and id membership are compared as well. Otherwise only
        /// the identity pair and the five counts matter. Locally built items and copies have the
        /// flag false.
        /// </summary>
        public bool Equals(TestQueueSlippageNotificationJobStatsItem other)
        {
            //
            // Old behavior: string parsing, see FEEDER-26784
            //
            bool isBinarySerialized = (_isBinarySerialized || other._isBinarySerialized);
            bool ret = false;

            // Without binary serialization, base.Equals is skipped, because JSON carries no base
            // fields.
            if (!isBinarySerialized || base.Equals(other))
            {
                if (_syntheticLocationId.Equals(other._syntheticLocationId))
                {
                    if (_groupNumber.Equals(other._groupNumber))
                    {
                        if (_countSlippageRequest.Equals(other._countSlippageRequest))
                        {
                            if (_countSlippageResponse.Equals(other._countSlippageResponse))
                            {
                                if (_countSlippageRetried.Equals(other._countSlippageRetried))
                                {
                                    //
                                    // See FEEDER-25895:
                                    //
                                    if (_countSlippageRecovered.Equals(other._countSlippageRecovered))
                                    {
                                        if (_countOK.Equals(other._countOK))
                                        {
                                            // Equal id counts are required here, and the loop
                                            // below then checks that every id in this item is
                                            // present in the other. Together the two checks make
                                            // the id sets identical.
                                            ret = (isBinarySerialized ? CountSlippageResponseTestIds.Equals(other.CountSlippageResponseTestIds) : true);
                                        }
                                        else
                                        {
                                            ret = false;
                                        }
                                    }
                                    else
                                    {
                                        ret = false;
                                    }
                                }
                                else
                                {
                                    ret = false;
                                }
                            }
                            else
                            {
                                ret = false;
                            }
                        }
                        else
                        {
                            ret = false;
                        }
                    }
                    else
                    {
                        ret = false;
                    }
                }
                else
                {
                    ret = false;
                }
            }

            //
            // Now compare, see FEEDER-26784
            //
            byte count = CountSlippageResponseTestIds;

            // Runs only when everything else matched and this item has ids. Equal counts guarantee
            // the other dictionary is non-null here.
            if (ret && 0 < count && isBinarySerialized)
            {
                foreach (KeyValuePair <long, bool> kvp in _dictionaryResponseSlippageTestIds)
                {
                    // The lookup is by key only. Values are always true, so they are not compared.
                    ret = other._dictionaryResponseSlippageTestIds.ContainsKey(kvp.Key);

                    if (!ret)
                    {
                        // Not found
                        break;
                    }
                }
            }

            return ret;
        }

        /// <summary>
        ///     Randomizes the items based on the parameters.
        /// </summary>
        /// <param name="parameters">Pre-set parameters.</param>
        public void Randomize(IDictionary <string, RandomizeParameter> parameters)
        {
            // Randomize the values.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);

            // The field branches below depend on the version that was just drawn. With the default
            // parameter that version is always CurrentVersionValue.
            byte version = Version;

            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _groupNumber = RandomizeUtility.RandomByte(parameters, RandomizeGroupNumber);

            _countSlippageRequest = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRequest);
            _countSlippageResponse = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageResponse);
            _countSlippageRetried = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRetried);

            // These are reset before the version checks, so a low drawn version leaves the newer
            // fields at zero or null, as Read does.
            _countSlippageRecovered = 0;
            _countOK = 0;
            _dictionaryResponseSlippageTestIds = null;

            if (1 < version)
            {
                _countSlippageRecovered = RandomizeUtility.RandomInt(parameters, RandomizeCountSlippageRecovered);

                if (2 < version)
                {
                    _countOK = RandomizeUtility.RandomInt(parameters, RandomizeCountOK);

                    // Test ids are generated only when some response slippage was drawn. This
                    // keeps the id list tied to the response count, as IncrementSlippage does.
                    if (3 < version && 0 < _countSlippageResponse)
                    {
                        _dictionaryResponseSlippageTestIds = new SortedDictionary <long, bool>();

                        // One id is drawn per response, up to 255 to fit the byte count. Repeated
                        // ids overwrite each other, so the final count can be lower.
                        byte count = (byte) Math.Min(byte.MaxValue, _countSlippageResponse);

                        for (byte i = 0; i < count; i++)
                        {
                            _dictionaryResponseSlippageTestIds[RandomizeUtility.RandomLong(parameters, RandomizeTestId)] = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        ///     Clears <code>this</code> instance.
        /// </summary>
        public void Clear()
        {
            // The location id and name are not reset here. Read(JsonObject) depends on this when
            // the location key is absent.
            _groupNumber = 0;
            _countOK = 0;
            _countSlippageRecovered = 0;
            _countSlippageRequest = 0;
            _countSlippageResponse = 0;
            _countSlippageRetried = 0;
            _dictionaryResponseSlippageTestIds = null;
        }

        /// <summary>
        ///     Increment the slippage.
        /// </summary>
        public void IncrementSlippage(ScheduleSlippage slippage, long testId, int count = 1)
        {
            // Each outcome adds count to exactly one counter. Values not listed fall through to
            // default and change nothing.
            switch (slippage)
            {
            case ScheduleSlippage.None:
                _countOK += count;
                break;

            case ScheduleSlippage.Request:
                _countSlippageRequest += count;
                break;

            case ScheduleSlippage.Response:
                // Only the response case records a test id. The id is recorded once whatever count
                // is.
                _countSlippageResponse += count;

                if (_dictionaryResponseSlippageTestIds == null)
                {
                    _dictionaryResponseSlippageTestIds = new SortedDictionary <long, bool>();
                }

                // Ids stop being added once MaxTestIds is reached, though the count keeps growing.
                // A repeated id only overwrites its entry, so it never grows the set.
                if (_dictionaryResponseSlippageTestIds.Count < TestQueueSlippageNotificationJob.MaxTestIds)
                {
                    _dictionaryResponseSlippageTestIds[testId] = true;
                }

                break;

            case ScheduleSlippage.Retried:
                _countSlippageRetried += count;
                break;

            case ScheduleSlippage.Recovered:
                _countSlippageRecovered += count;
                break;

            default:
                break;
            }
        }

        /// <summary>
        ///     Aggregates the slippage stats accordingly.
        /// </summary>
        internal void Aggregate(TestQueueSlippageNotificationJobStatsItem statsItem)
        {
            _countOK += statsItem._countOK;
            _countSlippageRecovered += statsItem._countSlippageRecovered;
            _countSlippageRequest += statsItem._countSlippageRequest;
            _countSlippageResponse += statsItem._countSlippageResponse;
            _countSlippageRetried += statsItem._countSlippageRetried;

            // Merges statsItem's ids into this item's set. The dictionary is created only when the
            // other item has ids.
            if (statsItem._dictionaryResponseSlippageTestIds != null)
            {
                if (_dictionaryResponseSlippageTestIds == null)
                {
                    _dictionaryResponseSlippageTestIds = new SortedDictionary <long, bool>();
                }

                foreach (KeyValuePair <long, bool> kvp in statsItem._dictionaryResponseSlippageTestIds)
                {
                    // Stops merging once the cap is reached. An id already present only overwrites
                    // its entry, so it never grows the set.
                    if (TestQueueSlippageNotificationJob.MaxTestIds <= _dictionaryResponseSlippageTestIds.Count)
                    {
                        break;
                    }

                    _dictionaryResponseSlippageTestIds[kvp.Key] = true;
                }
            }
        }

        #endregion PUBLIC METHODS

        #region PRIVATE FIELDS

        private byte _groupNumber = 0;

        private int _countOK = 0;

        private int _countSlippageRecovered = 0;

        private int _countSlippageRequest = 0;

        private int _countSlippageResponse = 0;

        private int _countSlippageRetried = 0;

        private short _syntheticLocationId = 0;

        /// <summary>
        /// Sorted, so ids come out in ascending order in every output. Values are always true. Null
        /// means no ids have been recorded.
        /// </summary>
        private SortedDictionary <long, bool> _dictionaryResponseSlippageTestIds = null;

        /// <summary>
        /// Set to true by Read(BinaryReader) and false by Read(JsonObject). It controls how deep
        /// Equals compares.
        /// </summary>
        private bool _isBinarySerialized = false;

        /// <summary>
        /// Used only for display and ordering. Neither serializer writes it, so it must be set
        /// again after a read.
        /// </summary>
        private string _syntheticLocationName = null;

        #endregion PRIVATE FIELDS

        #region PRIVATE STATIC FIELDS

        /// <summary>
        /// The default version parameter lists only CurrentVersionValue, so Randomize produces the
        /// full layout unless the caller overrides it.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        /// <summary>
        /// Default parameter for the OK count. The other count, group and location parameters
        /// follow the same pattern, each under its public key constant.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountOK = new RandomizeParameter(RandomizeCountOKKey, 1, 100);

        private static readonly RandomizeParameter RandomizeCountSlippageRecovered = new RandomizeParameter(RandomizeCountSlippageRecoveredKey, 1, 10);

        private static readonly RandomizeParameter RandomizeCountSlippageRequest = new RandomizeParameter(RandomizeCountSlippageRequestKey, 1, 10);

        private static readonly RandomizeParameter RandomizeCountSlippageResponse = new RandomizeParameter(RandomizeCountSlippageResponseKey, 1, 10);

        private static readonly RandomizeParameter RandomizeCountSlippageRetried = new RandomizeParameter(RandomizeCountSlippageRetriedKey, 1, 10);

        private static readonly RandomizeParameter RandomizeGroupNumber = new RandomizeParameter(RandomizeGroupNumberKey, 1, 10);

        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 50);

        /// <summary>
        /// Parameter used for each drawn response-slippage test id.
        /// </summary>
        private static readonly RandomizeParameter RandomizeTestId = new RandomizeParameter(RandomizeTestIdKey, 10000, 9999);

        #endregion PRIVATE STATIC FIELDS
    }

    #endregion PUBLIC CLASSES
}
