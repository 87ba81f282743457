/*
 * Builds string keys and tracing ids for synthetic test runs, creates the concrete results-data
 * and raw-data objects that match a monitor type, encodes screenshots as JPEG into capture data,
 * and copies changed configuration parameter values into static settings of the class. Several
 * public members only forward to SyntheticUtility. For images, InitializeJpegImageCodec is meant
 * to run before SaveJpegImage so the quality-configured encoder is used; without it the default
 * JPEG format applies. SaveImageCapture adds each encoded frame to both a CaptureFileData and a
 * screenshot results object, and FinalizeFilmStripData later trims those two lists against the
 * test's total time, relying on them staying index-aligned.
 */
using MivoRia.Common.Core.Extensions;
using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using BackEndDataObjectsEODCommon = MivoRia.Hawk.Common.BackEndDataObjects.Common;
using BackEndDataObjectsEODSynthetic = MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using BackEndDataObjectsEODRealUser = MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using BackEndDataObjectsEODBgp = MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.CaptureServer;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
  /// <summary>
  ///   SyntheticNode utility class.
  /// </summary>
  public static partial class SyntheticNodeUtility
  {
    #region Public Static Emthods

    
    /// <summary>
    /// Key is the report timestamp as a 14-digit yyyyMMddHHmmss string, a comma, then the location
    /// id, e.g. location 42 gives "&lt;14 digits&gt;,42". Invariant culture keeps the number
    /// formatting independent of the thread's culture, so the same inputs always produce the same
    /// key.
    /// </summary>
    public static string GetKeyScheduleWindowNode(DateTime reportTimestamp, int syntheticLocationId) {
      return string.Format(CultureInfo.InvariantCulture, "{0},{1}",
          DateTimeUtility.GetString(reportTimestamp, DateTimeUtility.Format.yyyyMMddHHmmss), syntheticLocationId);
    }

    /// <summary>
    ///   SyntheticNode
    ///   Get Test ID with a data type used to key SyntheticNode Test Results.
    /// </summary>
    /// <param name="id"></param>
    /// <param name="isInstantaneous"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetTestKey(long id, bool isInstantaneous) {
      // Forwards unchanged to SyntheticUtility, which owns the key format; the scheduled and
      // instantaneous variants below forward the same way.
      return SyntheticUtility.GetTestKey(id, isInstantaneous);
    }

    /// <summary>
    ///   SyntheticNode
    ///   Get a test key for a scheduled test type.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetTestKeyScheduled(long id) {
      return SyntheticUtility.GetTestKeyScheduled(id);
    }

    /// <summary>
    ///   SyntheticNode
    ///   Get a test key for an instantaneous test type.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetTestKeyInstantaneous(long id) {
      return SyntheticUtility.GetTestKeyInstantaneous(id);
    }

    #endregion

    #region Regex And Tracing

    /// <summary>
    /// Each call returns a new StopWatch built from the Insight regex timeout field, so every regex
    /// evaluation gets its own independent timer rather than a shared one.
    /// </summary>
    public static StopWatch CreateRegexStopWatchInsight() => new StopWatch(_regexTimeoutMSecInsight, true);

    /// <summary>
    /// Same as the Insight variant but sized by the ZoneHost regex timeout field.
    /// </summary>
    public static StopWatch CreateRegexStopWatchZoneHost() => new StopWatch(_regexTimeoutMSecZoneHost, true);

    /// <summary>
    ///   Calculates the "Rating" for the SyntheticNode Net Easy Tests
    /// </summary>
    /// <param name="packetLossPct"></param>
    /// <param name="roundTripTime"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static double CalculateSyntheticExperienceScoreForNetworkTests(double? packetLossPct, double? roundTripTime) {
      // Pure forwarder; the rating formula and its handling of null loss or round-trip values live
      // in SyntheticUtility.
      return SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(packetLossPct, roundTripTime);
    }

    /// <summary>
    /// Scheduled-run id: "S", test id, location id, numeric monitor type and the window time in
    /// yyyyMMddTHHmmss form, joined by dashes. E.g. test 123, location 7, monitor value 3 gives
    /// "S123-7-3-&lt;stamp&gt;". The enum is cast to int so the id carries its number, not its
    /// name.
    /// </summary>
    public static string GetTracingId(
        long testId,
        int syntheticLocationId,
        AvailableMonitorType monitorType,
        DateTime reportWindowTime) {
      return string.Format(
          "S{0}-{1}-{2}-{3}",
          testId,
          syntheticLocationId,
          (int)monitorType,
          DateTimeUtility.GetString(reportWindowTime, DateTimeUtility.Format.yyyyMMddTHHmmss));
    }

    /// <summary>
    /// Instant-run id has only "I", the instant test id and the numeric monitor type, e.g. test 55
    /// with monitor value 11 gives "I55-11"; the S/I prefix keeps scheduled and instant ids apart.
    /// </summary>
    public static string GetTracingId(long instantTestId, AvailableMonitorType monitorType) {
      return string.Format(
          "I{0}-{1}",
          instantTestId,
          (int)monitorType);
    }

    #endregion


    /// <summary>
    ///   Create all possible test result objects based upon the monitor-type-id. When adding a new test type that requires
    ///   "binary data capture" results, a new test type result class must be added to this factory method.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <returns>
    ///   IResultsData of <see cref="TestObjectType.ResultsHeader" /> the object is a real concrete class based upon the
    ///   monitor type
    /// </returns>
    public static MivoRia.Hawk.Common.BackEndDataObjects.Common.IResultsData CreateTestResultsData(AvailableMonitorType monitorType) {
      // Every case assigns a new object and the default throws, so the method never returns null
      // and each call hands back a fresh instance.
      BackEndDataObjectsEODCommon.IResultsData resultsData;

      // Several monitor types share one results class; the grouped case labels decide which
      // concrete class parses a given type's data, so adding a monitor type means adding it to the
      // right group here.
      switch (monitorType) {
        case AvailableMonitorType.BgpPeerStatus:
          resultsData = new BackEndDataObjectsEODBgp.BgpPeerStatusResultsData();
          break;

        case AvailableMonitorType.GlimpseUser:
          resultsData = new BackEndDataObjectsEODRealUser.GlimpseTestResultsData();
          break;

        case AvailableMonitorType.Mobile:
        case AvailableMonitorType.SyntheticNodeBrowser:
        case AvailableMonitorType.SyntheticNodeBrowserBGPrioritized:
        case AvailableMonitorType.SyntheticNodeCurlCommand:
        case AvailableMonitorType.SyntheticNodeHAR:
        case AvailableMonitorType.SyntheticNodeBrowserChrome: // the type the node writes for a Chrome test (BrowserResultsJob)
          resultsData = new SyntheticNodeTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeBrowserEmulated:
        case AvailableMonitorType.SyntheticNodeEmulatedScript:
        case AvailableMonitorType.SyntheticNodeJst:
        case AvailableMonitorType.SyntheticNodeTracePath:
        case AvailableMonitorType.SyntheticNodeEmulated: // the type the node writes (snsvctest -monitor=3)
          resultsData = new SyntheticNodeEmulatedTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeFile:
        case AvailableMonitorType.SyntheticNodeHttpWebRequest:
        case AvailableMonitorType.SyntheticNodeUrl:
        case AvailableMonitorType.SyntheticNodeSingleObject: // the type the node writes (snsvctest -monitor=2)
          resultsData = new SyntheticNodeSingleObjectTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeIMap:
          resultsData = new SyntheticNodeIMapTestResultsData();
          break;
        case AvailableMonitorType.SyntheticNodeMQTT:
          resultsData = new SyntheticNodeMqttTestResultsData();
          break;
        case AvailableMonitorType.SyntheticNodeNtp:
          resultsData = new SyntheticNodeNtpTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodePing:
        case AvailableMonitorType.SyntheticNodeIcmpPing:
        case AvailableMonitorType.SyntheticNodeCurlPing:
        case AvailableMonitorType.SyntheticNodePingTcp: // the type the node writes (snsvctest -monitor=11)
          resultsData = new SyntheticNodePingTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeDnsTraceResolveUntilSuccess:
        case AvailableMonitorType.SyntheticNodeRoute:
        case AvailableMonitorType.SyntheticNodeTraceRoute:
        case AvailableMonitorType.SyntheticNodeIcmpTraceRoute:
          resultsData = new SyntheticNodeTraceRouteTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeDnsTrace:
        case AvailableMonitorType.DNS:
        case AvailableMonitorType.SyntheticNodeDns:
        case AvailableMonitorType.SyntheticNodeDnsDirect: // the type the node writes (snsvctest -monitor=13)
          resultsData = new SyntheticNodeDnsTraceTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeFtp:
        case AvailableMonitorType.SyntheticNodeCurlFtp:
          resultsData = new SyntheticNodeFtpTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeTelnet:
        case AvailableMonitorType.SyntheticNodeTelnetNoLogin:
        case AvailableMonitorType.SyntheticNodePortTcp: // the type the node writes (snsvctest -monitor=15)
          resultsData = new SyntheticNodePortTcpTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeSmtp:
          resultsData = new SyntheticNodeSmtpTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeSsh:
        case AvailableMonitorType.SyntheticNodeCurlSftp:
          // The only constructor here that receives the monitor type, since SSH and curl SFTP
          // share this class and it is told which of the two it holds.
          resultsData = new SyntheticNodeSshTestResultsData(monitorType);
          break;

        case AvailableMonitorType.SyntheticNodeSsl:
          resultsData = new SyntheticNodeSslTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeStreaming:
          resultsData = new SyntheticNodeStreamingTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeWebSocket:
          resultsData = new SyntheticNodeWebSocketTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeWifi:
          resultsData = new SyntheticNodeWifiTestResultsData();
          break;

        case AvailableMonitorType.SyntheticNodeWifiWalk:
        case AvailableMonitorType.SyntheticNodeWifiTraceRoute:
          // Both Wi-Fi walk and Wi-Fi trace-route results use the results class from the Bgp
          // namespace.
          resultsData = new BackEndDataObjectsEODBgp.SyntheticNodeBgpTestResultsData();
          break;

        default:
          // An unlisted monitor type is an error rather than a null result; formatting the enum
          // prints its name, or its number if the value is undefined.
          throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture,
              "An invalid monitor-type-id ({0}) was found.", monitorType));
      }

      return resultsData;
    }

    /// <summary>
    /// Table-driven version of CreateTestResultsData: the enum's integer value indexes
    /// _createTestResultsDataDelegates and the stored delegate builds the object. The ref argument
    /// is overwritten only on success; on failure an exception is thrown and the caller's existing
    /// reference is left as it was.
    /// </summary>
    public static void CreateTestResultsDataViaDelegate(ref MivoRia.Hawk.Common.BackEndDataObjects.Common.IResultsData resultsData, AvailableMonitorType monitorType) {
      CreateTestResultsDataDelegate createTestResultsDataDelegate = null;
      var index = (int)monitorType;
      // The bounds check turns a negative or too-large enum value into the same
      // InvalidDataException as an empty slot, instead of an IndexOutOfRangeException.
      if (index >= 0 && index < _createTestResultsDataDelegates.Length) {
        createTestResultsDataDelegate = _createTestResultsDataDelegates[index];
      }

      if (createTestResultsDataDelegate != null) {
        resultsData = createTestResultsDataDelegate();
      } else {
        throw new InvalidDataException(string.Format(
            CultureInfo.InvariantCulture, "An invalid monitor-type-id ({0}) was found.", monitorType));
      }
    }

    /// <summary>
    ///   SyntheticNode:
    ///   Create all possible "raw data" objects used to hold the results and debug information during the execution of a
    ///   synthetic test.
    ///   When adding a new test type that requires "binary data capture" results, a new "raw data" class must be added to
    ///   this
    ///   factory method.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <returns>RawData</returns>
    public static BaseSyntheticNodeRawData CreateRawData(AvailableMonitorType monitorType) {
      // Starts null and has no default, so any monitor type without a case returns null instead of
      // throwing. BgpPeerStatus, GlimpseUser and SyntheticNodeBrowserChrome have results classes
      // in CreateTestResultsData but no case here, so callers must check for null.
      BaseSyntheticNodeRawData rawData = null;

      switch (monitorType) {
        case AvailableMonitorType.Mobile:
        case AvailableMonitorType.SyntheticNodeBrowser:
        case AvailableMonitorType.SyntheticNodeBrowserBGPrioritized:
        case AvailableMonitorType.SyntheticNodeCurlCommand:
        case AvailableMonitorType.SyntheticNodeHAR:
          rawData = new SyntheticNodeBrowserRawData();
          break;

        case AvailableMonitorType.DNS:
        case AvailableMonitorType.SyntheticNodeDns:
        case AvailableMonitorType.SyntheticNodeDnsDirect: // the type the node writes (snsvctest -monitor=13)
        case AvailableMonitorType.SyntheticNodeDnsTrace:
          rawData = new SyntheticNodeDnsTraceRawData();
          break;

        case AvailableMonitorType.SyntheticNodeBrowserEmulated:
        case AvailableMonitorType.SyntheticNodeEmulatedScript:
        case AvailableMonitorType.SyntheticNodeJst:
        case AvailableMonitorType.SyntheticNodeTracePath:
        case AvailableMonitorType.SyntheticNodeEmulated: // the type the node writes (snsvctest -monitor=3)
          rawData = new SyntheticNodeEmulatedRawData();
          break;

        case AvailableMonitorType.SyntheticNodeFtp:
        case AvailableMonitorType.SyntheticNodeCurlFtp:
          rawData = new SyntheticNodeFtpRawData();
          break;

        case AvailableMonitorType.SyntheticNodeIMap:
          rawData = new SyntheticNodeIMapRawData();
          break;

        case AvailableMonitorType.SyntheticNodeNtp:
          rawData = new SyntheticNodeNtpRawData();
          break;

        case AvailableMonitorType.SyntheticNodePing:
        case AvailableMonitorType.SyntheticNodeIcmpPing:
        case AvailableMonitorType.SyntheticNodeCurlPing:
        case AvailableMonitorType.SyntheticNodePingTcp: // the type the node writes (snsvctest -monitor=11)
          rawData = new SyntheticNodePingRawData();
          break;

        case AvailableMonitorType.SyntheticNodeTelnet:
        case AvailableMonitorType.SyntheticNodeTelnetNoLogin:
        case AvailableMonitorType.SyntheticNodePortTcp: // the type the node writes (snsvctest -monitor=15)
          rawData = new SyntheticNodePortTcpRawData();
          break;

        case AvailableMonitorType.SyntheticNodeFile:
        case AvailableMonitorType.SyntheticNodeHttpWebRequest:
        case AvailableMonitorType.SyntheticNodeUrl:
        case AvailableMonitorType.SyntheticNodeSingleObject: // the type the node writes (snsvctest -monitor=2)
          rawData = new SyntheticNodeSingleObjectRawData();
          break;

        case AvailableMonitorType.SyntheticNodeDnsTraceResolveUntilSuccess:
        case AvailableMonitorType.SyntheticNodeRoute:
        case AvailableMonitorType.SyntheticNodeTraceRoute:
        case AvailableMonitorType.SyntheticNodeIcmpTraceRoute:
          rawData = new SyntheticNodeTraceRouteRawData();
          break;

        case AvailableMonitorType.SyntheticNodeSmtp:
          rawData = new SyntheticNodeSmtpRawData();
          break;

        case AvailableMonitorType.SyntheticNodeSsh:
        case AvailableMonitorType.SyntheticNodeCurlSftp:
          rawData = new SyntheticNodeSshRawData();
          break;

        case AvailableMonitorType.SyntheticNodeSsl:
          rawData = new SyntheticNodeSslRawData();
          break;

        case AvailableMonitorType.SyntheticNodeStreaming:
          rawData = new SyntheticNodeStreamingRawData();
          break;

        case AvailableMonitorType.SyntheticNodeWebSocket:
          rawData = new SyntheticNodeWebSocketRawData();
          break;

        case AvailableMonitorType.SyntheticNodeMQTT:
          rawData = new SyntheticNodeMqttRawData();
          break;

        case AvailableMonitorType.SyntheticNodeWifi:
          rawData = new SyntheticNodeWifiRawData();
          break;

        case AvailableMonitorType.SyntheticNodeWifiWalk:
        case AvailableMonitorType.SyntheticNodeWifiTraceRoute:
          rawData = new BackEndDataObjectsEODBgp.SyntheticNodeBgpRawData();
          break;
      }

      return rawData;
    }

    /// <summary>
    /// Table-driven version of CreateRawData with the same null-on-miss rule: an out-of-range index
    /// or an empty delegate slot both yield null.
    /// </summary>
    public static BaseSyntheticNodeRawData CreateRawDataViaDelegate(AvailableMonitorType monitorType) {
      var index = (int)monitorType;
      BaseSyntheticNodeRawData rawData = null;

      if (index >= 0 && index < _createRawDataDelegates.Length) {
        var createRawDataDelegate = _createRawDataDelegates[index];

        if (createRawDataDelegate != null) {
          rawData = createRawDataDelegate();
        }
      }

      return rawData;
    }

    /// <summary>
    ///   SyntheticNode utility: get an error string based on error code.
    ///   Special note for DNSTrace, where there could be a success response, but with a DNS dilemma error.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <param name="errorCode"></param>
    /// <param name="error"></param>
    ///         
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static bool TryGetErrorString(AvailableMonitorType monitorType, int errorCode, ref string error) {
      // Forwards to SyntheticUtility; whether error receives a value, and the returned flag, are
      // decided there.
      return SyntheticUtility.TryGetErrorString(monitorType, errorCode, ref error);
    }

    /// <summary>
    ///   SyntheticNodeType, get the display test type.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <param name="testType"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static AvailableDisplayTestType GetDisplayTestType(AvailableMonitorType monitorType, AvailableTestType testType) {
      // Pure forwarder to SyntheticUtility.
      return SyntheticUtility.GetDisplayTestType(monitorType, testType);
    }

    /// <summary>
    ///   SyntheticNode utility: get the description (name) of the monitor type enum.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetMonitorTypeName(AvailableMonitorType monitorType) {
      // Pure forwarder to SyntheticUtility.
      return SyntheticUtility.GetMonitorTypeName(monitorType);
    }

    /// <summary>
    ///   SyntheticNode utility, get the settings acronym for SyntheticGroupType.
    /// </summary>
    /// <param name="syntheticGroupType"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static string GetSyntheticGroupAcronym(SyntheticGroupType syntheticGroupType) {
      // Unlike the forwarders, resolves the acronym locally by using the enum's integer value as
      // an index into SyntheticGroupTypeAcronyms, e.g. value 2 returns the third entry. Values
      // outside the array return "NA".
      string acronym;
      var index = (int)syntheticGroupType;

      if (index >= 0 && index < SyntheticGroupTypeAcronyms.Length) {
        acronym = SyntheticGroupTypeAcronyms[index];
      } else {
        acronym = "NA";
      }

      return acronym;
    }

    /// <summary>
    ///   SyntheticNode utility, convert monitor type to SyntheticGroup.  Best to not allow new AvailableMonitorType to exist
    ///   without updating this matrix.
    /// </summary>
    /// <param name="monitorType"></param>
    /// <returns></returns>
    [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
    public static SyntheticGroupType GetSynthetciGroupType(AvailableMonitorType monitorType) {
      // Looks the monitor type up in SyntheticMonitorToGroup by its integer value; any value
      // beyond the table, or negative, maps to SyntheticGroupType.Other rather than throwing.
      SyntheticGroupType group;
      var index = (int)monitorType;

      if (index >= 0 && index < SyntheticMonitorToGroup.Length) {
        group = SyntheticMonitorToGroup[index];
      } else {
        group = SyntheticGroupType.Other;
      }

      return group;
    }

    /// <summary>
    /// Scans the installed GDI+ encoders for the JPEG one and, when found, builds a single Quality
    /// parameter from _snapshotJpegQuality. If no JPEG encoder exists the encoder fields are left
    /// untouched, and SaveJpegImage then falls back to ImageFormat.Jpeg.
    /// </summary>
    public static void InitializeJpegImageCodec() {
      var encoders = ImageCodecInfo.GetImageEncoders();

      foreach (var ice in encoders) {
        // Ordinal, case-sensitive comparison; the first matching encoder wins and the loop stops.
        if (ice.MimeType.Equals("image/jpeg")) {
          _imageCodecInfoJpeg = ice;
          break;
        }
      }

      if (_imageCodecInfoJpeg != null) {
        _encoderParametersJpeg = new EncoderParameters(1);
        // The quality value is passed as long because that constructor overload produces the
        // 64-bit integer parameter the Quality encoder setting uses.
        _encoderParametersJpeg.Param[0] = new System.Drawing.Imaging.EncoderParameter(Encoder.Quality, (long)_snapshotJpegQuality);
      }
    }

    /// <summary>
    /// Uses the cached encoder and quality parameters when InitializeJpegImageCodec found a JPEG
    /// encoder, otherwise the framework's default JPEG save with default quality.
    /// </summary>
    public static void SaveJpegImage(System.Drawing.Image image, string fileName) {
      if (_imageCodecInfoJpeg != null) {
        image.Save(fileName, _imageCodecInfoJpeg, _encoderParametersJpeg);
      } else {
        image.Save(fileName, ImageFormat.Jpeg);
      }
    }

    /// <summary>
    /// Stream overload with the same encoder-or-fallback rule; SaveImageCapture uses it to encode
    /// into memory.
    /// </summary>
    public static void SaveJpegImage(System.Drawing.Image image, Stream stream) {
      if (_imageCodecInfoJpeg != null) {
        image.Save(stream, _imageCodecInfoJpeg, _encoderParametersJpeg);
      } else {
        image.Save(stream, ImageFormat.Jpeg);
      }
    }

    /// <summary>
    /// Convenience overload that discards the ImageCaptureData produced by the full version.
    /// </summary>
    public static bool SaveImageCapture(
        System.Drawing.Image image,
        MivoRia.Hawk.Common.BackEndDataObjects.Common.IScreenShotResultsData resultsData,
        CaptureFileData captureFileData,
        int timeOffsetMSec,
        bool isFilmStrip,
        bool addFilmStripToCaptureData,
        MivoRia.Common.Interfaces.Core.ILogger log) {
      return SaveImageCapture(
                    image, resultsData, captureFileData, timeOffsetMSec,
                    isFilmStrip, addFilmStripToCaptureData, log,
                    out var imageCaptureData);
    }

    /// <summary>
    ///   Convert an image to a JPEG and insert it into the CaptureFileData.  Create/update a SyntheticNodeSnapshotImageData
    ///   which is a metadata holder for the image capture.
    /// </summary>
    /// <param name="image"></param>
    /// <param name="resultsData"></param>
    /// <param name="captureFileData"></param>
    /// <param name="timeOffsetMSec"></param>
    /// <param name="isFilmStrip"></param>
    /// <param name="addFilmStripToCaptureData"></param>
    /// <param name="log"></param>
    /// <param name="imageCaptureData"></param>
    /// <returns></returns>
    public static bool SaveImageCapture(
        System.Drawing.Image image,
        MivoRia.Hawk.Common.BackEndDataObjects.Common.IScreenShotResultsData resultsData,
        CaptureFileData captureFileData,
        int timeOffsetMSec,
        bool isFilmStrip,
        bool addFilmStripToCaptureData,
        MivoRia.Common.Interfaces.Core.ILogger log,
        out ImageCaptureData imageCaptureData) {
      // Encodes the image to JPEG in memory, wraps the bytes in an ImageCaptureData and records it
      // either as the next film-strip frame or as the final image. Returns false if the capture
      // data rejects a film-strip frame or if anything throws; in the throwing case the out value
      // is null.
      var success = true;
      MemoryStream ms = new MemoryStream();
      imageCaptureData = null;

      try {
        SaveJpegImage(image, ms);
        // The stream starts empty, so its position after saving equals the number of bytes
        // written; the array is sized from it and the stream is rewound before reading them back.
        byte[] imageData = new byte[ms.Position];
        ms.Position = 0;
        ms.Read(imageData, 0, imageData.Length);

        imageCaptureData = new ImageCaptureData();
        imageCaptureData.FormatType = CaptureServerUtility.ImageFormatType.Jpeg;
        imageCaptureData.Width = (ushort)image.Width;
        imageCaptureData.Height = (ushort)image.Height;
        imageCaptureData.ImageData = imageData;

        // A film-strip frame's SubId is the current frame count, so with three frames already
        // stored the new one gets SubId 3, matching its list index.
        if (isFilmStrip) {
          imageCaptureData.SubId = (ushort)captureFileData.CountImageFilmStripCaptureData;
          imageCaptureData.TimeOffsetMSec = timeOffsetMSec;

          // When adding is not requested the frame is built and returned through the out value but
          // stored nowhere, and success stays true.
          if (addFilmStripToCaptureData) {
            // The results object is updated only after the capture data accepts the frame, keeping
            // the two film-strip lists index-aligned as FinalizeFilmStripData requires; a rejected
            // frame is still returned through the out value.
            if (captureFileData.AddImageFilmStripData(imageCaptureData)) {
              resultsData.AddFilmStripImage(ConvertImageCaptureData(imageCaptureData));
            } else {
              success = false;
            }
          }
        } else {
          // The final image is stamped with the test's total time and replaces any earlier final
          // image in both the capture data and the results.
          imageCaptureData.TimeOffsetMSec = resultsData.TotalTimeMSec;
          captureFileData.ImageFinalCaptureData = imageCaptureData;
          var syntheticNodeSnapshotImageData = ConvertImageCaptureData(imageCaptureData);
          resultsData.FinalImage = syntheticNodeSnapshotImageData;
        }
      } catch (Exception ex) {
        // Any failure while encoding or recording clears the out value, marks failure and logs the
        // exception instead of propagating it.
        imageCaptureData = null;
        success = false;
        log.Exception(ex);
      } finally {
        // The memory stream is closed on every path, including after an exception.
        ms.Close();
      }

      return success;
    }

    /// <summary>
    ///   Called during finalize process, after the last webpage has rendered.  Will add one more filmstrip if necessary and
    ///   remove any filmstrips that occured after the webpage was rendered (occurs after idle wait timeout limit hit).
    /// </summary>
    /// <param name="resultsData"></param>
    /// <param name="captureFileData"></param>
    /// <returns></returns>
    public static bool FinalizeFilmStripData(MivoRia.Hawk.Common.BackEndDataObjects.Common.IScreenShotResultsData resultsData, CaptureFileData captureFileData) {
      // Walks film-strip frames from newest to oldest, removing those taken after the test's total
      // time. The newest frame at or after that time is kept or reinserted with its offset clamped
      // to the total. Returns true when no frame reaches the total time, telling the caller a
      // final frame is still needed.
      var totalTimeMSec = resultsData.TotalTimeMSec;
      var countImageFilmStripCaptureData = captureFileData.CountImageFilmStripCaptureData;

      // With no frames at all, the method returns true at once and nothing is changed.
      var addFinalFilmStripImage = countImageFilmStripCaptureData == 0;
      ImageCaptureData imageCaptureDataLast = null;
      ImageCaptureData lastFilmStrip = null;

      if (!addFinalFilmStripImage) {
        for (var j = countImageFilmStripCaptureData - 1; j >= 0; j--) {
          imageCaptureDataLast = captureFileData.ListImageFilmStripCaptureData[j];

          // A frame earlier than the total time ends the walk; it and all older frames are kept.
          if (imageCaptureDataLast.TimeOffsetMSec < totalTimeMSec) {
            break;
          }

          lastFilmStrip = imageCaptureDataLast;

          // A frame exactly at the total time is kept in place and ends the walk.
          if (imageCaptureDataLast.TimeOffsetMSec <= totalTimeMSec) {
            break;
          }

          // A frame later than the total time is removed from both lists at the same index; this
          // assumes both lists hold the same frames in the same order.
          captureFileData.ListImageFilmStripCaptureData.RemoveAt(j);
          countImageFilmStripCaptureData--;

          resultsData.RemoveFilmStripImage(j);
        }

        if (lastFilmStrip != null) {
          // Example: total 5000 with frames at 1000, 4000, 6000 and 7000. The 7000 and 6000 frames
          // are removed, the walk stops at 4000, and the 6000 frame is re-added with offset 5000,
          // leaving 1000, 4000, 5000 and returning false. A frame exactly at the total time was
          // never removed, so it is not added again.
          if (countImageFilmStripCaptureData == 0 || lastFilmStrip.TimeOffsetMSec > totalTimeMSec) {
            // The removed frame object itself is changed and reused, so any other holder of this
            // reference sees the new offset.
            lastFilmStrip.TimeOffsetMSec = totalTimeMSec;
            captureFileData.AddImageFilmStripData(lastFilmStrip);

            resultsData.AddFilmStripImage(ConvertImageCaptureData(lastFilmStrip));
          }
        } else {
          // Reached when even the newest frame is earlier than the total time, so no frame covers
          // the end of the test.
          addFinalFilmStripImage = true;
        }
      }

      // True means the caller should add one more film-strip image at the end.
      return addFinalFilmStripImage;
    }

    /// <summary>
    /// Builds the results-side metadata from the capture's SubId, size and time offset, and keeps a
    /// reference to the same ImageCaptureData rather than a copy, so later changes to it show
    /// through ImageCapture.
    /// </summary>
    public static SyntheticNodeSnapshotImageData ConvertImageCaptureData(ImageCaptureData imageCaptureData) {
      var snapshotImageData =
          new SyntheticNodeSnapshotImageData(imageCaptureData.SubId, imageCaptureData.Height, imageCaptureData.Width, imageCaptureData.TimeOffsetMSec);
      snapshotImageData.ImageCapture = imageCaptureData;

      return snapshotImageData;
    }

    /// <summary>
    /// Each handler below casts the sender to ConfigParameter and copies its typed value into a
    /// static setting; a sender of another type throws InvalidCastException, and the new value
    /// applies from then on to every reader of the setting.
    /// </summary>
    private static void param_OnSetValueAllowChildTooManyBytesErrorToStopTest(object sender, EventArgs e) {
      _allowChildTooManyBytesErrorToStopTest = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueAllowCaptureOnErrorDataForAllTransactionSteps(object sender, EventArgs e) {
      _allowCaptureOnErrorDataForAllTransactionSteps = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueAllowChildTooManyRedirectsToStopTest(object sender, EventArgs e) {
      _allowChildTooManyRedirectsErrorToStopTest = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueMaxTestUrlCancelTimeSec(object sender, EventArgs e) {
      _maxTestUrlCancelTimeSec = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMaxTransactionStepTimeSec(object sender, EventArgs e) {
      _maxTransactionStepTimeSec = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMinRootLoadTimePctToTriggerDebugOnError(object sender, EventArgs e) {
      // Read as a byte, so the stored value is limited to 0 to 255.
      _minRootLoadTimePctToTriggerDebugOnError = ((ConfigParameter)sender).ValueByte;
    }

    private static void param_OnSetValueCleanupOldBrowserTestFilesFreqSec(object sender, EventArgs e) {
      _cleanupOldBrowserTestFilesFreqSec = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueAllowBrowserInstanceToMakeRequests(object sender, EventArgs e) {
      _allowBrowserInstanceToMakeRequests = ((ConfigParameter)sender).ValueBool;
    }

    /// <summary>
    /// Sets a property rather than a private field; LogServerUrl below does the same.
    /// </summary>
    private static void param_OnSetValueScheduleServerUrl(object sender, EventArgs e) {
      ScheduleServerUrl = ((ConfigParameter)sender).ValueString;
    }

    private static void param_OnSetValueMaxTestTimeSec(object sender, EventArgs e) {
      _maxTestTimeSec = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMaxTestUrlTimeSec(object sender, EventArgs e) {
      _maxTestUrlTimeSec = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMaxTestsToRequest(object sender, EventArgs e) {
      _maxTestsToRequest = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMaxUrlsPerDomain(object sender, EventArgs e) {
      _maxUrlsPerDomain = ((ConfigParameter)sender).ValueInt;
    }

    private static void param_OnSetValueMaxUrlsPerTest(object sender, EventArgs e) {
      _maxUrlsPerTest = ((ConfigParameter)sender).ValueInt;
    }
    
    private static void param_OnSetValueLogServerUrl(object sender, EventArgs e) {
      LogServerUrl = ((ConfigParameter)sender).ValueString;
    }

    private static void param_OnSetValueShowWaterfall(object sender, EventArgs e) {
      _showWaterfall = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueShowDetails(object sender, EventArgs e) {
      _showDetails = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueShowPageSpeedDetails(object sender, EventArgs e) {
      _showPageSpeedDetails = ((ConfigParameter)sender).ValueBool;
    }

    private static void param_OnSetValueShowZoneHostProcessingTime(object sender, EventArgs e) {
      // Last of the handlers; like the other Show flags it stores a boolean from the parameter's
      // ValueBool.
      _showZoneHostProcessingTime = ((ConfigParameter)sender).ValueBool;
    }
  }
}
