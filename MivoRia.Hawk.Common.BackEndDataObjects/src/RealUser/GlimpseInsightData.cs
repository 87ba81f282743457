/*
 * Holds per-record insight indicators (numeric values) and tracepoints (text values) in two
 * parallel forms. Maps keyed by integer id serve the binary Read and Write, the lookups, the
 * macros and the monitor output; maps keyed by string token serve the JSON Read and Write. Data
 * arriving as JSON fills only the token maps, and ApplyInsight then resolves tokens to ids through
 * a FeederGlimpseSite and copies their values into the id maps under per-package limits. A flag
 * set by JSON reading makes Equals compare the token maps instead of the id maps and base state.
 * Maps stay null until a value is added, and the counts and lookups treat null as empty.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  [Serializable]
  [DataContract]
  public class GlimpseInsightData : BaseVersionedData, ICloneable, IEquatable<GlimpseInsightData>, IJsonReaderWriter, IRandomize
  {
    #region Members

    public const byte CurrentVersionValue = 1;

    /// <summary>
    /// Counts come back as byte because the binary format writes each count as a single byte; the
    /// Add methods keep counts at or below their byte-sized limit, 30 by default.
    /// </summary>
    public byte CountIndicators
    {
      get
      {
        return (byte) (_dictionaryIndicators != null
          ? _dictionaryIndicators.Count
          : 0);
      }
    }

    public byte CountIndicatorsByToken
    {
      get
      {
        return (byte) (_dictionaryIndicatorsByToken != null
          ? _dictionaryIndicatorsByToken.Count
          : 0);
      }
    }

    public byte CountTracepoints
    {
      get
      {
        return (byte) (_dictionaryTracepoints != null
          ? _dictionaryTracepoints.Count
          : 0);
      }
    }

    public byte CountTracepointsByToken
    {
      get
      {
        return (byte) (_dictionaryTracepointsByToken != null
          ? _dictionaryTracepointsByToken.Count
          : 0);
      }
    }

    /// <summary>
    /// Setting this replaces the map directly, so values assigned here skip the limit and trimming
    /// done by the Add methods; only the id-keyed maps carry DataMember, so data contract
    /// serialization does not carry the token maps.
    /// </summary>
    [DataMember]
    public Dictionary<int, float> DictionaryIndicators
    {
      get { return _dictionaryIndicators; }
      set { _dictionaryIndicators = value; }
    }

    public Dictionary<string, float> DictionaryIndicatorsByToken
    {
      get { return _dictionaryIndicatorsByToken; }
    }

    [DataMember]
    public Dictionary<int, string> DictionaryTracepoints
    {
      get { return _dictionaryTracepoints; }
      set { _dictionaryTracepoints = value; }
    }

    public Dictionary<string, string> DictionaryTracepointsByToken
    {
      get { return _dictionaryTracepointsByToken; }
    }

    /// <summary>
    /// Looks only at the id-keyed maps, so data read from JSON reports false until ApplyInsight has
    /// copied it into ids.
    /// </summary>
    public bool HasData
    {
      get { return HasIndicators || HasTracepoints; }
    }

    public bool HasIndicators
    {
      get { return 0 < CountIndicators; }
    }

    public bool HasTracepoints
    {
      get { return 0 < CountTracepoints; }
    }

    public override byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }

    #endregion

    #region Constructor

    public GlimpseInsightData()
    {
    }

    /// <summary>
    /// Copies the id-keyed dictionaries, the token dictionaries and the JSON flag.
    /// </summary>
    public GlimpseInsightData(GlimpseInsightData copyFrom)
      : base(copyFrom)
    {
      // Copied so that a clone is compared in Equals the same way as its source, by token maps or
      // by id maps.
      _readFromJson = copyFrom._readFromJson;
      // An empty or null source map stays null here, keeping empty id maps stored as null;
      // capacity count * 2 + 1 is only a sizing hint, e.g. 3 entries give 7.
      byte count = copyFrom.CountIndicators;
      if (0 < count)
      {
        _dictionaryIndicators = new Dictionary<int, float>(count * 2 + 1);
        foreach (KeyValuePair<int, float> pair in copyFrom._dictionaryIndicators)
        {
          _dictionaryIndicators.Add(pair.Key, pair.Value);
        }
      }

      count = copyFrom.CountTracepoints;
      if (0 < count)
      {
        _dictionaryTracepoints = new Dictionary<int, string>(count * 2 + 1);
        foreach (KeyValuePair<int, string> pair in copyFrom._dictionaryTracepoints)
        {
          _dictionaryTracepoints.Add(pair.Key, pair.Value);
        }
      }

      // Token maps are copied whenever they exist, even when empty, through the copying Dictionary
      // constructor.
      if (null != copyFrom._dictionaryIndicatorsByToken)
      {
        _dictionaryIndicatorsByToken = new Dictionary<string, float>(copyFrom._dictionaryIndicatorsByToken);
      }

      if (null != copyFrom._dictionaryTracepointsByToken)
      {
        _dictionaryTracepointsByToken = new Dictionary<string, string>(copyFrom._dictionaryTracepointsByToken);
      }
    }

    #endregion

    #region Static

    /// <summary>
    /// Only version 1 can be drawn when randomizing; GetVersionParameters passes the same key and
    /// current version to RandomizeUtility.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey,
      new long[] {CurrentVersionValue} );

    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version,
      IDictionary<string, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }

    public const string RandomizeVersionKey = "GlimpseInsightData.Version";

    public const string RandomizeInsightIdKey = "GlimpseInsightData.InsightId";
  /// <summary>
  /// ParameterIndicators
  /// </summary>
    public const string ParameterIndicators = "ind";
    /// <summary>
    /// ParameterTracepoints
    /// </summary>
    public const string ParameterTracepoints = "tra";
    /// <summary>
    /// ClassName
    /// </summary>
    public const string ClassName = "GlimpseInsightData";

    private static readonly RandomizeParameter RandomizeInsightId = new RandomizeParameter(RandomizeInsightIdKey, 1L, 20L);

    public const string RandomizeIndicatorCountKey = "GlimpseInsightData.IndicatorCount";

    private static readonly RandomizeParameter RandomizeIndicatorCount = new RandomizeParameter(RandomizeIndicatorCountKey, new long[] {0, 0, 0, 1, 2});

    public const string RandomizeIndicatorValueKey = "GlimpseInsightData.IndicatorValue";

    private static readonly RandomizeParameter RandomizeIndicatorValue = new RandomizeParameter(RandomizeIndicatorValueKey, 1000L, 9999L);

    public const string RandomizeTracepointCountKey = "GlimpseInsightData.TracepointCount";

    private static readonly RandomizeParameter RandomizeTracepointCount = new RandomizeParameter(RandomizeTracepointCountKey, new long[] {0, 0, 0, 1, 2});

    public const string RandomizeTracepointValueKey = "GlimpseInsightData.TracepointValue";

    private static readonly RandomizeParameter RandomizeTracepointValue = new EnglishStringRandomizeParameter(RandomizeTracepointValueKey, RandomizeStringCase.MixedWordCase, 8, 16);
    
    /// <summary>
    /// Capacity hint only; the JSON Write below adds at most the two keys "ind" and "tra".
    /// </summary>
    private const int JsonDictionaryInitialSize = 5;

    /// <summary>
    /// Cap in characters applied by both tracepoint Add methods after trimming.
    /// </summary>
    internal const byte MaxTracepointValueLength = 255;

    #region Macro Handling

    /// <summary>
    /// Compared against the lowercased keyword in HandleMacros, so these must stay lowercase.
    /// </summary>
    private const string MacroTracepoint = "insighttracepoint";
    private const string MacroIndicator = "insightindicator";

    /// <summary>
    /// Does this class know how to handle this macro?
    /// </summary>
    /// <param name="keyword">macro keyword, assumed to be lowercase</param>
    /// <returns>true if the class knows how to handle the macro</returns>
    public static bool CanHandleMacro(string keyword)
    {
      // Both comparisons ignore case, so "InsightIndicator" is accepted; a null keyword throws
      // NullReferenceException.
      return keyword.Equals(MacroTracepoint, StringComparison.InvariantCultureIgnoreCase)
             || keyword.Equals(MacroIndicator, StringComparison.InvariantCultureIgnoreCase);
    }

    #endregion Macro Handling

    #endregion Static

    #region Implementation

    #region Data

    private Dictionary<int, float> _dictionaryIndicators;

    private Dictionary<int, string> _dictionaryTracepoints;

    /// <summary>
    /// True after any JSON read and false after a binary read; Clear leaves it unchanged, and
    /// Equals uses it to choose which maps to compare.
    /// </summary>
    private bool _readFromJson;

    /// <summary>
    /// Token-keyed maps, filled by JSON reading or Randomize; they are never written to the binary
    /// stream.
    /// </summary>
    private Dictionary<string, float> _dictionaryIndicatorsByToken;

    private Dictionary<string, string> _dictionaryTracepointsByToken;

    #endregion Data

    #region ICloneable Interface

    public object Clone()
    {
      return new GlimpseInsightData(this);
    }

    #endregion

    #region BinaryReader & BinaryWriter

    /// <summary>
    ///   Override of Write method.
    /// </summary>
    /// <param name = "writer">Reference to BinaryFileWriter.</param>
    public override void Write(BinaryWriter writer)
    {
      // Layout after the base data: indicator count byte, then per entry an Int32 id and a Single
      // value; tracepoint count byte, then per entry an Int32 id and a var-string; then an
      // end-of-record marker. Read consumes the fields in exactly this order, so both must change
      // together.
      base.Write(writer);
      byte version = Version;
      byte count = CountIndicators;
      Contract.Assume(0 <= count);
      writer.Write(count);
      if (0 < count)
      {
        foreach ( KeyValuePair<int, float> pair in _dictionaryIndicators )
        {
          writer.Write(pair.Key);
          writer.Write(pair.Value);
        }
      }

      count = CountTracepoints;
      writer.Write(count);
      if (0 < count)
      {
        foreach (KeyValuePair<int, string> pair in _dictionaryTracepoints)
        {
          writer.Write(pair.Key);
          BinaryFileUtility.WriteVarString1(writer, pair.Value);
        }
      }
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Override of Read method.
    /// </summary>
    /// <param name="reader">Reference to BinaryFileReader.</param>
    public override void Read(BinaryReader reader)
    {
      // Reset before reading so Equals compares this record by its id maps and base state; the
      // token maps are left as they were.
      _readFromJson = false;
      base.Read(reader);
      Contract.Assume(reader != null);
      byte version = Version;
      byte count = reader.ReadByte();
      if (0 < count)
      {
        _dictionaryIndicators = new Dictionary<int, float>(count * 2 + 1);
        for ( byte index = 0; index < count; index++ )
        {
          // The indexer, not Add, is used, so a repeated id in the stream keeps the last value
          // instead of throwing.
          _dictionaryIndicators[reader.ReadInt32()] = reader.ReadSingle();
        }
        Contract.Assume(_dictionaryIndicators != null);
      }
      else
      {
        // A zero count stores null, matching the null-for-empty rule of the copy constructor.
        _dictionaryIndicators = null;
      }

      count = reader.ReadByte();
      if (0 < count)
      {
        _dictionaryTracepoints = new Dictionary<int, string>(count * 2 + 1);
        int id;
        // Passed by ref into ReadVarString1 on each pass; the string it then holds is stored under
        // the id just read.
        string value = null;
        for (byte index = 0; index < count; index++)
        {
          id = reader.ReadInt32();
          BinaryFileUtility.ReadVarString1(reader, ref value);
          _dictionaryTracepoints[id] = value;
        }
        Contract.Assume(_dictionaryTracepoints != null);
      }
      else
      {
        _dictionaryTracepoints = null;
      }
      // Consumes the end-of-record marker written by Write.
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    #endregion BinaryReader & BinaryWriter

    #region IJsonWriter Members

    /// <summary>
    ///   Method is part of the IJsonReaderWriter interface.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1308")]
    public void Write(out JsonObject writer)
    {
      JsonObject converter;
      // Wraps what the overload below writes into one JSON object; that overload does not call the
      // base JSON writer, so only "ind" and "tra" can appear.
      var container = new Dictionary<string, JsonObject>(JsonDictionaryInitialSize);
      Write(container);
      converter = new JsonObject(container);
      writer = converter;
    }

    /// <summary>
    ///   Method is part of the IJsonReaderWriter interface.
    /// </summary>
    [SuppressMessage("Microsoft.Globalization", "CA1308")]
    public override void Write(IDictionary<string, JsonObject> writer)
    {
      byte value = CountIndicatorsByToken;
      Dictionary<string, JsonObject> dictionary;

      // A null or empty token map leaves its key out entirely, e.g. an object holding only
      // tracepoint tokens yields just a "tra" entry; indicator values become JSON numbers and
      // tracepoint values JSON strings.
      if (0 < value)
      {
        dictionary = new Dictionary<string, JsonObject>(value * 2 + 1);
        foreach (KeyValuePair<string, float> pair in _dictionaryIndicatorsByToken)
        {
          dictionary[pair.Key] = new JsonObject(pair.Value);
        }
        writer.Add(ParameterIndicators, new JsonObject(dictionary));
      }

      value = CountTracepointsByToken;
      if (0 < value)
      {
        dictionary = new Dictionary<string, JsonObject>(value * 2 + 1);
        foreach (KeyValuePair<string, string> pair in _dictionaryTracepointsByToken)
        {
          dictionary[pair.Key] = new JsonObject(pair.Value);
        }
        writer.Add(ParameterTracepoints, new JsonObject(dictionary));
      }
    }

    #endregion IJsonWriter Members

    #region IJsonReader Members

    public void Read(JsonObject reader)
    {
      reader.ValidateDictionary();
      IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
      // doClear true nulls all four maps first, so the result holds only what this JSON carries.
      Read(dictionary, true);
    }

    public void Read(IDictionary<string, JsonObject> reader, bool doClear)
    {
      // Set even when the dictionary has neither key, so Equals compares by tokens afterwards.
      _readFromJson = true;
      if (doClear)
      {
        Clear();
      }

      JsonObject container;

      // A key whose value is not a JSON object is ignored without error.
      if (reader.TryGetValue(ParameterIndicators, out container))
      {
        if (container.IsDictionary)
        {
          ReadInsightIndicators(container.DictionaryObject);
        }
      }

      if (reader.TryGetValue(ParameterTracepoints, out container))
      {
        if (container.IsDictionary)
        {
          ReadInsightTracepoints(container.DictionaryObject);
        }
      }
    }

    public void ReadInsightIndicators(IDictionary<string, JsonObject> reader)
    {
      int count = reader.Count;
      if (0 < count)
      {
        _readFromJson = true;
        JsonObject jsonValue;
        foreach (KeyValuePair<string, JsonObject> pair in reader)
        {
          jsonValue = pair.Value;
          // Non-numeric values are skipped; integers are read through FloatObject and narrowed to
          // float.
          if (jsonValue.IsInteger || jsonValue.IsFloat)
          {
            if (!AddIndicatorByToken(pair.Key, (float)jsonValue.FloatObject))
            {
              // AddIndicatorByToken refuses once 30 tokens are stored and the loop stops there, so
              // with 35 numeric entries the first 30 in enumeration order are kept.
              break;
            }
          }
        }
      }
    }

    public void ReadInsightTracepoints(IDictionary<string, JsonObject> reader)
    {
      int count = reader.Count;
      if (0 < count)
      {
        _readFromJson = true;
        JsonObject jsonValue;
        string value;
        foreach (KeyValuePair<string, JsonObject> pair in reader)
        {
          jsonValue = pair.Value;
          if (jsonValue.IsString)
          {
            value = jsonValue.StringObject;
            // Null or empty strings are skipped without ending the loop; other values are trimmed
            // and capped at 255 characters by AddTracepointByToken, and the loop stops at its
            // first refusal.
            if (!string.IsNullOrEmpty(value) &&
                !AddTracepointByToken(pair.Key, value))
            {
              break;
            }
          }
        }
      }
    }

    #endregion IJsonReader Members

    /// <summary>
    /// Does not reset the JSON flag, so a cleared object keeps its comparison mode.
    /// </summary>
    public void Clear()
    {
      _dictionaryIndicators = null;
      _dictionaryIndicatorsByToken = null;
      _dictionaryTracepoints = null;
      _dictionaryTracepointsByToken = null;
    }

    /// <summary>
    /// Emits one HTML table row per non-empty id map, each holding a nested key/value table with
    /// ids formatted in the invariant culture; token maps are not shown.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format)
    {
      var builder = new HtmlWriter();
      if (0 < CountIndicators)
      {
        builder.Tr().Td("Insight-Indicators").Td().Table().TableKeyValueHeader();
        foreach (KeyValuePair<int, float> pair in _dictionaryIndicators)
        {
          builder.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
        }
        builder.TableEnd().TdEnd().TrEnd();
      }

      if (0 < CountTracepoints)
      {
        builder.Tr().Td("Insight-Tracepoints").Td().Table().TableKeyValueHeader();
        foreach (KeyValuePair<int, string> pair in _dictionaryTracepoints)
        {
          builder.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
        }
        builder.TableEnd().TdEnd().TrEnd();
      }

      return builder.ToString();
    }

    /// <summary>
    /// Passing null throws NullReferenceException as soon as the other side's flag is read.
    /// </summary>
    public bool Equals(GlimpseInsightData other)
    {
      // If either side came from JSON, both are compared by token counts and entries only, and the
      // base state and id maps are ignored. Example: two objects read from JSON with equal "ind"
      // and "tra" contents are equal even when their versions differ.
      bool jsonCompare = _readFromJson || other._readFromJson;
      bool equalStates = jsonCompare || base.Equals(other);
      if (equalStates &&
          (jsonCompare || (CountIndicators.Equals(other.CountIndicators) &&
                           CountTracepoints.Equals(other.CountTracepoints))) &&
          (!jsonCompare || (CountIndicatorsByToken.Equals(other.CountIndicatorsByToken) &&
                            CountTracepointsByToken.Equals(other.CountTracepointsByToken))))
      {
        // The entry loops walk the other object's map and look each key up in this one; since the
        // counts were already found equal, every key matching with an equal value means both maps
        // hold the same pairs.
        if (!jsonCompare)
        {
          byte count = CountIndicators;
          if (equalStates && 0 < count)
          {
            float testValue;
            foreach (KeyValuePair<int, float> pair in other._dictionaryIndicators)
            {
              // float.Equals is used, so two NaN values count as equal.
              equalStates = _dictionaryIndicators.TryGetValue(pair.Key, out testValue) && pair.Value.Equals(testValue);
              if (!equalStates)
              {
                break;
              }
            }
          }
          count = CountTracepoints;
          if (equalStates && 0 < count)
          {
            string testValue;
            foreach (KeyValuePair<int, string> pair in other._dictionaryTracepoints)
            {
              equalStates = _dictionaryTracepoints.TryGetValue(pair.Key, out testValue) &&
                            string.Equals(pair.Value, testValue);
              if (!equalStates)
              {
                break;
              }
            }
          }
        }
        else
        {
          byte count = CountIndicatorsByToken;
          if (equalStates && 0 < count)
          {
            float testValue;
            foreach (KeyValuePair<string, float> pair in other._dictionaryIndicatorsByToken)
            {
              equalStates = _dictionaryIndicatorsByToken.TryGetValue(pair.Key, out testValue) &&
                            pair.Value.Equals(testValue);
              if (!equalStates)
              {
                break;
              }
            }
          }
          count = CountTracepointsByToken;
          if (equalStates && 0 < count)
          {
            string testValue;
            foreach (KeyValuePair<string, string> pair in other._dictionaryTracepointsByToken)
            {
              equalStates = _dictionaryTracepointsByToken.TryGetValue(pair.Key, out testValue) &&
                            string.Equals(pair.Value, testValue);
              if (!equalStates)
              {
                break;
              }
            }
          }
        }
      }
      else
      {
        equalStates = false;
      }
      return equalStates;
    }

    /// <summary>
    /// Starts from cleared maps, draws a version and the number of indicators and tracepoints, then
    /// mirrors each id map into its token map with the id formatted in the invariant culture, e.g.
    /// id 7 becomes token "7".
    /// </summary>
    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      Clear();
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      byte version = Version;

      byte count = RandomizeUtility.RandomByte(parameters, RandomizeIndicatorCount);
      if (0 < count)
      {
        _dictionaryIndicators = new Dictionary<int, float>(count * 2 + 1);
        _dictionaryIndicatorsByToken = new Dictionary<string, float>(count * 2 + 1);
        for (byte index = 0; index < count; index++)
        {
          // Ids are drawn with RandomizeInsightId, and AddIndicator overwrites the value when an
          // id repeats.
          AddIndicator(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomFloat(parameters, RandomizeIndicatorValue));
        }
        foreach (KeyValuePair<int, float> pair in _dictionaryIndicators)
        {
          _dictionaryIndicatorsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
        }
        Contract.Assume(count == _dictionaryIndicators.Count);
      }

      count = RandomizeUtility.RandomByte(parameters, RandomizeTracepointCount);
      if (0 < count)
      {
        _dictionaryTracepoints = new Dictionary<int, string>(count * 2 + 1);
        _dictionaryTracepointsByToken = new Dictionary<string, string>(count * 2 + 1);
        for ( byte index = 0; index < count; index++ )
        {
          AddTracepoint(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomString(parameters, RandomizeTracepointValue));
        }
        foreach (KeyValuePair<int, string> pair in _dictionaryTracepoints)
        {
          _dictionaryTracepointsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
        }
        Contract.Assume(count == _dictionaryTracepoints.Count);
      }
    }

    /// <summary>
    /// Id 0 always gives null, as does a missing map or id; a stored value, including 0, is
    /// returned as a value.
    /// </summary>
    public float? GetIndicatorValue(int insightIndicatorId)
    {
      float? myResult;
      myResult = null;
      if (insightIndicatorId != 0 && null != _dictionaryIndicators)
      {
        float returnValue;
        if (_dictionaryIndicators.TryGetValue(insightIndicatorId, out returnValue))
        {
          myResult = returnValue;
        }
      }

      return myResult;
    }

    public string GetTracepointValue(int insightTracepointId)
    {
      string myResult = null;
      // Only positive ids are looked up; zero or negative ids give null.
      if (0 < insightTracepointId && null != _dictionaryTracepoints)
      {
        _dictionaryTracepoints.TryGetValue(insightTracepointId, out myResult);
      }

      return myResult;
    }

    /// <summary>
    /// True is returned on every path; the measurement is passed to
    /// GlimpseDetailsRecord.AggregateMeasurement only when the helper's indicator id is non-zero
    /// and present in the id map.
    /// </summary>
    public bool AggregateMeasurement(IMeasurement measurement, ReportAggregationHelperData helperData)
    {
      // Return if processing of measurements should continue.
      Contract.Assume(measurement != null);
      Contract.Assume(helperData != null);
      bool myResult = true;

      float measurementValue;
      int insightIndicatorId = helperData.InsightIndicatorId;
      if ((0 != insightIndicatorId) && null != _dictionaryIndicators &&
          _dictionaryIndicators.TryGetValue(insightIndicatorId, out measurementValue))
      {
        GlimpseDetailsRecord.AggregateMeasurement(measurement, measurementValue, helperData);
        myResult = true;
      }

      return myResult;
    }

    #region Macro Handling

    /// <summary>
    /// Expects the insight id as the first parameter; an empty array or a non-integer first
    /// parameter returns false with result null before the keyword is looked at.
    /// </summary>
    public bool HandleMacros(string keyword, string[] parameters, out string result)
    {
      result = null;
            int insightId;

            if ( parameters.Length == 0 || !int.TryParse(parameters[0], out insightId) )
            {
                return false;
            }
      Contract.Assume(keyword != null);
      // ToLower uses the current culture, and the switch then matches the lowercase macro
      // constants exactly.
      keyword = keyword.ToLower();
      switch (keyword)
      {
        case MacroTracepoint:
          if ((null == _dictionaryTracepoints) || !_dictionaryTracepoints.TryGetValue(insightId, out result))
          {
            // A missing tracepoint still counts as handled and yields an empty string rather than
            // null.
            result = string.Empty;
          }
          return true;

        case MacroIndicator:
          float indicatorValue = 0f;
          if ((null == _dictionaryIndicators) || !_dictionaryIndicators.TryGetValue(insightId, out indicatorValue))
          {
            result = string.Empty;
          }
          else
          {
            // Formatted with the current culture, so 12.5 may appear as "12.5" or "12,5".
            result = indicatorValue.ToString();
          }
        return true;
      }

      // Unknown keywords return false with result null.
      return false;
    }

    #endregion Macro Handling

    #region Feeder Data

    /// <summary>
    /// Does nothing when package is null; glimpseSite is used without a null check. Tokens the site
    /// cannot resolve are skipped, and values are added on top of whatever the id maps already
    /// hold.
    /// </summary>
    public void ApplyInsight(FeederGlimpseSite glimpseSite, FeederGlimpseSitePackage package)
    {
      if (null == package)
      {
        return;
      }

      int insightId;

      if (null != _dictionaryIndicatorsByToken)
      {
        byte maxIndicators = package.MaxIndicators;

        foreach (KeyValuePair<string, float> pair in _dictionaryIndicatorsByToken)
        {
          // Example: with MaxIndicators 2 and three resolvable tokens, the third add is refused
          // and this loop ends; the tracepoint loop below still runs.
          if (
            glimpseSite.TryGetInsightIndicatorId(pair.Key, out insightId) &&
            !AddIndicator(insightId, pair.Value, maxIndicators))
          {
            // Truncated result, stop processing.
            break;
          }
        }
      }

      if (null != _dictionaryTracepointsByToken)
      {
        byte maxTracepoints = package.MaxTracepoints;

        foreach (KeyValuePair<string, string> pair in _dictionaryTracepointsByToken)
        {
          if (
            glimpseSite.TryGetInsightTracepointId(pair.Key, out insightId) &&
            !AddTracepoint(insightId, pair.Value, maxTracepoints))
          {
            // Truncated result, stop processing.
            break;
          }
        }
      }
    }

    #endregion Feeder Data

    /// <summary>
    /// The map is created even when nothing is added. The limit is checked before the write, so
    /// when the map is full even overwriting an existing id is refused, and a limit of 0 refuses
    /// every add.
    /// </summary>
    public bool AddIndicator(int id, float value, byte MaxIndicators = 30)
    {
      if (null == _dictionaryIndicators)
      {
        _dictionaryIndicators = new Dictionary<int, float>();
      }
      bool result = _dictionaryIndicators.Count < MaxIndicators;
      if (result)
      {
        _dictionaryIndicators[id] = value;
      }
      return result;
    }

    public bool AddIndicatorByToken(string id, float value)
    {
      if (null == _dictionaryIndicatorsByToken)
      {
        _dictionaryIndicatorsByToken = new Dictionary<string, float>();
      }
      // Fixed limit of 30, the same as the id-keyed default.
      bool result = _dictionaryIndicatorsByToken.Count < 30;
      if (result)
      {
        _dictionaryIndicatorsByToken[id] = value;
      }
      return result;
    }

    public bool AddTracepoint(int id, string value, byte maxTracepoints = 30)
    {
      if (null == _dictionaryTracepoints)
      {
        _dictionaryTracepoints = new Dictionary<int, string>();
      }
      bool result = _dictionaryTracepoints.Count < maxTracepoints;
      if (result)
      {
        // A null value throws NullReferenceException here. Example: a 300-character value is
        // trimmed, cut to its first 255 characters, then trimmed again, so the stored text can be
        // shorter than 255.
        value = value.Trim();
        if (value.Length > MaxTracepointValueLength)
        {
          value = value.Substring(0, MaxTracepointValueLength).Trim();
        }
        _dictionaryTracepoints[id] = value;
      }
      return result;
    }

    public bool AddTracepointByToken(string id, string value)
    {
      if (null == _dictionaryTracepointsByToken)
      {
        _dictionaryTracepointsByToken = new Dictionary<string, string>();
      }
      bool result = _dictionaryTracepointsByToken.Count < 30;
      if (result)
      {
        value = value.Trim();
        if (value.Length > MaxTracepointValueLength)
        {
          value = value.Substring(0, MaxTracepointValueLength).Trim();
        }
        _dictionaryTracepointsByToken[id] = value;
      }
      return result;
    }

    /// <summary>
    /// Passes only the id-keyed tracepoints to
    /// SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString, with the flag forwarded
    /// unchanged.
    /// </summary>
    internal string GetAllTracepointValues(bool useEmptyStringIfNoTracepoints = true)
    {
      return SyntheticNodeCustomTestDataElementContainer.GetAllTracepointString(_dictionaryTracepoints, useEmptyStringIfNoTracepoints);
    }

    #endregion Implementation
  }
}
