namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.IO;
    using System.Text;
    using MivoRia.Common.Core.IO;
    using MivoRia.Common.Core.Randomize;
    using MivoRia.Common.Core.Utility;
    using MivoRia.Common.Core.Web;
    using MivoRia.Common.Interfaces.Core;
    using MivoRia.Hawk.Common.Interfaces.DataObjects;

    /// <summary>
    /// This class stores the results of a Location Machine Stats report.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1036")]
    [SuppressMessage("Microsoft.Naming", "CA1704")]
    public class ReportSyntheticLocationMachineStatsAggDataFlyweight : BaseVersionedData, ICloneable, IComparable<ReportSyntheticLocationMachineStatsAggDataFlyweight>, IEquatable<ReportSyntheticLocationMachineStatsAggDataFlyweight>, IJsonReaderWriter, IJsonReader, IJsonWriter, IJsonReaderWriterInherited, IJsonReaderInherited, IKey, IRandomize, ITextWriter
    {
        #region Public Constant Data

        /// <summary>
        /// Current version of file format for this class.
        /// </summary>
        public const byte CurrentVersionValue = 2;

        /// <summary>
        /// Const name of this class.
        /// </summary>
        public const string ClassName = "ReportSyntheticLocationMachineStatsAggDataFlyweight";

        /// <summary>
        /// A const value containing the key used to randomize CountTestsExpected.
        /// </summary>
        public const string RandomizeCountTestsExpectedKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.CountTestsExpected";

        /// <summary>
        /// A const value containing the key used to randomize CountTests.
        /// </summary>
        public const string RandomizeCountTestsKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.CountTests";

        /// <summary>
        /// A const value containing the key used to randomize CountUniqueTestsExpected.
        /// </summary>
        public const string RandomizeCountUniqueTestsExpectedKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.CountUniqueTestsExpected";

        /// <summary>
        /// A const value containing the key used to randomize MonitorTypeId.
        /// </summary>
        public const string RandomizeMonitorTypeIdKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.MonitorTypeId";

        /// <summary>
        /// A const value containing the key used to randomize SyntheticLocationId.
        /// </summary>
        public const string RandomizeSyntheticLocationIdKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.SyntheticLocationId";

        /// <summary>
        /// A const value containing the key used to randomize Version.
        /// </summary>
        public const string RandomizeVersionKey = "ReportSyntheticLocationMachineStatsAggDataFlyweight.Version";

        #endregion

        #region Private Static RandomizeParameter Variables

        /// <summary>
        /// Run counts are randomized between 10 and 100. Expected and actual counts are drawn
        /// independently, so random slippage can be positive or negative.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountTests = new RandomizeParameter(RandomizeCountTestsKey, 10, 100);
        private static readonly RandomizeParameter RandomizeCountTestsExpected = new RandomizeParameter(RandomizeCountTestsExpectedKey, 10, 100);
        /// <summary>
        /// A small range is used for the unique count, the location and the monitor type. Location
        /// and monitor type must fit in short and byte.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountUniqueTestsExpected = new RandomizeParameter(RandomizeCountUniqueTestsExpectedKey, 1, 10);
        private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 1, 10);
        private static readonly RandomizeParameter RandomizeSyntheticLocationId = new RandomizeParameter(RandomizeSyntheticLocationIdKey, 1, 10);
        /// <summary>
        /// By default only the current version is produced. GetVersionParameters can be used to pin
        /// a different one.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });

        #endregion

        #region Private Constant Data

        /// <summary>
        /// This counts every JSON array entry, including the leading version: version, location,
        /// monitor type, runs and expected runs.
        /// </summary>
        private const int JsonSizeV1 = 5;
        /// <summary>
        /// Version 2 adds the unique expected count as a sixth entry.
        /// </summary>
        private const int JsonSizeV2 = 6;

        #endregion

        #region Private Data

        private short _syntheticLocationId;
        private byte _monitorTypeId;
        private int _countTests;
        private int _countTestsExpected;
        private int _countUniqueTestsExpected;
        private double _countTestsExpectedEstimate;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the count tests.
        /// </summary>
        public int CountTests
        {
            get
            {
                return _countTests;
            }

            set
            {
                _countTests = value;
            }
        }

        /// <summary>
        /// Gets or sets count tests expected.
        /// </summary>
        public int CountTestsExpected
        {
            get
            {
                return _countTestsExpected;
            }

            set
            {
                _countTestsExpected = value;
            }
        }

        /// <summary>
        /// Gets CountTestsExpected and percentage information as a string.
        /// </summary>
        public string CountTestsExpectedInfo
        {
            get
            {
                string value = null;
                // This returns null when nothing was expected, so the HTML row can fall back to a
                // blank cell instead of showing "0 (0.0%)".
                if (0 < _countTestsExpected)
                {
                    value = string.Format(CultureInfo.InvariantCulture, "{0:n0} ({1:f1}%)", _countTestsExpected, Slippage);
                }

                return value;
            }
        }

        /// <summary>
        /// Gets or sets the count unique tests expected.
        /// </summary>
        public int CountUniqueTestsExpected
        {
            get
            {
                return _countUniqueTestsExpected;
            }

            set
            {
                _countUniqueTestsExpected = value;
            }
        }

        /// <summary>
        /// Gets the count unique tests expected info.
        /// </summary>
        public string CountUniqueTestsExpectedInfo
        {
            get
            {
                string value = null;
                // This returns null for zero or negative counts, so the HTML cell is left blank.
                if (0 < _countUniqueTestsExpected)
                {
                    value = _countUniqueTestsExpected.ToString("n0", CultureInfo.InvariantCulture);
                }

                return value;
            }
        }

        /// <summary>
        /// Gets the monitor type acronym.
        /// </summary>
        public string MonitorTypeAcronym
        {
            get
            {
                // Any byte casts to the enum, even one with no named member. What that gives
                // depends on GetMonitorTypeAcronym.
                return SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)_monitorTypeId);
            }
        }

        /// <summary>
        /// Gets or sets the monitor type ID.
        /// </summary>
        public byte MonitorTypeId
        {
            get
            {
                return _monitorTypeId;
            }

            set
            {
                _monitorTypeId = value;
            }
        }

        /// <summary>
        /// Gets % difference between expected and actual count.
        /// </summary>
        public double Slippage
        {
            get
            {
                double percentage = 0;
                if (0 < _countTestsExpected)
                {
                    // The difference is taken as actual minus expected over expected. With 90 runs
                    // against 100 expected, -10 over 100 is passed in, so slippage is negative
                    // when fewer runs happened than were expected. A zero expected count skips the
                    // division and yields 0.
                    percentage = MathUtility.GetPercentage(_countTests - _countTestsExpected, _countTestsExpected);
                }

                return percentage;
            }
        }

        /// <summary>
        /// Gets or sets the synthetic location ID.
        /// </summary>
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
        /// Gets the length of the json.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        private int JsonSizePrivate
        {
            get
            {
                // Version 0 or below is treated as the version 1 layout.
                if (Version <= 1)
                {
                    return JsonSizeV1;
                }

                return JsonSizeV2;
            }
        }

        #endregion

        #region BaseVersionedData Implementation

        /// <inheritdoc />
        public override byte CurrentVersion
        {
            get
            {
                return CurrentVersionValue;
            }
        }

        #endregion

        #region IJsonReaderInherited and IJsonWriterInherited Implementation

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Naming", "CA1704")]
        public virtual int JsonSize
        {
            get
            {
                return JsonSizePrivate;
            }
        }

        #endregion

        #region IKey Implementation

        /// <inheritdoc />
        public object Key
        {
            get
            {
                return GetKey(_syntheticLocationId, _monitorTypeId);
            }
        }

        #endregion

        /// <summary>
        /// Gets or sets the estimated count of expected tests. Setting it also sets
        /// CountTestsExpected to the rounded value.
        /// </summary>
        public double CountTestsExpectedEstimate
        {
            get
            {
                return _countTestsExpectedEstimate;
            }

            set
            {
                _countTestsExpectedEstimate = value;
                // Math.Round with no mode set rounds halves to even, so 12.5 gives 12 and 13.5
                // gives 14. The estimate itself is never serialized, copied or compared, so after
                // a round trip only the rounded count remains.
                _countTestsExpected = (int)Math.Round(_countTestsExpectedEstimate, 0);
            }
        }

        #region Public Methods

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSyntheticLocationMachineStatsAggDataFlyweight" /> class.
        /// </summary>
        public ReportSyntheticLocationMachineStatsAggDataFlyweight()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSyntheticLocationMachineStatsAggDataFlyweight" /> class.
        /// </summary>
        /// <param name="syntheticLocationId">synthetic location Id.</param>
        /// <param name="monitorTypeId">synthetic location monitor type id.</param>
        public ReportSyntheticLocationMachineStatsAggDataFlyweight(short syntheticLocationId, byte monitorTypeId)
            : base()
        {
            // Counts start at zero, ready for Aggregate.
            _syntheticLocationId = syntheticLocationId;
            _monitorTypeId = monitorTypeId;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ReportSyntheticLocationMachineStatsAggDataFlyweight" /> class.
        /// <para>Copy constructor.</para>
        /// </summary>
        /// <param name="copyFrom">another ReportSyntheticLocationMachineStatsAggDataFlyweight object to copy values from</param>
        public ReportSyntheticLocationMachineStatsAggDataFlyweight(ReportSyntheticLocationMachineStatsAggDataFlyweight copyFrom)
            : base(copyFrom)
        {
            // The estimate is not copied. A clone keeps only the rounded CountTestsExpected.
            _syntheticLocationId = copyFrom._syntheticLocationId;
            _monitorTypeId = copyFrom._monitorTypeId;
            _countTests = copyFrom._countTests;
            _countTestsExpected = copyFrom._countTestsExpected;
            _countUniqueTestsExpected = copyFrom._countUniqueTestsExpected;
        }

        /// <summary>
        /// Gets the dictionary key from supplied parameters.
        /// </summary>
        /// <param name="syntheticLocationId">The synthetic location id.</param>
        /// <param name="monitorTypeId">The synthetic location monitor type id.</param>
        /// <returns>The dictionary key from supplied parameters.</returns>
        public static string GetKey(short syntheticLocationId, byte monitorTypeId)
        {
            // Invariant formatting keeps keys the same on every culture. For example, location 12
            // with monitor type 3 gives "12,3". Key uses this method too, so dictionary lookups
            // built with GetKey match instances.
            return string.Format(CultureInfo.InvariantCulture, "{0},{1}", syntheticLocationId, monitorTypeId);
        }

        /// <summary>
        /// Version randomize helper. Make sure random objects match serialize size.
        /// </summary>
        /// <param name="version">The version to compare above.</param>
        /// <param name="parameters">Randomize parameters dictionary.</param>
        /// <returns>The parameters used by all data items to maintain like versioning.</returns>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
        }

        /// <summary>
        /// Gets the counter string.
        /// </summary>
        /// <param name="counter">The counter.</param>
        /// <returns>Counter string.</returns>
        public static string GetCounterString(long counter)
        {
            // Zero and negative counts become an empty CSV field rather than "0".
            if (0 >= counter)
            {
                return string.Empty;
            }

            return counter.ToString("n0", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gets the count and percentage.
        /// </summary>
        /// <param name="countNumerator">The count numerator.</param>
        /// <param name="countDenominator">The count denominator.</param>
        /// <returns>The count and percentage.</returns>
        protected static string GetCountAndPercentage(int countNumerator, int countDenominator)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:n0} ({1:f1}%)", countNumerator, MathUtility.GetPercentage(countNumerator, countDenominator, 1));
        }

        #endregion

        #region ICloneable Implementation

        /// <inheritdoc />
        public virtual object Clone()
        {
            return new ReportSyntheticLocationMachineStatsAggDataFlyweight(this);
        }

        #endregion

        #region IComparable<ReportSyntheticLocationMachineStatsAggDataFlyweight> Implementation

        /// <inheritdoc />
        public int CompareTo(ReportSyntheticLocationMachineStatsAggDataFlyweight other)
        {
            // This orders by location, then monitor type: the same two fields that make up Key.
            // Counts are not considered, so records with the same key compare as 0 even when
            // Equals is false.
            int result = _syntheticLocationId.CompareTo(other._syntheticLocationId);
            if (result == 0)
            {
                result = _monitorTypeId.CompareTo(other._monitorTypeId);
            }

            return result;
        }

        #endregion

        #region IBinaryReaderWriter Implementation

        /// <inheritdoc />
        public override void Write(BinaryWriter writer)
        {
            // Write the base class first.
            base.Write(writer);

            // Do NOT write the CountTestsExpectedEstimate.

            writer.Write(_syntheticLocationId);
            writer.Write(_monitorTypeId);
            writer.Write(_countTests);
            writer.Write(_countTestsExpected);

            // The field order and this version test must match Read exactly. A version 1 stream
            // stops after _countTestsExpected, and the end-of-record marker follows straight
            // after.
            if (Version > 1)
            {
                writer.Write(_countUniqueTestsExpected);
            }

            // This marker must pair with ReadEndOfRecord in Read.
            BinaryFileUtility.WriteEndOfRecord(writer);
        }

        /// <inheritdoc />
        public override void Read(BinaryReader reader)
        {
            // Read the base class first.
            base.Read(reader);

            _syntheticLocationId = reader.ReadInt16();
            _monitorTypeId = reader.ReadByte();
            _countTests = reader.ReadInt32();
            _countTestsExpected = reader.ReadInt32();
            // This is reset first so that a version 1 record, which has no such field, reads as
            // zero and does not keep a value left over from earlier use of this instance.
            _countUniqueTestsExpected = 0;

            if (Version > 1)
            {
                _countUniqueTestsExpected = reader.ReadInt32();
            }

            // This runs only after all version-dependent fields have been read.
            BinaryFileUtility.ReadEndOfRecord(reader);
        }

        #endregion

        #region IJsonWriter

        /// <inheritdoc />
        public virtual void Write(out JsonObject writer)
        {
            // The capacity is set to the expected entry count for this version.
            List<JsonObject> list = new List<JsonObject>(JsonSize);

            // Version goes first because Read reads it before sizing checks.
            list.Add(new JsonObject((long)Version));

            // Do NOT write the CountTestsExpectedEstimate.

            list.Add(new JsonObject((long)_syntheticLocationId));
            list.Add(new JsonObject((long)_monitorTypeId));
            list.Add(new JsonObject((long)_countTests));
            list.Add(new JsonObject((long)_countTestsExpected));

            // Only version 2 and later add the sixth entry, which keeps the array length equal to
            // JsonSizePrivate.
            if (Version > 1)
            {
                list.Add(new JsonObject((long)_countUniqueTestsExpected));
            }

            writer = new JsonObject(list);
        }

        /// <summary>
        /// Read from JSON data.
        /// </summary>
        /// <param name="reader">The reader.</param>
        public void Read(JsonObject reader)
        {
            int index = 0;
            Read(reader, ref index);
        }

        /// <inheritdoc />
        public virtual void Read(JsonObject reader, ref int index)
        {
            // This checks the minimum length (the version 1 layout) before any entry is read, so
            // the version entry can be reached.
            reader.ValidateArray(JsonSizeV1);

            IList<JsonObject> list = reader.ArrayObject;

            // Version must be read before anything else. JsonSizePrivate and the branch below both
            // depend on it.
            Version = (byte)list[index++].IntegerObject;

            // The array was first checked only against the version 1 length, because the version
            // was not yet known. Now that Version is set, it is checked again against the length
            // for that version: 5 entries for version 1, 6 for version 2.
            reader.ValidateArray(JsonSizePrivate);

            _syntheticLocationId = (short)list[index++].IntegerObject;
            _monitorTypeId = (byte)list[index++].IntegerObject;
            _countTests = (int)list[index++].IntegerObject;
            _countTestsExpected = (int)list[index++].IntegerObject;
            // This is reset first for the same reason as in the binary Read: version 1 arrays
            // carry no unique count.
            _countUniqueTestsExpected = 0;

            if (Version > 1)
            {
                _countUniqueTestsExpected = (int)list[index++].IntegerObject;
            }
        }

        #endregion

        /// <summary>
        /// Gets the CSV file header.
        /// </summary>
        /// <returns>The CSV file header.</returns>
        [SuppressMessage("Microsoft.Design", "CA1024")]
        public virtual string GetCsvFileHeader()
        {
            // The column order here must match Write(TextFile) and GetMonitorContent: location,
            // monitor, unique expected, runs, expected runs.
            return "Node,Monitor,Tests Expect,Runs,Runs Expect";
        }

        #region ITextWriter Implementation

        /// <inheritdoc />
        public virtual void Write(TextFile writer)
        {
            writer.WriteNextField(_syntheticLocationId.ToString(CultureInfo.InvariantCulture));
            writer.WriteNextField(MonitorTypeAcronym);
            // The header calls this column "Tests Expect", but it holds the unique expected count.
            writer.WriteNextField(GetCounterString(_countUniqueTestsExpected));
            writer.WriteNextField(GetCounterString(_countTests));
            writer.WriteNextField(GetCounterString(_countTestsExpected), true, true);
        }

        #endregion

        #region BaseDataObject Implementation

        /// <inheritdoc />
        public override string GetMonitorHeader(MonitorFormat format)
        {
            if (MonitorFormat.Text == format)
            {
                // This ends with CRLF to match each content line, so header and rows concatenate
                // into a CSV body.
                return GetCsvFileHeader() + "\r\n";
            }

            HtmlWriter writer = new HtmlWriter(128);

            // The returned table is left open. Rows from GetMonitorContent are meant to follow it.
            writer.Table()
                .Tr()
                .Th("Node")
                .Th("Monitor")
                .Th("Tests<br/>Expect")
                .Th("Runs")
                .Th("Runs<br/>Expect")
                .TrEnd();

            return writer.ToString();
        }

        /// <inheritdoc />
        public override string GetMonitorContent(MonitorFormat format)
        {
            if (MonitorFormat.Text == format)
            {
                StringBuilder writer = new StringBuilder(256);
                // Unlike Write(TextFile), this text form prints raw numbers, so zero shows as "0"
                // rather than an empty field.
                writer.AppendFormat(
                    CultureInfo.InvariantCulture,
                    "{0},{1},{2},{3},{4}\r\n",
                    _syntheticLocationId,
                    MonitorTypeAcronym,
                    _countUniqueTestsExpected,
                    _countTests,
                    _countTestsExpected);
                return writer.ToString();
            }

            HtmlWriter htmlWriter = new HtmlWriter(256);

            // Cells follow the header column order. Missing values become non-breaking spaces so
            // the table keeps its shape.
            htmlWriter.Tr()
                .Td(_syntheticLocationId)
                .Td(HtmlUtility.Nobr(MonitorTypeAcronym))
                .Td(HtmlUtility.Nobr(CountUniqueTestsExpectedInfo ?? "&nbsp;"), "right")
                .Td(HtmlUtility.Nobr(_countTests.ToString("n0", CultureInfo.InvariantCulture)), "right")
                .Td(HtmlUtility.Nobr(CountTestsExpectedInfo ?? "&nbsp;"), "right")
                .TrEnd();

            return htmlWriter.ToString();
        }

        #endregion

        #region IEquatable<ReportSyntheticLocationMachineStatsAggDataFlyweight> Implementation

        /// <inheritdoc />
        public bool Equals(ReportSyntheticLocationMachineStatsAggDataFlyweight other)
        {
            // CountTestsExpectedEstimate is left out, consistent with it never being serialized.
            bool isEqual =
                base.Equals(other) &&
                _syntheticLocationId.Equals(other._syntheticLocationId) &&
                _monitorTypeId.Equals(other._monitorTypeId) &&
                _countTests.Equals(other._countTests) &&
                _countTestsExpected.Equals(other._countTestsExpected) &&
                _countUniqueTestsExpected.Equals(other._countUniqueTestsExpected);

            return isEqual;
        }

        #endregion

        #region IRandomize Implementation

        /// <inheritdoc />
        [SuppressMessage("Microsoft.Performance", "CA1804")]
        public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
        {
            // Do NOT randomize CountTestsExpectedEstimate, since it is only calculated on the fly.
            Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
            // Values come from the ranges declared in the static parameters unless the dictionary
            // overrides them.
            _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
            _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
            _countTests = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
            _countTestsExpected = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsExpected);
            _countUniqueTestsExpected = 0;

            if (Version > 1)
            {
                // Version 1 random records keep 0 here, which matches what Read produces for that
                // version. Equals then holds after a round trip.
                _countUniqueTestsExpected = RandomizeUtility.RandomInt(parameters, RandomizeCountUniqueTestsExpected);
            }
        }

        #endregion

        /// <summary>
        /// Clears data when there was an error.
        /// </summary>
        public virtual void ClearUniqueTestsExpectedAndPreviousFailures()
        {
            // Only the unique expected count is cleared. Run counts are kept.
            _countUniqueTestsExpected = 0;
        }

        /// <summary>
        /// Updates this object with some other object.
        /// </summary>
        /// <param name="data">The data to update from.</param>
        public virtual void Aggregate(ReportSyntheticLocationMachineStatsAggDataFlyweight data)
        {
            // Only the counts are summed. Location, monitor type and version stay as they are, so
            // callers should aggregate only records with the same Key. In the default unchecked
            // context, sums past int.MaxValue wrap to negative.
            _countTests += data._countTests;
            _countTestsExpected += data._countTestsExpected;
            // Version 1 records carry 0 here, so adding them leaves the unique count unchanged.
            _countUniqueTestsExpected += data._countUniqueTestsExpected;
        }
    }
}
