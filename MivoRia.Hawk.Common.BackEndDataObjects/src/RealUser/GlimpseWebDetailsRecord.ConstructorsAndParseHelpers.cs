/*
 * Builds, copies and fills one web page-view record with its timing metrics, errors, products,
 * zones, Ajax calls and optional waterfall. The copy constructor copies scalar fields from another
 * record and gives this record its own copies of the hash bytes, dictionaries and lists; a light
 * copy skips products, zones, Ajax records and extra keys. ReadTrie chooses a site, turns the
 * provider section of the input into a trie and aggregates it into this record, recomputes the
 * total Ajax time, and can then build the waterfall from its own section. ReadDebugInfo keeps the
 * element path of the interaction with the largest InteractionToNextPaint and hands the whole list
 * to the waterfall when one exists, so it should run after the waterfall is read. Static helpers
 * map network error strings, set bit flags and check post types, and the testing methods run
 * single parse and aggregation steps directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using protobuf = ProtoBuf;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Server;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Common.Interfaces.Core;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord :
        BaseVersionedData,
        IUserAgentData,
        ICloneable,
        IComparable<GlimpseWebDetailsRecord>,
        IEquatable<GlimpseWebDetailsRecord>,
        IInvalidInput,
        IKey,
        IJsonReaderWriter,
        IJsonReader,
        IJsonWriter,
        IRandomize,
        IReportAggregationData,
        IReportDimensionData,
        IReportDimensionRegistered
    {
        /// <summary>
        /// Metrics this record can report on, in a fixed order that callers may rely on when they
        /// walk the list.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                // A new list is built on every get, so a caller can change the returned list
                // without affecting this record or any other caller, at the cost of one allocation
                // per access.
                return new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.FirstContentfulPaintAvgMS,
                    AvailablePartitionTestReportMetricType.DnsTimeAvgMS,
                    AvailablePartitionTestReportMetricType.DocumentCompleteTimeAvgMS,
                    AvailablePartitionTestReportMetricType.TotalBlockingTimeAvgMS,
                    AvailablePartitionTestReportMetricType.LoadTimeAvgMS,
                    AvailablePartitionTestReportMetricType.InteractionToNextPaintAvgMS,
                    AvailablePartitionTestReportMetricType.TimeToInteractiveAvgMS,
                    AvailablePartitionTestReportMetricType.VisuallyCompleteTimeAvgMS,
                    AvailablePartitionTestReportMetricType.UserNetworkScore,
                    AvailablePartitionTestReportMetricType.FirstInputDelayAvgMS,
                    AvailablePartitionTestReportMetricType.TimeOnPageAvgMS,
                    AvailablePartitionTestReportMetricType.CumulativeLayoutShiftUnitlessAvgMS,
                    AvailablePartitionTestReportMetricType.ScreenHeightPixels,
                    AvailablePartitionTestReportMetricType.ScreenWidthPixels,
                    AvailablePartitionTestReportMetricType.WaitTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ResponseTimeAvgMS,
                    AvailablePartitionTestReportMetricType.JavascriptErrorCount,
                    AvailablePartitionTestReportMetricType.JavascriptProviderMajorVersion,
                    AvailablePartitionTestReportMetricType.JavascriptProviderMinorVersion,
                    AvailablePartitionTestReportMetricType.JavascriptProviderRevisionVersion,
                    AvailablePartitionTestReportMetricType.FirstEngagementTimeAvgMS,
                    AvailablePartitionTestReportMetricType.FirstPaintAvgMS,
                    AvailablePartitionTestReportMetricType.LargestContentfulPaintTimeAvgMS,
                    AvailablePartitionTestReportMetricType.RedirectCount,
                    AvailablePartitionTestReportMetricType.RedirectTimeAvgMS,
                    AvailablePartitionTestReportMetricType.SslTimeAvgMS,
                    AvailablePartitionTestReportMetricType.StatusCode,
                    AvailablePartitionTestReportMetricType.TotalAjaxAvgMS,
                    AvailablePartitionTestReportMetricType.DocumentFileSize,
                    AvailablePartitionTestReportMetricType.NumberOfRequests,
                    AvailablePartitionTestReportMetricType.OSVersion,
                    AvailablePartitionTestReportMetricType.AboveTheFoldTimeAvgMS,
                    AvailablePartitionTestReportMetricType.BrowserVersion,
                    AvailablePartitionTestReportMetricType.EngagementTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ConnectTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ContentLoadTimeAvgMS,
                    AvailablePartitionTestReportMetricType.DomInteractiveTimeAvgMS,
                    AvailablePartitionTestReportMetricType.DomLoadedTimeAvgMS,
                    AvailablePartitionTestReportMetricType.EntryToLoadTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ExitToEntryTimeAvgMS,
                    AvailablePartitionTestReportMetricType.FullyLoadedTimeAvgMS,
                    AvailablePartitionTestReportMetricType.FullyVisibleTimeAvgMS,
                    AvailablePartitionTestReportMetricType.TimeToUserActionAvgMS,
                    AvailablePartitionTestReportMetricType.LongTaskTimeAvgMS,
                    AvailablePartitionTestReportMetricType.SalesItems,
                    AvailablePartitionTestReportMetricType.SalesRevenue,
                    AvailablePartitionTestReportMetricType.ViewCount,
                    AvailablePartitionTestReportMetricType.MobileDeviceVersion,
                    AvailablePartitionTestReportMetricType.FullConnectTimeAvgMS,
                    AvailablePartitionTestReportMetricType.AjaxRequestCount,
                    AvailablePartitionTestReportMetricType.ProductCount,
                    AvailablePartitionTestReportMetricType.ZoneCount,
                    AvailablePartitionTestReportMetricType.SessionCount,
                    AvailablePartitionTestReportMetricType.BounceRate,
                    AvailablePartitionTestReportMetricType.ConversionRate,
                    AvailablePartitionTestReportMetricType.ApdexScore,
                    AvailablePartitionTestReportMetricType.DownloadTimeAvgMS,
                    AvailablePartitionTestReportMetricType.SendTimeAvgMS,
                    AvailablePartitionTestReportMetricType.RenderTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ClientTimeAvgMS,
                    AvailablePartitionTestReportMetricType.ServerTimeAvgMS,
                    AvailablePartitionTestReportMetricType.NetworkTimeAvgMS,
                    AvailablePartitionTestReportMetricType.FrontEndTimeAvgMS
                };
            }
        }

        /// <summary>
        /// Leaves every field at its default, including _detailsRecord, so a record built this way
        /// has no owning details record until one is assigned.
        /// </summary>
        public GlimpseWebDetailsRecord()
        {
        }

        /// <summary>
        /// Only binds the owning details record; no metric values are set, so every other field
        /// keeps its default.
        /// </summary>
        public GlimpseWebDetailsRecord(GlimpseDetailsRecord detailsRecord)
        {
            _detailsRecord = detailsRecord;
        } // constructor

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="copyFrom">the one to copy from</param>
        /// <param name="isLight">if we copy a leight version (don't need as much as a proper one)</param>
        /// <param name="copyWaterfall">per default we copy a waterfall if exists, all others won't work in an appropriate way</param>
        public GlimpseWebDetailsRecord(GlimpseDetailsRecord detailsRecord, GlimpseWebDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true)
            : base(copyFrom)
        {
            // Store the owner first, because the waterfall copy at the end points its Summary at
            // this field.
            _detailsRecord = detailsRecord;
            // With no owner given, a new details record of monitor type MTGlimpseWeb is created
            // and linked back to this record through WebRecord, so the copy always has an owner
            // and the two refer to each other.
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord
                {
                    MonitorType = AvailableMonitorType.MTGlimpseWeb,
                    WebRecord = this
                };
            } // DetailsRecord handling

            // Scalar fields are copied one by one. A few values go through their properties
            // instead of backing fields, so any logic in those setters also runs during the copy.
            _aboveTheFoldMark = copyFrom._aboveTheFoldMark;
            _bitFlags = copyFrom._bitFlags;
            _browserMajorVersion = copyFrom._browserMajorVersion;
            _browserTypeId = copyFrom._browserTypeId;
            _contentLoadTimeMSec = copyFrom._contentLoadTimeMSec;
            CumulativeLayoutShift = copyFrom.CumulativeLayoutShift;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;
            _docCompleteTimeMSec = copyFrom._docCompleteTimeMSec;
            _domInteractiveTimeMSec = copyFrom._domInteractiveTimeMSec;
            _domLoadedTimeMSec = copyFrom._domLoadedTimeMSec;
            _documentFileSize = copyFrom._documentFileSize;
            _engagementTimeMSec = copyFrom._engagementTimeMSec;
            _entryToLoadMSec = copyFrom._entryToLoadMSec;
            _error = copyFrom._error;
            _exitToEntryMSec = copyFrom._exitToEntryMSec;
            _firstContentfulPaint = copyFrom._firstContentfulPaint;
            _firstInputDelay = copyFrom._firstInputDelay;
            _firstPaint = copyFrom._firstPaint;
            _firstEngagementTimeMSec = copyFrom._firstEngagementTimeMSec;
            _fullConnectTimeMSec = copyFrom._fullConnectTimeMSec;
            _fullyLoadedMark = copyFrom._fullyLoadedMark;
            _fullyVisibleMark = copyFrom._fullyVisibleMark;
            InteractionToNextPaint = copyFrom.InteractionToNextPaint;
            _inpDebugInfo = copyFrom._inpDebugInfo;
            _javaScriptErrorCount = copyFrom._javaScriptErrorCount;
            LargestContentfulPaintTimeMSec = copyFrom.LargestContentfulPaintTimeMSec;
            _loadTimeMSec = copyFrom._loadTimeMSec;
            LongTaskTimeMSec = copyFrom.LongTaskTimeMSec;
            JavascriptProviderMajorVersion = copyFrom.JavascriptProviderMajorVersion;
            JavascriptProviderMinorVersion = copyFrom.JavascriptProviderMinorVersion;
            _mobileBrandTypeId = copyFrom._mobileBrandTypeId;
            _mobileDeviceMajorVersion = copyFrom._mobileDeviceMajorVersion;
            _mobileDeviceTypeId = copyFrom._mobileDeviceTypeId;
            UserNetworkScore = copyFrom.UserNetworkScore;
            NumberOfRequests = copyFrom.NumberOfRequests;
            _osMajorVersion = copyFrom._osMajorVersion;
            _osTypeId = copyFrom._osTypeId;
            _pageGroupIndex = copyFrom._pageGroupIndex;
            // Strings are immutable, so copying the reference gives the new record the same text
            // with no extra work.
            _pageUrl = copyFrom._pageUrl;
            _pageUrlHashDJB2 = copyFrom._pageUrlHashDJB2;
            _pageViewId = copyFrom._pageViewId;
            _redirectCount = copyFrom._redirectCount;
            _redirectTimeMSec = copyFrom._redirectTimeMSec;
            _responseTimeMSec = copyFrom._responseTimeMSec;
            JavascriptProviderRevisionVersion = copyFrom.JavascriptProviderRevisionVersion;
            _salesItems = copyFrom._salesItems;
            _salesRevenue = copyFrom._salesRevenue;
            _screenHeight = copyFrom._screenHeight;
            _screenWidth = copyFrom._screenWidth;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _statusCode = copyFrom._statusCode;
            _timeToInteractive = copyFrom._timeToInteractive;
            _timeOnPageMSec = copyFrom._timeOnPageMSec;
            _timeToUserActionMark = copyFrom._timeToUserActionMark;
            TotalBlockingTimeMSec = copyFrom.TotalBlockingTimeMSec;
            _userAgent = copyFrom._userAgent;
            _userAgentHashSDBM = copyFrom._userAgentHashSDBM;
            _userAgentHashDJB2 = copyFrom._userAgentHashDJB2;
            _variationIndex = copyFrom._variationIndex;
            _viewCount = copyFrom._viewCount;
            _visuallyCompleteTimeMSec = copyFrom._visuallyCompleteTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            // The hash bytes go into a new array so that a later change to either record's hash
            // cannot show up in the other. A null source leaves this field unset.
            if (copyFrom._pageUrlHashMD5 != null)
            {
                _pageUrlHashMD5 = new byte[copyFrom._pageUrlHashMD5.Length];
                Array.Copy(copyFrom._pageUrlHashMD5, _pageUrlHashMD5, _pageUrlHashMD5.Length);
            } // if need to copy PageUrlHashMD5

            // The count is a byte. The capacity is set to 1 + 2n, so three indicators give a
            // capacity of 7. The loop walks the source dictionary itself, not the count, and with
            // a count of zero no dictionary is created here.
            byte numberOfIndicators = copyFrom.CountInsightIndicators;
            if (0U < numberOfIndicators)
            {
                _dictionaryInsightIndicators = new Dictionary<int, double>(1 + 2 * numberOfIndicators);
                foreach (KeyValuePair<int, double> insightIndicatorData in copyFrom._dictionaryInsightIndicators)
                {
                    _dictionaryInsightIndicators.Add(insightIndicatorData.Key, insightIndicatorData.Value);
                }
            } // InsightIndicator handling

            // The same byte variable is reused for the tracepoint count, and the dictionary is
            // copied the same way with the same 1 + 2n capacity.
            numberOfIndicators = copyFrom.CountInsightTracepoints;
            if (0U < numberOfIndicators)
            {
                _dictionaryInsightTracepoints = new Dictionary<int, string>(1 + 2 * numberOfIndicators);
                foreach (KeyValuePair<int, string> pair in copyFrom._dictionaryInsightTracepoints)
                {
                    _dictionaryInsightTracepoints.Add(pair.Key, pair.Value);
                }
            }

            _postType = copyFrom.PostTypeValue;

            // Script errors are read from the source list by index up to this count, and each one
            // goes through its own copy constructor, so the new list holds separate objects and
            // not shared references.
            numberOfIndicators = copyFrom.JavaScriptErrorDataCount;
            if (0U < numberOfIndicators)
            {
                _listJavaScriptErrors = new List<GlimpseDetailsScriptErrorData>(numberOfIndicators);
                for (int i = 0; i < numberOfIndicators; i++)
                    _listJavaScriptErrors.Add(new GlimpseDetailsScriptErrorData(copyFrom._listJavaScriptErrors[i]));
            } // JavaScriptError List handling

            // A full copy also duplicates products, zones, Ajax records and additional keys, each
            // through its own copy constructor. A light copy skips all of them.
            if (!isLight)
            {
                numberOfIndicators = copyFrom.CountGlimpseProducts;
                if (0U < numberOfIndicators)
                {
                    _listGlimpseProducts = new List<GlimpseWebProductRecord>(numberOfIndicators);
                    for (int i = 0; i < numberOfIndicators; i++)
                        _listGlimpseProducts.Add(new GlimpseWebProductRecord(copyFrom._listGlimpseProducts[i]));
                } // GlimpseProduct handling

                numberOfIndicators = copyFrom.CountGlimpseZones;
                if (0U < numberOfIndicators)
                {
                    _listGlimpseZones = new List<GlimpseWebZoneRecord>(numberOfIndicators);
                    for (int i = 0; i < numberOfIndicators; i++)
                        _listGlimpseZones.Add(new GlimpseWebZoneRecord(copyFrom._listGlimpseZones[i]));
                } // GlimpseZone handling

                numberOfIndicators = copyFrom.CountGlimpseAjaxRecords;
                if (0U < numberOfIndicators)
                {
                    _listAjaxRecords = new List<GlimpseAjaxRecord>(numberOfIndicators);
                    for (int i = 0; i < numberOfIndicators; i++)
                        _listAjaxRecords.Add(new GlimpseAjaxRecord(copyFrom._listAjaxRecords[i]));
                } // GlimpseAjax handling

                // Runs only after the Ajax records have been copied, so the total is computed from
                // this record's own list and not from the source's.
                CalculateTotalAjaxMSec();

                numberOfIndicators = copyFrom.CountAdditionalKeys;
                // The tuples are value types, so building a new list from the source copies every
                // key triple, and later edits to either list stay separate.
                if (0U < numberOfIndicators)
                    ListAdditionalKeys = new List<(long, long, long)>(copyFrom.ListAdditionalKeys);
            } // if not light
            else
            {
                // A light copy has no Ajax records to sum, so it takes the total already computed
                // on the source record.
                _totalAjaxMSec = copyFrom._totalAjaxMSec;
            } // if light

            // The waterfall is copied only when the caller asks for it and the source has one.
            // ReferenceEquals checks for null without any overloaded equality operator.
            if (copyWaterfall && !ReferenceEquals(copyFrom._waterfall, null))
            {
                _waterfall = new GlimpseWebWaterfallRecord(copyFrom._waterfall, false);
                // Points the copied waterfall at this record's owner, not at the source's, so the
                // copy does not reach back into the record it was copied from.
                _waterfall.Summary = _detailsRecord;
            }
        } // copy constructor

        #region Common Methods
        /// <summary>
        /// Passes this class's randomize version key and a fixed value to the shared utility, which
        /// picks the parameters for the requested version.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        {
            return RandomizeUtility.GetVersionParameters(version, parameters, 30, RandomizeVersionKey);
        } // GetVersionParameters()
        #endregion

        #region Parse/Write methods
        /// <summary>
        /// Maps a dotted network error name to the enum with an exact, case-sensitive match. Null
        /// or empty input gives ERUWNEUnknown, while the literal "unknown" gives the separate
        /// ERUWNEUnknownError. For example, "tls.cert.revoked" gives ERUWNETTLSCertRevoked, and
        /// "dns.other" gives the value cast from 255.
        /// </summary>
        public static AvailableRealUserWebNetworkError GetErrorFromString(string errorType)
        {
            if (string.IsNullOrEmpty(errorType))
                return AvailableRealUserWebNetworkError.ERUWNEUnknown;

            // Any string that matches no case keeps this value, which is a cast from 255 and not a
            // chosen member, so callers can tell an unmatched string apart from both unknown
            // results.
            AvailableRealUserWebNetworkError result = (AvailableRealUserWebNetworkError)255;
            switch (errorType)
            {
                case "dns.unreachable": result = AvailableRealUserWebNetworkError.ERUWNETLDNSUnreachable; break;
                case "dns.name_not_resolved": result = AvailableRealUserWebNetworkError.ERUWNETLDNSNameNotResolved; break;
                case "dns.failed": result = AvailableRealUserWebNetworkError.ERUWNETLDNSFailed; break;
                case "dns.address_changed": result = AvailableRealUserWebNetworkError.ERUWNETDNSAddressChanged; break;
                case "dns.timed_out": result = AvailableRealUserWebNetworkError.ERUWNETDNSTimedOut; break;
                case "dns.protocol": result = AvailableRealUserWebNetworkError.ERUWNETDNSProtocol; break;
                case "dns.server": result = AvailableRealUserWebNetworkError.ERUWNETDNSServer; break;
                case "tcp.timed_out": result = AvailableRealUserWebNetworkError.ERUWNETLTCPTimedOut; break;
                case "tcp.closed": result = AvailableRealUserWebNetworkError.ERUWNETTTCPClosed; break;
                case "tcp.reset": result = AvailableRealUserWebNetworkError.ERUWNETTTCPReset; break;
                case "tcp.refused": result = AvailableRealUserWebNetworkError.ERUWNETTTCPRefused; break;
                case "tcp.aborted": result = AvailableRealUserWebNetworkError.ERUWNETTTCPAborted; break;
                case "tcp.address_invalid": result = AvailableRealUserWebNetworkError.ERUWNETTTCPAddressInvalid; break;
                case "tcp.address_unreachable": result = AvailableRealUserWebNetworkError.ERUWNETTTCPAddressUnreachable; break;
                case "tcp.failed": result = AvailableRealUserWebNetworkError.ERUWNETTTCPFailed; break;
                case "tls.version_or_cipher_mismatch": result = AvailableRealUserWebNetworkError.ERUWNETTLSVersionOrCipherMismatch; break;
                case "tls.bad_client_auth_cert": result = AvailableRealUserWebNetworkError.ERUWNETTLSBadClientAuthCert; break;
                case "tls.cert.name_invalid": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertNameInvalid; break;
                case "tls.cert.date_invalid": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertDateInvalid; break;
                case "tls.cert.authority_invalid": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertAuthorityInvalid; break;
                case "tls.cert.invalid": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertInvalid; break;
                case "tls.cert.revoked": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertRevoked; break;
                case "tls.cert.pinned_key_not_in_cert_chain": result = AvailableRealUserWebNetworkError.ERUWNETTLSCertPinnedKeyNotInCertChain; break;
                case "tls.protocol.error": result = AvailableRealUserWebNetworkError.ERUWNETTLSProtocolError; break;
                case "tls.failed": result = AvailableRealUserWebNetworkError.ERUWNETTLSFailed; break;
                case "tls.unrecognized_name_alert": result = AvailableRealUserWebNetworkError.ERUWNETTLSUnrecognizedNameAlert; break;
                case "h2.ping_failed": result = AvailableRealUserWebNetworkError.ERUWNETH2PingFailed; break;
                case "h2.protocol.error": result = AvailableRealUserWebNetworkError.ERUWNETH2ProtocolError; break;
                case "h3.protocol.error": result = AvailableRealUserWebNetworkError.ERUWNETH3ProtocolError; break;
                
                case "http.error": result = AvailableRealUserWebNetworkError.ERUWNETHTTPError; break;
                case "http.protocol.error": result = AvailableRealUserWebNetworkError.ERUWNETHTTPProtocolError; break;
                case "http.response.invalid": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseInvalid; break;
                case "http.response.invalid.empty": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseInvalidEmpty; break;
                case "http.response.invalid.content_length_mismatch": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseInvalidContentLengthMismatch; break;
                case "http.response.invalid.incomplete_chunked_encoding": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseInvalidIncompleteChunkedEncoding; break;
                case "http.response.invalid.invalid_chunked_encoding": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseInvalidInvalidChunkedEncoding; break;
                case "http.request.range_not_satisfiable": result = AvailableRealUserWebNetworkError.ERUWNETHTTPRequestRangeNotSatisified; break;
                case "http.response.headers.truncated": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseHeadersTruncated; break;
                case "http.response.headers.multiple_content_disposition": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseHeadersMultipleContentDisposition; break;
                case "http.response.headers.multiple_content_length": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseHeadersMultipleContentLength; break;
                case "http.response.redirect_loop": result = AvailableRealUserWebNetworkError.ERUWNETHTTPResponseRedirectLoop; break;
                case "http.failed": result = AvailableRealUserWebNetworkError.ERUWNETHTTPFailed; break;
                case "abandoned": result = AvailableRealUserWebNetworkError.ERUWNETAbandoned; break;
                case "crash": result = AvailableRealUserWebNetworkError.ERUWNETCrash; break;
                case "unknown": result = AvailableRealUserWebNetworkError.ERUWNEUnknownError; break;
            } // switch

            return result;
        } // GetErrorFromString()

        /// <summary>
        /// Returns a new value and does not change any stored field. For example, bits 0101 with
        /// flag 0100 and add false give 0001, and bits 0101 with flag 0010 and add true give 0111.
        /// A flag with several bits sets or clears all of them.
        /// </summary>
        public static uint SetFlag(uint bitFlags, Flags flag, bool add)
        {
            if (add)
                bitFlags |= (uint)flag;
            else
                bitFlags &= ~(uint)flag;
            return bitFlags;
        } // SetFlag()
        #endregion

        #region internal static methods to parse data
        /// <summary>
        /// Accepts the post type only when its integer value is a defined PostType member. An
        /// undefined value returns OnLoad and records "post-type" as invalid input on data, or
        /// throws ArgumentException when no data object is given.
        /// </summary>
        internal static PostType ValidatePostType(JsonObject json, IInvalidInput data)
        {
            PostType result = PostType.OnLoad;
            if (Enum.IsDefined(typeof(PostType), (int)json.IntegerObject))
                result = (PostType)json.IntegerObject;
            else if (data != null)
                GlimpseDetailsRecord.AssignInvalidInput(data, "post-type");
            else
                throw new ArgumentException("Invalid 'post-type'");

            return result;
        } // ValidatePostType()
        #endregion

        /// <summary>
        /// Hands the value over exactly once: it returns what x held and clears x. For example, x =
        /// 5 returns 5 and leaves x null, and a second call returns null.
        /// </summary>
        private static int? MoveToContinuation(ref int? x)
        {
            var temp = x;
            x = null;
            return temp;
        }
        /// <summary>
        /// This method executes <c>ParseTrie</c> and <c>AggregateGlimpseRequests</c> if they were initially private.
        /// This method is used exculsively for the purpose of unit testing. Please specify the right parameters when using this method. 
        /// See the respective method's description for information on how to define the parameters.
        /// </summary>
        /// <param name="json"></param>
        /// <param name="site"></param>
        public void ParseTrieForTesting(JsonObject json, FeederGlimpseSite site)
        {
            // Parses the JSON into a trie and aggregates it straight into this record with the
            // given site and no exception handler, just as ReadTrie does for the provider section.
            AggregateGlimpseRequests(ParseTrie(json), site, null);
        }
        /// <summary>
        /// This method executes <c>ParseTrie</c> and <c>GlimpseWebWaterfallRecord.ReadTrie</c> if they were initially private.
        /// This method is used exculsively for the purpose of unit testing. Please specify the right parameters when using this method. 
        /// </summary>
        /// <param name="json"></param>
        /// <param name="site"></param>
        public void ParseWaterfallForTesting(JsonObject json, FeederGlimpseSite site = null)
        {
            // Any existing waterfall is replaced by a new empty one before the trie is read, and
            // the site may be null.
            _waterfall = new GlimpseWebWaterfallRecord();
            _waterfall.ReadTrie(ParseTrie(json), site);
        }
        /// <summary>
        /// This method executes <c>AggregateOtherAjax</c>, <c>AggregateOtherProducts</c>, <c>AggregateOtherZones</c> if they were initially private.
        /// This method is used exculsively for the purpose of unit testing. Please specify the right parameters when using this method. 
        /// See the respective methods' descriptions for information on how to define the parameters.
        /// </summary>
        /// <param name="relativeZone"></param>
        /// <param name="randomizeOther"></param>
        public void AggregateOtherForTesting(bool relativeZone, bool randomizeOther = false, bool relativeProduct = false)
        {
            // Builds one product record and one zone record, optionally randomized from an empty
            // parameter set, and then runs the Ajax, product and zone aggregation steps in that
            // order.
            IDictionary<string, RandomizeParameter> parameters = new Dictionary<string, RandomizeParameter>();
            GlimpseWebProductRecord glimpseWebProductRecord = new GlimpseWebProductRecord();
            GlimpseWebZoneRecord glimpseWebZoneRecord = new GlimpseWebZoneRecord();
            if (randomizeOther)
            {
                glimpseWebProductRecord.Randomize(parameters);
                glimpseWebZoneRecord.Randomize(parameters);
            }
            // The identifiers are reset after randomizing, so the product and zone records always
            // carry zero ids whether or not they were randomized.
            glimpseWebProductRecord.ProductId = 0;
            glimpseWebProductRecord.ProductType = 0;
            glimpseWebProductRecord.ProviderId = 0;
            glimpseWebZoneRecord.ZoneId = 0;

            AggregateOtherAjax();
            AggregateOtherProducts(glimpseWebProductRecord, relativeProduct);
            AggregateOtherZones(relativeZone, glimpseWebZoneRecord);
        }

        /// <summary>
        /// A null site falls back to the site job's entry for this record's SiteId. The
        /// readWaterfall flag decides whether the waterfall section is read at all, and the handler
        /// is passed only to request aggregation.
        /// </summary>
        public void ReadTrie(JsonObject input, string userAgent, FeederGlimpseSite site = null, bool readWaterfall = false, Action<Exception> logExceptionHandler = null)
        {
            JsonObject item;
            var dictionary = input.DictionaryObject;
            Dictionary<string, List<Dictionary<string, JsonObject>>> trie;
            // Holds the site chosen below. An explicit site wins, then the site job singleton
            // looked up by SiteId. If neither is there, it stays null and the parse steps receive
            // null.
            FeederGlimpseSite localSite = null;
            var siteJob = FeederGlimpseSiteJob.Instance;
            if (site != null)
            {
                localSite = site;
            }
            else if (siteJob != null)
            {
                localSite = siteJob[SiteId];
            }

            // The provider section is parsed only when it is present, is a dictionary and lacks
            // the internal-communication key. Otherwise the record's request data is left as it
            // was.
            if (dictionary.TryGetValue(ParameterGlimpseProvider, out item) && item.IsDictionary && !item.DictionaryObject.ContainsKey(ParameterGlimpseProviderInternalCommunication))
            {
                trie = ParseTrie(item);
                AggregateGlimpseRequests(trie, localSite, logExceptionHandler);
            } // read population data in

            // Runs whether or not the provider section was read, so the total always matches
            // whatever Ajax records the record now holds.
            CalculateTotalAjaxMSec();

            // Read the waterfall
            if (readWaterfall && dictionary.TryGetValue(ParameterWaterfall, out item) && item.IsDictionary && !item.DictionaryObject.ContainsKey(ParameterWaterfallInternalCommunication))
            {
                // Rebuilds the waterfall from scratch, dropping any earlier one. StoreStrings runs
                // only on this path, after the waterfall has been filled.
                trie = ParseTrie(item);
                _waterfall = new GlimpseWebWaterfallRecord();
                _waterfall.ReadTrie(trie, localSite);
                StoreStrings();
            } // read waterfall in
        } // ReadTrie()

        /// <summary>
        /// Does nothing when the INP debug key is missing. Otherwise every array element must be a
        /// dictionary, and each one is read into its own InpDebugInfo object.
        /// </summary>
        public void ReadDebugInfo(JsonObject input)
        {
            JsonObject item;
            var dictionary = input.DictionaryObject;
            if (dictionary.TryGetValue(ParameterInpDebugInfo, out item))
            {
                var dataInpDebugInfo = new List<InpDebugInfo>();
                var collection = item.ArrayObject;
                for (var j = 0; j < collection.Count; j++)
                {
                    // Read is called as declared on BaseVersionedData, which is why the object is
                    // cast to that type first.
                    var inp = new InpDebugInfo();
                    ((BaseVersionedData)inp).Read(collection[j].DictionaryObject);
                    dataInpDebugInfo.Add(inp);
                }

                // Sets this record's INP path from the list. The waterfall then gets the same list
                // instance, not a copy, and only if it already exists, which is why the waterfall
                // has to be read before this method runs.
                ParseDebugInfo(dataInpDebugInfo);
                if (!ReferenceEquals(_waterfall, null))
                {
                    _waterfall.InpDebugInfo = dataInpDebugInfo;
                }
            }
        }

        /// <summary>
        /// Keeps the path of the entry with the largest InteractionToNextPaint, and on a tie the
        /// earlier entry wins. For example, values 120, 300 and 300 pick the second entry. An empty
        /// list leaves max at its default, so the stored path becomes null.
        /// </summary>
        private void ParseDebugInfo(List<InpDebugInfo> inpDebugInfo)
        {
            var max = default(InpDebugInfo);
            foreach (var i in inpDebugInfo)
            {
                if (max == default(InpDebugInfo) || i.InteractionToNextPaint > max.InteractionToNextPaint)
                {
                    max = i;
                }
            }

            // The null-conditional operator turns an empty input into a null path instead of an
            // exception.
            _inpDebugInfo = max?.PathToHtmlElement;
        }
    } // GlimpseWebDetailsRecord
} // MivoRia.Hawk.Common.BackEndDataObjects.RealUser
