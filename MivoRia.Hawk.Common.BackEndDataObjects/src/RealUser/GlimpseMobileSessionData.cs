/*
 * Holds one mobile real-user session: a session id, a byte of bit flags and optional lists of
 * request and screen records. The same state moves through binary Write/Read, JSON Write/Read, a
 * deep copy constructor, Randomize and the report aggregation members. Empty lists are kept as
 * null, and every count and loop treats null as zero. Whether the instance was last filled from
 * JSON or from binary is tracked and changes how Equals compares two sessions. Request and screen
 * lists are capped at 32 entries by AddRequestData and by the JSON Read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// Mobile Session Data
  /// </summary>
  [Serializable]
  [DataContract]
  public class GlimpseMobileSessionData : BaseVersionedData, ICloneable, IEquatable<GlimpseMobileSessionData>, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered
  {
    /// <summary>
    /// Version reported by CurrentVersion and passed to RandomizeUtility by GetVersionParameters.
    /// </summary>
    public const byte CurrentVersionValue = 1;
    /// <summary>
    /// Randomize draws Version through this parameter with value 0x01; it can reference
    /// RandomizeVersionKey declared further down because that key is a const, fixed at compile
    /// time.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, 0x01);

    #region Flags field

    /// <summary>
    /// Bit Flags
    /// </summary>
    [FlagsAttribute]
    public enum Flags : int
    {
      /// <summary>
      /// Flags are cast to byte when stored in _bitFlags, so any new flag must fit in eight bits;
      /// the three defined bits together make 0x07, the upper bound used by RandomizeBitFlags.
      /// </summary>
      None = 0x0,
      /// <summary>
      /// data has changed; needs to be persisted
      /// </summary>
      IsDirty = 0x01,
      /// <summary>
      /// new session
      /// </summary>
      IsNewSession = 0x02,
      /// <summary>
      /// did app crash?
      /// </summary>
      IsCrash = 0x04,
    }

    /// <summary>
    /// Holds the Flags bits; IsCrash and IsNewSession are marked IgnoreDataMember and only read and
    /// write bits here, so data contract serialization carries them through BitFlags alone.
    /// </summary>
    private byte _bitFlags;

    /// <summary>
    /// Gets or sets the Bit Flags
    /// </summary>
    /// <remarks>This is used bythe binary serializer to store non-integral data</remarks>
    [DataMember]
    public byte BitFlags
    {
      get { return _bitFlags; }
      set { _bitFlags = value; }
    }
    #endregion

    #region Counts and Properties

    #region CountRequestData Property

    /// <summary>
    /// number of requests
    /// </summary>
    public Int32 CountRequestData
    {
      // Null list counts as zero, so callers need no null check before comparing or looping.
      get { return _listRequestData == null ? 0 : _listRequestData.Count; }
    }
    #endregion

    #region CountScreenData Property

    /// <summary>
    /// number of screens
    /// </summary>
    public Int32 CountScreenData
    {
      get { return _listScreenData == null ? 0 : _listScreenData.Count; }
    }
    #endregion

    #region IsConversion Property

    /// <summary>
    /// is any of the screens a conversion?
    /// </summary>
    public bool IsConversion
    {
      // Scans screens in order and stops at the first conversion; a null or empty screen list
      // gives false.
      get
      {
        bool b = false;
        if (_listScreenData != null)
        {
          foreach (GlimpseMobileScreenData screenData in _listScreenData)
          {
            if (screenData.IsConversion)
            {
              b = true;
              break;
            }
          }
        }
        return b;
      }
    }
    #endregion

    #region IsCrash Property

    /// <summary>
    /// get crash flag
    /// </summary>
    [IgnoreDataMember]
    public bool IsCrash
    {
      // Reads and writes bit 0x04 of _bitFlags, leaving the other bits untouched.
      get { return GetFlag(Flags.IsCrash); }
      set { SetFlag(Flags.IsCrash, value); }
    }
    #endregion

    #region IsNewSession Property

    /// <summary>
    /// get new session flag
    /// </summary>
    [IgnoreDataMember]
    public bool IsNewSession
    {
      // Reads and writes bit 0x02 of _bitFlags.
      get { return GetFlag(Flags.IsNewSession); }
      set { SetFlag(Flags.IsNewSession, value); }
    }
    #endregion

    #region ListRequestData Property

    /// <summary>
    /// the list of requests
    /// </summary>
    [DataMember]
    public List<GlimpseMobileRequestData> ListRequestData
    {
      // Returns the live field, not a copy, and it is null until a read, Randomize or
      // AddRequestData fills it.
      get { return _listRequestData; }
    }
    #endregion

    #region ListScreenData Property

    /// <summary>
    /// the list of screens
    /// </summary>
    [DataMember]
    public List<GlimpseMobileScreenData> ListScreenData
    {
      // Returns the live field, null until filled.
      get { return _listScreenData; }
    }
    #endregion

    #region SessionId Property

    /// <summary>
    /// session id
    /// </summary>
    [DataMember]
    public Int32 SessionId
    {
      get { return _sessionId; }
      set { _sessionId = value; }
    }
    #endregion

    #endregion Counts and Properties

    #region BaseVersionedData overrides

    #region CurrentVersion Method

    /// <summary>
    /// Current Version of this data structure
    /// </summary>
    public override Byte CurrentVersion
    {
      get { return CurrentVersionValue; }
    }
    #endregion

    #endregion

    /// <summary>
    /// Enforced by AddRequestData and by the JSON Read, which trims any entries beyond these
    /// counts.
    /// </summary>
    public const int MaxRequestsPerSession = 32;
    public const int MaxScreensPerSession = 32;

    /// <summary>
    /// Short keys used by the JSON Write and Read; the crash and new-session keys appear only when
    /// their flag is set.
    /// </summary>
    public const string ParameterSessionId = "si";
    public const string ParameterIsCrash = "mc";
    public const string ParameterIsNewSession = "new";
    public const string ParameterRequestData = "req";
    public const string ParameterScreenData = "scr";

    public const string ClassName = "GlimpseMobileSessionData";
    /// <summary>
    /// Keys under which callers can put override ranges in the dictionary passed to Randomize and
    /// GetVersionParameters.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeBitFlagsKey = ClassName + ".BitFlags";
    public const string RandomizeCountRequestDataKey = ClassName + ".CountRequestData";
    public const string RandomizeCountScreenDataKey = ClassName + ".CountScreenData";
    public const string RandomizeSessionIdKey = ClassName + ".SessionId";

    /// <summary>
    /// Range covers the three defined flag bits.
    /// </summary>
    private static readonly RandomizeParameter RandomizeBitFlags = new RandomizeParameter(RandomizeBitFlagsKey, 0x00, 0x07);
    /// <summary>
    /// Randomize builds between one and five requests unless the parameters dictionary overrides
    /// this key.
    /// </summary>
    private static readonly RandomizeParameter RandomizeCountRequestData = new RandomizeParameter(RandomizeCountRequestDataKey, 0x01, 0x05);
    private static readonly RandomizeParameter RandomizeCountScreenData = new RandomizeParameter(RandomizeCountScreenDataKey, 0x01, 0x05);
    /// <summary>
    /// Session ids drawn by Randomize fall in a six-digit range by default.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSessionId = new RandomizeParameter(RandomizeSessionIdKey, 100000, 999999);

    /// <summary>
    /// Initial capacity of the dictionary built by Write(out JsonObject); Write(IDictionary) adds
    /// at most five entries to it.
    /// </summary>
    private const int JsonDictionaryInitialSize = 0xB;

    #region SessionId field

    /// <summary>
    /// Session Id
    /// </summary>
    private Int32 _sessionId;
    #endregion

    #region ListRequestData field

    /// <summary>
    /// List Requests
    /// </summary>
    private List<GlimpseMobileRequestData> _listRequestData = null;
    #endregion

    #region ListScreenData field

    /// <summary>
    /// Screens
    /// </summary>
    private List<GlimpseMobileScreenData> _listScreenData = null;
    #endregion

    #region _ReadFromJson field

    /// <summary>
    /// True if was read from JSON
    /// </summary>
    private bool _readFromJson = false;
    #endregion

    /// <summary>
    /// Not copied by the copy constructor, not reset by Clear and not written by either serializer.
    /// </summary>
    internal GlimpseMobileRecord MobileRecord { get; set; } = null;

    #region Constructors

    /// <summary>
    /// Default Constructor
    /// </summary>
    public GlimpseMobileSessionData()
    {
    }
    /// <summary>
    /// Copy Constructor
    /// </summary>
    public GlimpseMobileSessionData(GlimpseMobileSessionData copyFrom)
      : base(copyFrom)
    {
      // Copies flags and id, then deep copies each child through its own copy constructor; an
      // empty source list leaves the copy's list null instead of empty.
      _bitFlags = copyFrom._bitFlags;
      _sessionId = copyFrom._sessionId;
      int count = copyFrom.CountRequestData;
      if (0 < count)
      {
        _listRequestData = new List<GlimpseMobileRequestData>(count);
        for (int i = 0; i < count; i++)
        {
          _listRequestData.Add(new GlimpseMobileRequestData(copyFrom._listRequestData[i]));
        }
      }
      count = copyFrom.CountScreenData;
      if (0 < count)
      {
        _listScreenData = new List<GlimpseMobileScreenData>(count);
        for (int i = 0; i < count; i++)
        {
          _listScreenData.Add(new GlimpseMobileScreenData(copyFrom._listScreenData[i]));
        }
      }
    }

    #endregion

    #region GetVersionParameters Method
    /// <summary>
    /// Gets the version parameters for a specified version
    /// </summary>
    /// <param name="version"></param>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
    {
      // Delegates to RandomizeUtility with this class's current version and version key.
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion

    #region Clone Method
    /// <summary>
    /// Clones the Glimpse Mobile Session Data
    /// </summary>
    /// <returns></returns>
    public object Clone()
    {
      // Deep copy through the copy constructor, so child records are not shared with the source.
      return new GlimpseMobileSessionData(this);
    }
    #endregion

    #region IBinaryReaderWriter Members

    #region Write Method

    /// <summary>
    /// Writes the Glimpse Mobile Session Data to a binary stream
    /// </summary>
    /// <param name="writer"></param>
    public override void Write(BinaryWriter writer)
    {
      // Order is base data, session id as four bytes, flags as one byte, request collection,
      // screen collection, end marker; Read must consume fields in exactly this order.
      base.Write(writer);
      byte version = Version;
      writer.Write(_sessionId);
      writer.Write(_bitFlags);
      BinaryFileUtility.WriteCollection1(writer, _listRequestData);
      BinaryFileUtility.WriteCollection1(writer, _listScreenData);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }
    #endregion

    #region Read Method

    /// <summary>
    /// Reads the Glimpse Mobile Session Data from a binary stream
    /// </summary>
    /// <param name="reader"></param>
    public override void Read(BinaryReader reader)
    {
      // Clears the JSON marker so Equals compares base data and the full flag byte for binary-read
      // instances.
      _readFromJson = false;
      base.Read(reader);
      byte version = Version;
      _sessionId = reader.ReadInt32();
      _bitFlags = reader.ReadByte();
      BinaryFileUtility.ReadList1(reader, ref _listRequestData);
      BinaryFileUtility.ReadList1(reader, ref _listScreenData);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }
    #endregion

    #endregion

    #region IJsonReaderWriter Members

    #region Write Methods

    #region Write Method

    /// <summary>
    /// Writes the fields of this instance to JSON object
    /// </summary>
    /// <param name="writer">The JSON object into which to write this instance</param>
    public void Write(out JsonObject writer)
    {
      // Wraps the dictionary filled by the overload below into one JSON object.
      Dictionary<String, JsonObject> dictionary = new Dictionary<String, JsonObject>(JsonDictionaryInitialSize);
      Write(dictionary);
      writer = new JsonObject(dictionary);
    }
    #endregion

    #region Write Method

    /// <summary>
    /// Writes the fields of this instance to a JSON dictionary
    /// </summary>
    /// <param name="writer">The JSON dictionary into which to write this instance</param>
    public override void Write(IDictionary<String, JsonObject> writer)
    {
      // Session id is always written; flags and lists are written only when set or non-empty, so a
      // missing key means false or empty on read.
      writer.Add(ParameterSessionId, new JsonObject(_sessionId));
      if (IsCrash)
        writer.Add(ParameterIsCrash, JsonObject.One);
      if (IsNewSession)
        writer.Add(ParameterIsNewSession, JsonObject.One);
      if (0 < CountRequestData)
        writer.Add(ParameterRequestData, JsonObject.ConvertListToJsonObject(_listRequestData));
      if (0 < CountScreenData)
        writer.Add(ParameterScreenData, JsonObject.ConvertListToJsonObject(_listScreenData));
    }
    #endregion

    #endregion

    #region Read Methods

    #region Read Method

    /// <summary>
    /// Reads the fields of this instance from a JSON Object.
    /// </summary>
    /// <param name="reader">The JSON Object from which to read into this instance</param>
    public void Read(JsonObject reader)
    {
      // Validates the object as a dictionary before taking DictionaryObject, then reads with
      // doClear true so no earlier state survives.
      reader.ValidateDictionary();
      IDictionary<String, JsonObject> dictionary = reader.DictionaryObject;
      Read(dictionary, true);
    }
    #endregion

    #region Read Method

    /// <summary>
    /// Reads the fields of this instance from the JSON dictionary.
    /// </summary>
    /// <param name="reader">The JSON dictionary from which to read into this instance</param>
    /// <param name="doClear">true if we should clear the instance before reading in fields</param>
    public void Read(IDictionary<String, JsonObject> reader, bool doClear)
    {
      // With doClear false, absent keys keep old values, and absent flag keys never clear a flag
      // already set.
      _readFromJson = true;
      if (doClear)
        Clear();
      JsonObject valueJson;
      if (reader.TryGetValue(ParameterSessionId, out valueJson))
        SessionId = (Int32)valueJson.IntegerObject;
      // Only the presence of the key matters; "mc":0 still sets IsCrash to true because the value
      // is not read.
      if (reader.TryGetValue(ParameterIsCrash, out valueJson))
        IsCrash = true;
      if (reader.TryGetValue(ParameterIsNewSession, out valueJson))
        IsNewSession = true;
      int count;
      // Requests
      if (reader.TryGetValue(ParameterRequestData, out valueJson) && valueJson.IsArray)
      {
        JsonObject.ConvertJsonObjectToList(valueJson, ref _listRequestData);
        count = CountRequestData;
        // Keeps the first entries; for 40 requests, RemoveRange(32, 8) drops the last eight and
        // leaves 32.
        if(count > MaxRequestsPerSession)
        {
          _listRequestData.RemoveRange(MaxRequestsPerSession, count - MaxRequestsPerSession);
        }
      }
      // Screens
      if (reader.TryGetValue(ParameterScreenData, out valueJson) && valueJson.IsArray)
      {
        JsonObject.ConvertJsonObjectToList(valueJson, ref _listScreenData);
        count = CountScreenData;
        if(count > MaxScreensPerSession)
        {
          _listScreenData.RemoveRange(MaxScreensPerSession, count - MaxScreensPerSession);
        }
      }
    }
    #endregion

    #endregion

    #endregion

    #region Clear Method

    /// <summary>
    /// Clears all fields to their default values
    /// </summary>
    public void Clear()
    {
      // Resets data fields only; Version, the JSON marker and MobileRecord are left as they were.
      _sessionId = 0;
      _bitFlags = (byte)0;
      _listRequestData = null;
      _listScreenData = null;
    }
    #endregion

    #region GetMonitorContent Method

    /// <summary>
    /// Gets the monitor content
    /// </summary>
    /// <param name="format">The format</param>
    /// <returns></returns>
    public override string GetMonitorContent(MonitorFormat format)
    {
      // Session id is always listed; flags appear only when non-zero and each list only when
      // non-empty.
      HtmlWriter html = new HtmlWriter();
      html.TableKeyValueRecord("Session-ID", _sessionId);
      if (0 < _bitFlags)
        html.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));
      if (0 < CountRequestData)
        html.TableKeyValueRecord("Requests", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listRequestData));
      if (0 < CountScreenData)
        html.TableKeyValueRecord("Screens", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listScreenData));
      return html.ToString();
    }
    #endregion GetMonitorContent Method

    /// <summary>
    /// other must not be null, since its fields are read directly.
    /// </summary>
    public bool Equals(GlimpseMobileSessionData other)
    {
      bool b;
      // If either side came from JSON, base.Equals is skipped and the flag check narrows to
      // IsCrash and IsNewSession, ignoring IsDirty; flags 0x03 and 0x02 are equal in that case but
      // differ when both sides were read from binary.
      if ((_readFromJson || other._readFromJson) || base.Equals(other))
      {
        if (_sessionId.Equals(other._sessionId))
        {
          if ((_readFromJson || other._readFromJson) ? (IsCrash.Equals(other.IsCrash)) && IsNewSession.Equals(other.IsNewSession) : _bitFlags.Equals(other._bitFlags))
          {
            if (CountRequestData.Equals(other.CountRequestData) &&
                CountScreenData.Equals(other.CountScreenData))
              b = true;
            else
              b = false;
          }
          else
            b = false;
        }
        else
          b = false;
      }
      else
        b = false;
      // Element checks run only after both counts matched, so indexing into other's lists stays in
      // range; the first unequal pair stops the loop.
      int count = CountRequestData;
      if (b && 0 < count)
      {
        for (int i = 0; i < count; i++)
        {
          b = _listRequestData[i].Equals(other._listRequestData[i]);
          if (!b)
            break;
        }
      }
      count = CountScreenData;
      if (b && 0 < count)
      {
        for (int i = 0; i < count; i++)
        {
          b = _listScreenData[i].Equals(other._listScreenData[i]);
          if (!b)
            break;
        }
      }
      return b;
    }

    #region IRandomize Members

    #region Randomize Method

    /// <summary>
    /// Randomize the data structure
    /// </summary>
    /// <param name="parameters"></param>
    public void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      // Clears first so lists are rebuilt from scratch, then draws version, id, flags and a random
      // length for each list from the parameters.
      Clear();
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      var version = Version;
      _sessionId = RandomizeUtility.RandomInt(parameters, RandomizeSessionId);
      _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);
      RandomizeUtility.RandomizeList(ref _listRequestData, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountRequestData), true);
      RandomizeUtility.RandomizeList(ref _listScreenData, parameters, RandomizeUtility.RandomByte(parameters, RandomizeCountScreenData), true);
    }
    #endregion

    #endregion

    #region setflag/getflag

    /// <summary>
    /// get the value of a bit flag flag
    /// </summary>
    /// <param name="flag"></param>
    /// <returns></returns>
    public bool GetFlag(Flags flag)
    {
      // Casts the flag to byte and tests whether any of its bits are set in _bitFlags.
      return 0 < (_bitFlags & (byte)flag);
    }
    #endregion

    #region IReportAggregationData Members

    /// <summary>
    /// Gives a single 0/1 or constant 1 value per session; metrics not listed in the switch return
    /// null.
    /// </summary>
    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      double? value = null;
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageConversion:
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageConversionCount:
          value = (double)(IsConversion ? 1 : 0);
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageSessionsPerSample:
        case AvailablePartitionTestReportMetricType.GlimpseMobileSessionCount:
          value = (double)1;
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageNewSessions:
          value = (double)(IsNewSession ? 1 : 0);
          break;
      }
      return value;
    }

    /// <summary>
    /// Returns false when the metric is not handled or when this session contributes nothing to it.
    /// </summary>
    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      bool result = true;
      switch (metricType)
      {
        // Aggregates only sessions that converted or are new; a conversion in a returning session
        // passes 1 and 0, and a session that is neither returns false.
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageConversionCount:
          bool isC = IsConversion;
          bool isNs = IsNewSession;
          if (isC || isNs)
          {
            BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, isC ? 1 : 0, isNs ? 1 : 0);
          }
          else
          {
            result = false;
          }
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageConversion:
          // Result comes from IncrementMeasurement with the conversion indicator.
          result = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, IsConversion);
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageSessionsPerSample:
          // Each session adds one to the counter.
          measurement.IncrementCounter(1);
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobileSessionCount:
          // Passes 1 as the session total and the new-session indicator as the second value.
          BaseSyntheticNodeRawData.AggregateRatioMeasurement(measurement, 1, IsNewSession ? 1 : 0);
          break;
        case AvailablePartitionTestReportMetricType.GlimpseMobilePageNewSessions:
          // Aggregates a 0/1 new-session value.
          measurement.Aggregate(IsNewSession ? 1 : 0);
          result = true;
          break;
        default:
          result = false;
          break;
      }
      return result;
    }
    #endregion

    #region IReportDimensionData Members

    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
      // Supplies no dimension key for any filter.
      return null;
    }
    #endregion

    #region IReportDimensionRegistered Members

    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get
      {
        // No dimensions are registered; a new empty list is returned on each call.
        var result = new List<AvailableLightCustomReportNonDateKey>();
        return result;
      }
    }
    #endregion

    #region IReportAggregationData Members

    /// <summary>
    /// Lists the same five metrics handled by GetMetricValue and AggregateMeasurement; a new list
    /// is built on each call.
    /// </summary>
    public virtual List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      get
      {
        var result = new List<AvailablePartitionTestReportMetricType>();
        result.Add(AvailablePartitionTestReportMetricType.GlimpseMobilePageConversion);
        result.Add(AvailablePartitionTestReportMetricType.GlimpseMobilePageConversionCount);
        result.Add(AvailablePartitionTestReportMetricType.GlimpseMobilePageSessionsPerSample);
        result.Add(AvailablePartitionTestReportMetricType.GlimpseMobileSessionCount);
        result.Add(AvailablePartitionTestReportMetricType.GlimpseMobilePageNewSessions);
        return result;
      }
    }
    #endregion

    /// <summary>
    /// Forwards the reset to each request and each screen; null lists are skipped.
    /// </summary>
    public void ResetStoreUrlScreenNameFlags()
    {
      if (_listRequestData != null)
      {
        foreach (var requestData in _listRequestData)
        {
          requestData.ResetStoreUrlScreenNameFlags();
        }
      }
      if (_listScreenData != null)
      {
        foreach (GlimpseMobileScreenData screenData in _listScreenData)
        {
          screenData.ResetScreenNameFlag();
        }
      }
    }

    /// <summary>
    /// Setting ORs the bit in; clearing masks it out, so for flags 0x05, clearing IsCrash gives
    /// 0x05 &amp; ~0x04 = 0x01, cast back to byte.
    /// </summary>
    public void SetFlag(Flags flag, bool add)
    {
      if (add)
        _bitFlags |= (byte)flag;
      else
        _bitFlags = (byte)(_bitFlags & ~(byte)flag);
    }


    /// <summary>
    /// Forwards to each child record; null lists count as zero and are skipped.
    /// </summary>
    public void PrepareForCache()
    {
      int countRequestData = _listRequestData?.Count ?? 0;
      for (int i = 0; i < countRequestData; i++)
      {
        _listRequestData[i].PrepareForCache();
      }
      int countScreenData = _listScreenData?.Count ?? 0;
      for (int i = 0; i < countScreenData; i++)
      {
        _listScreenData[i].PrepareForCache();
      }
    }

    /// <summary>
    /// Creates the list on first use; once it holds 32 entries the request is not added and false
    /// is returned.
    /// </summary>
    public bool AddRequestData(GlimpseMobileRequestData requestData)
    {
      if (_listRequestData == null)
      {
        _listRequestData = new List<GlimpseMobileRequestData>();
      }
      if (_listRequestData.Count >= MaxRequestsPerSession)
      {
        return false;
      }
      _listRequestData.Add(requestData);
      return true;
    }
  }
}
