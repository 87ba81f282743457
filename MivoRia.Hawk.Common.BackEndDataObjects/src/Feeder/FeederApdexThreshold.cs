/*
 * Holds one Apdex threshold rule for an object, monitor type, metric and report type, and scores a
 * measured value against it as 1, 0.5 or 0. Records are built from a database row, from a
 * versioned binary stream or from a JSON dictionary. The binary stream uses a fixed legacy layout
 * through version 3 and BSON above it. Randomize fills test instances whose populated fields
 * follow the same version steps. Threshold, tolerating threshold and frustration ratio all feed
 * the cached tolerating limit that GenerateScore uses, so every path that sets them ends by
 * recomputing that limit. GetSubKey builds a lookup key in which related report types collapse
 * into one group.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.DataObjectsEF;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using SynUtil = MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Feeder {
  /// <summary>
  /// Fields assigned directly rather than through properties must be followed by
  /// UpdateToleratingThresholdToUse, as the constructors, readers and Randomize do.
  /// FrustrationRatio and the cached tolerating limit carry no DataMember attribute and are neither
  /// written by the Write methods nor compared by Equals.
  /// </summary>
  [DataContract]
  public class FeederApdexThreshold : BaseVersionedData, IBinaryReaderWriterNoEndOfRecord, IDataValidator, IEquatable<FeederApdexThreshold>, IIsActive, IKey, IName, IRandomize {
    /// <summary>
    /// Randomize picks this version by default; for any version above 3, WriteNoEndOfRecord stores
    /// the body as BSON.
    /// </summary>
    public const byte CurrentVersionValue = 6;
    public const string ClassName = "FeederApdexThreshold";
    public const string RandomizeVersionKey = "FeederApdexThreshold.Version";
    public const string RandomizeChangeDateKey = "FeederApdexThreshold.ChangeDate";
    public const string RandomizeHasToleratingThresholdKey = "FeederApdexThreshold.HasToleratingThreshold";
    public const string RandomizeIdKey = "FeederApdexThreshold.Id";
    public const string RandomizeIndicatorIdKey = "FeederApdexThreshold.IndicatorId";
    public const string RandomizeMonitorTypeIdKey = "FeederApdexThreshold.MonitorTypeId";
    public const string RandomizeObjectTypeIdKey = "FeederApdexThreshold.ObjectTypeId";
    public const string RandomizeObjectIdKey = "FeederApdexThreshold.ObjectId";
    public const string RandomizeSubObjectIdKey = "FeederApdexThreshold.SubObjectId";
    public const string RandomizeSubObjectTypeIdKey = "FeederApdexThreshold.SubObjectTypeId";
    public const string RandomizePartitionTestReportMetricTypeIdKey = "FeederApdexThreshold.PartitionTestReportMetricTypeId";
    public const string RandomizeReportTypeKey = "FeederApdexThreshold.ReportType";
    public const string RandomizeThresholdKey = "FeederApdexThreshold.Threshold";
    public const string RandomizeToleratingThresholdKey = "FeederApdexThreshold.ToleratingThreshold";
    public const string RandomizeIsActiveKey = "FeederApdexThreshold.IsActive";
    /// <summary>
    /// Used when no tolerating threshold is set: a threshold of 500 gives a tolerating limit of 500
    /// * 4 = 2000.
    /// </summary>
    public const float FrustrationRatioDefault = 4f;

    /// <summary>
    /// Short keys for the JSON dictionary; Write and Read must use the same key for each field.
    /// </summary>
    private const string JsonKeyChangeDate = "CD";
    private const string JsonKeyId = "ID";
    private const string JsonKeyIndicatorId = "IN";
    private const string JsonKeyIsActive = "A";
    private const string JsonKeyMonitorTypeId = "MT";
    private const string JsonKeyObjectId = "OI";
    private const string JsonKeyObjectTypeId = "OT";
    private const string JsonKeySubObjectId = "SOI";
    private const string JsonKeySubObjectTypeId = "SOT";
    private const string JsonKeyPartitionTestReportMetricTypeId = "PT";
    private const string JsonKeyReportType = "RT";
    private const string JsonKeyThreshold = "T";
    private const string JsonKeyToleratingThreshold = "TT";

    /// <summary>
    /// Every FrustrationRatio assignment passes through Validate on these limits, which are built
    /// from the default 4 and the values 1 and 10.
    /// </summary>
    public static readonly ConfigParameterFloatLimits FrustrationRatioLimits = new ConfigParameterFloatLimits(FrustrationRatioDefault, 1, 10);

    /// <summary>
    /// Candidate values or ranges consumed by Randomize; this version list holds only
    /// CurrentVersionValue.
    /// </summary>
    private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, new long[] { CurrentVersionValue });
    private static readonly RandomizeParameter RandomizeChangeDate = new RandomizeParameter(RandomizeChangeDateKey, 0, 100);
    private static readonly RandomizeParameter RandomizeHasToleratingThreshold = new BooleanRandomizeParameter(RandomizeHasToleratingThresholdKey);
    private static readonly RandomizeParameter RandomizeId = new RandomizeParameter(RandomizeIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizeIndicatorId = new RandomizeParameter(RandomizeIndicatorIdKey, 10, 100);
    private static readonly RandomizeParameter RandomizeIsActive = new RandomizeParameter(RandomizeIsActiveKey, new long[] { 1, 1, 1, 1, 0 });
    private static readonly RandomizeParameter RandomizeMonitorTypeId = new RandomizeParameter(RandomizeMonitorTypeIdKey, 0, 16);
    private static readonly RandomizeParameter RandomizeObjectId = new RandomizeParameter(RandomizeObjectIdKey, 1, 100);
    private static readonly RandomizeParameter RandomizeObjectTypeId = new RandomizeParameter(RandomizeObjectTypeIdKey, new long[] { 0, 18, 32 });
    private static readonly RandomizeParameter RandomizeSubObjectTypeId = new RandomizeParameter(RandomizeSubObjectTypeIdKey, new long[] { 0, 76 });
    private static readonly RandomizeParameter RandomizeSubObjectId = new RandomizeParameter(RandomizeSubObjectIdKey, 1, 10);
    private static readonly RandomizeParameter RandomizePartitionTestReportMetricTypeId = new RandomizeParameter(RandomizePartitionTestReportMetricTypeIdKey, new long[] { 0, 130, 54, 1 });
    private static readonly RandomizeParameter RandomizeReportType = new RandomizeParameter(RandomizeReportTypeKey, new long[] { 0, 0, 0, 0, 0, 0, 0, 4, 9, 11 });
    /// <summary>
    /// Threshold draws use the bounds 1 and 9900; the tolerating draw below uses 1000 and 10000 and
    /// is added on top of the threshold.
    /// </summary>
    private static readonly RandomizeParameter RandomizeThreshold = new RandomizeParameter(RandomizeThresholdKey, 1, 9900);
    private static readonly RandomizeParameter RandomizeToleratingThreshold = new RandomizeParameter(RandomizeToleratingThresholdKey, 1000, 10000);

    /// <summary>
    /// Overrides for the monitor lookups used by GetMonitorContent; while a field is null its
    /// getter falls back to the job instance, so assigning null restores the default.
    /// </summary>
    private static IMonitorQuery _feederDivisionSingleton = null;
    private static IMonitorQuery _feederGlimpseSiteSingleton = null;
    private static IMonitorQuery _feederTestSingleton = null;

    private AvailablePartitionTestReportType _reportType;
    private bool _isActive;
    private byte _monitorTypeId;
    private byte _objectTypeId;
    private byte _subObjectTypeId;
    private int _subObjectId;
    private short _partitionTestReportMetricTypeId;
    private DateTime _changeDate;
    private float _threshold;
    private float? _toleratingThreshold;
    private int _id;
    private int _indicatorId;
    private long _objectId;
    private float _toleratingThresholdToUse;

    public static IMonitorQuery FeederDivisionSingleton {
      get { return _feederDivisionSingleton ?? FeederDivisionJob.Instance; }
      set { _feederDivisionSingleton = value; }
    }

    public static IMonitorQuery FeederGlimpseSiteSingleton {
      get { return _feederGlimpseSiteSingleton ?? FeederGlimpseSiteJob.Instance; }
      set { _feederGlimpseSiteSingleton = value; }
    }

    public static IMonitorQuery FeederTestSingleton {
      get { return _feederTestSingleton ?? FeederTestJob<FeederTest>.Instance; }
      set { _feederTestSingleton = value; }
    }

    #region Data Contract Properties
    [DataMember]
    public DateTime ChangeDate {
      get { return _changeDate; }
      set { _changeDate = value; }
    }

    [DataMember]
    public int Id {
      get { return _id; }
      set { _id = value; }
    }

    [DataMember]
    public int IndicatorId {
      get { return _indicatorId; }
      set { _indicatorId = value; }
    }

    [DataMember]
    public byte MonitorTypeId {
      get { return _monitorTypeId; }
      set { _monitorTypeId = value; }
    }

    [DataMember]
    public long ObjectId {
      get { return _objectId; }
      set { _objectId = value; }
    }

    [DataMember]
    public byte ObjectTypeId {
      get { return _objectTypeId; }
      set { _objectTypeId = value; }
    }

    [DataMember]
    public byte SubObjectTypeId {
      get { return _subObjectTypeId; }
      set { _subObjectTypeId = value; }
    }

    [DataMember]
    public int SubObjectId {
      get { return _subObjectId; }
      set { _subObjectId = value; }
    }

    [DataMember]
    public short PartitionTestReportMetricTypeId {
      get { return _partitionTestReportMetricTypeId; }
      set { _partitionTestReportMetricTypeId = value; }
    }

    [DataMember]
    public AvailablePartitionTestReportType ReportType {
      get { return _reportType; }
      set { _reportType = value; }
    }

    /// <summary>
    /// Built only from the monitor, metric, report, indicator and sub-object fields, so thresholds
    /// for different objects with the same settings share a SubKey; GetSubKey also normalizes these
    /// values.
    /// </summary>
    public string SubKey {
      get { return GetSubKey(_monitorTypeId, _partitionTestReportMetricTypeId, (byte)_reportType, _indicatorId, _subObjectTypeId, _subObjectId); }
    }

    /// <summary>
    /// The setter recomputes the cached tolerating limit, so callers that assign Threshold get the
    /// limit updated.
    /// </summary>
    [DataMember]
    public float Threshold {
      get { return _threshold; }
      set {
        _threshold = value;
        UpdateToleratingThresholdToUse();
      }
    }

    /// <summary>
    /// Null means no explicit tolerating threshold; the cached limit then falls back to Threshold
    /// times FrustrationRatio.
    /// </summary>
    [DataMember]
    public float? ToleratingThreshold {
      get { return _toleratingThreshold; }
      set {
        _toleratingThreshold = value;
        UpdateToleratingThresholdToUse();
      }
    }
    #endregion // Data Contract Properties
    #region IBinaryReaderWriter Properties
    public override byte CurrentVersion {
      get { return CurrentVersionValue; }
    }

    public override int DictionaryCapacity {
      get { return 19; }
    }

    [DataMember]
    public bool IsActive {
      get { return _isActive; }
      set { _isActive = value; }
    }
    #endregion // IBinaryReaderWriter Properties
    #region IKeyName
    public object Key {
      get { return Id; }
    }

    /// <summary>
    /// Reuses the ToString description as the display name.
    /// </summary>
    public string Name {
      get { return ToString(); }
    }
    #endregion // IKeyName
    #region Frustration

    /// <summary>
    /// The initializer runs for every constructor, and the Read methods leave this field untouched,
    /// so a deserialized instance keeps 4 unless FrustrationRatio is set afterwards.
    /// </summary>
    private float _frustrationRatio = FrustrationRatioDefault;

    public float FrustrationRatio {
      get { return _frustrationRatio; }
      // Setting the ratio replaces any explicit tolerating threshold with ratio times Threshold,
      // so it must come after Threshold. For example, Threshold 500 followed by a validated ratio
      // of 3 gives a tolerating threshold of 1500.
      set {
        _frustrationRatio = FrustrationRatioLimits.Validate(value);
        _toleratingThreshold = _frustrationRatio * _threshold;
        UpdateToleratingThresholdToUse();
      }
    }

    public float FrustrationRatioToUse {
      // When the stored ratio is zero, it derives the ratio as tolerating threshold over
      // Threshold, e.g. 2000 / 500 = 4. The self-comparison of the nullable holds only when a
      // value is present and not NaN. With no value, or with a Threshold that is not positive, the
      // default 4 is returned.
      get {
        float frustration = _frustrationRatio;
        if (0 == frustration) {
          frustration = _toleratingThreshold >=_toleratingThreshold && 0 < _threshold ? _toleratingThreshold.Value / _threshold : FrustrationRatioDefault;
        }
        return frustration;
      }
    }

    /// <summary>
    /// Cached by UpdateToleratingThresholdToUse; GenerateScore treats this as the upper bound of
    /// the tolerating band.
    /// </summary>
    public float ToleratingThresholdToUse {
      get { return _toleratingThresholdToUse; }
    }
    #endregion // Frustration
    /// <summary>
    /// Leaves every field at its default, so Threshold and the cached tolerating limit are 0 until
    /// a property or reader sets them.
    /// </summary>
    public FeederApdexThreshold() { }

    public FeederApdexThreshold(int id) {
      Id = id;
    }

    /// <summary>
    /// Threshold and ToleratingThreshold go through their properties, and the later one leaves a
    /// cached limit that reflects both. The other fields are assigned directly because they do not
    /// affect the limit, and object type and ID stay at zero.
    /// </summary>
    public FeederApdexThreshold(byte monitorTypeId, short partitionTestReportMetricTypeId, float threshold, float? toleratingThreshold = null, AvailablePartitionTestReportType reportType = AvailablePartitionTestReportType.None, int indicatorId = 0, byte subObjectTypeId = 0, int subObjectId = 0) {
      _monitorTypeId = monitorTypeId;
      _partitionTestReportMetricTypeId = partitionTestReportMetricTypeId;
      Threshold = threshold;
      ToleratingThreshold = toleratingThreshold;
      _reportType = reportType;
      _indicatorId = indicatorId;
      _subObjectTypeId = subObjectTypeId;
      _subObjectId = subObjectId;
    }

    /// <summary>
    /// Maps a database row: nullable columns become 0 through GetValueOrDefault, and IsActive is
    /// true only when StatusTypeId equals the Active status. All fields are assigned directly, so
    /// the cached limit is computed once at the end.
    /// </summary>
    public FeederApdexThreshold(ApdexThreshold data) {
      _frustrationRatio = FrustrationRatioDefault;
      _id = data.Id;
      _objectId = data.ObjectId.GetValueOrDefault();
      _objectTypeId = data.ObjectTypeId.GetValueOrDefault();
      _subObjectTypeId = data.SubObjectTypeId.GetValueOrDefault();
      _subObjectId = data.SubObjectId.GetValueOrDefault();
      _threshold = data.Threshold.GetValueOrDefault();
      _toleratingThreshold = data.ToleratingThreshold;
      _isActive = data.StatusTypeId == (byte)AvailableStatusType.Active;
      _indicatorId = data.IndicatorId.GetValueOrDefault();
      _partitionTestReportMetricTypeId = data.PartitionTestReportMetricTypeId;
      _changeDate = data.ChangeDate;
      _monitorTypeId = data.MonitorTypeId.GetValueOrDefault();
      _reportType = (AvailablePartitionTestReportType)data.ReportTypeId.GetValueOrDefault();
      UpdateToleratingThresholdToUse();
    }
    #region IBinaryReaderWriter
    /// <summary>
    /// Delegates to RandomizeUtility with this class's current version and version key.
    /// </summary>
    public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters) {
      return RandomizeUtility.GetVersionParameters(version, parameters, CurrentVersionValue, RandomizeVersionKey);
    }
    #endregion // IBinaryReaderWriter

    /// <summary>
    /// Typed overload; it casts the enums to their raw widths and takes the same path as the byte
    /// overload.
    /// </summary>
    public static string GetSubKey(AvailableMonitorType monitorType, AvailablePartitionTestReportMetricType metricType, AvailablePartitionTestReportType reportType = AvailablePartitionTestReportType.None, int indicatorId = 0, AvailableObjectType subObjectType = AvailableObjectType.None, int subObjectId = 0) {
      return GetSubKey((byte)monitorType, (short)metricType, (byte)reportType, indicatorId, (byte)subObjectType, subObjectId);
    }

    /// <summary>
    /// Public form that discards the real-user flag.
    /// </summary>
    public static string GetSubKey(byte monitorTypeId, short metricTypeId, byte reportTypeId, int indicatorId, byte subObjectTypeId, int subObjectId) {
      bool rum;
      return GetSubKey(monitorTypeId, metricTypeId, reportTypeId, indicatorId, subObjectTypeId, subObjectId, out rum);
    }

    /// <summary>
    /// Collapses related report types to one representative (VideoWatchPlay and VideoDownload both
    /// become WebPageLoad) and flags every listed type as real-user. UserPageLoadTime is flagged
    /// but keeps its own value. The flag is also set when the monitor type itself qualifies. The
    /// key has the form report-monitor-metric-indicator-subobject.
    /// </summary>
    internal static string GetSubKey(byte monitorTypeId, short metricTypeId, byte reportTypeId, int indicatorId, byte subObjectTypeId, int subObjectId,
                                               out bool hasRealUserMonitorType) {
      var subObjectAtStr = string.Empty;
      hasRealUserMonitorType = SynUtil.IsRealUserMonitorType((AvailableMonitorType)monitorTypeId);
      switch ((AvailablePartitionTestReportType)reportTypeId) {
      case AvailablePartitionTestReportType.WebPageLoad:
      case AvailablePartitionTestReportType.VideoWatchPlay:
      case AvailablePartitionTestReportType.VideoDownload:
        reportTypeId = (byte)AvailablePartitionTestReportType.WebPageLoad;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.WebPageLoadSpaAjaxComplete:
      case AvailablePartitionTestReportType.WebPageLoadSpaHistoryChangeComplete:
        reportTypeId = (byte)AvailablePartitionTestReportType.WebPageLoadSpaAjaxComplete;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.Session:
        reportTypeId = (byte)AvailablePartitionTestReportType.Session;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.SessionSpaAjaxComplete:
      case AvailablePartitionTestReportType.SessionSpaHistoryChangeComplete:
        reportTypeId = (byte)AvailablePartitionTestReportType.SessionSpaAjaxComplete;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.ClickAction:
      case AvailablePartitionTestReportType.ClickActionDownload:
      case AvailablePartitionTestReportType.ClickActionPageComplete:
      case AvailablePartitionTestReportType.ClickActionDownload2:
      case AvailablePartitionTestReportType.ClickActionPageComplete2:
        reportTypeId = (byte)AvailablePartitionTestReportType.ClickAction;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.PageView:
      case AvailablePartitionTestReportType.ClientError:
      case AvailablePartitionTestReportType.JavaScriptError:
        reportTypeId = (byte)AvailablePartitionTestReportType.PageView;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.DnsLookup:
      case AvailablePartitionTestReportType.HttpConnect:
      case AvailablePartitionTestReportType.NetTransferTime:
        reportTypeId = (byte)AvailablePartitionTestReportType.DnsLookup;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.VideoBitrateCount:
      case AvailablePartitionTestReportType.VideoFormatCount:
        reportTypeId = (byte)AvailablePartitionTestReportType.VideoBitrateCount;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.VideoEngagement:
      case AvailablePartitionTestReportType.VideoFailureCount:
        reportTypeId = (byte)AvailablePartitionTestReportType.VideoEngagement;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.VideoType:
      case AvailablePartitionTestReportType.VideoResolution:
        reportTypeId = (byte)AvailablePartitionTestReportType.VideoType;
        hasRealUserMonitorType = true;
        break;
      case AvailablePartitionTestReportType.UserPageLoadTime:
        hasRealUserMonitorType = true;
        break;
      }
      // A real-user key never keeps report type 0; it falls into the WebPageLoad group.
      if(hasRealUserMonitorType && 0 == reportTypeId) {
        reportTypeId = (byte)AvailablePartitionTestReportType.WebPageLoad;
      }
      // The sub-object segment needs both a positive type and a positive ID; otherwise the key
      // ends in an empty segment after the last dash.
      if(0 < subObjectTypeId && 0 < subObjectId) {
        subObjectAtStr = string.Format("{0}|{1}", subObjectTypeId, subObjectId);
      }
      // All real-user keys share the UserPageLoad monitor type, whatever monitor type was passed
      // in.
      monitorTypeId = hasRealUserMonitorType ? (byte)AvailableMonitorType.UserPageLoad : monitorTypeId;
      // The indicator counts only when the metric type is 0. Example: VideoDownload, metric 0,
      // indicator 7 and no sub-object gives the WebPageLoad value, the UserPageLoad value, then
      // 0-7- with a trailing dash. With metric 5 the indicator becomes 0.
      indicatorId = (int)metricTypeId == 0 ? indicatorId : 0;
      var key = string.Format("{0}-{1}-{2}-{3}-{4}", reportTypeId, monitorTypeId, metricTypeId, indicatorId, subObjectAtStr);
      return key;
    }

    /// <summary>
    /// Formats with the invariant culture. The indicator and sub-object parts appear only when
    /// positive, and a null tolerating threshold prints as empty text.
    /// </summary>
    public override string ToString() {
      return string.Format(CultureInfo.InvariantCulture, "object={0} [{1}], monitor={2}, report={3}, metric={4}{5}{6}, threshold={7}, tolerating={8}", 
        (AvailableObjectType)_objectTypeId, _objectId, (AvailableMonitorType)_monitorTypeId, _reportType, (AvailablePartitionTestReportMetricType)_partitionTestReportMetricTypeId, 
        0 < _indicatorId ? string.Format(", indicator={0}", _indicatorId) : string.Empty,
        0 < _subObjectTypeId && 0 < _subObjectId ? string.Format(", {0} [{1}]", (AvailableObjectType)_subObjectTypeId, _subObjectId) : string.Empty,
        _threshold, _toleratingThreshold);
    }

    #region IDataValidator
    /// <summary>
    /// Id must be positive. An inactive record needs nothing more; an active one also needs a
    /// Threshold of 0 or more (NaN fails) and a ChangeDate other than DateTime.MinValue.
    /// </summary>
    public bool IsDataValid() {
      return 0 < Id &&
             ((!_isActive) || (_isActive && 0 <= _threshold && !_changeDate.Equals(DateTime.MinValue)));
    }
    #endregion // IDataValidator
    #region IBinaryReaderWriter
    /// <summary>
    /// Writes each persisted field under its short key, paired with the default value that Read
    /// also uses.
    /// </summary>
    public override void Write(IDictionary<string, JsonObject> writer) {
      var builder = new JsonSerializationBuilder(writer);
      builder.AddEntry(JsonKeyChangeDate, _changeDate, DateTime.MinValue);
      builder.AddEntry(JsonKeyId, _id, 0);
      builder.AddEntry(JsonKeyIndicatorId, _indicatorId, 0);
      builder.AddEntry(JsonKeyIsActive, _isActive, false);
      builder.AddEntry(JsonKeyMonitorTypeId, _monitorTypeId, (byte)0);
      builder.AddEntry(JsonKeyObjectId, _objectId, 0L);
      builder.AddEntry(JsonKeyObjectTypeId, _objectTypeId, (byte)0);
      builder.AddEntry(JsonKeySubObjectId, _subObjectId, 0);
      builder.AddEntry(JsonKeySubObjectTypeId, _subObjectTypeId, (byte)0);
      builder.AddEntry(JsonKeyPartitionTestReportMetricTypeId, _partitionTestReportMetricTypeId, (short)0);
      builder.AddEntry(JsonKeyReportType, (long)_reportType, 0L);
      builder.AddEntry(JsonKeyThreshold, _threshold, 0.0f);
      builder.AddEntry(JsonKeyToleratingThreshold, _toleratingThreshold, null);
    }

    /// <summary>
    /// Missing keys fall back to the defaults Write passes. Fields are set directly, so the cached
    /// limit is recomputed at the end using the instance's current FrustrationRatio.
    /// </summary>
    public override void Read(IDictionary<string, JsonObject> reader) {
      var deserializer = new JsonDeserializer(reader);
      _changeDate = deserializer.GetDateTime(JsonKeyChangeDate, DateTime.MinValue);
      _id = deserializer.GetInt(JsonKeyId, 0);
      _indicatorId = deserializer.GetInt(JsonKeyIndicatorId, 0);
      _isActive = deserializer.GetBool(JsonKeyIsActive, false);
      _monitorTypeId = deserializer.GetByte(JsonKeyMonitorTypeId, (byte)0);
      _objectId = deserializer.GetLong(JsonKeyObjectId, 0L);
      _objectTypeId = deserializer.GetByte(JsonKeyObjectTypeId, (byte)0);
      _subObjectId = deserializer.GetInt(JsonKeySubObjectId, 0);
      _subObjectTypeId = deserializer.GetByte(JsonKeySubObjectTypeId, (byte)0);
      _partitionTestReportMetricTypeId = deserializer.GetShort(JsonKeyPartitionTestReportMetricTypeId, (short)0);
      _reportType = (AvailablePartitionTestReportType)deserializer.GetByte(JsonKeyReportType, (byte)0);
      _threshold = deserializer.GetFloat(JsonKeyThreshold, 0);
      _toleratingThreshold = deserializer.GetFloatNullable(JsonKeyToleratingThreshold, null);
      UpdateToleratingThresholdToUse();
    }

    /// <summary>
    /// Appends the end-of-record marker after the body; Read expects the marker after
    /// ReadNoEndOfRecord.
    /// </summary>
    public override void Write(BinaryWriter writer) {
      WriteNoEndOfRecord(writer);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    /// <summary>
    /// base.Write writes the version first, and ReadNoEndOfRecord uses it to choose the layout.
    /// Above version 3 the whole object goes out as BSON. Versions 1 to 3 use a fixed binary layout
    /// whose field order must match ReadNoEndOfRecord.
    /// </summary>
    public virtual void WriteNoEndOfRecord(BinaryWriter writer) {
      base.Write(writer);
      var version = Version;
      if (3 < version) {
        JsonObject.WriteBson(this, writer, false, 4);
        return;
      }
      writer.Write(_id);
      writer.Write(_objectTypeId);
      writer.Write(_objectId);
      writer.Write(_monitorTypeId);
      // The legacy layout keeps only the low byte of the metric type; Randomize truncates the same
      // way for versions below 6.
      writer.Write((byte)_partitionTestReportMetricTypeId);
      writer.Write(_isActive);
      writer.Write(_threshold);
      BinaryFileUtility.WriteDateTime(writer, _changeDate);
      // Version 2 adds the nullable tolerating threshold and version 3 the report type byte;
      // indicator and sub-object fields are never part of this layout.
      if (1 < version) {
        BinaryFileUtility.WriteNullable(writer, _toleratingThreshold);
        if (2 < version) {
          writer.Write((byte)_reportType);
        }
      }
    }

    public override void Read(BinaryReader reader) {
      ReadNoEndOfRecord(reader);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public virtual void ReadNoEndOfRecord(BinaryReader reader) {
      base.Read(reader); // version must be successfully read
      var version = Version;
      if (3 < version) {
        JsonObject.ReadBson(this, reader, false);
        return;
      }
      // Legacy fields are read in the exact order WriteNoEndOfRecord writes them.
      _id = reader.ReadInt32();
      _objectTypeId = reader.ReadByte();
      _objectId = reader.ReadInt64();
      _monitorTypeId = reader.ReadByte();
      _partitionTestReportMetricTypeId = reader.ReadByte();
      _isActive = reader.ReadBoolean();
      // Goes through the property, which refreshes the cached limit early; the final call after
      // the optional fields refreshes it again with the tolerating threshold that was read or
      // cleared.
      Threshold = reader.ReadSingle();
      BinaryFileUtility.ReadDateTime(reader, ref _changeDate);
      // Fields absent from older layouts are reset so a reused instance does not keep values from
      // a previous record.
      _indicatorId = 0;
      _reportType = AvailablePartitionTestReportType.None;
      _subObjectId = 0;
      _subObjectTypeId = 0;
      _toleratingThreshold = null;
      if (1 < version) {
        BinaryFileUtility.ReadNullable(reader, out _toleratingThreshold);
        if (2 < version) {
          _reportType = (AvailablePartitionTestReportType)reader.ReadByte();
        }
      }
      UpdateToleratingThresholdToUse();
    }

    /// <summary>
    /// Builds an HTML key/value table for monitoring output. For a division, glimpse site or test,
    /// the object ID row shows what the matching singleton's GetMonitorAnchor returns; other object
    /// types get no ID row.
    /// </summary>
    public override string GetMonitorContent(MonitorFormat format) {
      var html = new HtmlWriter();
      html.TableKeyValueRecord("Version", Version);
      html.TableKeyValueRecord(JsonKeyId, _id);
      html.TableKeyValueRecord("Object-Type", (AvailableObjectType)_objectTypeId);
      switch ((AvailableObjectType)_objectTypeId) {
      case AvailableObjectType.FeederDivision:
        html.TableKeyValueRecord("Division-ID", FeederDivisionSingleton.GetMonitorAnchor(_objectId));
        break;
      case AvailableObjectType.FeederGlimpseSite:
        html.TableKeyValueRecord("Glimpse-Site-ID", FeederGlimpseSiteSingleton.GetMonitorAnchor(_objectId));
        break;
      case AvailableObjectType.FeederTest:
        html.TableKeyValueRecord("Test-ID", FeederTestSingleton.GetMonitorAnchor(_objectId));
        break;
      }
      html.TableKeyValueRecord("Monitor-Type", (AvailableMonitorType)_monitorTypeId);
      html.TableKeyValueRecord("Partition-Test-Report-Metric-Type-ID", (AvailablePartitionTestReportMetricType)_partitionTestReportMetricTypeId);
      if(0 < _indicatorId) {
        html.TableKeyValueRecord("Indicator-ID", FeederCustomTestDataElementJob.Instance.GetMonitorAnchor(_indicatorId));
      }
      // Shown whenever the sub-object type is positive, even with a sub-object ID of 0, whereas
      // GetSubKey and ToString need both to be positive.
      if(0 < _subObjectTypeId) {
        html.TableKeyValueRecord("Sub-Object-Type", (AvailableObjectType)_subObjectTypeId);
        html.TableKeyValueRecord("Sub-Object-ID", _subObjectId);
      }
      html.TableKeyValueRecord("Is-Active?", _isActive);
      // One decimal place with the invariant culture, so 1500 prints as 1500.0.
      html.TableKeyValueRecord("Threshold", _threshold.ToString("f1", CultureInfo.InvariantCulture));
      if (_toleratingThreshold.HasValue) {
        html.TableKeyValueRecord("Tolerating-Threshold", _toleratingThreshold.Value.ToString("f1", CultureInfo.InvariantCulture));
      }
      if(0 < (byte)_reportType) {
        html.TableKeyValueRecord("Report-Type", _reportType);
      }
      html.TableKeyValueRecord("Change-Date (UTC)", _changeDate.GetString(DateTimeUtility.Format.UtcDateMinutesToSeconds));
      return html.ToString();
    }
    #endregion // IBinaryReaderWriter
    #region IEquatable<FeederApdexThreshold>
    /// <summary>
    /// Compares the base data and every persisted field, with the nullable tolerating threshold
    /// going through ObjectUtility.Equals. FrustrationRatio and the cached limit are left out, so
    /// two equal instances with no tolerating threshold can still score differently.
    /// </summary>
    public bool Equals(FeederApdexThreshold other) {
      var value = base.Equals(other) &&
                  _id.Equals(other._id) &&
                  _objectTypeId.Equals(other._objectTypeId) &&
                  _objectId.Equals(other._objectId) &&
                  _monitorTypeId.Equals(other._monitorTypeId) &&
                  _subObjectTypeId.Equals(other._subObjectTypeId) &&
                  _subObjectId.Equals(other._subObjectId) &&
                  _partitionTestReportMetricTypeId.Equals(other._partitionTestReportMetricTypeId) &&
                  _indicatorId.Equals(other._indicatorId) &&
                  _isActive.Equals(other._isActive) &&
                  _threshold.Equals(other._threshold) &&
                  ObjectUtility.Equals(_toleratingThreshold, other._toleratingThreshold) &&
                  _reportType.Equals(other._reportType) &&
                  _changeDate.Equals(other._changeDate);
      return value;
    }
    #endregion // IEquatable<FeederApdexThreshold>
    #region IRandomize
    /// <summary>
    /// The version is drawn first and decides which fields get values, following the binary layout
    /// steps. Above 1 comes an optional tolerating threshold, above 2 a report type, and above 4 an
    /// indicator and sub-object. Fields not reached keep the reset defaults.
    /// </summary>
    public virtual void Randomize(IDictionary<string, RandomizeParameter> parameters) {
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      var version = Version;
      _id = RandomizeUtility.RandomInt(parameters, RandomizeId);
      _objectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeObjectTypeId);
      _objectId = 0;
      if (0 != _objectTypeId) { // Do not assign Object ID in case of Object Type ID = 0 (the entire portal).
        _objectId = RandomizeUtility.RandomInt(parameters, RandomizeObjectId);
      }
      _partitionTestReportMetricTypeId = RandomizeUtility.RandomShort(parameters, RandomizePartitionTestReportMetricTypeId);
      // Below version 6 the metric type is cut to its low byte, matching what the legacy layout
      // can hold.
      if (version < 6) {
        _partitionTestReportMetricTypeId = (byte)_partitionTestReportMetricTypeId;
      }
      _monitorTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMonitorTypeId);
      _isActive = RandomizeUtility.RandomBoolean(parameters, RandomizeIsActive);
      // Goes through the property so the cached limit follows; the tolerating draw below reads the
      // _threshold set here.
      Threshold = RandomizeUtility.RandomInt(parameters, RandomizeThreshold);
      _changeDate = RandomizeUtility.RandomDateTime(parameters, RandomizeChangeDate);
      _indicatorId = 0;
      _reportType = AvailablePartitionTestReportType.None; 
      _subObjectId = 0;
      _subObjectTypeId = 0;
      _toleratingThreshold = null;
      if (1 < version) {
        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasToleratingThreshold)) {
          // Adds the drawn amount to Threshold, so 500 plus a draw of 1200 gives 1700.
          _toleratingThreshold = _threshold + RandomizeUtility.RandomFloat(parameters, RandomizeToleratingThreshold);
        }
        if (2 < version) {
          _reportType = (AvailablePartitionTestReportType)RandomizeUtility.RandomByte(parameters, RandomizeReportType);
          if(4 < version) {
            // An indicator is drawn only for metric type 0, the same case in which GetSubKey keeps
            // the indicator.
            if((int)_partitionTestReportMetricTypeId == 0) {
              _indicatorId = RandomizeUtility.RandomInt(parameters, RandomizeIndicatorId);
            }
            // Only the three report types that GetSubKey groups under WebPageLoad get a sub-object
            // type, and they get a sub-object ID only when that type is Metric.
            switch(_reportType) {
            case AvailablePartitionTestReportType.WebPageLoad:
            case AvailablePartitionTestReportType.VideoWatchPlay:
            case AvailablePartitionTestReportType.VideoDownload:
              _subObjectTypeId = RandomizeUtility.RandomByte(parameters, RandomizeSubObjectTypeId);
              if (_subObjectTypeId == (byte)AvailableObjectType.Metric) {
                _subObjectId = RandomizeUtility.RandomByte(parameters, RandomizeSubObjectId);
              }
              break;
            }
          }
        }
      }
      // The fields above were set directly, so the cached limit is recomputed last.
      UpdateToleratingThresholdToUse();
    }
    #endregion // IRandomize
    #region Generate
    /// <summary>
    /// Returns 1 for values up to and including Threshold, 0.5 up to and including the cached
    /// tolerating limit, and 0 otherwise, including for NaN. With Threshold 500, no tolerating
    /// threshold and ratio 4, the values 400, 1500 and 2500 score 1, 0.5 and 0.
    /// </summary>
    public float GenerateScore(double value) {
      float score = 0;
      if (value <=_threshold) {
        score = 1;
      } else if (value <= _toleratingThresholdToUse) {
        score = 0.5f;
      }
      return score;
    }
    #endregion // Generate
    #region Manage Data
    /// <summary>
    /// An explicit tolerating threshold takes precedence; otherwise the limit is Threshold times
    /// FrustrationRatio. This must run after any change to those three values. If an explicit value
    /// is below Threshold, GenerateScore never returns 0.5.
    /// </summary>
    private void UpdateToleratingThresholdToUse() {
      if (null != _toleratingThreshold) {
        _toleratingThresholdToUse = _toleratingThreshold.Value;
      } else {
        _toleratingThresholdToUse = _threshold * _frustrationRatio;
      }
    }
    #endregion // Manage Data
  }
}
