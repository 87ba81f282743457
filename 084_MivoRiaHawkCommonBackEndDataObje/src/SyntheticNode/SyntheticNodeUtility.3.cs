/*
 * Factory and helper routines for synthetic-node test processing, part of the static
 * SyntheticNodeUtility class. Monitor types are mapped to new results-data and raw-data objects,
 * either through switch statements or through per-type delegate tables indexed by the enum's
 * integer value. Screenshots are encoded as JPEG using a codec and quality parameter that
 * InitializeJpegImageCodec caches in static fields; the save methods read those fields and fall
 * back to the default JPEG encoder when they are unset. Film-strip frames are added to and removed
 * from the capture file data and the results data together, and FinalizeFilmStripData trims both
 * against the test's total time. Configuration-change handlers copy new parameter values into
 * shared static members.
 */
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Interfaces.Core.Utility;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Bgp;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.RealUser;
using MivoRia.Hawk.Common.CaptureServer.Library;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Runtime.Versioning;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    public static partial class SyntheticNodeUtility
    {
        /// <summary>
        /// Forwards unchanged to SyntheticUtility. The other Obsolete wrappers below do the same,
        /// except the two group lookups, which still do their own table lookups.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetTestKeyScheduled(long id)
        {
            return SyntheticUtility.GetTestKeyScheduled(id);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetTestKeyInstantaneous(long id)
        {
            return SyntheticUtility.GetTestKeyInstantaneous(id);
        }

        /// <summary>
        /// Each call returns a new StopWatch built from _regexTimeoutMSecInsight and true. The
        /// ZoneHost variant below differs only in reading _regexTimeoutMSecZoneHost, so the two
        /// timeouts can be set independently.
        /// </summary>
        public static StopWatch CreateRegexStopWatchInsight()
        {
            return new StopWatch(_regexTimeoutMSecInsight, true);
        }

        public static StopWatch CreateRegexStopWatchZoneHost()
        {
            return new StopWatch(_regexTimeoutMSecZoneHost, true);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static double CalculateSyntheticExperienceScoreForNetworkTests(double? packetLossPct, double? roundTripTime)
        {
            return SyntheticUtility.CalculateSyntheticExperienceScoreForNetworkTests(packetLossPct, roundTripTime);
        }

        /// <summary>
        /// Builds a scheduled-test tracing id by joining these parts with hyphens: 'S' followed by
        /// the test id, the location id, the monitor type's numeric value narrowed to byte, and the
        /// report window time formatted as YYMMDD_HHMMSS. For test 42 at location 7, with a monitor
        /// type whose value is 3, the id starts 'S42-7-3-' followed by the formatted time.
        /// </summary>
        public static string GetTracingId(long testId, int syntheticLocationId, AvailableMonitorType monitorType, DateTime reportWindowTime)
        {
            return $"S{testId}-{syntheticLocationId}-{(byte)monitorType}-{reportWindowTime.GetString(DateTimeUtility.Format.YYMMDD_HHMMSS)}";
        }

        /// <summary>
        /// Instant-test variant. The 'I' prefix sets it apart from scheduled ids, and no location
        /// or time is included, so instant test 9 with monitor value 3 yields 'I9-3'.
        /// </summary>
        public static string GetTracingId(long instantTestId, AvailableMonitorType monitorType)
        {
            return $"I{instantTestId}-{(byte)monitorType}";
        }

        /// <summary>
        /// Maps a monitor type to a new, empty results-data object. Several monitor types share one
        /// class; Ping, NetProPing and NetProInstantTestPing, for example, all get ping results.
        /// Any type without a case throws InvalidDataException rather than returning null, which
        /// differs from CreateRawData.
        /// </summary>
        public static IResultsData CreateTestResultsData(AvailableMonitorType monitorType)
        {
            IResultsData resultsData;
            switch (monitorType)
            {
                case AvailableMonitorType.WebAgent:
                case AvailableMonitorType.DocLoad:
                case AvailableMonitorType.DesktopWebAgent:
                    {
                        resultsData = new MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTestResultsData();

                        break;
                    }
                case AvailableMonitorType.WebAgentEmulated:
                case AvailableMonitorType.DocLoadEmulated:
                case AvailableMonitorType.NetProInstantTestEmulated:
                case AvailableMonitorType.NetProInstantWebAgentEmulated:
                case AvailableMonitorType.DesktopWebAgentEmulated:
                    {
                        resultsData = new SyntheticNodeEmulatedTestResultsData();

                        break;
                    }
                case AvailableMonitorType.SingleObject:
                case AvailableMonitorType.FileDownload:
                case AvailableMonitorType.DesktopFileDownload:
                    {
                        resultsData = new SyntheticNodeSingleObjectTestResultsData();

                        break;
                    }
                case AvailableMonitorType.IMap:
                    {
                        resultsData = new SyntheticNodeIMapTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Ntp:
                    {
                        resultsData = new SyntheticNodeNtpTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Ping:
                case AvailableMonitorType.NetProPing:
                case AvailableMonitorType.NetProInstantTestPing:
                    {
                        resultsData = new SyntheticNodePingTestResultsData();

                        break;
                    }
                case AvailableMonitorType.TraceRoute:
                case AvailableMonitorType.NetProTraceRoute:
                case AvailableMonitorType.NetProInstantTestTraceRoute:
                case AvailableMonitorType.OtherInstantTestTraceRoute:
                    {
                        resultsData = new SyntheticNodeTraceRouteTestResultsData();

                        break;
                    }
                case AvailableMonitorType.DnsTrace:
                case AvailableMonitorType.AssociatedContentZone:
                case AvailableMonitorType.NetProDnsTrace:
                    {
                        resultsData = new SyntheticNodeDnsTraceTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Ftp:
                case AvailableMonitorType.CustomScriptFtp:
                    {
                        resultsData = new SyntheticNodeFtpTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Port:
                case AvailableMonitorType.NetProTCP:
                    {
                        resultsData = new SyntheticNodePortTcpTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Smtp:
                    {
                        resultsData = new SyntheticNodeSmtpTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Ssh:
                case AvailableMonitorType.CustomScriptSsh:
                    {
                        // Only this constructor receives the monitor type, which carries into the
                        // object whether the test was Ssh or CustomScriptSsh.
                        resultsData = new SyntheticNodeSshTestResultsData(monitorType);

                        break;
                    }
                case AvailableMonitorType.Ssl:
                    {
                        resultsData = new SyntheticNodeSslTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Streaming:
                    {
                        resultsData = new SyntheticNodeStreamingTestResultsData();

                        break;
                    }
                case AvailableMonitorType.WebSocket:
                    {
                        resultsData = new SyntheticNodeWebSocketTestResultsData();

                        break;
                    }
                case AvailableMonitorType.Mqtt:
                    {
                        resultsData = new SyntheticNodeMqttTestResultsData();

                        break;
                    }
                case AvailableMonitorType.DnsWifiTest:
                    {
                        resultsData = new SyntheticNodeWifiTestResultsData();

                        break;
                    }
                case AvailableMonitorType.NetProBgp:
                case AvailableMonitorType.NetProBgpAnnounceEvents:
                    {
                        resultsData = new SyntheticNodeBgpTestResultsData();

                        break;
                    }
                // Peer status gets BgpPeerStatusResultsData rather than the BGP class used by
                // NetProBgp, and it has no case in CreateRawData.
                case AvailableMonitorType.NetProBgpPeerStatus:
                    {
                        resultsData = new BgpPeerStatusResultsData();

                        break;
                    }
                // Real-user monitoring gets GlimpseTestResultsData and likewise has no raw-data
                // case in CreateRawData.
                case AvailableMonitorType.RealUserMonitoring:
                    resultsData = new GlimpseTestResultsData();

                    break;
                default:
                    {
                        // The enum is formatted by name when the value is defined and by number
                        // otherwise, so a cast value such as 999 appears as '999' in the message.
                        throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "An invalid monitor-type-id ({0}) was found.", monitorType));
                    }
            }

            return resultsData;
        }

        /// <summary>
        /// Table-driven alternative to CreateTestResultsData: the enum's integer value indexes
        /// _createTestResultsDataDelegates, and the delegate found there builds the object. A
        /// negative or too-large value, or an empty slot, throws InvalidDataException. In that case
        /// resultsData keeps whatever the caller passed in, because it is assigned only after a
        /// delegate is found and invoked.
        /// </summary>
        public static void CreateTestResultsDataViaDelegate(ref IResultsData resultsData, AvailableMonitorType monitorType)
        {
            int index = (int)monitorType;
            CreateTestResultsDataDelegate createTestResultsDataDelegate = null;
            // The bounds check comes first, so a value outside the table produces the descriptive
            // exception below instead of IndexOutOfRangeException.
            if (index >= 0 && index < _createTestResultsDataDelegates.Length)
                createTestResultsDataDelegate = _createTestResultsDataDelegates[index];

            if (createTestResultsDataDelegate != null)
                resultsData = createTestResultsDataDelegate.Invoke();
            else
                throw new InvalidDataException(string.Format(CultureInfo.InvariantCulture, "An invalid monitor-type-id ({0}) was found.", monitorType));
        }

        /// <summary>
        /// Maps a monitor type to a new, empty raw-data object, grouping types as
        /// CreateTestResultsData does. There is no default case: any type without a case here,
        /// NetProBgpPeerStatus and RealUserMonitoring among them, returns null, so callers must
        /// handle null rather than catch an exception.
        /// </summary>
        public static BaseSyntheticNodeRawData CreateRawData(AvailableMonitorType monitorType)
        {
            BaseSyntheticNodeRawData resultsData = null;

            switch (monitorType)
            {
                case AvailableMonitorType.WebAgent:
                case AvailableMonitorType.DocLoad:
                case AvailableMonitorType.DesktopWebAgent:
                    {
                        resultsData = new SyntheticNodeBrowserRawData();

                        break;
                    }
                case AvailableMonitorType.DnsTrace:
                case AvailableMonitorType.NetProDnsTrace:
                case AvailableMonitorType.AssociatedContentZone:
                    {
                        resultsData = new SyntheticNodeDnsTraceRawData();

                        break;
                    }
                case AvailableMonitorType.WebAgentEmulated:
                case AvailableMonitorType.DocLoadEmulated:
                case AvailableMonitorType.NetProInstantTestEmulated:
                case AvailableMonitorType.NetProInstantWebAgentEmulated:
                case AvailableMonitorType.DesktopWebAgentEmulated:
                    {
                        resultsData = new SyntheticNodeEmulatedRawData();

                        break;
                    }
                case AvailableMonitorType.Ftp:
                case AvailableMonitorType.CustomScriptFtp:
                    {
                        resultsData = new SyntheticNodeFtpRawData();

                        break;
                    }
                case AvailableMonitorType.IMap:
                    {
                        resultsData = new SyntheticNodeIMapRawData();

                        break;
                    }
                case AvailableMonitorType.Ntp:
                    {
                        resultsData = new SyntheticNodeNtpRawData();

                        break;
                    }
                case AvailableMonitorType.Ping:
                case AvailableMonitorType.NetProPing:
                case AvailableMonitorType.NetProInstantTestPing:
                    {
                        resultsData = new SyntheticNodePingRawData();

                        break;
                    }
                case AvailableMonitorType.Port:
                case AvailableMonitorType.NetProTCP:
                    {
                        resultsData = new SyntheticNodePortTcpRawData();

                        break;
                    }
                case AvailableMonitorType.SingleObject:
                case AvailableMonitorType.FileDownload:
                case AvailableMonitorType.DesktopFileDownload:
                    {
                        resultsData = new SyntheticNodeSingleObjectRawData();

                        break;
                    }
                case AvailableMonitorType.TraceRoute:
                case AvailableMonitorType.NetProTraceRoute:
                case AvailableMonitorType.NetProInstantTestTraceRoute:
                case AvailableMonitorType.OtherInstantTestTraceRoute:
                    {
                        resultsData = new SyntheticNodeTraceRouteRawData();

                        break;
                    }
                case AvailableMonitorType.Smtp:
                    {
                        resultsData = new SyntheticNodeSmtpRawData();

                        break;
                    }
                case AvailableMonitorType.Ssh:
                case AvailableMonitorType.CustomScriptSsh:
                    {
                        resultsData = new SyntheticNodeSshRawData();

                        break;
                    }
                case AvailableMonitorType.Ssl:
                    {
                        resultsData = new SyntheticNodeSslRawData();

                        break;
                    }
                case AvailableMonitorType.Streaming:
                    {
                        resultsData = new SyntheticNodeStreamingRawData();

                        break;
                    }
                case AvailableMonitorType.WebSocket:
                    {
                        resultsData = new SyntheticNodeWebSocketRawData();

                        break;
                    }
                case AvailableMonitorType.Mqtt:
                    {
                        resultsData = new SyntheticNodeMqttRawData();

                        break;
                    }
                case AvailableMonitorType.DnsWifiTest:
                    {
                        resultsData = new SyntheticNodeWifiRawData();

                        break;
                    }
                case AvailableMonitorType.NetProBgp:
                case AvailableMonitorType.NetProBgpAnnounceEvents:
                    {
                        resultsData = new SyntheticNodeBgpRawData();

                        break;
                    }
            }

            return resultsData;
        }

        /// <summary>
        /// Delegate-table version of CreateRawData. Like the switch version it returns null instead
        /// of throwing, here when the value falls outside _createRawDataDelegates or its slot is
        /// empty.
        /// </summary>
        public static BaseSyntheticNodeRawData CreateRawDataViaDelegate(AvailableMonitorType monitorType)
        {
            BaseSyntheticNodeRawData resultsData = null;
            int index = (int)monitorType;
            if (index >= 0 && index < _createRawDataDelegates.Length)
            {
                CreateRawDataDelegate createRawDataDelegate = _createRawDataDelegates[index];
                if (createRawDataDelegate != null)
                    resultsData = createRawDataDelegate.Invoke();
            }

            return resultsData;
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static bool TryGetErrorString(AvailableMonitorType monitorType, int errorCode, ref string error)
        {
            // The ref string is passed straight through, so whether error changes depends wholly
            // on SyntheticUtility.
            return SyntheticUtility.TryGetErrorString(monitorType, errorCode, ref error);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static AvailableDisplayTestType GetDisplayTestType(AvailableMonitorType monitorType, AvailableTestType testType)
        {
            return SyntheticUtility.GetDisplayTestType(monitorType, testType);
        }

        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetMonitorTypeName(AvailableMonitorType monitorType)
        {
            return SyntheticUtility.GetMonitorTypeName(monitorType);
        }

        /// <summary>
        /// Values outside the table yield 'NA' rather than an exception. With a five-entry table,
        /// for example, both -1 and 5 return 'NA'.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static string GetSyntheticGroupAcronym(SyntheticGroupType syntheticGroupType)
        {
            string syntheticGroupAcronym;
            int index = (int)syntheticGroupType;
            if (index >= 0 && index < SyntheticGroupTypeAcronyms.Length)
                syntheticGroupAcronym = SyntheticGroupTypeAcronyms[index];
            else
                syntheticGroupAcronym = "NA";

            return syntheticGroupAcronym;
        }
        /// <summary>
        /// Uses the same bounds-checked lookup as the acronym method, but indexes
        /// SyntheticMonitorToGroup by monitor type and falls back to SyntheticGroupType.Other.
        /// </summary>
        [Obsolete("Replaced by \"MivoRia.Hawk.Common.Interfaces.DataObjects.SyntheticUtility\"")]
        public static SyntheticGroupType GetSynthetciGroupType(AvailableMonitorType monitorType)
        {
            SyntheticGroupType syntheticGroupType;
            int index = (int)monitorType;
            if (index >= 0 && index < SyntheticMonitorToGroup.Length)
                syntheticGroupType = SyntheticMonitorToGroup[index];
            else
                syntheticGroupType = SyntheticGroupType.Other;

            return syntheticGroupType;
        }

        /// <summary>
        /// Scans the installed GDI+ encoders for the first one whose MIME type equals 'image/jpeg'
        /// exactly (an ordinal, case-sensitive comparison). It caches that encoder together with a
        /// one-entry EncoderParameters holding the quality from _snapshotJpegQuality. It should run
        /// before the SaveJpegImage overloads are used, since they apply this quality only when the
        /// codec field is set. If no encoder matches, both fields keep their previous values.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void InitializeJpegImageCodec()
        {
            ImageCodecInfo[] encoders = ImageCodecInfo.GetImageEncoders();
            foreach (ImageCodecInfo encoderFormat in encoders)
            {
                if (encoderFormat.MimeType.Equals("image/jpeg"))
                {
                    _imageCodecInfoJpeg = encoderFormat;

                    break;
                }
            }

            if (_imageCodecInfoJpeg != null)
            {
                _encoderParametersJpeg = new EncoderParameters(1);
                // Encoder.Quality takes a long value, hence the cast; the parameter array was
                // sized for exactly this one entry.
                _encoderParametersJpeg.Param[0] = new EncoderParameter(Encoder.Quality, (long)_snapshotJpegQuality);
            }
        }

        /// <summary>
        /// Uses the cached codec and quality when InitializeJpegImageCodec found one; otherwise
        /// saves with the default JPEG encoder settings.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void SaveJpegImage(Image image, string fileName)
        {
            if (_imageCodecInfoJpeg != null)
                image.Save(fileName, _imageCodecInfoJpeg, _encoderParametersJpeg);
            else
                image.Save(fileName, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Stream overload with the same fallback; SaveImageCapture uses it to encode into memory.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static void SaveJpegImage(Image image, Stream stream)
        {
            if (_imageCodecInfoJpeg != null)
                image.Save(stream, _imageCodecInfoJpeg, _encoderParametersJpeg);
            else
                image.Save(stream, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Convenience overload that discards the ImageCaptureData produced.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static bool SaveImageCapture(Image image, IScreenShotResultsData resultsData, CaptureFileData captureFileData, int timeOffsetMSec, bool isFilmStrip, bool addFilmStripToCaptureData, ILogger log)
        {
            return SaveImageCapture(image, resultsData, captureFileData, timeOffsetMSec, isFilmStrip, addFilmStripToCaptureData, log, out _);
        }

        /// <summary>
        /// Encodes the image as JPEG in memory and wraps the bytes, with size and timing, in an
        /// ImageCaptureData. A film-strip frame gets the next SubId and the caller's time offset.
        /// It is attached to both captureFileData and resultsData only when
        /// addFilmStripToCaptureData is true; otherwise the caller gets it through the out
        /// parameter. A final image is stamped with the results' total time and stored as both the
        /// capture file's final image and the results' FinalImage. Returns false when the frame is
        /// refused or any exception occurs.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public static bool SaveImageCapture(Image image, IScreenShotResultsData resultsData, CaptureFileData captureFileData, int timeOffsetMSec, bool isFilmStrip, bool addFilmStripToCaptureData, ILogger log, out ImageCaptureData imageCaptureData)
        {
            bool isImageCaptureDataOk = true;

            // The using block disposes the stream even after an exception. The bytes are copied
            // into their own array first, so imageData outlives the stream.
            using (MemoryStream imageStream = new MemoryStream())
            {
                imageCaptureData = null;

                try
                {
                    SaveJpegImage(image, imageStream);

                    // After encoding, the stream position marks the end of the written data, so it
                    // sizes the buffer; the stream is then rewound so the bytes can be copied out.
                    byte[] imageData = new byte[imageStream.Position];
                    imageStream.Position = 0;
                    imageStream.Read(imageData, 0, imageData.Length);

                    imageCaptureData = new ImageCaptureData();
                    imageCaptureData.FormatType = CaptureServerUtility.ImageFormatType.Jpeg;
                    imageCaptureData.Width = (ushort)image.Width;
                    imageCaptureData.Height = (ushort)image.Height;
                    imageCaptureData.ImageData = imageData;

                    if (isFilmStrip)
                    {
                        // SubId is the frame count before this frame is added. Frames added as
                        // they are made are therefore numbered 0, 1, 2 in capture order, and a
                        // frame that is never added does not advance the count.
                        imageCaptureData.SubId = (ushort)captureFileData.CountImageFilmStripCaptureData;
                        imageCaptureData.TimeOffsetMSec = timeOffsetMSec;

                        if (addFilmStripToCaptureData)
                        {
                            // The frame goes into the results only after the capture file accepts
                            // it, which keeps the two film-strip lists in step. A refused frame
                            // makes the method return false, while the out value still holds it.
                            if (captureFileData.AddImageFilmStripData(imageCaptureData))
                                resultsData.AddFilmStripImage(ConvertImageCaptureData(imageCaptureData));
                            else
                                isImageCaptureDataOk = false;
                        }

                    }
                    else
                    {
                        // The final image is stamped with the total test time, the same end point
                        // FinalizeFilmStripData trims the film strip to.
                        imageCaptureData.TimeOffsetMSec = resultsData.TotalTimeMSec;

                        captureFileData.ImageFinalCaptureData = imageCaptureData;
                        SyntheticNodeSnapshotImageData snapshotImageData = ConvertImageCaptureData(imageCaptureData);

                        resultsData.FinalImage = snapshotImageData;
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including one thrown while encoding, clears the out value, so
                    // the caller gets null rather than a partly filled object; the exception is
                    // logged.
                    imageCaptureData = null;
                    isImageCaptureDataOk = false;
                    log.Exception(e);
                }
                finally
                {
                    imageStream.Close();
                }
            }

            return isImageCaptureDataOk;
        }

        /// <summary>
        /// Trims the film strip so that it ends at the results' total time. Walking back from the
        /// last frame, it removes every frame later than the total time from both lists at the same
        /// index. It remembers the earliest removed frame, or an existing frame that sits exactly
        /// at the total time. A removed frame is re-added with its offset set to the total time,
        /// becoming the closing frame. Returns true when there are no frames or none reaches the
        /// total time.
        /// </summary>
        public static bool FinalizeFilmStripData(IScreenShotResultsData resultsData, CaptureFileData captureFileData)
        {
            int totalTimeMSec = resultsData.TotalTimeMSec;
            int imageFilmStripCaptureDataCount = captureFileData.CountImageFilmStripCaptureData;
            // An empty film strip needs no work and counts as finalized.
            bool isFilmStripFinalized = imageFilmStripCaptureDataCount == 0;

            ImageCaptureData imageCaptureData = null;
            ImageCaptureData replaceImageCaptureData = null;
            if (!isFilmStripFinalized)
            {
                // Remove any schedule intervals (other than the one we will use)
                for (int i = imageFilmStripCaptureDataCount - 1; i >= 0; i--)
                {
                    // For example, with a total of 3000 and frames at 0, 1000, 2000, 3500 and
                    // 4000, the 4000 and 3500 frames are removed in turn and the 2000 frame stops
                    // the loop. The 3500 frame, remembered last, is then re-added at 3000, giving
                    // 0, 1000, 2000, 3000, and the method returns false.
                    imageCaptureData = captureFileData.ListImageFilmStripCaptureData[i];
                    if (imageCaptureData.TimeOffsetMSec >= totalTimeMSec)
                    {
                        // Save off that last image we will replace
                        replaceImageCaptureData = imageCaptureData;

                        // We have found an excess film scrip image, so remove it
                        if (imageCaptureData.TimeOffsetMSec > totalTimeMSec)
                        {
                            // The count is reduced along with the list so the check after the loop
                            // sees how many frames remain. The same index is removed from
                            // resultsData to keep the two lists aligned.
                            captureFileData.ListImageFilmStripCaptureData.RemoveAt(i);
                            imageFilmStripCaptureDataCount--;
                            resultsData.RemoveFilmStripImage(i);
                        }
                        else
                        {
                            // A frame exactly at the total time already closes the strip, so it is
                            // kept and the walk stops.
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // Save off as the last frame in the film strip
                if (replaceImageCaptureData != null)
                {
                    // A frame sitting exactly at the total time was never removed and stays in
                    // place. A removed frame gets its offset set to the total time and is appended
                    // to both lists, keeping its original SubId.
                    if ((imageFilmStripCaptureDataCount == 0) ||
                        (replaceImageCaptureData.TimeOffsetMSec > totalTimeMSec))
                    {
                        replaceImageCaptureData.TimeOffsetMSec = totalTimeMSec;
                        captureFileData.AddImageFilmStripData(replaceImageCaptureData);
                        resultsData.AddFilmStripImage(ConvertImageCaptureData(replaceImageCaptureData));
                    }
                }
                else
                {
                    isFilmStripFinalized = true;
                }
            }

            return isFilmStripFinalized;
        }

        /// <summary>
        /// Builds the display-side snapshot from the capture's SubId, height, width and time
        /// offset; note the constructor takes height before width. It also keeps a reference to the
        /// capture object itself rather than copying it.
        /// </summary>
        public static SyntheticNodeSnapshotImageData ConvertImageCaptureData(ImageCaptureData imageCaptureData)
        {
            SyntheticNodeSnapshotImageData snapshotImageData = new SyntheticNodeSnapshotImageData(imageCaptureData.SubId, imageCaptureData.Height, imageCaptureData.Width, imageCaptureData.TimeOffsetMSec);
            snapshotImageData.ImageCapture = imageCaptureData;

            return snapshotImageData;
        }

        #region Event Handlers

        /// <summary>
        /// Configuration-change handlers. Each one casts the sender to ConfigParameter and copies
        /// its typed value into a static member, so a sender of any other type throws
        /// InvalidCastException.
        /// </summary>
        private static void param_OnSetValueAllowChildTooManyBytesErrorToStopTest(object sender, EventArgs e)
        {
            _allowChildTooManyBytesErrorToStopTest = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueAllowCaptureOnErrorDataForAllTransactionSteps(object sender, EventArgs e)
        {
            _allowCaptureOnErrorDataForAllTransactionSteps = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueAllowChildTooManyRedirectsToStopTest(object sender, EventArgs e)
        {
            _allowChildTooManyRedirectsErrorToStopTest = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueMaxTestUrlCancelTimeSec(object sender, EventArgs e)
        {
            // Time limits in this region are stored in whatever unit the parameter supplies
            // (seconds, by their names); no conversion happens here.
            _maxTestUrlCancelTimeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxTransactionStepTimeSec(object sender, EventArgs e)
        {
            _maxTransactionStepTimeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinRootLoadTimePctToTriggerDebugOnError(object sender, EventArgs e)
        {
            // The value is read as a byte, so this percentage setting can only hold 0 to 255.
            _minRootLoadTimePctToTriggerDebugOnError = ((ConfigParameter)sender).ValueByte;
        }

        private static void param_OnSetValueCleanupOldBrowserTestFilesFreqSec(object sender, EventArgs e)
        {
            _cleanupOldBrowserTestFilesFreqSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueAllowBrowserInstanceToMakeRequests(object sender, EventArgs e)
        {
            _allowBrowserInstanceToMakeRequests = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueScheduleServerUrl(object sender, EventArgs e)
        {
            // ScheduleServerUrl here and LogServerUrl below are assigned through non-underscore
            // members, unlike the other handlers, and take the parameter's string value.
            ScheduleServerUrl = ((ConfigParameter)sender).ValueString;
        }

        private static void param_OnSetValueMaxTestTimeSec(object sender, EventArgs e)
        {
            _maxTestTimeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestUrlTimeSec(object sender, EventArgs e)
        {
            _maxTestUrlTimeSec = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxTestsToRequest(object sender, EventArgs e)
        {
            _maxTestsToRequest = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxUrlsPerDomain(object sender, EventArgs e)
        {
            _maxUrlsPerDomain = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMaxUrlsPerTest(object sender, EventArgs e)
        {
            _maxUrlsPerTest = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueLogServerUrl(object sender, EventArgs e)
        {
            LogServerUrl = ((ConfigParameter)sender).ValueString;
        }

        private static void param_OnSetValueShowWaterfall(object sender, EventArgs e)
        {
            _showWaterfall = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueShowDetails(object sender, EventArgs e)
        {
            _showDetails = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueShowPageSpeedDetails(object sender, EventArgs e)
        {
            _showPageSpeedDetails = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueShowZoneHostProcessingTime(object sender, EventArgs e)
        {
            _showZoneHostProcessingTime = ((ConfigParameter)sender).ValueBool;
        }

        private static void param_OnSetValueMaxPageSpeedResourceIndexesToDisplay(object sender, EventArgs e)
        {
            _maxPageSpeedResourceIndexesToDisplay = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueMinOffsetBetweenRootFirstByteAndChildStart(object sender, EventArgs e)
        {
            _minOffsetBetweenRootFirstByteAndChildStart = ((ConfigParameter)sender).ValueInt;
        }

        private static void param_OnSetValueSnapshotFilmStripWidth(object sender, EventArgs e)
        {
            // As with the other integer handlers, the width is stored as given, with no range
            // check here.
            _snapshotFilmStripWidth = ((ConfigParameter)sender).ValueInt;
        }

        #endregion
    }
}
