using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;

using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.BackEndDataObjects.Measurements;

using MivoRia.Hawk.Common.Interfaces.DataObjects;

using JsonDictionary = System.Collections.Generic.Dictionary<string, MivoRia.Common.Core.IO.JsonObject>;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
  /// <summary>
  /// A real-user single-object request (one URL fetched by an endpoint or mobile agent): the
  /// URL, the network error or HTTP status, the timings and the agent's own browser, device and
  /// OS ids. The static IsError* predicates classify the network errors for all RUM records.
  /// </summary>
  [Serializable]
  [DataContract]
  public class GlimpseSingleObjectRecord : BaseVersionedData, ICloneable, IComparable<GlimpseSingleObjectRecord>, IEquatable<IGlimpseEndpointRecord>, IEquatable<GlimpseSingleObjectRecord>, IGlimpseEndpointRecord, IUserAgentData
  {
    public const byte CurrentVersionValue = 1;
    public const string ClassName = "GlimpseSingleObjectRecord";
    /// <summary>
    /// These are the keys under which callers pass overrides in the Randomize parameters.
    /// </summary>
    public const string RandomizeVersionKey = ClassName + ".Version";
    public const string RandomizeTimeMSecKey = ClassName + ".TimeMSec";

    /// <summary>
    /// The JSON keys are short wire names; renaming any of them breaks reading JSON written
    /// earlier.
    /// </summary>
    private const string JsonKeyUrl = "url";
    private const string JsonKeyError = "ec";
    private const string JsonKeyStatusCode = "sc";
    private const string JsonKeyAddress = "ip";
    private const string JsonKeyDnsTimeMSec = "dns";
    private const string JsonKeyConnectTimeMSec = "con";
    private const string JsonKeySslTimeMSec = "ssl";
    private const string JsonKeyFirstByteTimeMSec = "fb";
    private const string JsonKeyTotalTimeMSec = "tt";
    private const string JsonKeyContentSize = "sz";
    private const string JsonKeyBrowserTypeId = "bt";
    private const string JsonKeyBrowserMajorVersion = "bv";
    private const string JsonKeyOperatingSystemTypeId = "ot";
    private const string JsonKeyOperatingSystemMajorVersion = "ov";
    private const string JsonKeyMobileBrandTypeId = "mb";
    private const string JsonKeyMobileDeviceTypeId = "md";
    private const string JsonKeyMobileDeviceMajorVersion = "mv";

    static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter(RandomizeVersionKey, CurrentVersionValue);
    /// <summary>
    /// Randomize takes the total time from this range, 1 to 2000.
    /// </summary>
    static readonly RandomizeParameter RandomizeTimeMSec = new RandomizeParameter(RandomizeTimeMSecKey, 1, 2000);

    private GlimpseDetailsRecord _detailsRecord;
    private string _fullUrl;
    /// <summary>
    /// The FullUrl setter keeps this in step with _fullUrl, so the URL must always be assigned
    /// through the property.
    /// </summary>
    private ulong _urlHashDJB2;

    public GlimpseSingleObjectRecord()
    {
    }

    public GlimpseSingleObjectRecord(GlimpseDetailsRecord detailsRecord)
    {
      _detailsRecord = detailsRecord;
    }

    /// <summary>
    /// The clone shares the details record.
    /// </summary>
    public GlimpseSingleObjectRecord(GlimpseDetailsRecord detailsRecord, GlimpseSingleObjectRecord copyFrom)
      : base(copyFrom)
    {
      _detailsRecord = detailsRecord;
      // The URL is assigned through the property so the hash is recomputed for the clone.
      FullUrl = copyFrom._fullUrl;
      Error = copyFrom.Error;
      StatusCode = copyFrom.StatusCode;
      Address = copyFrom.Address;
      DnsTimeMSec = copyFrom.DnsTimeMSec;
      ConnectTimeMSec = copyFrom.ConnectTimeMSec;
      SslTimeMSec = copyFrom.SslTimeMSec;
      FirstByteTimeMSec = copyFrom.FirstByteTimeMSec;
      TotalTimeMSec = copyFrom.TotalTimeMSec;
      ContentSize = copyFrom.ContentSize;
      BrowserTypeId = copyFrom.BrowserTypeId;
      BrowserMajorVersion = copyFrom.BrowserMajorVersion;
      OperatingSystemTypeId = copyFrom.OperatingSystemTypeId;
      OperatingSystemMajorVersion = copyFrom.OperatingSystemMajorVersion;
      MobileBrandTypeId = copyFrom.MobileBrandTypeId;
      MobileDeviceTypeId = copyFrom.MobileDeviceTypeId;
      MobileDeviceMajorVersion = copyFrom.MobileDeviceMajorVersion;
    }

    #region Properties

    public override byte CurrentVersion => CurrentVersionValue;

    [DataMember]
    public string FullUrl
    {
      get => _fullUrl;
      set
      {
        _fullUrl = value;
        // A null or empty URL hashes to 0.
        _urlHashDJB2 = string.IsNullOrEmpty(value) ? 0UL : HashUtility.DJB2_64(value);
      }
    }

    [DataMember]
    public AvailableRealUserWebNetworkError Error { get; set; }

    [DataMember]
    public ushort StatusCode { get; set; }

    [DataMember]
    public IPAddressStruct? Address { get; set; }

    [DataMember]
    public int? DnsTimeMSec { get; set; }

    [DataMember]
    public int? ConnectTimeMSec { get; set; }

    [DataMember]
    public int? SslTimeMSec { get; set; }

    [DataMember]
    public int? FirstByteTimeMSec { get; set; }

    [DataMember]
    public int? TotalTimeMSec { get; set; }

    [DataMember]
    public int? ContentSize { get; set; }

    [DataMember]
    public byte BrowserTypeId { get; set; }

    [DataMember]
    public byte BrowserMajorVersion { get; set; }

    [DataMember]
    public byte OperatingSystemTypeId { get; set; }

    [DataMember]
    public byte OperatingSystemMajorVersion { get; set; }

    [DataMember]
    public byte MobileBrandTypeId { get; set; }

    [DataMember]
    public byte MobileDeviceTypeId { get; set; }

    [DataMember]
    public ushort? MobileDeviceMajorVersion { get; set; }

    public GlimpseDetailsRecord DetailsRecord { get => _detailsRecord; set => _detailsRecord = value; }

    public int ErrorCodeValue => (int)Error;

    /// <summary>
    /// An HTTP status of 400 or above without a network error counts as a response error.
    /// </summary>
    public AvailableSyntheticErrorType ErrorType
    {
      get
      {
        // Without a network error, a status of 400 or above gives ErrorResponse, e.g. 404; 399 or
        // 0 gives None. With a network error, the status is not consulted.
        if (Error == AvailableRealUserWebNetworkError.None)
          return 400 <= StatusCode ? AvailableSyntheticErrorType.ErrorResponse : AvailableSyntheticErrorType.None;
        // The first matching set wins, so a code in two sets gets the earlier category.
        if (IsErrorDns(Error)) return AvailableSyntheticErrorType.ErrorDns;
        if (IsErrorConnection(Error)) return AvailableSyntheticErrorType.ErrorConnect;
        if (IsErrorSsl(Error)) return AvailableSyntheticErrorType.ErrorSsl;
        if (IsErrorNoResponse(Error)) return AvailableSyntheticErrorType.ErrorNoResponse;
        if (IsErrorResponse(Error)) return AvailableSyntheticErrorType.ErrorResponse;
        // Timeouts map to ErrorDownload, and the ErrTimeout metric counts exactly these.
        if (IsErrorTimeout(Error)) return AvailableSyntheticErrorType.ErrorDownload;
        if (IsErrorContent(Error)) return AvailableSyntheticErrorType.ErrorTLSCertificate;
        // A code in no set gives Unknown, which HasError counts as an error.
        return AvailableSyntheticErrorType.Unknown;
      }
    }

    public bool HasError => ErrorType != AvailableSyntheticErrorType.None;

    public IPAddressStruct? FinalAddress => Address;

    public string Host => UrlUtility.GetHostFromUrl(_fullUrl);

    /// <summary>
    /// This is 0 without a details record.
    /// </summary>
    public long InstantaneousId => _detailsRecord?.InstantaenousId ?? 0L;

    /// <summary>
    /// Without a details record the monitor type defaults to SyntheticNodeSingleObject.
    /// </summary>
    public AvailableMonitorType MonitorType => _detailsRecord?.MonitorType ?? AvailableMonitorType.SyntheticNodeSingleObject;

    public ulong UrlHashDJB2 => _urlHashDJB2;

    public string Url => _fullUrl;

    public string WebUrl => _fullUrl;

    public bool HasInvalidInput { get; set; }

    public string InvalidDataLabel { get; set; }

    public string LabelPrefix => "single-object";

    public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
    {
      get
      {
        // The record's own keys come first and the details record's follow. A new list is built on
        // each call.
        var list = new List<AvailableLightCustomReportNonDateKey>(SetDimensionKeys);
        list.AddRange(GlimpseDetailsRecord.RegisteredDimensionsStatic);
        return list;
      }
    }

    public List<AvailablePartitionTestReportMetricType> RegisteredMetrics => new List<AvailablePartitionTestReportMetricType>
    {
      AvailablePartitionTestReportMetricType.Avail,
      AvailablePartitionTestReportMetricType.ERR,
      AvailablePartitionTestReportMetricType.ERRC,
      AvailablePartitionTestReportMetricType.ErrC,
      AvailablePartitionTestReportMetricType.ErrConn,
      AvailablePartitionTestReportMetricType.ErrDns,
      AvailablePartitionTestReportMetricType.ErrTimeout,
      AvailablePartitionTestReportMetricType.ErrorTotalCount,
      AvailablePartitionTestReportMetricType.Dns,
      AvailablePartitionTestReportMetricType.Connect,
      AvailablePartitionTestReportMetricType.Ssl,
      AvailablePartitionTestReportMetricType.FirstByte,
      AvailablePartitionTestReportMetricType.Bytes,
      AvailablePartitionTestReportMetricType.ResponseTime,
    };

    /// <summary>
    /// Dimensions this record answers itself; the rest come from the details record.
    /// </summary>
    static readonly HashSet<AvailableLightCustomReportNonDateKey> SetDimensionKeys = new HashSet<AvailableLightCustomReportNonDateKey>
    {
      AvailableLightCustomReportNonDateKey.PostUrl,
      AvailableLightCustomReportNonDateKey.ResourcesDimension,
      AvailableLightCustomReportNonDateKey.HttpStatusCode,
      AvailableLightCustomReportNonDateKey.ErrorType,
      AvailableLightCustomReportNonDateKey.ErrorCode,
      AvailableLightCustomReportNonDateKey.InstantaneousId,
      AvailableLightCustomReportNonDateKey.AgentType,
    };

    #endregion

    #region Error classification

    public static bool IsErrorDns(AvailableRealUserWebNetworkError error)
    {
      switch (error)
      {
        case AvailableRealUserWebNetworkError.DnsUnreachable:
        case AvailableRealUserWebNetworkError.DnsNameNotResolved:
        case AvailableRealUserWebNetworkError.DnsFailed:
        case AvailableRealUserWebNetworkError.DnsAddressChanged:
        case AvailableRealUserWebNetworkError.DnsProtocol:
        case AvailableRealUserWebNetworkError.DnsServer:
          return true;
        default:
          return false;
      }
    }

    public static bool IsErrorConnection(AvailableRealUserWebNetworkError error)
    {
      // The range follows the enum's declaration order. A member inserted between TcpClosed and
      // TcpFailed becomes a connection error.
      return AvailableRealUserWebNetworkError.TcpClosed <= error && error <= AvailableRealUserWebNetworkError.TcpFailed;
    }

    public static bool IsErrorSsl(AvailableRealUserWebNetworkError error)
    {
      // This is a range by declaration order, plus TlsUnrecognizedNameAlert, which lies outside
      // it.
      return (AvailableRealUserWebNetworkError.TlsVersionOrCipherMismatch <= error && error <= AvailableRealUserWebNetworkError.TlsFailed)
             || error == AvailableRealUserWebNetworkError.TlsUnrecognizedNameAlert;
    }

    public static bool IsErrorNoResponse(AvailableRealUserWebNetworkError error)
    {
      return error == AvailableRealUserWebNetworkError.Abandoned
             || error == AvailableRealUserWebNetworkError.HttpResponseInvalidEmpty
             || error == AvailableRealUserWebNetworkError.H2PingFailed;
    }

    public static bool IsErrorResponse(AvailableRealUserWebNetworkError error)
    {
      switch (error)
      {
        case AvailableRealUserWebNetworkError.HttpProtocolError:
        case AvailableRealUserWebNetworkError.HttpResponseInvalid:
        case AvailableRealUserWebNetworkError.HttpResponseRedirectLoop:
        case AvailableRealUserWebNetworkError.HttpFailed:
        case AvailableRealUserWebNetworkError.HttpError:
        case AvailableRealUserWebNetworkError.H2ProtocolError:
        case AvailableRealUserWebNetworkError.H3ProtocolError:
          return true;
        default:
          // This is also a range by declaration order, from the content-length mismatch to
          // multiple Content-Length headers.
          return AvailableRealUserWebNetworkError.HttpResponseInvalidContentLengthMismatch <= error && error <= AvailableRealUserWebNetworkError.HttpResponseHeadersMultipleContentLength;
      }
    }

    public static bool IsErrorTimeout(AvailableRealUserWebNetworkError error)
    {
      return error == AvailableRealUserWebNetworkError.TcpTimedOut
             || error == AvailableRealUserWebNetworkError.DnsTimedOut
             || error == AvailableRealUserWebNetworkError.HttpTimedOut
             || error == AvailableRealUserWebNetworkError.FtpTimeout;
    }

    public static bool IsErrorContent(AvailableRealUserWebNetworkError error)
    {
      return error == AvailableRealUserWebNetworkError.UnspecifiedPageLoadError
             || error == AvailableRealUserWebNetworkError.Internal
             || (AvailableRealUserWebNetworkError.FtpResponse <= error && error != AvailableRealUserWebNetworkError.FtpTimeout);
    }

    #endregion

    #region Methods

    public object Clone()
    {
      return new GlimpseSingleObjectRecord(_detailsRecord, this);
    }

    public int CompareTo(object other)
    {
      // Anything that is not a record, null included, compares as less (-1).
      return other is GlimpseSingleObjectRecord record ? CompareTo(record) : -1;
    }

    /// <summary>
    /// Orders by URL (ordinal), then by total time.
    /// </summary>
    public int CompareTo(GlimpseSingleObjectRecord other)
    {
      int result = string.CompareOrdinal(_fullUrl, other._fullUrl);
      // CompareOrdinal puts a null URL before any URL, and Nullable.Compare puts a null total time
      // first. Example: same URL, null before 120.
      return result != 0 ? result : Nullable.Compare(TotalTimeMSec, other.TotalTimeMSec);
    }

    public void Clear()
    {
      HasInvalidInput = false;
      FullUrl = null;
      Error = AvailableRealUserWebNetworkError.None;
      StatusCode = 0;
      Address = null;
      DnsTimeMSec = ConnectTimeMSec = SslTimeMSec = FirstByteTimeMSec = TotalTimeMSec = ContentSize = null;
      BrowserTypeId = BrowserMajorVersion = OperatingSystemTypeId = OperatingSystemMajorVersion = MobileBrandTypeId = MobileDeviceTypeId = 0;
      MobileDeviceMajorVersion = null;
    }

    public void PrepareForCache()
    {
      //nothing to do
    }

    public bool Equals(IGlimpseEndpointRecord other)
    {
      return other is GlimpseSingleObjectRecord record && Equals(record);
    }

    public bool Equals(GlimpseSingleObjectRecord other)
    {
      // The URL comparison is ordinal and case-sensitive. The details record, HasInvalidInput and
      // InvalidDataLabel are not compared.
      return other != null
             && base.Equals(other)
             && string.Equals(_fullUrl, other._fullUrl, StringComparison.Ordinal)
             && Error == other.Error
             && StatusCode == other.StatusCode
             && Nullable.Equals(Address, other.Address)
             && DnsTimeMSec == other.DnsTimeMSec
             && ConnectTimeMSec == other.ConnectTimeMSec
             && SslTimeMSec == other.SslTimeMSec
             && FirstByteTimeMSec == other.FirstByteTimeMSec
             && TotalTimeMSec == other.TotalTimeMSec
             && ContentSize == other.ContentSize
             && BrowserTypeId == other.BrowserTypeId
             && BrowserMajorVersion == other.BrowserMajorVersion
             && OperatingSystemTypeId == other.OperatingSystemTypeId
             && OperatingSystemMajorVersion == other.OperatingSystemMajorVersion
             && MobileBrandTypeId == other.MobileBrandTypeId
             && MobileDeviceTypeId == other.MobileDeviceTypeId
             && MobileDeviceMajorVersion == other.MobileDeviceMajorVersion;
    }

    public void Randomize(IDictionary<string, RandomizeParameter> parameters)
    {
      // Clear runs first so fields not set below are null or 0: SSL time, address and agent ids.
      Clear();
      Version = RandomizeUtility.RandomByte(parameters, RandomizeVersion);
      int time = RandomizeUtility.RandomInt(parameters, RandomizeTimeMSec);
      FullUrl = "http://www.example.com/object/" + time + ".png";
      StatusCode = 200;
      // The timings are derived by integer division. Time 1000 gives DNS 100, connect 125, first
      // byte 500 and size 10000; time 7 gives 0, 0, 3 and 70.
      DnsTimeMSec = time / 10;
      ConnectTimeMSec = time / 8;
      FirstByteTimeMSec = time / 2;
      TotalTimeMSec = time;
      ContentSize = time * 10;
    }

    public IInvalidInput GetFirstInvalidInputData()
    {
      return HasInvalidInput ? this : null;
    }

    #endregion

    #region Serialization

    /// <summary>
    /// The field order must match Read exactly.
    /// </summary>
    public override void Write(BinaryWriter writer)
    {
      base.Write(writer);
      BinaryFileUtility.WriteVarString2(writer, _fullUrl);
      // The error is stored in one byte and cast back in Read, so only codes 0 to 255 round-trip.
      writer.Write((byte)Error);
      writer.Write(StatusCode);
      BinaryFileUtility.WriteNullableIPAddress(writer, Address);
      BinaryFileUtility.WriteNullable(writer, DnsTimeMSec);
      BinaryFileUtility.WriteNullable(writer, ConnectTimeMSec);
      BinaryFileUtility.WriteNullable(writer, SslTimeMSec);
      BinaryFileUtility.WriteNullable(writer, FirstByteTimeMSec);
      BinaryFileUtility.WriteNullable(writer, TotalTimeMSec);
      BinaryFileUtility.WriteNullable(writer, ContentSize);
      writer.Write(BrowserTypeId);
      writer.Write(BrowserMajorVersion);
      writer.Write(OperatingSystemTypeId);
      writer.Write(OperatingSystemMajorVersion);
      writer.Write(MobileBrandTypeId);
      writer.Write(MobileDeviceTypeId);
      BinaryFileUtility.WriteNullable(writer, MobileDeviceMajorVersion);
      BinaryFileUtility.WriteEndOfRecord(writer);
    }

    public override void Read(BinaryReader reader)
    {
      base.Read(reader);
      string url = null;
      BinaryFileUtility.ReadVarString2(reader, ref url);
      // The URL is assigned through the property so the hash matches the read URL.
      FullUrl = url;
      Error = (AvailableRealUserWebNetworkError)reader.ReadByte();
      StatusCode = reader.ReadUInt16();
      IPAddressStruct? address = null;
      BinaryFileUtility.ReadNullableIPAddress(reader, ref address);
      Address = address;
      DnsTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
      ConnectTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
      SslTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
      FirstByteTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
      TotalTimeMSec = BinaryFileUtility.ReadNullableInt(reader);
      ContentSize = BinaryFileUtility.ReadNullableInt(reader);
      BrowserTypeId = reader.ReadByte();
      BrowserMajorVersion = reader.ReadByte();
      OperatingSystemTypeId = reader.ReadByte();
      OperatingSystemMajorVersion = reader.ReadByte();
      MobileBrandTypeId = reader.ReadByte();
      MobileDeviceTypeId = reader.ReadByte();
      MobileDeviceMajorVersion = BinaryFileUtility.ReadNullableUShort(reader);
      BinaryFileUtility.ReadEndOfRecord(reader);
    }

    public void Write(out JsonObject writer)
    {
      var jsonDictionary = new JsonDictionary();
      writer = new JsonObject(jsonDictionary);
      Write(jsonDictionary);
    }

    public override void Write(IDictionary<string, JsonObject> writer)
    {
      new JsonSerializationBuilder(writer)
        .AddEntry(JsonKeyUrl, _fullUrl)
        .AddEntry(JsonKeyError, (byte)Error)
        .AddEntry(JsonKeyStatusCode, StatusCode)
        .AddEntry(JsonKeyAddress, Address?.ToString())
        .AddEntry(JsonKeyDnsTimeMSec, DnsTimeMSec)
        .AddEntry(JsonKeyConnectTimeMSec, ConnectTimeMSec)
        .AddEntry(JsonKeySslTimeMSec, SslTimeMSec)
        .AddEntry(JsonKeyFirstByteTimeMSec, FirstByteTimeMSec)
        .AddEntry(JsonKeyTotalTimeMSec, TotalTimeMSec)
        .AddEntry(JsonKeyContentSize, ContentSize)
        .AddEntry(JsonKeyBrowserTypeId, BrowserTypeId)
        .AddEntry(JsonKeyBrowserMajorVersion, BrowserMajorVersion)
        .AddEntry(JsonKeyOperatingSystemTypeId, OperatingSystemTypeId)
        .AddEntry(JsonKeyOperatingSystemMajorVersion, OperatingSystemMajorVersion)
        .AddEntry(JsonKeyMobileBrandTypeId, MobileBrandTypeId)
        .AddEntry(JsonKeyMobileDeviceTypeId, MobileDeviceTypeId)
        .AddEntry(JsonKeyMobileDeviceMajorVersion, MobileDeviceMajorVersion);
    }

    public void Read(JsonObject reader)
    {
      reader.ValidateDictionary();
      Read(reader.DictionaryObject, true);
    }

    public override void Read(IDictionary<string, JsonObject> reader)
    {
      Read(reader, true);
    }

    /// <summary>
    /// An address that does not parse is left null.
    /// </summary>
    public void Read(IDictionary<string, JsonObject> reader, bool doClear)
    {
      // With doClear false, HasInvalidInput is kept; every other field Clear resets is assigned
      // below anyway.
      if (doClear)
        Clear();
      var def = new JsonDeserializer(reader);
      FullUrl = def.GetString(JsonKeyUrl);
      // JSON also carries the error as a byte, as the binary form does.
      Error = (AvailableRealUserWebNetworkError)def.GetByte(JsonKeyError);
      StatusCode = (ushort)def.GetInt(JsonKeyStatusCode);
      Address = IPAddressStruct.TryParse(def.GetString(JsonKeyAddress), out IPAddressStruct address) ? address : (IPAddressStruct?)null;
      DnsTimeMSec = def.GetIntNullable(JsonKeyDnsTimeMSec);
      ConnectTimeMSec = def.GetIntNullable(JsonKeyConnectTimeMSec);
      SslTimeMSec = def.GetIntNullable(JsonKeySslTimeMSec);
      FirstByteTimeMSec = def.GetIntNullable(JsonKeyFirstByteTimeMSec);
      TotalTimeMSec = def.GetIntNullable(JsonKeyTotalTimeMSec);
      ContentSize = def.GetIntNullable(JsonKeyContentSize);
      BrowserTypeId = def.GetByte(JsonKeyBrowserTypeId);
      BrowserMajorVersion = def.GetByte(JsonKeyBrowserMajorVersion);
      OperatingSystemTypeId = def.GetByte(JsonKeyOperatingSystemTypeId);
      OperatingSystemMajorVersion = def.GetByte(JsonKeyOperatingSystemMajorVersion);
      MobileBrandTypeId = def.GetByte(JsonKeyMobileBrandTypeId);
      MobileDeviceTypeId = def.GetByte(JsonKeyMobileDeviceTypeId);
      int? mobileDeviceMajorVersion = def.GetIntNullable(JsonKeyMobileDeviceMajorVersion);
      MobileDeviceMajorVersion = mobileDeviceMajorVersion.HasValue ? (ushort)mobileDeviceMajorVersion.Value : (ushort?)null;
    }

    public override string GetMonitorContent(MonitorFormat format)
    {
      var writer = new HtmlWriter();
      writer.TableKeyValueRecord("Url", _fullUrl);
      // The error row is shown only when an error is set, and the address and total time only when
      // present.
      if (Error != AvailableRealUserWebNetworkError.None)
        writer.TableKeyValueRecord("Error", Error.ToString());
      writer.TableKeyValueRecord("Status-Code", StatusCode);
      if (Address.HasValue)
        writer.TableKeyValueRecord("Address", Address.Value.ToString());
      if (TotalTimeMSec.HasValue)
        writer.TableKeyValueRecord("Total-Time-MSec", TotalTimeMSec.Value);
      return writer.ToString();
    }

    #endregion

    #region Aggregation

    public bool AggregateMeasurement(IMeasurement measurement, AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.Avail:
          // Availability is a percentage: 1 of 1 without an error, 0 of 1 with one.
          return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 0 : 1, 1, helperData);
        case AvailablePartitionTestReportMetricType.ERR:
          return GlimpseDetailsRecord.AggregatePercentageMeasurement(measurement, HasError ? 1 : 0, 1, helperData);
        case AvailablePartitionTestReportMetricType.ERRC:
          // ERRC counts every record, error or not.
          return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, true, helperData);
        case AvailablePartitionTestReportMetricType.ErrC:
        case AvailablePartitionTestReportMetricType.ErrorTotalCount:
          // ErrC and ErrorTotalCount both count records with an error.
          return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, HasError, helperData);
        case AvailablePartitionTestReportMetricType.ErrConn:
          return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, ErrorType == AvailableSyntheticErrorType.ErrorConnect, helperData);
        case AvailablePartitionTestReportMetricType.ErrDns:
          return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, ErrorType == AvailableSyntheticErrorType.ErrorDns, helperData);
        case AvailablePartitionTestReportMetricType.ErrTimeout:
          return GlimpseDetailsRecord.IncrementCounterMeasurement(measurement, ErrorType == AvailableSyntheticErrorType.ErrorDownload, helperData);
        default:
          // Timings and size go through GetMetricValue, and a null value is passed on as is.
          return GlimpseDetailsRecord.AggregateMeasurement(measurement, GetMetricValue(metricType, helperData), helperData);
      }
    }

    public double? GetMetricValue(AvailablePartitionTestReportMetricType metricType, ReportAggregationHelperData helperData)
    {
      switch (metricType)
      {
        case AvailablePartitionTestReportMetricType.Avail:
          return HasError ? 0 : 1;
        case AvailablePartitionTestReportMetricType.ERR:
        case AvailablePartitionTestReportMetricType.ErrC:
        case AvailablePartitionTestReportMetricType.ErrorTotalCount:
          return HasError ? 1 : 0;
        case AvailablePartitionTestReportMetricType.ERRC:
          // ERRC is 1 for every record, matching the counter above.
          return 1;
        case AvailablePartitionTestReportMetricType.ErrConn:
          return ErrorType == AvailableSyntheticErrorType.ErrorConnect ? 1 : 0;
        case AvailablePartitionTestReportMetricType.ErrDns:
          return ErrorType == AvailableSyntheticErrorType.ErrorDns ? 1 : 0;
        case AvailablePartitionTestReportMetricType.ErrTimeout:
          return ErrorType == AvailableSyntheticErrorType.ErrorDownload ? 1 : 0;
        case AvailablePartitionTestReportMetricType.Dns:
          return DnsTimeMSec;
        case AvailablePartitionTestReportMetricType.Connect:
          return ConnectTimeMSec;
        case AvailablePartitionTestReportMetricType.Ssl:
          return SslTimeMSec;
        case AvailablePartitionTestReportMetricType.FirstByte:
          return FirstByteTimeMSec;
        case AvailablePartitionTestReportMetricType.Bytes:
          return ContentSize;
        case AvailablePartitionTestReportMetricType.ResponseTime:
          return TotalTimeMSec;
        default:
          return null;
      }
    }

    public object GetDimensionKey(FeederAlertGroupItemFilter filter, FeederAlertGroupItemFilter.GenerateObjectDelegate delGenerateObject)
    {
      switch (filter.FilterType)
      {
        case AvailableLightCustomReportNonDateKey.PostUrl:
          return _fullUrl;
        case AvailableLightCustomReportNonDateKey.ResourcesDimension:
          return Host;
        case AvailableLightCustomReportNonDateKey.HttpStatusCode:
          return StatusCode;
        case AvailableLightCustomReportNonDateKey.ErrorType:
          return (byte)ErrorType;
        case AvailableLightCustomReportNonDateKey.ErrorCode:
          return GlimpseDetailsRecord.GetErrorCodeDimensionString(MonitorType, ErrorCodeValue);
        case AvailableLightCustomReportNonDateKey.InstantaneousId:
          long instantaneousId = InstantaneousId;
          // An id of 0, or a missing details record, gives null, so such records are not grouped
          // under 0.
          return 0 < instantaneousId ? instantaneousId : null;
        case AvailableLightCustomReportNonDateKey.AgentType:
          return (byte)MonitorType;
        default:
          // Null when there is no details record.
          return _detailsRecord?.GetDimensionKey(filter, delGenerateObject, false);
      }
    }

    #endregion
  }
}
