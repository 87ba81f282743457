/*
 * Holds one request's entry in a synthetic test's waterfall of timings, with its version,
 * serialization keys, HTTP payloads and report registrations. Phase timings are stored as raw
 * milliseconds; derived sums go through the base helpers GetDenormalizedSumMSec and
 * GetNormalizedMSec. The "Full" variants also add the values of the metric linked through
 * _metricRedirect, so each one walks the whole redirect chain. Results data is looked up on this
 * metric first and then on its parent metric. The copy constructor copies the chain and the
 * collections into new objects, so a copy shares no mutable state with its source.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Configuration;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
#endregion

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode {
    public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices {

        #region Instance Fields

        /// <summary>
        /// Starts at 10, the same current version given to the base constructors, to CPMember's
        /// CurrentVersion and to ValidateVersionForReading, so a new metric is already at the
        /// current version.
        /// </summary>
        private byte _versionFull = 10;

        /// <summary>
        /// Starts at UInt16.MaxValue (65535) rather than 0, so a new metric does not claim index 0
        /// as its parent until a real index is assigned.
        /// </summary>
        private ushort _waterfallIndexParent = UInt16.MaxValue;

        #endregion Instance Fields

        #region properties

        /// <summary>
        /// Reads TotalTimeMSec from whatever metric GetFinalMetric returns, not from this
        /// instance's own field.
        /// </summary>
        public int TotalTimeMSecFull { get { return GetFinalMetric().TotalTimeMSec; } }

        /// <summary>
        /// Serialized as member 0 under key "V". The setter passes every value through
        /// ValidateVersionForReading with 10 as the current version, so a version read from data is
        /// checked before it is stored.
        /// </summary>
        [CPMember(0, JsonKey = "V",CurrentVersion = 10)]
        public byte VersionFull {
            get { return _versionFull; }
            set { _versionFull = BaseVersionedData.ValidateVersionForReading(value, 10); }
        }
        /// <summary>
        /// Writes the field directly and skips the validation that VersionFull applies. A test can
        /// therefore set, for example, 7 and exercise that branch of JsonSize.
        /// </summary>
        public byte VersionFullForUnitTest {
            get {
                return _versionFull;
            }

            set {
                _versionFull = value;
            }
        }

        /// <summary>
        /// The wait phase plus the receive phase of this metric alone. The Normalized form below
        /// normalizes that sum once, while the NormalizedFull form adds the separate Full values,
        /// and the wait part of those also covers the redirect chain.
        /// </summary>
        public int WaitReceiveTimeMSec { get { return GetDenormalizedSumMSec(WaitTimeMSec, ReceiveTimeMSec); } }

        public int WaitReceiveTimeMSecNormalized { get { return GetNormalizedMSec(WaitReceiveTimeMSec); } }

        public int WaitReceiveTimeMSecNormalizedFull { get { return WaitTimeMSecNormalizedFull + ReceiveTimeMSecNormalizedFull; } }

        /// <summary>
        /// Member 24, key "WT". Data-contract consumers see this property under the name
        /// "FirstByte", so that name must stay stable, not the property name.
        /// </summary>
        [CPMember(24, JsonKey = "WT"), DataMember(Name = @"FirstByte")]
        public int WaitTimeMSec {
            get { return _waitTimeMSec; }
            set { _waitTimeMSec = value; }
        }

        public int WaitTimeMSecNormalized { get { return GetNormalizedMSec(_waitTimeMSec); } }

        /// <summary>
        /// Recursive: each metric adds its own normalized wait to the full value of its redirect
        /// target, and a null _metricRedirect ends the walk. Example: A redirects to B, which
        /// redirects to C, with normalized waits 10, 20 and 5, gives 35 on A and 25 on B.
        /// </summary>
        public int WaitTimeMSecNormalizedFull { get { return WaitTimeMSecNormalized + (_metricRedirect != null ? _metricRedirect.WaitTimeMSecNormalizedFull : 0); } }

        /// <summary>
        /// Nullable, unlike WaterfallIndexParent, so "no initiator" is expressed as null rather
        /// than as a reserved number.
        /// </summary>
        [CPMember(26, JsonKey = "WII"), DataMember]
        public ushort? WaterfallIndexInitiator {
            get { return _waterfallIndexInitiator; }
            set { _waterfallIndexInitiator = value; }
        }

        [CPMember(27, JsonKey = "WP"), DataMember]
        public ushort WaterfallIndexParent {
            get { return _waterfallIndexParent; }
            set { _waterfallIndexParent = value; }
        }

        [IgnoreDataMember]
        public int? ChromeEntryIndex {
            get { return _chromeEntryIndex; }
            set { _chromeEntryIndex = value; }
        }

        /// <summary>
        /// When set, Name returns this domain prefixed to the base name, and NameFull also returns
        /// that prefixed form unless it was given an explicit value.
        /// </summary>
        [IgnoreDataMember]
        public UrlCompact Domain {
            get { return _domain; }
            set { _domain = value; }
        }

        /// <summary>
        /// The copy constructor does not assign this auto-property or the ones at the end of the
        /// region, so a copy gets their defaults (false, null, default DateTime, 0).
        /// </summary>
        [IgnoreDataMember]
        public bool IsRoot { get; set; }

        /// <summary>
        /// Returns _nameFull when it is set and falls back to Name otherwise. The named
        /// constructors store the raw name here, so NameFull keeps it without the domain prefix
        /// that Name adds. Assigning null brings back the fallback.
        /// </summary>
        public string NameFull {
            get { return _nameFull ?? Name; }
            set { _nameFull = value; }
        }

        public Uri NameUri { get { return _nameUri; } }

        [IgnoreDataMember]
        public bool HasSetKeepAliveFlag {
            get { return _hasSetKeepAliveFlag; }
            set { _hasSetKeepAliveFlag = value; }
        }

        /// <summary>
        /// Member 15, key "HRH", with a 16384 maximum. It is left out of the data contract but kept
        /// in CP serialization. The setter goes through ConfigParameter.SetMember with
        /// HttpRequestHeadersMaxLength and RandomizeHttpRequestHeadersKey rather than storing the
        /// value as given.
        /// </summary>
        [CPMember(15, JsonKey = "HRH", Max = 16384UL), IgnoreDataMember]
        public string HttpRequestHeaders {
            get { return _httpRequestHeaders; }
            set { ConfigParameter.SetMember(ref _httpRequestHeaders, value, HttpRequestHeadersMaxLength, RandomizeHttpRequestHeadersKey, ConfigParameter.SetMemberOptions.None); }
        }

        /// <summary>
        /// Lazy: while the string is null, each read tries to rebuild it from the binary buffer,
        /// and the result may still be null. Setting the string does not touch the binary buffer,
        /// so the two can differ. Assigning null makes the next read derive the string from the
        /// binary again.
        /// </summary>
        [IgnoreDataMember]
        public string HttpResponseContent {
            get {
                if (_httpResponseContent == null) {
                    UpdateHttpResponseContentFromBinary(false);
                }
                return _httpResponseContent;
            }
            set { _httpResponseContent = value; }
        }

        [IgnoreDataMember]
        public byte[] HttpResponseContentBinary {
            get { return _httpResponseContentBinary; }
            // Storing new bytes refreshes the decoded string at once, so HttpResponseContent
            // matches the buffer right after this setter runs.
            set {
                _httpResponseContentBinary = value;
                UpdateHttpResponseContentFromBinary(false);
            }
        }

        [IgnoreDataMember]
        public string HttpResponseHeaders {
            get { return _httpResponseHeaders; }
            set { _httpResponseHeaders = value; }
        }

        [IgnoreDataMember]
        public byte[] PostData {
            get { return _postData; }
            set { _postData = value; }
        }

        [IgnoreDataMember]
        public string Referrer {
            get { return _referrer; }
            set { _referrer = value; }
        }

        [IgnoreDataMember]
        public uint RequestId {
            get { return _requestId; }
            set { _requestId = value; }
        }

        /// <summary>
        /// Uses _resultsData only if it is a SyntheticNodeEmulatedTestResultsData. Otherwise,
        /// including when it holds a different subtype, it asks the parent metric, which applies
        /// the same rule, so the lookup climbs ancestors until one has emulated data or there is no
        /// parent. It returns null if none has any.
        /// </summary>
        [IgnoreDataMember]
        public SyntheticNodeEmulatedTestResultsData ResultsData {
            get {
                var resultsData = _resultsData as SyntheticNodeEmulatedTestResultsData;
                if (resultsData == null && _metricParent != null) {
                    resultsData = _metricParent.ResultsData;
                }
                return (resultsData);
            }
            set { _resultsData = value; }
        }

        /// <summary>
        /// The same field without the cast or the parent fallback, typed to the base results class,
        /// so non-emulated results can be stored and read.
        /// </summary>
        [IgnoreDataMember]
        public PrimaryBaseSyntheticNodeTestResultsData ResultsDataObject {
            get { return _resultsData; }
            set { _resultsData = value; }
        }

        [IgnoreDataMember]
        public string SslCertificateData { get; set; }

        [IgnoreDataMember]
        public DateTime StartedDateTime { get; set; }

        [IgnoreDataMember]
        public int StartTimeMSecTotal { get; set; }
        #endregion properties

        /// <summary>
        /// Every constructor passes 10 to the base as the version, matching _versionFull.
        /// </summary>
        public SyntheticNodeWaterfallMetric() : base(10) { }

        public SyntheticNodeWaterfallMetric(string name)
            : base(10, name, 0) {
            _nameFull = name;
        }

        /// <summary>
        /// requestId defaults to 0 when the caller omits it.
        /// </summary>
        public SyntheticNodeWaterfallMetric(string name, int startTimeMSec, uint requestId = 0)
            : base(10, name, startTimeMSec) {
            _nameFull = name;
            _requestId = requestId;
        }

        /// <summary>
        /// Deep copy: the IP address is rebuilt from its bytes, the parent URL is cloned, and the
        /// redirect metric is copied through this same constructor, so the whole redirect chain is
        /// duplicated. Strings are shared, since they are immutable. The body assigns the decoded
        /// response content but not _httpResponseContentBinary.
        /// </summary>
        public SyntheticNodeWaterfallMetric(SyntheticNodeWaterfallMetric copyFrom)
            : base(copyFrom) {
            _requestId = copyFrom._requestId;
            _versionFull = copyFrom._versionFull;
            _flags = copyFrom._flags;
            _blockedTimeMSec = copyFrom._blockedTimeMSec;
            _browserErrorString = copyFrom._browserErrorString;
            _connectionIndex = copyFrom._connectionIndex;
            _contentType = copyFrom._contentType;
            _connectTimeMSec = copyFrom._connectTimeMSec;
            _contentBytes = copyFrom._contentBytes;
            _contentBytesDecompressed = copyFrom._contentBytesDecompressed;
            _contentBytesExpected = copyFrom._contentBytesExpected;
            _dnsTimeMSec = copyFrom._dnsTimeMSec;

            _errorCode = copyFrom._errorCode;
            _headerBytes = copyFrom._headerBytes;
            _httpMethod = copyFrom._httpMethod;
            if (copyFrom._ipAddress != null) {
                _ipAddress = new IPAddress(copyFrom._ipAddress.GetAddressBytes());
            }
            _receiveTimeMSec = copyFrom._receiveTimeMSec;
            _returnCode = copyFrom._returnCode;
            _sendTimeMSec = copyFrom._sendTimeMSec;
            _sslTimeMSec = copyFrom._sslTimeMSec;
            _waitTimeMSec = copyFrom._waitTimeMSec;
            _waterfallIndex = copyFrom._waterfallIndex;
            _waterfallIndexInitiator = copyFrom._waterfallIndexInitiator;
            _waterfallIndexParent = copyFrom._waterfallIndexParent;

            _redirectLevel = copyFrom._redirectLevel;
            _httpRequestHeaders = copyFrom._httpRequestHeaders;
            _httpResponseContent = copyFrom._httpResponseContent;
            _httpResponseHeaders = copyFrom._httpResponseHeaders;
            if (copyFrom._parentUrl != null) {
                _parentUrl = (UrlCompact) copyFrom._parentUrl.Clone();
            }
            if (copyFrom._metricRedirect != null) {
                _metricRedirect = new SyntheticNodeWaterfallMetric(copyFrom._metricRedirect);
            }
            // Collections are created only when the source has items. An empty source collection
            // leaves the copy's field unassigned rather than holding an empty instance.
            if ((0 < copyFrom.CountCookies)) {
                _cookieDictionary = new SyntheticNodeCookieDictionary(copyFrom._cookieDictionary);
            }
            if ((0 < copyFrom.CountCookiesRequest)) {
                _cookieDictionaryRequest = new SyntheticNodeCookieDictionaryFlyweight(copyFrom._cookieDictionaryRequest);
            }
            if ((0 < copyFrom.CountCustomDataElements)) {
                _customDataElements = new SyntheticNodeCustomTestDataElementContainer(copyFrom._customDataElements);
            }

            // The count is read once and the ids are copied item by item into a list presized to
            // that count.
            var countAssociatedContentZoneIds = copyFrom.CountAssociatedContentZoneIds;
            if ((0 < countAssociatedContentZoneIds)) {
                _listAssociatedContentZoneIds = new List<int>(countAssociatedContentZoneIds);
                for (byte ii = 0; ii < countAssociatedContentZoneIds; ii++) {
                    _listAssociatedContentZoneIds.Add(copyFrom._listAssociatedContentZoneIds[ii]);
                }
            }

            // SafeCount is used because the source sets can be null; only a non-empty set is
            // copied into a new HashSet.
            if ((ObjectUtility.SafeCount(copyFrom._setInternetServicesUsed) > 0)) {
                _setInternetServicesUsed = new HashSet<short>(copyFrom._setInternetServicesUsed);
            }
            if ((ObjectUtility.SafeCount(copyFrom.SetStackMapServicesUsed) > 0)) {
                SetStackMapServicesUsed = new HashSet<int>(copyFrom.SetStackMapServicesUsed);
            }
        }

        /// <summary>
        /// Layered: the base class first selects its parameters for the version, then
        /// RandomizeUtility applies this class's current version 10 and RandomizeVersionFullKey to
        /// that result.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(
            Byte version,
            IDictionary<string, RandomizeParameter> parameters
            ) {
            IDictionary<string, RandomizeParameter> parms1 = BaseWaterfallMetric.GetVersionParameters(version, parameters);
            return (RandomizeUtility.GetVersionParameters(version, parms1, 10, RandomizeVersionFullKey));
        }

        /// <summary>
        /// Only error code 12017 counts as cancelled here; every other value, including 0, returns
        /// false.
        /// </summary>
        public static bool IsErrorCancelled(ushort errorCode) {
            bool isErrorCancelled = (12017 == errorCode);
            return (isErrorCancelled);
        }

        /// <summary>
        /// Also treats a metric flagged IsIgnorableInvalidUrlWithErrorCode as cancelled. A null
        /// metric throws a NullReferenceException when ErrorCode is read.
        /// </summary>
        public static bool IsErrorCancelled(SyntheticNodeWaterfallMetric metric) {
            bool isErrorCancelled = IsErrorCancelled(metric.ErrorCode) || metric.IsIgnorableInvalidUrlWithErrorCode;
            return (isErrorCancelled);
        }

        #region copied --> from SyntheticNodeWaterfallMetric


        #region Instance Properties
        /// <summary>
        /// These two are plain stored values under the data-contract names "ContentTag" and
        /// "TimeToFirstByte". SerializedFirstByteTimeMSec is not tied to the computed
        /// FirstByteTimeMSec, so setting one does not change the other.
        /// </summary>
        [DataMember(Name = @"ContentTag")]
        public Byte SerializedContentTag { get; set; }
        [DataMember(Name = @"TimeToFirstByte")]
        public Int32 SerializedFirstByteTimeMSec { get; set; }
        /// <summary>
        /// Member 2, key "CI"; the setter stores the value unchecked, so negative values are kept.
        /// </summary>
        [CPMember(2, JsonKey = "CI")]
        public override Int16 ConnectionIndex {
            get {
                return _connectionIndex;
            }
            set {
                _connectionIndex = value;
            }
        }

        /// <summary>
        /// Sums DNS, connect, SSL, send and wait through GetDenormalizedSumMSec. LoadTimeMSec adds
        /// the receive phase on top of this value.
        /// </summary>
        public virtual Int32 FirstByteTimeMSec {
            get {
                var iTimeMSec = GetDenormalizedSumMSec(
                    DnsTimeMSec,
                    ConnectTimeMSec,
                    SslTimeMSec,
                    SendTimeMSec,
                    WaitTimeMSec);
                return (iTimeMSec);
            }
        }

        public virtual Int32 FirstByteTimeMSecNormalized {
            get { return GetNormalizedMSec(FirstByteTimeMSec); }
        }

        /// <summary>
        /// The same phases as LoadTimeMSecNormalizedFull, but the final metric's normalized receive
        /// time is subtracted. Receive times of earlier hops stay in the total. Example: if
        /// ReceiveTimeMSecNormalizedFull is 34 and the final metric's normalized receive is 30,
        /// only 4 of receive time remains in the result.
        /// </summary>
        public virtual Int32 FirstByteTimeMSecNormalizedFull {
            get {
                var finalMetric1 = GetFinalMetric();
                var iTimeMSec = DnsTimeMSecNormalizedFull + ConnectTimeMSecNormalizedFull + SslTimeMSecNormalizedFull
                                + SendTimeMSecNormalizedFull + WaitTimeMSecNormalizedFull
                                + ReceiveTimeMSecNormalizedFull - finalMetric1.ReceiveTimeMSecNormalized;
                return (iTimeMSec);
            }
        }

        /// <summary>
        /// Any error code above 0 counts, including 12017, which the cancelled checks single out;
        /// IsErrorNonCancelledCase delegates that distinction to IsErrorNonCancelled.
        /// </summary>
        public override Boolean IsError {
            get {
                return (0 < _errorCode);
            }
        }

        public Boolean IsErrorNonCancelledCase {
            get {
                var isErrorNonCancelled = IsErrorNonCancelled(this);
                return (isErrorNonCancelled);
            }
        }

        /// <summary>
        /// Adds a fixed per-version amount to the base size. The default label shares a branch with
        /// 9 and 8, so the current version 10 and any unlisted value add 30. For example, version
        /// 10 yields base.JsonSize + 30, and versions 2 and 3 add 25.
        /// </summary>
        public override Int32 JsonSize {
            get {
                var iSize = base.JsonSize;
                switch (_versionFull) {
                    default:
                    case 9:
                    case 8:
                        iSize += 30; //for these current versions, no changing the version and they are all the same
                        break;
                    case 7:
                        iSize += SyntheticNodeWaterfallMetric.JsonSizeV7;
                        break;
                    case 6:
                        iSize += SyntheticNodeWaterfallMetric.JsonSizeV6;
                        break;
                    case 5:
                        iSize += SyntheticNodeWaterfallMetric.JsonSizeV5;
                        break;
                    case 4:
                        iSize += SyntheticNodeWaterfallMetric.JsonSizeV4;
                        break;
                    case 3:
                        iSize += 25;
                        break;
                    case 2:
                        iSize += 25;
                        break;
                    case 1:
                    case 0:
                        iSize += SyntheticNodeWaterfallMetric.JsonSizeV1;
                        break;
                }
                return (iSize);
            }
        }

        /// <summary>
        /// With a domain set, the result is the domain, then "/" and the base name. A null base
        /// name gives the domain alone, while an empty base name still gets the trailing "/".
        /// Example: domain "example.com" and base "img/a.png" give "example.com/img/a.png".
        /// Formatting uses the invariant culture.
        /// </summary>
        public override String Name {
            get {
                var baseName = base.Name;
                if (_domain != null) {
                    return (String.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}",
                        _domain,
                        baseName != null ? String.Format(System.Globalization.CultureInfo.InvariantCulture, "/{0}", baseName) : String.Empty
                        ));
                } else {
                    return (baseName);
                }
            }
            // Writes only the base name, so reading Name back returns the domain-prefixed form
            // whenever a domain is set.
            set {
                base.Name = value;
            }
        }

        /// <summary>
        /// The setter discards every assignment, because the value is always derived from
        /// FirstByteTimeMSec plus ReceiveTimeMSec.
        /// </summary>
        public override Int32 LoadTimeMSec {
            get {
                var iTimeMSec = GetDenormalizedSumMSec(
                    FirstByteTimeMSec,
                    ReceiveTimeMSec
                );
                return (iTimeMSec);
            }
            set { }
        }

        public override Int32 LoadTimeMSecNormalized {
            get {
                return GetNormalizedMSec(LoadTimeMSec);
            }
        }

        /// <summary>
        /// The sum of every Full phase over the redirect chain. It is larger than
        /// FirstByteTimeMSecNormalizedFull by exactly the final metric's normalized receive time.
        /// </summary>
        public virtual Int32 LoadTimeMSecNormalizedFull {
            get {
                var iTimeMSec = DnsTimeMSecNormalizedFull + ConnectTimeMSecNormalizedFull + SslTimeMSecNormalizedFull + SendTimeMSecNormalizedFull + WaitTimeMSecNormalizedFull + ReceiveTimeMSecNormalizedFull;
                return (iTimeMSec);
            }
        }

        /// <summary>
        /// Builds a new list on every read, so a caller that edits the result does not affect other
        /// callers or later reads.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions {
            get {
                var listDimension = new List<AvailableLightCustomReportNonDateKey>() {
                    AvailableLightCustomReportNonDateKey.Action_BrowserRequestName,
                    AvailableLightCustomReportNonDateKey.Action_ContentZone,
                    AvailableLightCustomReportNonDateKey.Action_ContentZoneName,
                    AvailableLightCustomReportNonDateKey.Action_Date,
                    AvailableLightCustomReportNonDateKey.Action_Hour_In_Loc,
                    AvailableLightCustomReportNonDateKey.Action_Hour_UTC,
                    AvailableLightCustomReportNonDateKey.Action_IpAddress,
                    AvailableLightCustomReportNonDateKey.Action_IpAddressString,
                    AvailableLightCustomReportNonDateKey.Action_Minute_In_Loc,
                    AvailableLightCustomReportNonDateKey.Action_Name,
                    AvailableLightCustomReportNonDateKey.Action_ProxyFlags,
                    AvailableLightCustomReportNonDateKey.Action_UserAgent,
                    AvailableLightCustomReportNonDateKey.Test_BrowserRequestID,
                    AvailableLightCustomReportNonDateKey.Test_BrowserRequestOrder,
                    AvailableLightCustomReportNonDateKey.Test_CloudName,
                    AvailableLightCustomReportNonDateKey.Test_ConnectCount,
                    AvailableLightCustomReportNonDateKey.Test_ContentZoneName,
                    AvailableLightCustomReportNonDateKey.Test_DateTime,
                    AvailableLightCustomReportNonDateKey.Test_DomainCategory,
                    AvailableLightCustomReportNonDateKey.Test_EndDateTime,
                    AvailableLightCustomReportNonDateKey.Test_HourInLocal,
                    AvailableLightCustomReportNonDateKey.Test_HourUTC,
                    AvailableLightCustomReportNonDateKey.Test_ISP,
                    AvailableLightCustomReportNonDateKey.Test_ISPName,
                    AvailableLightCustomReportNonDateKey.Test_ISPType,
                    AvailableLightCustomReportNonDateKey.Test_KeepAlive,
                    AvailableLightCustomReportNonDateKey.Test_LocationGroupName,
                    AvailableLightCustomReportNonDateKey.Test_MachineName,
                    AvailableLightCustomReportNonDateKey.Test_MachineType,
                    AvailableLightCustomReportNonDateKey.Test_MinuteInLocal,
                    AvailableLightCustomReportNonDateKey.Test_ProxyFlags,
                    AvailableLightCustomReportNonDateKey.Test_ResponseCode,
                    AvailableLightCustomReportNonDateKey.Test_Status,
                    AvailableLightCustomReportNonDateKey.Test_TestTypeName,
                    AvailableLightCustomReportNonDateKey.Test_UserAgent,
                };
                return (listDimension);
            }

        }

        /// <summary>
        /// Virtual and rebuilt on each read like RegisteredDimensions, so a subclass can return a
        /// different set and callers get their own list.
        /// </summary>
        public virtual List<AvailablePartitionTestReportMetricType> RegisteredMetrics {
            get {
                var listMetric = new List<AvailablePartitionTestReportMetricType>() {
                    AvailablePartitionTestReportMetricType.Action_Weight,
                    AvailablePartitionTestReportMetricType.Action_Weight_Business,
                    AvailablePartitionTestReportMetricType.Service_CountRequestComplete,
                    AvailablePartitionTestReportMetricType.Service_CountRequestRunning,
                    AvailablePartitionTestReportMetricType.Service_CountTestRunning,
                    AvailablePartitionTestReportMetricType.Service_PercentNotAvailable,
                    AvailablePartitionTestReportMetricType.Service_PercentPartiallyAvailable,
                    AvailablePartitionTestReportMetricType.Test_CountRequestRunning,
                    AvailablePartitionTestReportMetricType.Test_CountSuccessResponseCode,
                    AvailablePartitionTestReportMetricType.Test_CountSuccessStatusCode,
                    AvailablePartitionTestReportMetricType.Test_CountTestRunning,
                    AvailablePartitionTestReportMetricType.Test_CountTotalActionsAborted,
                    AvailablePartitionTestReportMetricType.Test_CountTotalActionsRun,
                    AvailablePartitionTestReportMetricType.Test_CountTotalActionsSuccessful,
                    AvailablePartitionTestReportMetricType.Test_CountTotalTestsAborted,
                    AvailablePartitionTestReportMetricType.Test_CountTotalTestsRun,
                    AvailablePartitionTestReportMetricType.Test_CountTotalTestsSuccessful,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_BusinessComponents,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_CloudFlare,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_CmsCoreHost,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_CoreHost,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_CpCore,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_CpFree,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_Edge,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_None,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_Quic,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_RealEndUser,
                    AvailablePartitionTestReportMetricType.Test_PercentActionSuccessful_User,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_BusinessComponents,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_BusinessOnly,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_CloudFlare,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_CmsCoreHost,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_CoreHost,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_CpCore,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_CpFree,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_Edge,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_None,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_Quic,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_RealEndUser,
                    AvailablePartitionTestReportMetricType.Test_PercentTestSuccessful_User,
                    AvailablePartitionTestReportMetricType.Test_WeightAverage,
                    AvailablePartitionTestReportMetricType.Test_WeightAverageBusiness,
                    AvailablePartitionTestReportMetricType.WebAction_CompressionBytes,
                    AvailablePartitionTestReportMetricType.WebAction_ContentBytes,
                    AvailablePartitionTestReportMetricType.WebAction_ConnectTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_CountDetails,
                    AvailablePartitionTestReportMetricType.WebAction_DnsTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_DocumentTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_DocumentTimeAverageNormalized,
                    AvailablePartitionTestReportMetricType.WebAction_HeaderBytes,
                    AvailablePartitionTestReportMetricType.WebAction_LoadTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_LoadTimeAverageNormalized,
                    AvailablePartitionTestReportMetricType.WebAction_NetworkBytes,
                    AvailablePartitionTestReportMetricType.WebAction_ReceiveTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_SendTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_SslTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_TotalTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_WaitTimeAverage,
                    AvailablePartitionTestReportMetricType.WebAction_CountAborted,
                    AvailablePartitionTestReportMetricType.WebAction_CountBytesServiceError,
                    AvailablePartitionTestReportMetricType.WebAction_CountError,
                    AvailablePartitionTestReportMetricType.WebAction_CountServiceError,
                    AvailablePartitionTestReportMetricType.WebAction_CountSuccess,
                    AvailablePartitionTestReportMetricType.Action_Percent_Abort,
                    AvailablePartitionTestReportMetricType.Action_Percent_Error,
                    AvailablePartitionTestReportMetricType.Action_Percent_Success,
                };
                return (listMetric);
            }
        }

        /// <summary>
        /// A plain accessor for _results, separate from ResultsData and with no parent fallback.
        /// </summary>
        public Results ResultsObject {
            get {
                return _results;
            }

            set {
                _results = value;
            }
        }
        /// <summary>
        /// Member 25, key "WI". It sits next to 24 "WT", 26 "WII" and 27 "WP", and these member
        /// numbers must not collide.
        /// </summary>
        [CPMember(25, JsonKey = "WI")]
        public override UInt16 WaterfallIndex {
            get {
                return _waterfallIndex;
            }
            set {
                _waterfallIndex = value;
            }
        }

        #endregion Instance Properties


        #endregion copied --> from SyntheticNodeWaterfallMetric
    }
}
