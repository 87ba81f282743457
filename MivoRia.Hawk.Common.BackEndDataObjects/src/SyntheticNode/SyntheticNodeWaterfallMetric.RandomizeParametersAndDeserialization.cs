#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Text;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Server.Insight;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Common.Shared.SafeRegex;

#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
  /// <summary>
  /// One HTTP request in a waterfall of HTTP requests.
  /// If this request is not the first request in
  /// the waterfall, it is associated with a parent request.
  /// Also, requests can be made by a JavaScript or an HTML element;
  /// if so, each request in the waterfall is associated with its
  /// initiator; that initiator is itself an HTTP request in the waterfall.
  /// </summary>
  public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, ISyntheticNodeInsightData
  {
    #region Randomize Variables

    internal static readonly RandomizeParameter RandomizeVersionFull = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.Version",
      10);
    private static readonly RandomizeParameter RandomizeAssociatedContentZoneId = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.AssociatedContentZoneId",
      100, 999);
    private static readonly RandomizeParameter RandomizeBlockedTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.BlockedTimeMSec",
      0, 100);
    private static readonly RandomizeParameter RandomizeBrowserErrorString = new EnglishStringRandomizeParameter(
      "SyntheticNodeWaterfallMetric.BrowserErrorString",
      RandomizeStringCase.Capitalize,
      4, 8);
    private static readonly RandomizeParameter RandomizeConnectionIndex = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ConnectionIndex",
      1, 10);
    private static readonly RandomizeParameter RandomizeConnectTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ConnectTimeMSec",
      0, 1000);
    private static readonly RandomizeParameter RandomizeContentType = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ContentType",
      "text/html", "image/jpg", "text/css", "text/javascript");
    private static readonly RandomizeParameter RandomizeContentBytes = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ContentBytes",
      0L, 250000L);
    private static readonly RandomizeParameter RandomizeContentBytesDecompressed = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ContentBytesDecompressed",
      0L, 500000L);
    private static readonly RandomizeParameter RandomizeCountAssociatedContentZoneIds = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.CountAssociatedContentZoneIds",
      0L, SyntheticNodeUtility.MaxAssociatedContentZones);
    private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.DnsTimeMSec",
      0, 1000);
    private static readonly RandomizeParameter RandomizeErrorCode = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ErrorCode",
      50010L,
      50011L,
      50009L,
      50014L,
      50005L,
      12017L,
      50200L);
    private static readonly RandomizeParameter RandomizeErrorCodeHttps = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ErrorCodeHttps",
      50010L,
      50011L,
      12037L,
      12170L,
      50009L,
      50014L,
      50005L,
      12017L,
      50200L);
    private static readonly RandomizeParameter RandomizeFlags = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.Flags",
      0L,
      2L,
      1L,
      4L,
      8L,
      5L,
      512L,
      8192L,
      32768L,
      16384L
      );
    private static readonly RandomizeParameter RandomizeHasCookies = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasCookies",
      0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeHasCustomDataElements = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasCustomDataElements",
      0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeHasInitiator = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasInitiator",
      0, 1, 1, 1, 1);
    private static readonly RandomizeParameter RandomizeHasInternetServices = new BooleanRandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasInternetServices",
      60);
    private static readonly RandomizeParameter RandomizeHasParent = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasParent",
      0, 0, 0, 0, 0, 0, 0, 0, 0, 1);
    private static readonly RandomizeParameter RandomizeHasStackMapServices = new BooleanRandomizeParameter(
      "SyntheticNodeWaterfallMetric.HasStackMapServices",
      60);
    private static readonly RandomizeParameter RandomizeHeaderBytes = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.HeaderBytes",
      0, 0x7fffffff);
    private static readonly RandomizeParameter RandomizeIpAddress = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.IpAddress",
      "123.45.67.8", "88.77.66.55", "43.21.9.8", "67.89.1.23", "85.111.222.33");
    private static readonly RandomizeParameter RandomizeInternetServiceId = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.InternetServiceId",
      1, 255);
    private static readonly RandomizeParameter RandomizeInternetServicesCount = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.InternetServicesCount",
      1, 8);
    private static readonly RandomizeParameter RandomizeReceiveTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ReceiveTimeMSec",
      1, 1000);
    private static readonly RandomizeParameter RandomizeReturnCode = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.ReturnCode",
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,  
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,
      200, 200, 200, 200, 200, 200, 200, 200, 200, 200,   
      301, 301, 301, 301, 301, 302, 302, 302, 302, 302,
      401, 404, 500, 
      0);
    private static readonly RandomizeParameter RandomizeHttpRequestHeaders = new EnglishStringRandomizeParameter(
      "SyntheticNodeWaterfallMetric.HttpRequestHeaders",
      32, 128);
    private static readonly RandomizeParameter RandomizeSendTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.SendTimeMSec",
      0, 25); 
    private static readonly RandomizeParameter RandomizeStackMapServicesCount = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.StackMapServicesCount",
      1, 8);
    private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.SslTimeMSec",
      0, 1000);
    private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.WaitTimeMSec",
      1, 500);
    private static readonly RandomizeParameter RandomizeWaterfallIndex = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.WaterfallIndex",
      1, 500);
    private static readonly RandomizeParameter RandomizeWaterfallIndexInitiator = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.WaterfallIndexInitiator",
      0, 100);
    private static readonly RandomizeParameter RandomizeWaterfallIndexParent = new RandomizeParameter(
      "SyntheticNodeWaterfallMetric.WaterfallIndex",
      0, 250);

    #endregion

    #region Regular Expression Variables

    private static readonly Regex RegexIsIgnorableInvalidUrl = new Regex("^https?[:/]+$", System.Text.RegularExpressions.RegexOptions.Compiled);

    #endregion

    #region Methods

    /// <summary>
    /// Checks custom metric for simple feeder object.
    /// </summary>
    /// <param name="customElement">The custom element.</param>
    /// <param name="lines">The lines.</param>
    /// <param name="watchTimeout">The stop watch checking for a timeout.</param>
    /// <returns>True if found.</returns>
    private bool CheckCustomDataMetric(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
    {
      bool isFound = false;
      // Lines are tried in order and the first match wins; later lines are not examined once a
      // metric is added.
      for (int i = 0, count = lines.Length; i < count; ++i)
      {
        string stringMatch = lines[i].Trim();

        double match;
        // isFound is overwritten on each pass, so when the watch stops early the result reflects
        // only the last line checked.
        isFound = customElement.IsMetricMatch(stringMatch, out match);
        if (isFound)
        {
          isFound = AddCustomDataMetric(
            customElement.Id,
            match);
          break;
        }

        // Abort more after a certain time period
        if (null != watchTimeout
        && !watchTimeout.IsRunning())
        {
          break;
        }
      }

      return(isFound);
    }

    /// <summary>
    /// Checks custom metric for insight data.
    /// </summary>
    /// <param name="customElement">The custom element.</param>
    /// <param name="insightResponseData">The insight data.</param>
    /// <returns>True if found.</returns>
    private bool CheckCustomDataMetric(FeederCustomTestDataElementFlyweight customElement, InsightResponseData insightResponseData)
    {
      bool isFound = false;

      double? match = null;
      // Every kind of insight value is widened to double so one AddCustomDataMetric path stores
      // it; a null value or an unlisted type adds nothing.
      switch (customElement.InsightModuleDataType)
      {
        case AvailableInsightModuleDataType.Custom:
          string custom = insightResponseData.GetCustom(customElement.DataFormat);
          double value;
          // A custom value that is missing or is not a number parsed in the current culture is
          // skipped.
          if (null != custom
          && double.TryParse(custom, out value))
          {
            match = value;
          }
          break;
        case AvailableInsightModuleDataType.DiskUsage:
          byte? byteUsage = insightResponseData.GetDiskUsage(customElement.DataFormat);
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.MachineCpuUsage:
          byteUsage = insightResponseData.GetMachineCpuUsage();
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.MachineMemoryUsage:
          byteUsage = insightResponseData.GetMachineMemoryUsage();
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.MachineProcessorCount:
          byteUsage = insightResponseData.GetMachineProcessorCount();
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.MachineUpTime:
          int? intUsage = insightResponseData.GetMachineUpTimeSec();
          if (intUsage != null)
          {
            match = (double)intUsage;
          }
          break;
        case AvailableInsightModuleDataType.ProcessCpuUsage:
          byteUsage = insightResponseData.GetProcessCpuUsage();
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.ProcessIsBuildTypeRelease:
          bool? isRelease = insightResponseData.GetProcessIsBuildTypeRelease();
          if (isRelease != null)
          {
            // A boolean is stored as 1 for a release build and 0 otherwise.
            match = (double)(isRelease.Value ? 1 : 0);
          }
          break;
        case AvailableInsightModuleDataType.ProcessMemoryUsage:
          byteUsage = insightResponseData.GetProcessMemoryUsage();
          if (byteUsage != null)
          {
            match = (double)byteUsage;
          }
          break;
        case AvailableInsightModuleDataType.ProcessUpTime:
          intUsage = insightResponseData.GetProcessUpTimeSec();
          if (intUsage != null)
          {
            match = (double)intUsage;
          }
          break;
        case AvailableInsightModuleDataType.ServerProcessingTime:
          intUsage = insightResponseData.GetServerProcessingTimeMSec();
          if (intUsage != null)
          {
            match = (double)intUsage;
          }
          break;
      } // switch

      if (match != null)
      {
        isFound = AddCustomDataMetric(
          customElement.Id,
          match.Value);
      }

      return isFound;
    }

    /// <summary>
    /// Updates the HTTP response content from binary.
    /// </summary>
    /// <param name="forceUpdateFromBinary"></param>
    public void UpdateHttpResponseContentFromBinary(bool forceUpdateFromBinary = false)
    {
      _httpResponseContent = null;
      if (_httpResponseContentBinary != null)
      {
        if (forceUpdateFromBinary
        || !string.IsNullOrEmpty(_contentType))
        {
          try
          {
            // Without forcing, text is decoded only for a content type the tag utility accepts;
            // binary bodies such as images stay undecoded.
            if (forceUpdateFromBinary
            || TagUtility.IsContentTypeParsable(_contentType))
            {
              // A decoding exception is swallowed and the content falls back to the empty string
              // below.
              _httpResponseContent = UTF8Encoding.UTF8.GetString(_httpResponseContentBinary);
            }
          }
          catch (Exception)
          {
            // Nothing really to do here; leave _httpResponseContent as is
          }
        } // if
      } // if

      // Fill in a blank content in case it is null, so subsequently it won't be updated unnecessarily and cause very high CPU.
      if (_httpResponseContent == null)
      {
        // An empty string rather than null marks the content as already converted, so later calls
        // do not decode the binary again.
        _httpResponseContent = string.Empty;
      }

      // Only a forced update walks the redirect chain; an unforced update refreshes this metric
      // alone.
      if (forceUpdateFromBinary
      && null != _metricRedirect)
      {
        _metricRedirect.UpdateHttpResponseContentFromBinary(true);
      }
    }

    /// <summary>
    /// Adds the associated content zone.
    /// </summary>
    /// <param name="contentZoneId">The content zone id.</param>
    /// <returns>True if added, false if WARNING there are too many to add a new one.</returns>
    private bool AddAssociatedContentZoneId(int contentZoneId)
    {
      int countZoneIds = CountAssociatedContentZoneIds;
      // The list never grows past SyntheticNodeUtility.MaxAssociatedContentZones entries; a
      // request beyond that is refused and returns false.
      bool isPossible = SyntheticNodeUtility.MaxAssociatedContentZones > countZoneIds;
      if (isPossible)
      {
        // Lazy construction; saves memory
        if (countZoneIds == 0)
        {
          _listAssociatedContentZoneIds = new List<int>();
        }

        _listAssociatedContentZoneIds.Add(contentZoneId);
      }

      return isPossible;
    }

    /// <summary>
    /// Clear the content zone IDs.
    /// No need for a property set, as we want lazy construction.
    /// </summary>
    internal void ClearAssociatedContentZoneIds()
    {
      if (null != _listAssociatedContentZoneIds)
      {
        _listAssociatedContentZoneIds.Clear();
      }

      // Clear all associated redirects
      if (null != _metricRedirect)
      {
        _metricRedirect.ClearAssociatedContentZoneIds();
      }
    }

    /// <summary>
    /// Validates the HTTP request headers.
    /// </summary>
    public void ValidateHttpRequestHeaders()
    {
      if(string.IsNullOrEmpty(_httpRequestHeaders))
      {
        return;
      }

      // Drop a leading line that comes before the first colon
      int indexColon = _httpRequestHeaders.IndexOf(':');
      int indexReturn = _httpRequestHeaders.IndexOf('\n');
      if (0 < indexColon)
      {
        if (0 < indexReturn
        && indexReturn < indexColon)
        {
          _httpRequestHeaders = _httpRequestHeaders
            .Substring(indexReturn + 1)
            .Trim();
        }
      }
      // No colon, so probably weird, so no headers
      else
      {
        _httpRequestHeaders = null;
      }
    }

    /// <summary>
    /// Updates the name of the URIs from the name.
    /// </summary>
    /// <returns>True if updated.</returns>
    private bool UpdateNameUri()
    {
      bool isOk = false;
      string nameFull = NameFull;

      // Only do this if we are not cached
      if (!IsCached)
      {
        if (null == this._nameUri)
        {
          if (!string.IsNullOrEmpty(nameFull))
          {
            // A relative or malformed full name leaves _nameUri null and returns false, so a later
            // call tries again.
            isOk = Uri.TryCreate(nameFull, UriKind.Absolute, out _nameUri);
          }
        }
        else
        {
          isOk = true;
        }
      }

      return isOk;
    }

    /// <summary>
    /// Copies the initiator's index and URL so they survive without the object reference; with no
    /// initiator, the copied values are cleared only when allowClear is set.
    /// </summary>
    public void UpdateMetricInitiator(bool allowClear)
    {
      if (null != _metricInitiator)
      {
        _waterfallIndexInitiator = _metricInitiator.WaterfallIndex;
        _initiatorUrl = _metricInitiator.NameFull;
      }
      else if (allowClear)
      {
        _waterfallIndexInitiator = null;
        _initiatorUrl = null;
      }
    }

    /// <summary>
    /// Indicates if the processing was a success;
    /// Optionally ignores response errors, such as a 404.
    /// </summary>
    /// <param name="isFinal">If True, and if there is an error, checks if SSL. </param>
    /// <param name="ignoreResponseErrors"></param>
    /// <param name="ignoreSystemError"></param>
    /// <returns>True if a success; otherwise false if an error.</returns>
    private bool CheckIsLoaded(
      bool isFinal,
      bool ignoreResponseErrors = false,
      bool ignoreSystemError = false)
    {
      // An error code of zero always means loaded; the checks below decide only whether a nonzero
      // error still allows the request to count as loaded.
      bool isLoaded = _errorCode == 0;
      if(!isLoaded)
      {
        // Some sign of a response (content bytes, a return code or a cache hit) is required, and a
        // cancelled request never counts however much arrived.
        bool isLoadMaybe = ((0 < _contentBytes)
          || (0 < _returnCode)
          || IsCached)
          && !IsErrorCancelled(_errorCode);

        isLoaded =
          isLoadMaybe
          && !IsErrorConnection(_errorCode)
          && !IsErrorNoResponse(_errorCode)
          && (!IsResponseError || ignoreResponseErrors)
          && ((!IsErrorObjectContentSystemRequest(_errorCode)) || ignoreSystemError)
          && !IsErrorTimeoutRequest(_errorCode)
          && (!isFinal || !IsErrorSsl(_errorCode))
          ;
      }

      return isLoaded;
    }

    /// <summary>
    /// If there is an HTTP Error Response and there is no error code, it adjusts.
    /// </summary>
    private void AdjustErrorCode()
    {
      bool isResponseError = IsErrorReturnCode(_returnCode);
      bool isIgnorable = IsResponseCodeFailureOK;
      // With no error code yet and a failing return code that is not marked acceptable, 50014 is
      // set so the response failure counts as an error.
      if ((0 == _errorCode)
      && !isIgnorable)
      {
        if (isResponseError)
        {
          _errorCode = 50014;
        }
      }
      else if (((0 != _returnCode)
      && ((_errorCode == 50009)
      || ((_errorCode == 50014) && !isResponseError)))
      || (isIgnorable && IsErrorResponse(_errorCode)))
      {
        _errorCode = 0;
      }
    }

    /// <summary>
    /// Convert any calculated than stored.
    /// </summary>
    /// <param name="context">Context.</param>
    [OnSerializing]
    private void ConvertCalculatedToPropertyValues(StreamingContext context)
    {
      // Calculated values are copied into stored properties just before serialization, so a reader
      // receives them without recomputing.
      SerializedFirstByteTimeMSec = FirstByteTimeMSec;
      SerializedContentTag = TagUtility.GetTagTypeFromTagMetric(this);
    }

    /// <summary>
    /// Fires before deserialization.
    /// </summary>
    /// <param name="context">Context.</param>
    [OnDeserializing]
    public void OnDeserializingSyntheticNodeWaterfall(StreamingContext context)
    {
      OnDeserializingVirtual();
    }

    /// <summary>
    /// Fires before deserialization, for subclasses to override.
    /// </summary>
    protected override void OnDeserializingVirtual()
    {
      // We do not send this by contract; this is an internal implementation member.
      _waterfallIndexParent = 0;
    }

    /// <summary>
    /// Fires after deserialization.
    /// </summary>
    /// <param name="context">Context.</param>
    [OnDeserialized]
    public void OnDeserializedSyntheticNodeWaterfall(StreamingContext context)
    {
      OnDeserializedVirtual();
    }

    /// <summary>
    /// Fires after deserialization, for subclasses to override.
    /// </summary>
    protected override void OnDeserializedVirtual()
    {
      // Error codes are corrected after loading because the stored code may not agree with the
      // return code under the current rules.
      AdjustErrorCode();

      // Fill in these child values
      if(null != _metricRedirect)
      {
        // The redirect gets its parent index from this metric, since that index is not serialized.
        _metricRedirect._waterfallIndexParent = _waterfallIndex;
      }
    } // method

    #endregion
  } // class

  /// <summary>
  /// HTTPS connection information.
  /// </summary>
  [Serializable]
  public class SyntheticNodeConnectionHttpsWaterfallMetric : SyntheticNodeConnectionHttpWaterfallMetric
  {
    #region Member Variables

    /// <summary>
    /// SSL handshake time in milliseconds, added on top of the base load time for secure
    /// connections.
    /// </summary>
    private int _sslTimeMSec;

    #endregion

    #region Properties

    /// <summary>
    /// SSL time in milliseconds.
    /// </summary>
    public int SslTimeMSec
    {
      get { return _sslTimeMSec; }
      set { _sslTimeMSec = value; }
    }

    /// <summary>
    /// Returns total Load Time (milliseconds), which is the base load time plus SSL Time.
    /// </summary>
    public override int LoadTimeMSec
    {
      // Example: a base load time of 120 plus an SSL time of 35 gives a load time of 155.
      get { return base.LoadTimeMSec + _sslTimeMSec; }
    }

    /// <summary>
    /// Size of metric when serialized as Json format.
    /// </summary>
    public override int JsonSize
    {
      get
      {
        // Must stay in step with Write, which appends exactly one extra array element.
        return base.JsonSize + 1; // sslTimeMSec in Json is a single value
      }
    }

    #endregion

    #region Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public SyntheticNodeConnectionHttpsWaterfallMetric()
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the host of the connection.</param>
    public SyntheticNodeConnectionHttpsWaterfallMetric(
      string name)
      : base(name)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the host of the connection.</param>
    /// <param name="connectionIndex">Index of the connection; used to determine blocked time.</param>
    public SyntheticNodeConnectionHttpsWaterfallMetric(
      string name,
      byte connectionIndex)
      : base(name, connectionIndex)
    {
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="name">Name of the host of the connection.</param>
    /// <param name="connectionIndex">Index of the connection; used to determine blocked time.</param>
    /// <param name="address">IP address of metric, if available.</param>
    public SyntheticNodeConnectionHttpsWaterfallMetric(string name, byte connectionIndex, IPAddress address, ushort port)
      : base(name, connectionIndex, address, port)
    {
    }

    /// <summary>
    /// Copy constructor.
    /// </summary>
    /// <param name="copyFrom">Object to copy data from.</param>
    public SyntheticNodeConnectionHttpsWaterfallMetric(SyntheticNodeConnectionHttpsWaterfallMetric copyFrom)
      : base(copyFrom)
    {
      _sslTimeMSec = copyFrom._sslTimeMSec;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Returns a text representation of the current object.
    /// </summary>
    /// <returns>Text representation of the object.</returns>
    public override string ToString()
    {
      var builder = new StringBuilder(base.ToString());

      // State
      if (!IsError)
      {
        // Shown in seconds with three decimals; for example, 1250 ms prints as "ssl-time=1.250".
        // An errored connection leaves it out.
        builder.AppendFormat(CultureInfo.InvariantCulture, ", ssl-time={0:f3}",
          (double)_sslTimeMSec / 1000);
      }

      return builder.ToString();
    }

    /// <summary>
    /// Returns a clone of the current object.
    /// </summary>
    /// <returns>Clone of the current object.</returns>
    public override object Clone()
    {
      return new SyntheticNodeConnectionHttpsWaterfallMetric(this);
    }

    /// <summary>
    /// Serializes metric.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public override void WriteNoEndOfRecord(BinaryWriter writer)
    {
      base.WriteNoEndOfRecord(writer);

      // SslTimeMSec
      writer.Write(_sslTimeMSec);
    }

    /// <summary>
    /// De-serializes metric.
    /// </summary>
    /// <param name="reader">Reader.</param>
    public override void ReadNoEndOfRecord(BinaryReader reader)
    {
      base.ReadNoEndOfRecord(reader);

      // SslTimeMSec
      _sslTimeMSec = reader.ReadInt32();
    }

    /// <summary>
    /// Writes metric in Json format.
    /// </summary>
    /// <param name="writer">Writer.</param>
    public override void Write(out JsonObject writer)
    {
      base.Write(out writer);

      var writerArray = writer.ArrayObject;
      
      // SslTimeMSec
      writerArray.Add(new JsonObject((long)_sslTimeMSec));
    }

    /// <summary>
    /// Reads metric in Json format.
    /// </summary>
    /// <param name="reader">Reader.</param>
    /// <param name="index">Start index to read from.</param>
    public override void Read(JsonObject reader, ref int index)
    {
      base.Read(reader, ref index);

      var readerArray = reader.ArrayObject;
      
      // SslTimeMSec
      _sslTimeMSec = (int)readerArray[index++].IntegerObject;
    }

    #endregion
  } // class
} // namespace
