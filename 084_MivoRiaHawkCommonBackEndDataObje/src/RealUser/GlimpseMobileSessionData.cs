using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Runtime.Serialization;
using System.IO;
using MivoRia.Hawk.Common.Interfaces;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// Container for 1 mobile session
  /// </summary>
  [Serializable]
  [DataContract]
  public class GlimpseMobileSessionData : BaseVersionedData, ICloneable,
                                          IEquatable<GlimpseMobileSessionData>,
                                          IJsonReaderWriter, IRandomize,
                                          IReportDimensionData, IReportDimensionRegistered,
                                          IReportAggregationData
  {
    #region Constants

    /// <summary>
    /// The current version for this data structure.
    /// </summary>
    public const byte CurrentVersionValue = 1;

    /// <summary>
    /// Short JSON keys shared by Write and Read. Renaming one stops existing payloads from reading
    /// back.
    /// </summary>
    public const String ParameterSessionId = "si";
    public const String ParameterIsCrash = "mc";
    public const String ParameterIsNewSession = "new";
    public const String ParameterRequestData = "req";
    public const String ParameterScreenData = "scr";

    /// <summary>
    /// The class name for an instance of this class.
    /// </summary>
    public const String ClassName = "GlimpseMobileSessionData";

    /// <summary>
    /// The randomization name of the version used when randomizing this object.
    /// </summary>
    public const String RandomizeVersionKey = "GlimpseMobileSessionData.Version";
    public const String RandomizeBitFlagsKey = "GlimpseMobileSessionData.BitFlags";
    public const String RandomizeCountRequestDataKey = "GlimpseMobileSessionData.CountRequestData";
    public const String RandomizeCountScreenDataKey = "GlimpseMobileSessionData.CountScreenData";
    public const String RandomizeSessionIdKey = "GlimpseMobileSessionData.SessionId";

    /// <summary>
    /// Enforced by AddRequestData and by JSON Read. Binary Read applies no cap.
    /// </summary>
    public const int MaxRequestsPerSession = 32;
    public const int MaxScreensPerSession = 32;
    private const int JsonDictionaryInitialSize = 11;

    #endregion

    #region Private Data Members

    private static readonly RandomizeParameter RandomizeVersion =
      new RandomizeParameter(RandomizeVersionKey, new Int64[] { (Int64)CurrentVersionValue });

    /// <summary>
    /// Range 0..7 covers every combination of the three flag bits, including IsDirty.
    /// </summary>
    private static readonly RandomizeParameter RandomizeBitFlags =
      new RandomizeParameter(RandomizeBitFlagsKey, (Int64)0, (Int64)7);  // set flags only

    private static readonly RandomizeParameter RandomizeCountRequestData =
      new RandomizeParameter(RandomizeCountRequestDataKey, (Int64)1, (Int64)5);  // 1-5 requests

    private static readonly RandomizeParameter RandomizeCountScreenData =
      new RandomizeParameter(RandomizeCountScreenDataKey, (Int64)1, (Int64)5);  // 1-5 screens

    /// <summary>
    /// Six-digit values fit well inside Int32.
    /// </summary>
    private static readonly RandomizeParameter RandomizeSessionId =
      new RandomizeParameter(RandomizeSessionIdKey, 100000L, 999999L);  // 6 digit session id

    /// <summary>
    /// Session bit flags.
    /// </summary>
    [Flags]
    public enum Flags
    {
      /// <summary>
      /// Each flag is a separate bit, so all of them fit in the one-byte _bitFlags. JSON carries
      /// only IsNewSession and IsCrash.
      /// </summary>
      None = 0,
      IsDirty = 0x01,
      IsNewSession = 0x02,
      IsCrash = 0x04,
    }

    /// <summary>
    /// Bit flags stored in 1 byte.
    /// </summary>
    private Byte _bitFlags;

    /// <summary>
    /// Session ID.
    /// </summary>
    private Int32 _sessionId;

    /// <summary>
    /// List of requests for this session.
    /// </summary>
    private List<GlimpseMobileRequestData> _listRequestData;

    /// <summary>
    /// List of screens for this session.
    /// </summary>
    private List<GlimpseMobileScreenData> _listScreenData;

    /// <summary>
    /// true if reading from JSON - causes problems when performing some tests.
    /// </summary>
    private Boolean _readFromJson;

    #endregion

    #region Public Properties

    /// <summary>
    /// Bit flags for this session.
    /// </summary>
    [DataMember]
    public Byte BitFlags
    {
      get { return _bitFlags; }
      set { _bitFlags = value; }
    }

    public Int32 CountRequestData
    {
      // The lists stay null until data arrives. Clear and the copy constructor can leave them
      // null, so a null list counts as 0.
      get { return _listRequestData != null ? _listRequestData.Count : 0; }
    }

    public Int32 CountScreenData
    {
      get { return _listScreenData != null ? _listScreenData.Count : 0; }
    }

    /// <summary>
    /// True if any screen reports a conversion. False when there are no screens.
    /// </summary>
    public Boolean IsConversion
    {
      get
      {
        Boolean bConversion = false;
        if (_listScreenData != null)
        {
          foreach (GlimpseMobileScreenData gmsd in _listScreenData)
          {
            if (gmsd.IsConversion)
            {
              bConversion = true;
              break;
            }
          }
        }
        return bConversion;
      }
    }

    /// <summary>
    /// Excluded from the data contract because its value already travels inside BitFlags.
    /// </summary>
    [IgnoreDataMember]
    public Boolean IsCrash
    {
      get { return GetFlag(Flags.IsCrash); }
      set { SetFlag(Flags.IsCrash, value); }
    }

    [IgnoreDataMember]
    public Boolean IsNewSession
    {
      get { return GetFlag(Flags.IsNewSession); }
      set { SetFlag(Flags.IsNewSession, value); }
    }

    /// <summary>
    /// The current list of requests on this session.
    /// Request = XHR request (back-end) data only.
    /// We listen to browsers and native mobile apps for call timings.
    /// </summary>
    [DataMember]
    public List<GlimpseMobileRequestData> ListRequestData
    {
      get { return _listRequestData; }
    }

    /// <summary>
    /// The current list of screens on this session.
    /// Screen = 1 view (typically 1 client-side page).
    /// Each screen is a more natural break-down for usability
    /// (bounce rate, session length).
    /// </summary>
    [DataMember]
    public List<GlimpseMobileScreenData> ListScreenData
    {
      get { return _listScreenData; }
    }

    /// <summary>
    /// The session ID (assigned on read from Glimpse Mobile SDK).
    /// </summary>
    [DataMember]
    public Int32 SessionId
    {
      get { return _sessionId; }
      set { _sessionId = value; }
    }

    public override Byte CurrentVersion
    {
      // Overload default virtual function and return current version
      // when doing serialization.
      get { return GlimpseMobileSessionData.CurrentVersionValue; }
    }

    /// <summary>
    /// The current registered dimensions for the report aggregation.
    /// </summary>
    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get
      {
        // A fresh empty list on each call, so no standard dimensions are registered and callers
        // may change the result freely.
        List<AvailableLightCustomReportNonDateKey> listKey =
          new List<AvailableLightCustomReportNonDateKey>();

        return listKey;
      }
    }

    /// <summary>
    /// Return a copy of the current applicable metric types.
    /// </summary>
    public virtual List<AvailablePartitionTestReportMetricType> RegisteredMetrics
    {
      get
      {
        // A new list on each call, so callers cannot alter the registration. Each entry has a
        // matching case in GetMetricValue and AggregateMeasurement.
        List<AvailablePartitionTestReportMetricType> listMetric =
          new List<AvailablePartitionTestReportMetricType>();

        listMetric.Add(AvailablePartitionTestReportMetricType.ConversionCount); // number of sessions with conversion
        listMetric.Add(AvailablePartitionTestReportMetricType.ConversionType); // boolean average (conversion success rate - session-level only for this metric)
        listMetric.Add(AvailablePartitionTestReportMetricType.Count); // session count
        listMetric.Add(AvailablePartitionTestReportMetricType.SessionLength); // number of screens per session
        listMetric.Add(AvailablePartitionTestReportMetricType.BounceRatio);
        return listMetric;
      }
    }

    /// <summary>
    /// this field used by the MobileRecordCycle to manage records waiting for mobile sessions to pair up with them
    /// </summary>
    internal GlimpseMobileRecord MobileRecord { get; set; }

    #endregion

    #region Constructors

    public GlimpseMobileSessionData() : base()
    {
    }

    /// <summary>
    /// Copy constructor for GlimpseMobileSessionData.
    /// </summary>
    /// <param name="copyFrom">Object to copy.</param>
    public GlimpseMobileSessionData(GlimpseMobileSessionData copyFrom) : base(copyFrom)
    {
      _bitFlags = copyFrom._bitFlags;
      _sessionId = copyFrom._sessionId;

      Int32 count = copyFrom.CountRequestData;
      Int32 ix;
      if (0 < count)
      {
        // Each element is rebuilt from its source element instead of sharing the reference. An
        // empty source list leaves this list null, which Equals still treats as equal.
        _listRequestData = new List<GlimpseMobileRequestData>(count);
        for (ix = 0; ix < count; ++ix)
        {
          _listRequestData.Add(new GlimpseMobileRequestData(copyFrom._listRequestData[ix]));
        }
      }

      count = copyFrom.CountScreenData;
      if (0 < count)
      {
        _listScreenData = new List<GlimpseMobileScreenData>(count);
        for (ix = 0; ix < count; ++ix)
        {
          _listScreenData.Add(new GlimpseMobileScreenData(copyFrom._listScreenData[ix]));
        }
      }
    }

    #endregion

    #region Static Methods

    /// <summary>
    /// Get the expected parameters for a specific version for input into the Randomize() method.
    /// </summary>
    /// <param name="version">Version identifier.</param>
    /// <param name="parameters">Other parameter or null.</param>
    /// <returns>Randomize parameters or null.</returns>
    public static IDictionary<String, RandomizeParameter> GetVersionParameters(
      Byte version, IDictionary<String, RandomizeParameter> parameters)
    {
      return RandomizeUtility.GetVersionParameters(version, parameters,
        CurrentVersionValue, RandomizeVersionKey);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Clone the current object.  Must be cast back to original type.
    /// </summary>
    /// <returns>ICloneable of GlimpseMobileSessionData</returns>
    public Object Clone()
    {
      return new GlimpseMobileSessionData(this);
    }

    /// <summary>
    /// Write external object to binary.
    /// </summary>
    /// <param name="writer">Binary writer.</param>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);  // write the BaseVersionedData

      Byte b = Version;

      // Field order must match Read exactly: base data, 4-byte session ID, flag byte, request
      // list, screen list, end-of-record marker.
      writer.Write(_sessionId);
      writer.Write(_bitFlags);

      BinaryFileUtility.WriteCollection1(writer, _listRequestData);
      BinaryFileUtility.WriteCollection1(writer, _listScreenData);

      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// Read external object from binary.
    /// </summary>
    /// <param name="reader">Binary Reader.</param>
    public override void Read(BinaryReader reader)
    {
      // Binary input carries version and all flag bits, so Equals goes back to strict comparison.
      _readFromJson = false;

      base.Read(reader);  // read the BaseVersionedData

      Byte b = Version;

      // Read order mirrors Write. Reordering either side corrupts every field after the change.
      _sessionId = reader.ReadInt32();
      _bitFlags = reader.ReadByte();

      BinaryFileUtility.ReadList1(reader, ref _listRequestData);
      BinaryFileUtility.ReadList1(reader, ref _listScreenData);

      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    /// <summary>
    /// Write object to JSON.
    /// </summary>
    /// <param name="writer">Out parameter.</param>
    public void Write(out JsonObject writer)
    {
      Dictionary<String, JsonObject> dictionary =
        new Dictionary<String, JsonObject>(JsonDictionaryInitialSize);

      Write(dictionary);

      writer = new JsonObject(dictionary);
    }

    /// <summary>
    /// Write object to JSON where the stream writer is already writing a
    /// dictionary object.
    /// </summary>
    /// <param name="writer">Stream.</param>
    public override void Write(IDictionary<String, JsonObject> writer)
    {
      // NOTE: Saving the version is not required for output which is real-time.
      // The version is validated when input into the database.

      writer.Add(ParameterSessionId, new JsonObject((Int64)_sessionId));

      // A flag is written only when set, with the value one, because Read tests only whether the
      // key is present. IsDirty is never written.
      if (IsCrash)
        writer.Add(ParameterIsCrash, JsonObject.One);
      if (IsNewSession)
        writer.Add(ParameterIsNewSession, JsonObject.One);

      // Null and empty lists both omit the key. After a clearing Read, the list is null again.
      if (0 < CountRequestData)
        writer.Add(ParameterRequestData,
          JsonObject.ConvertListToJsonObject(_listRequestData));

      if (0 < CountScreenData)
        writer.Add(ParameterScreenData,
          JsonObject.ConvertListToJsonObject(_listScreenData));
    }

    /// <summary>
    /// Read object from JSON.
    /// </summary>
    /// <param name="reader">In parameter.</param>
    public void Read(JsonObject reader)
    {
      // Validate JSON type.
      reader.ValidateDictionary(); // throws exception

      // Read the dictionary with a clear.
      IDictionary<String, JsonObject> dictionary = reader.DictionaryObject;
      Read(dictionary, true);
    }

    /// <summary>
    /// Read object from JSON where the stream writer is already writing a
    /// dictionary object.
    /// </summary>
    /// <param name="reader">Stream.</param>
    public void Read(IDictionary<String, JsonObject> reader, Boolean doClear)
    {
      // Marks this instance so Equals skips the version and the IsDirty bit, which JSON does not
      // carry.
      _readFromJson = true;

      // Clear the current data.
      if (doClear)
        Clear();

      // Skip calling the base class - version is already set when returned
      // over the wire.

      JsonObject jObject;

      if (reader.TryGetValue(ParameterSessionId, out jObject))
      {
        SessionId = (Int32)jObject.IntegerObject;
      }

      // Presence alone sets the flag, and the value is ignored. A missing key never clears a flag.
      if (reader.TryGetValue(ParameterIsCrash, out jObject))
        IsCrash = true;

      if (reader.TryGetValue(ParameterIsNewSession, out jObject))
        IsNewSession = true;

      // A key whose value is not an array is ignored, leaving the list as it was.
      if (reader.TryGetValue(ParameterRequestData, out jObject) && jObject.IsArray)
      {
        JsonObject.ConvertJsonObjectToList(jObject, ref _listRequestData);
        // Extra entries past the cap are dropped from the end. For example, 40 requests become
        // RemoveRange(32, 8), keeping indices 0 to 31.
        Int32 count = CountRequestData; // check max
        if (MaxRequestsPerSession < count)
          _listRequestData.RemoveRange(MaxRequestsPerSession, count - MaxRequestsPerSession);
      }

      if (reader.TryGetValue(ParameterScreenData, out jObject) && jObject.IsArray)
      {
        JsonObject.ConvertJsonObjectToList(jObject, ref _listScreenData);
        Int32 count = CountScreenData; // check max
        if (MaxScreensPerSession < count)
          _listScreenData.RemoveRange(MaxScreensPerSession, count - MaxScreensPerSession);
      }
    }

    /// <summary>
    /// Clear the current data.
    /// </summary>
    public void Clear()
    {
      // Lists are set to null rather than emptied. CountRequestData and CountScreenData then read
      // 0.
      _sessionId = 0;
      _bitFlags = 0;
      _listRequestData = null;
      _listScreenData = null;
    }

    /// <summary>
    /// Get the data as a string for the website monitor control.
    /// </summary> 
    /// <param name="format">Whether to use simple, full or html format.</param>
    /// <returns>String.</returns>
    public override String GetMonitorContent(MonitorFormat format)
    {
      HtmlWriter htmlWriter = new HtmlWriter();
      htmlWriter.TableKeyValueRecord("Session-ID", _sessionId);

      // The flags row is shown only when at least one bit is set.
      if (0 < _bitFlags)
      {
        htmlWriter.TableKeyValueRecord("Bit-Flags",
          EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));
      }

      if (0 < CountRequestData)
      {
        htmlWriter.TableKeyValueRecord("Requests", MonitorQuerySingleton.
          GetMonitorHeaderContentFooter(format, _listRequestData, -1));
      }

      if (0 < CountScreenData)
      {
        htmlWriter.TableKeyValueRecord("Screens", MonitorQuerySingleton.
          GetMonitorHeaderContentFooter(format, _listScreenData, -1));
      }

      return htmlWriter.ToString();
    }

    /// <summary>
    /// Equality comparison for pub data.
    /// </summary>
    /// <param name="other">Object to compare against.</param>
    /// <returns>True if equal.</returns>
    public Boolean Equals(GlimpseMobileSessionData other)
    {
      // If either side was read from JSON, base data and the IsDirty bit are not comparable. A
      // JSON round trip would otherwise never compare equal.
      Boolean bIgnoreOptional = _readFromJson || other._readFromJson;

      Boolean bEqual = (bIgnoreOptional || base.Equals(other));

      if (bEqual)
        bEqual = _sessionId.Equals(other._sessionId);

      if (bEqual)
      {
        // Strict mode compares the whole byte, so a difference only in IsDirty makes the objects
        // unequal.
        bEqual = bIgnoreOptional ? // skip non-serialized JSON properties
          IsCrash.Equals(other.IsCrash) &&
          IsNewSession.Equals(other.IsNewSession) :
          _bitFlags.Equals(other._bitFlags);  // compare original byte value
      }

      if (bEqual)
      {
        // Counts must match before the loops below, so indexing the other object's lists stays in
        // range. A null list and an empty list both count 0.
        bEqual = CountRequestData.Equals(other.CountRequestData) &&
                 CountScreenData.Equals(other.CountScreenData);
      }

      // Additionally compare sub-objects (requests, screens)
      Int32 count = CountRequestData;

      Int32 ix;
      if (bEqual && 0 < count)
      {
        for (ix = 0; ix < count; ++ix)
        {
          bEqual = _listRequestData[ix].Equals(other._listRequestData[ix]);
          if (!bEqual)
            break;
        }
      }

      count = CountScreenData;
      if (bEqual && 0 < count)
      {
        for (ix = 0; ix < count; ++ix)
        {
          bEqual = _listScreenData[ix].Equals(other._listScreenData[ix]);
          if (!bEqual)
            break;
        }
      }

      return bEqual;
    }

    /// <summary>
    /// Randomize this object by populating it with data to simulate
    /// actual performed tasks against the object.
    /// </summary>
    /// <param name="parameters">
    /// Creation parameters which must have the expected lower and upper
    /// bounds for the randomization.
    /// </param>
    public void Randomize(IDictionary<String, RandomizeParameter> parameters)
    {
      // Starts from null lists so that RandomizeList builds them fresh.
      Clear();

      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      Byte version = Version; // make available for sub-randomize calls

      _sessionId = RandomizeUtility.RandomInt(parameters, RandomizeSessionId);
      _bitFlags = RandomizeUtility.RandomByte(parameters, RandomizeBitFlags);

      // The count is drawn from 1 to 5, always under MaxRequestsPerSession and
      // MaxScreensPerSession.
      RandomizeUtility.RandomizeList(ref _listRequestData, parameters,
        RandomizeUtility.RandomByte(parameters, RandomizeCountRequestData));

      RandomizeUtility.RandomizeList(ref _listScreenData, parameters,
        RandomizeUtility.RandomByte(parameters, RandomizeCountScreenData));
    }

    /// <summary>
    /// Return true if the flag is set.
    /// </summary>
    /// <param name="flag">Flag to check.</param>
    /// <returns>True if set.</returns>
    public Boolean GetFlag(Flags flag)
    {
      // flag is "set" or value > 0.
      return (0 < (_bitFlags & (Byte)flag));
    }

    /// <summary>
    /// Get the metric value with the input metric type and set helper data.
    /// </summary>
    /// <param name="metricType">Metric type.</param>
    /// <param name="helperData">
    /// The report aggregation persisted data like avg# sessions per visitor, etc.
    /// </param>
    /// <returns>The metric value calculated or null if not applicable.</returns>
    public Double? GetMetricValue(AvailablePartitionTestReportMetricType metricType,
      ReportAggregationHelperData helperData)
    {
      // Metric types not handled below return null, meaning not applicable.
      Double? dValue = null;

      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.ConversionCount:
        case AvailablePartitionTestReportMetricType.ConversionType:
          // Both conversion metrics take 1 for a converted session and 0 otherwise.
          dValue = IsConversion ? 1 : 0;
          break;

        case AvailablePartitionTestReportMetricType.Count:
        case AvailablePartitionTestReportMetricType.SessionLength:
          // Every session contributes exactly 1 to Count and SessionLength.
          dValue = 1;
          break;

        case AvailablePartitionTestReportMetricType.BounceRatio:
          // A session flagged IsNewSession yields 1, any other yields 0.
          dValue = IsNewSession ? 1 : 0;
          break;

      }

      return dValue;
    }

    /// <summary>
    /// Version of Aggregate which takes the current measurement and metric type as
    /// input so it can be customized.
    /// </summary>
    /// <param name="measurement">Measurement to aggregate into.</param>
    /// <param name="metricType">The metric being calculated.</param>
    /// <param name="helperData">
    /// The report aggregation persisted data like avg# sessions per visitor, etc.
    /// </param>
    /// <returns>True if aggregation successful; false otherwise.</returns>
    public Boolean AggregateMeasurement(IMeasurement measurement, 
      AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      Boolean bAggregated = true; // assume a successful aggregation

      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.ConversionType:
          {
            // Boolean2 aggregation
            // Running avg.
            Boolean bIsConversion = IsConversion;
            Boolean bIsNewSession = IsNewSession;
            // A session that is neither new nor converted leaves the measurement untouched and
            // reports false.
            if (bIsNewSession || bIsConversion)
            {
              // Conversion supplies the numerator (1 or 0) and new session the denominator (1 or
              // 0). A new session without a conversion adds 0 of 1.
              BaseSyntheticNodeRawData.AggregatePercentageMeasurement(measurement, bIsConversion ? 1 : 0, bIsNewSession ? 1 : 0);
            }
            else
              bAggregated = false;
          }
          break;

        case AvailablePartitionTestReportMetricType.ConversionCount:
          {
            // Absolute count aggregation                 
            bAggregated = BaseSyntheticNodeRawData.IncrementMeasurement(measurement, IsConversion);
          }
          break;

        case AvailablePartitionTestReportMetricType.Count:
          {
            // Absolute count aggregation                 
            measurement.IncrementCounter();
          }
          break;

        case AvailablePartitionTestReportMetricType.SessionLength:
          {
            // Boolean2 aggregation but numerator is 1 each time.
            BaseSyntheticNodeRawData.AggregateRatioMeasurement(measurement, 1,
              IsNewSession ? 1 : 0);
          }
          break;

        case AvailablePartitionTestReportMetricType.BounceRatio:
          {
            measurement.Aggregate(IsNewSession ? 1 : 0);
            bAggregated = true;
          }
          break;

        default:
          // Metric types not registered for this class report no aggregation.
          bAggregated = false;
          break;
      }

      return bAggregated;
    }

    /// <summary>
    /// Get the current standard dimension key (typically country, browser).
    /// </summary>
    /// <param name="filter">The management object containing catalog IDs.</param>
    /// <param name="delGenerateObject">The delegate to call to create the country object.</param>
    /// <returns>The dimension key or null if not applicable.</returns>
    public Object GetDimensionKey(FeederAlertGroupItemFilter filter,
      FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
      // NOTE: if this method returns a non-null object, it becomes a "standard" (i.e. not
      // custom) partition test report dimension key.
      return null;
    }

    /// <summary>
    /// The requests/screens can store either the URL or the screen name based on
    /// the unique value threshold.
    /// </summary>
    public void ResetStoreUrlScreenNameFlags()
    {
      // Null lists are skipped, so this is safe to call on a cleared session.
      if (_listRequestData != null)
      {
        foreach(GlimpseMobileRequestData requestData in _listRequestData)
        {
          requestData.ResetStoreUrlScreenNameFlags();
        }
      }

      if (_listScreenData != null)
      {
        foreach(GlimpseMobileScreenData screenData in _listScreenData)
        {
          screenData.ResetScreenNameFlag();
        }
      }
    }

    /// <summary>
    /// Set or clear the given flag.
    /// </summary>
    /// <param name="flag">Flag to set.</param>
    /// <param name="add">True if flag is added, false if removed.</param>
    public void SetFlag(Flags flag, Boolean add)
    {
      if (add)
        _bitFlags |= (Byte)flag; // enable the flag
      else
        _bitFlags &= (Byte)(~flag); // clear the flag
    }

    /// <summary>
    /// Call PrepareForCache() on any request and screen objects.
    /// </summary>
    public void PrepareForCache()
    {
      // A null list is treated as zero items.
      int count = _listRequestData?.Count ?? 0;
      for (int ix = 0; ix < count; ++ix)
        _listRequestData[ix].PrepareForCache();

      count = _listScreenData?.Count ?? 0;
      for (int ix = 0; ix < count; ++ix)
        _listScreenData[ix].PrepareForCache();
    }

    /// <summary>
    /// Add the input request data to the list.
    /// </summary>
    /// <param name="requestData">Request data to add.</param>
    /// <returns>True if added, false if limit reached.</returns>
    public Boolean AddRequestData(GlimpseMobileRequestData requestData)
    {
      // Created on first add, matching the null-until-used rule of the other paths.
      if (_listRequestData == null)
        _listRequestData = new List<GlimpseMobileRequestData>();

      // At 32 requests the item is rejected and false is returned. The list is never truncated
      // here.
      if (_listRequestData.Count >= MaxRequestsPerSession)
        return false;

      _listRequestData.Add(requestData);
      return true;
    }

    #endregion
  }
}
