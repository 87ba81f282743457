namespace MivoRia.Hawk.Common.BackEndDataObjects.Alerts
  {
  using MivoRia.Common.Core.God;
  using MivoRia.Common.Core.IO;
  using MivoRia.Common.Core.Randomize;
  using MivoRia.Common.Core.Utility;
  using MivoRia.Common.Core.Web;
  using MivoRia.Common.Interfaces.Core;
  using MivoRia.Hawk.Common.Interfaces.DataObjects;
  using System;
  using System.Collections.Generic;
  using System.Globalization;
  using System.IO;
  using System.Text;

  /// <summary>
  /// A memory efficient 'structure-like' object containing evaluation statistics by location and
  /// monitor.</summary>
  /// <remarks>
  /// The reason this memory object cannot be constrained to a 'structure' is that it is referenced
  /// from a derived data object, which cannot be inherited by a structure. The other option
  /// available is to make this class inherit from System.Object which requires more memory (8
  /// bytes) for the object heap.</remarks>
  public class ReportSyntheticLocationMachineStatsAggDataFlyweight : BaseVersionedData, ICloneable, IComparable<ReportSyntheticLocationMachineStatsAggDataFlyweight>, IEquatable<ReportSyntheticLocationMachineStatsAggDataFlyweight>, IJsonReaderWriter, IJsonReaderWriterInherited, IKey, IRandomize, ITextWriter
    {
    /// <summary>
    /// Current version AKA 'CurrentVersion'</summary>
    public const byte CurrentVersionValue = 2;

    /// <summary>
    /// Corresponding class name</summary>
    public const string ClassName = nameof(ReportSyntheticLocationMachineStatsAggDataFlyweight);

    /// <summary>
    /// Randomize 'CountTestsExpected' parameter.</summary>
    public const string RandomizeCountTestsExpectedKey = ClassName + "." + nameof(CountTestsExpected);

    /// <summary>
    /// Randomize 'CountTests' parameter.</summary>
    public const string RandomizeCountTestsKey = ClassName + "." + nameof(CountTests);

    /// <summary>
    /// Randomize 'CountUniqueTestsExpected' parameter.</summary>
    public const string RandomizeCountUniqueTestsExpectedKey = ClassName + "." + nameof(CountUniqueTestsExpected);

    /// <summary>
    /// Randomize 'MonitorTypeId' parameter.</summary>
    public const string RandomizeMonitorTypeIdKey = ClassName + "." + nameof(MonitorTypeId);

    /// <summary>
    /// Randomize 'SyntheticLocationId' parameter.</summary>
    public const string RandomizeSyntheticLocationIdKey = ClassName + "." + nameof(SyntheticLocationId);

    /// <summary>
    /// Randomize 'Version' parameter.</summary>
    public const string RandomizeVersionKey = ClassName + "." + nameof(Version);

    private static readonly RandomizeParameter RandomizeCountTests =
        new (RandomizeCountTestsKey, 10, 100);

    private static readonly RandomizeParameter RandomizeCountTestsExpected =
        new (RandomizeCountTestsExpectedKey, 10, 100);

    private static readonly RandomizeParameter RandomizeCountUniqueTestsExpected =
        new (RandomizeCountUniqueTestsExpectedKey, 1, 10);

    private static readonly RandomizeParameter RandomizeMonitorTypeId =
        new (RandomizeMonitorTypeIdKey, 1, 10);

    private static readonly RandomizeParameter RandomizeSyntheticLocationId =
        new (RandomizeSyntheticLocationIdKey, 1, 10);

    /// <summary>
    /// Version is randomized only up to the current version, so tests exercise each serialization
    /// layout.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion =
        new (RandomizeVersionKey, CurrentVersionValue);

    /// <summary>
    /// Element count for version 1: Version, location, monitor type, tests and tests expected.
    /// </summary>
    private const int JsonSizeV1 =
        5;

    /// <summary>
    /// One extra element for the unique expected count introduced in version 2.
    /// </summary>
    private const int JsonSizeV2 =  //current version
        JsonSizeV1 + 1;

    private short _syntheticLocationId;

    private byte _monitorTypeId;

    private int _countTests;

    private int _countTestsExpected;

    private int _countUniqueTestsExpected;

    /// <summary>
    /// Non-persisted value to store unique estimated _countTestsExpected when adding multiple
    /// schedules</summary>
    private double _countTestsExpectedEstimate;

    /// <summary>
    /// The number of tests.</summary>
    // @cond doxygen_suppress
    public int CountTests
      {
      get => _countTests;
      set => _countTests = value;
      }
    // @endcond

    /// <summary>
    /// The number of tests expected.</summary>
    // @cond doxygen_suppress
    public int CountTestsExpected
      {
      get => _countTestsExpected;
      set => _countTestsExpected = value;
      }
    // @endcond

    /// <summary>
    /// Count and Slippage Expected, formatted combined properties.</summary>
    public string CountTestsExpectedInfo
      {
      get
        {
        string info = null;
        // Null rather than an empty string when nothing is expected, so the HTML row can
        // substitute a non-breaking space.
        if (0 < _countTestsExpected)
          {
          info = string.Format(
              CultureInfo.InvariantCulture,
              "{0:n0} ({1:f1}%)",
              _countTestsExpected,
              Slippage);
          }

        return info;
        }
      }

    /// <summary>
    /// The number of unique tests expected.</summary>
    // @cond doxygen_suppress
    public int CountUniqueTestsExpected
      {
      get => _countUniqueTestsExpected;
      set => _countUniqueTestsExpected = value;
      }
    // @endcond

    /// <summary>
    /// Count Unique Tests Expected, formatted.</summary>
    public string CountUniqueTestsExpectedInfo
      {
      get
        {
        string info = null;
        if (0 < _countUniqueTestsExpected)
          {
          info = _countUniqueTestsExpected.ToString("n0", CultureInfo.InvariantCulture);
          }

        return info;
        }
      }

    /// <summary>MonitorTypeAcronym</summary>
    public string MonitorTypeAcronym
      {
      get => SyntheticUtility.GetMonitorTypeAcronym((AvailableMonitorType)_monitorTypeId);
      }

    /// <summary>
    /// The Monitor Type ID.</summary>
    public byte MonitorTypeId
      {
      get => _monitorTypeId;
      set => _monitorTypeId = value;
      }

    /// <summary>
    /// The percent difference between the expected tests and the actual tests.</summary>
    public double Slippage
      {
      get
        {
        var slippage = 0.0;
        // A zero or negative expected count yields 0% rather than dividing by it.
        if (0 < _countTestsExpected)
          {
          // Negative when fewer tests ran than were expected: 90 runs against 100 expected gives a
          // difference of -10, which as a percentage of 100 is -10%.
          slippage = MathUtility.GetPercentage(
              _countTests - _countTestsExpected, _countTestsExpected);
          }

        return slippage;
        }
      }

    /// <summary>
    /// The synthetic location ID.</summary>
    public short SyntheticLocationId
      {
      get => _syntheticLocationId;
      set => _syntheticLocationId = value;
      }

    // @cond doxygen_suppress
    private int JsonSizePrivate => Version > 1 ? JsonSizeV2 : JsonSizeV1;
    // @endcond

    /// <inheritdoc />
    public override byte CurrentVersion => CurrentVersionValue;

    /// <summary>
    /// Get the size of this data to Json.</summary>
    // @cond doxygen_suppress
    public virtual int JsonSize => JsonSizePrivate;
    // @endcond

    /// <inheritdoc />
    public object Key => GetKey(_syntheticLocationId, _monitorTypeId);

    /// <summary>
    /// Non-persisted value to store unique estimated _countTestsExpected when adding multiple
    /// schedules</summary>
    public double CountTestsExpectedEstimate
      {
      get => _countTestsExpectedEstimate;
      set
        {
        _countTestsExpectedEstimate = value;
        // Setting the estimate also overwrites the persisted expected count with the value rounded
        // to the nearest integer; Math.Round uses banker's rounding here, so 2.5 becomes 2 and 3.5
        // becomes 4.
        _countTestsExpected = (int)Math.Round(_countTestsExpectedEstimate, 0);
        }
      }

    /// <summary>
    /// Constructor</summary>
    public ReportSyntheticLocationMachineStatsAggDataFlyweight()
      {
      }

    /// <summary>
    /// Constructor</summary>
    /// <param name="syntheticLocationId">Synthetic location ID.</param>
    /// <param name="monitorTypeId">Monitor Type ID.</param>
    public ReportSyntheticLocationMachineStatsAggDataFlyweight(short syntheticLocationId, byte monitorTypeId)
      {
      _syntheticLocationId = syntheticLocationId;
      _monitorTypeId = monitorTypeId;
      }

    /// <inheritdoc />
    /// <param name="copyFrom">The object from which to copy.</param>
    public ReportSyntheticLocationMachineStatsAggDataFlyweight(ReportSyntheticLocationMachineStatsAggDataFlyweight copyFrom) : base(copyFrom)
      {
      // The non-persisted estimate is not copied, so a clone reports an estimate of zero while
      // keeping the rounded expected count.
      _syntheticLocationId = copyFrom._syntheticLocationId;
      _monitorTypeId = copyFrom._monitorTypeId;
      _countTests = copyFrom._countTests;
      _countTestsExpected = copyFrom._countTestsExpected;
      _countUniqueTestsExpected = copyFrom._countUniqueTestsExpected;
      }

    /// <summary>
    /// Get the collection key for a ReportSyntheticLocationMachineStatsAggDataFlyweight object</summary>
    /// <param name="syntheticLocationId">Synthetic location ID.</param>
    /// <param name="monitorTypeId">Monitor Type ID.</param>
    /// <returns>
    /// A string representation of an instance of object</returns>
    public static string GetKey(short syntheticLocationId, byte monitorTypeId)
      {
      // The key joins location and monitor type with a comma, for example location 12 and type 3
      // give "12,3".
      return string.Format(CultureInfo.InvariantCulture,
          "{0},{1}",
          syntheticLocationId,
          monitorTypeId);
      }

    /// <inheritdoc />
    /// <param name="version">
    /// The version of this data object operation</param>
    /// <param name="parameters">
    /// The 'placeholders' of values used to create the data objects</param>
    /// <returns>
    /// A dictionary of data object specific parameters</returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
      {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
      }

    /// <summary>
    ///  Given a bit counter set it to blank if zero else format with commas</summary>
    /// <param name="counter">
    ///  The counter to format</param>
    /// <returns>
    ///  The string representation of the counter</returns>
    public static string GetCounterString(long counter)
      {
      // Zero and negative counters both produce an empty field, so CSV text output cannot tell
      // them apart.
      return 0 < counter
          ? counter.ToString("n0", CultureInfo.InvariantCulture)
          : string.Empty;
      }

    /// <summary>
    /// Returns a formatted string representing the number of items and the percentage of items.</summary>
    /// <param name="countNumerator">
    /// Represents the count of items for which the percentage is to be calculated.</param>
    /// <param name="countDenominator">
    /// Represents the count of total items from which the count of specific items is calculated.</param>
    /// <returns>
    /// A string containing the number of items and the percentage of items.</returns>
    protected static string GetCountAndPercentage(int countNumerator, int countDenominator)
      {
      return string.Format(
          CultureInfo.InvariantCulture,
          "{0:n0} ({1:f1}%)",
          countNumerator,
          MathUtility.GetPercentage(countNumerator, countDenominator, 1));
      }

    /// <inheritdoc />
    public virtual object Clone()
      {
      return new ReportSyntheticLocationMachineStatsAggDataFlyweight(this);
      }

    /// <summary>
    /// Compare 'this' versus another data object of this type by data content.</summary>
    /// <param name="other">
    /// A 'left' test descriptor structure</param>
    /// <returns>
    /// An integer that indicates the relative order of the objects being compared.  The return value
    /// has the following meanings:
    /// <list>
    ///<item> Less than zero: 'This' instance precedes the 'other' in the sort order</item>
    ///<item> Zero: 'This' instance occurs in the same position in the sort order as the other
    ///  'other'</item>
    ///<item> Greater than zero: 'This' instance follows the 'other' in the sort order</item></list></returns>
    public int CompareTo(ReportSyntheticLocationMachineStatsAggDataFlyweight other)
      {
      // Orders by location, then monitor type, matching the key fields; counts are ignored, so two
      // objects may compare as zero yet not be Equal.
      var diff = _syntheticLocationId.CompareTo(other._syntheticLocationId);
      if (diff == 0)
        {
        diff = _monitorTypeId.CompareTo(other._monitorTypeId);
        }

      return diff;
      }

    /// <inheritdoc />
    public override void Write(BinaryWriter writer)
      {
      base.Write(writer);
      writer.Write(_syntheticLocationId);
      writer.Write(_monitorTypeId);
      writer.Write(_countTests);
      writer.Write(_countTestsExpected);
      // Field order and the version gate must match Read exactly, or every later field and the
      // end-of-record marker would be misaligned.
      if (Version > 1)
        {
        writer.Write(_countUniqueTestsExpected);
        }

      BinaryFileUtility.WriteEndOfRecord(writer);
      }

    /// <inheritdoc />
    public override void Read(BinaryReader reader)
      {
      base.Read(reader);
      _syntheticLocationId = reader.ReadInt16();
      _monitorTypeId = reader.ReadByte();
      _countTests = reader.ReadInt32();
      _countTestsExpected = reader.ReadInt32();
      // Version 1 records carry no unique count, so it is zeroed rather than left over from a
      // previous read into this instance.
      _countUniqueTestsExpected = 0;
      if (Version > 1)
        {
        _countUniqueTestsExpected = reader.ReadInt32();
        }

      BinaryFileUtility.ReadEndOfRecord(reader);
      }

    /// <inheritdoc />
    public virtual void Write(out JsonObject writer)
      {
      // Sized from JsonSize, which follows Version, so its capacity matches the element count
      // written below.
      var json = new List<JsonObject>(JsonSize);
      json.Add(new JsonObject(Version));
      json.Add(new JsonObject(_syntheticLocationId));
      json.Add(new JsonObject(_monitorTypeId));
      json.Add(new JsonObject(_countTests));
      json.Add(new JsonObject(_countTestsExpected));
      if (Version > 1)
        {
        json.Add(new JsonObject(_countUniqueTestsExpected));
        }

      writer = new JsonObject(json);
      }

    /// <inheritdoc />
    /// <param name="reader">
    /// A JSON array containing values per the format statement as defined in the reader process.</param>
    public void Read(JsonObject reader)
      {
      var index = 0;
      Read(reader, ref index);
      }

    /// <inheritdoc />
    /// <param name="reader">
    /// A JSON array containing values per the format statement as defined in the reader process.</param>
    /// <param name="index">
    /// The starting index into the array variable specified in the 'reader' parameter.  It is also
    /// the return value of this 'Read' method</param>
    // @cond doxygen_suppress
    public virtual void Read(JsonObject reader, ref int index)
    // @endcond
      {
      // Validating the version-1 length first guarantees the version element exists before it is
      // read; the exact length is only known once Version is set.
      reader.ValidateArray(JsonSizeV1);
      IList<JsonObject> json = reader.ArrayObject;
      Version = (byte)json[index++].IntegerObject;
      // This check depends on Version having just been assigned, because JsonSizePrivate is 6
      // above version 1 and 5 otherwise; moving it above the Version read would validate against
      // the previous instance's version.
      reader.ValidateArray(JsonSizePrivate);
      _syntheticLocationId = (short)json[index++].IntegerObject;
      _monitorTypeId = (byte)json[index++].IntegerObject;
      _countTests = (int)json[index++].IntegerObject;
      _countTestsExpected = (int)json[index++].IntegerObject;
      // The unique count is reset so a version-1 array never leaves a value from an earlier read
      // on this instance.
      _countUniqueTestsExpected = 0;
      if (Version > 1)
        {
        _countUniqueTestsExpected = (int)json[index++].IntegerObject;
        }
      }

    /// <inheritdoc />
    public virtual string GetCsvFileHeader()
      {
      return "Node,Monitor,Tests Expect,Runs,Runs Expect";
      }

    /// <summary>
    ///  Write the client specific information that the caller wants to persist
    /// </summary>
    /// <param name="writer">
    /// A TextFile object instance</param>
    // @cond doxygen_suppress
    public virtual void Write(TextFile writer)
    // @endcond
      {
      // Field order must stay in step with the header from GetCsvFileHeader.
      writer.WriteNextField(_syntheticLocationId.ToString(CultureInfo.InvariantCulture));
      writer.WriteNextField(MonitorTypeAcronym);
      writer.WriteNextField(GetCounterString(_countUniqueTestsExpected));
      writer.WriteNextField(GetCounterString(_countTests));
      // Marks the last field of the record, ending the line.
      writer.WriteNextField(GetCounterString(_countTestsExpected), true, true);
      }

    /// <inheritdoc />
    /// <param name="format">A format value.</param>
    // @cond doxygen_suppress
    public override string GetMonitorHeader(MonitorFormat format)
    // @endcond
      {
      if (MonitorFormat.Csv != format)
        {
        var header = new HtmlWriter(128);
        header
            .Table()
            .Tr()
            .Th("Node")
            .Th("Monitor")
            .Th("Tests<br/>Expect")
            .Th("Runs")
            .Th("Runs<br/>Expect")
            .TrEnd();
        return header.ToString();
        }

      // The CSV header gets CRLF so it lines up with the CRLF-terminated rows produced by
      // GetMonitorContent.
      return GetCsvFileHeader() + "\r\n";
      }

    /// <inheritdoc />
    /// <param name="format">A format value.</param>
    // @cond doxygen_suppress
    public override string GetMonitorContent(MonitorFormat format)
    // @endcond
      {
      if (MonitorFormat.Csv != format)
        {
        var content = new HtmlWriter(256);
        content
            .Tr()
            .Td(_syntheticLocationId)
            .Td(HtmlUtility.Nobr(MonitorTypeAcronym))
            .Td(HtmlUtility.Nobr(CountUniqueTestsExpectedInfo ?? "&nbsp;"), "right")
            .Td(HtmlUtility.Nobr(_countTests.ToString("n0", CultureInfo.InvariantCulture)), "right")
            .Td(HtmlUtility.Nobr(CountTestsExpectedInfo ?? "&nbsp;"), "right")
            .TrEnd();
        return content.ToString();
        }

      var builder = new StringBuilder(256);
      builder.AppendFormat(
          CultureInfo.InvariantCulture,
          "{0},{1},{2},{3},{4}\r\n",
          _syntheticLocationId,
          MonitorTypeAcronym,
          _countUniqueTestsExpected,
          _countTests,
          _countTestsExpected);
      return builder.ToString();
      }

    /// <inheritdoc />
    /// <param name="other">
    /// A synthetic location monitor stats data object to compare with this object.</param>
    // @cond doxygen_suppress
    public bool Equals(ReportSyntheticLocationMachineStatsAggDataFlyweight other)
    // @endcond
      {
      // The non-persisted estimate takes no part in equality.
      var equals = base.Equals(other)
          && _syntheticLocationId.Equals(other._syntheticLocationId)
          && _monitorTypeId.Equals(other._monitorTypeId)
          && _countTests.Equals(other._countTests)
          && _countTestsExpected.Equals(other._countTestsExpected)
          && _countUniqueTestsExpected.Equals(other._countUniqueTestsExpected);

      return equals;
      }

    /// <inheritdoc />
    /// <param name="parameters">
    /// Parameters for test cases.</param>
    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters)
      {
      // Draws the version first because the fields that follow depend on it.
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      _syntheticLocationId = RandomizeUtility.RandomShort(parameters, RandomizeSyntheticLocationId);
      _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
      _countTests = RandomizeUtility.RandomInt(parameters, RandomizeCountTests);
      _countTestsExpected = RandomizeUtility.RandomInt(parameters, RandomizeCountTestsExpected);
      // Version 1 carries no unique count, so it is kept at zero for whichever version was drawn;
      // Randomize therefore must set Version first.
      _countUniqueTestsExpected = 0;
      if (Version > 1)
        {
        _countUniqueTestsExpected = RandomizeUtility.RandomInt(parameters, RandomizeCountUniqueTestsExpected);
        }
      }

    /// <summary>
    /// Reset the number of unique tests expected.</summary>
    public virtual void ClearUniqueTestsExpectedAndPreviousFailures()
      {
      // Only the unique expected count is cleared; the other counters are left as they are.
      _countUniqueTestsExpected = 0;
      }

    /// <summary>
    /// Aggregate (add) the specified data to this data members.</summary>
    /// <param name="data">
    /// A data object instance</param>
    // @cond doxygen_suppress
    public virtual void Aggregate(ReportSyntheticLocationMachineStatsAggDataFlyweight data)
    // @endcond
      {
      // The counts are summed with no overflow check, and the location and monitor type of this
      // object are kept even when the data passed in has different ones.
      _countTests += data._countTests;
      _countTestsExpected += data._countTestsExpected;
      _countUniqueTestsExpected += data._countUniqueTestsExpected;
      }
    }
  }
