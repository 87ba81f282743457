/*
 * Holds one measured page load as a serializable, versioned record: navigation and paint timings,
 * browser and device identity, user-agent and page-URL hashes, error state, insight dictionaries,
 * and child lists of ajax, product, zone and script-error records. The class is partial, so
 * constants, properties and private fields are declared here while other members such as IsSsl and
 * ListAdditionalKeys come from other parts. Most properties pass straight through to a private
 * backing field. A few are derived on each read: connect time without the SSL handshake,
 * exit-to-load time, the synthetic error category, the child counts and the has-data checks.
 * Properties marked DataMember are the ones a DataContract serializer writes; the rest are
 * computed or reached through other members.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable]
    [System.Runtime.Serialization.DataContract]
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        /// <summary>
        /// Record format version, typed as a byte to match the versioned base class; it is a public
        /// const, so other assemblies compile the value in and must be rebuilt after it changes.
        /// </summary>
        public const byte CurrentVersionValue = 30;

        /// <summary>
        /// Compact literal keys, one per measured value. Because they are public const, callers in
        /// other assemblies embed these strings at compile time, so changing a key needs those
        /// callers recompiled too. Keep the keys distinct wherever several of them share one
        /// lookup.
        /// </summary>
        public const string ParameterAboveTheFoldMark = "maf";
        public const string ParameterAjaxRecords = "ax";
        public const string ParameterContentLoadTime = "cl";
        public const string ParameterConversion = "cv";
        public const string ParameterCumulativeLayoutShift = "cls";
        public const string ParameterDeadClicks = "fdc";
        public const string ParameterDnsTime = "dn";
        public const string ParameterDocCompleteTime = "dc";
        public const string ParameterDocumentFileSize = "dfz";
        public const string ParameterDomInteractiveTime = "de";
        public const string ParameterDomLoadedTime = "dl";
        public const string ParameterExitToEntryTime = "xe";
        public const string ParameterEngagementTime = "et";
        public const string ParameterEntryToLoadTime = "el";
        public const string ParameterError = "er";
        public const string ParameterErrorClicks = "fec";
        public const string ParameterFirstEngagementTime = "fet";
        public const string ParameterFullConnectTime = "fc";
        public const string ParameterFirstContentfulPaint = "fcp";
        public const string ParameterFirstInputDelay = "fid";
        public const string ParameterFirstPaint = "fp";
        public const string ParameterGlimpseProvider = "res";
        public const string ParameterHasThrashedCursor = "ftc";
        public const string ParameterInsightIndicators = "ind";
        public const string ParameterInsightTracepoints = "tra";
        public const string ParameterInteractionToNextPaint = "inp";
        public const string ParameterInpDebugInfo = "inpDe";
        public const string ParameterIsNewPageView = "np";
        public const string ParameterJavaScriptErrorCount = "jsc";
        public const string ParameterJavaScriptErrorData = "jse";
        public const string ParameterLargestContentfulPaintTime = "lcp";
        public const string ParameterLoadTime = "ld";
        public const string ParameterLongTaskTime = "ltt";
        public const string ParameterFullyLoadedMark = "mfl";
        public const string ParameterFullyVisibleMark = "mfv";
        public const string ParameterNetworkScore = "ns";
        public const string ParameterNumberOfRequests = "rqc";
        public const string ParameterNewView = "nv";
        public const string ParameterPageAbort = "pa";
        public const string ParameterPageGroupToken = "pg";
        public const string ParameterPageViewCounter = "pc";
        public const string ParameterPageViewId = "pi";
        public const string ParameterPostType = "pt";
        public const string ParameterPreRendered = "pr";
        public const string ParameterRageClicks = "frc";
        public const string ParameterRedirectCount = "rc";
        public const string ParameterRedirectTime = "rd";
        public const string ParameterReferrer = "rf";
        public const string ParameterResponseTime = "rp";
        public const string ParameterSalesItems = "ri";
        public const string ParameterSalesRevenue = "rv";
        public const string ParameterScreenHeight = "dh";
        public const string ParameterScreenWidth = "dw";
        public const string ParameterSslTime = "sc";
        public const string ParameterStatusCode = "st";
        public const string ParameterTimeOnPage = "tp";
        public const string ParameterTimeToInterative = "tti";
        public const string ParameterTimeToUserActionMark = "mtu";
        public const string ParameterTotalBlockingTime = "tbt";
        public const string ParameterVariationIndex = "ab";
        public const string ParameterVisuallyCompleteTime = "vct";
        public const string ParameterWaitTime = "wt";
        public const string ParameterWaterfall = "wf";
        public const string ParameterViewCount = "vc";

        /// <summary>
        /// These two keys contain a slash, which sets them apart from the plain letter keys above,
        /// and they pair with the provider and waterfall keys.
        /// </summary>
        public const string ParameterGlimpseProviderInternalCommunication = "g/i";
        public const string ParameterWaterfallInternalCommunication = "w/i";

        /// <summary>
        /// Keys for the three child lists (providers, zones and ajax records), separate from the
        /// single ajax key above.
        /// </summary>
        public const string ParameterGlimpseProviderList = "gp";
        public const string ParameterGlimpseZoneList = "gl";
        public const string ParameterGlimpseAjaxList = "ga";

        /// <summary>
        /// Type name as a literal constant, so it stays the same even if the class is renamed.
        /// </summary>
        public const string ClassName = "GlimpseWebDetailsRecord";

        /// <summary>
        /// Lookup keys for the IRandomize support, one per randomized property, each in the form
        /// class name, dot, property. Each key selects the settings for one property when random
        /// test instances are built.
        /// </summary>
        public const string RandomizeVersionKey = "GlimpseWebDetailsRecord.Version";
        public const string RandomizeAboveTheFoldMarkKey = "GlimpseWebDetailsRecord.AboveTheFoldMark";
        public const string RandomizeBrowserMajorVersionKey = "GlimpseWebDetailsRecord.BrowserMajorVersion";
        public const string RandomizeBrowserTypeIdKey = "GlimpseWebDetailsRecord.BrowserTypeId";
        public const string RandomizeContentLoadTimeMSecKey = "GlimpseWebDetailsRecord.ContentLoadTimeMSec";
        public const string RandomizeCountAdditionalKeysKey = "GlimpseWebDetailsRecord.CountAdditionalKeys";
        public const string RandomizeCountGlimpseAjaxRecordsKey = "GlimpseWebDetailsRecord.CountAjaxRecords";
        public const string RandomizeCountGlimpseWebProductRecordsKey = "GlimpseWebDetailsRecord.CountProductRecords";
        public const string RandomizeCountGlimpseWebZoneRecordsKey = "GlimpseWebDetailsRecord.CountWebZones";
        public const string RandomizeCumulativeLayoutShiftKey = "GlimpseWebDetailsRecord.CumulativeLayoutShift";
        public const string RandomizeDnsTimeMSecKey = "GlimpseWebDetailsRecord.DnsTimeMSec";
        public const string RandomizeDocCompleteTimeMSecKey = "GlimpseWebDetailsRecord.DomCompleteTimeMSec";
        public const string RandomizeDocumentFileSizeKey = "GlimpseWebDetailsRecord.DocumentFileSize";
        public const string RandomizeDomInteractiveTimeMSecKey = "GlimpseWebDetailsRecord.DomInteractiveTimeMSec";
        public const string RandomizeDomLoadedTimeMSecKey = "GlimpseWebDetailsRecord.DomLoadedTimeMSec";
        public const string RandomizeEntryToLoadTimeMSecKey = "GlimpseWebDetailsRecord.EntryToLoadTimeMSec";
        public const string RandomizeEngagementTimeMSecKey = "GlimpseWebDetailsRecord.EngagementTimeMSec";
        public const string RandomizeErrorKey = "GlimpseWebDetailsRecord.Error";
        public const string RandomizeExitToEntryTimeMSecKey = "GlimpseWebDetailsRecord.ExitToEntryTimeMSec";
        public const string RandomizeFirstEngagementTimeMSecKey = "GlimpseWebDetailsRecord.FirstEngagementTimeMSec";
        public const string RandomizeFirstContentfulPaintKey = "GlimpseWebDetailsRecord.FirstContentfulPaint";
        public const string RandomizeFirstInputDelayKey = "GlimpseWebDetailsRecordFirstInputDelay";
        public const string RandomizeFirstPaintKey = "GlimpseWebDetailsRecord.FirstPaint";
        public const string RandomizeFullConnectTimeMSecKey = "GlimpseWebDetailsRecord.FullConnectTimeMSec";
        public const string RandomizeFullyLoadedMarkKey = "GlimpseWebDetailsRecord.FullyLoadedMark";
        public const string RandomizeFullyVisibleMarkKey = "GlimpseWebDetailsRecord.FullyVisibleMark";
        public const string RandomizeHasDeadClicksKey = "GlimpseWebDetailsRecord.HasDeadClicks";
        public const string RandomizeHasErrorKey = "GlimpseWebDetailsRecord.HasError";
        public const string RandomizeHasErrorClicksKey = "GlimpseWebDetailsRecord.HasErrorClicks";
        public const string RandomizeHasGeoIPDataKey = "GlimpseWebDetailsRecord.HasGeoIPData";
        public const string RandomizeHasRageClicksKey = "GlimpseWebDetailsRecord.HasRageClicks";
        public const string RandomizeHasRedirectKey = "GlimpseWebDetailsRecord.HasRedirect";
        public const string RandomizeHasSslKey = "GlimpseWebDetailsRecord.HasSsl";
        public const string RandomizeHasTimestampKey = "GlimpseWebDetailsRecord.HasTimestamp";
        public const string RandomizeHasThrashedCursorKey = "GlimpseWebDetailsRecord.HasThrashedCursor";
        public const string RandomizeHasUserIPAddressKey = "GlimpseWebDetailsRecord.HasUserIPAddress";
        public const string RandomizeHasWaterfallKey = "GlimpseWebDetailsRecord.HasWaterfall";
        public const string RandomizeHasWebVitalsKey = "GlimpseWebDetailsRecord.HasWebVitals";
        public const string RandomizeInsightIdKey = "GlimpseWebDetailsRecord.InsightId";
        public const string RandomizeInsightIndicatorCountKey = "GlimpseWebDetailsRecord.InsightIndicatorCount";
        public const string RandomizeInsightIndicatorValueKey = "GlimpseWebDetailsRecord.InsightIndicatorValue";
        public const string RandomizeInsightTracepointCountKey = "GlimpseWebDetailsRecord.InsightTracepointCount";
        public const string RandomizeInsightTracepointValueKey = "GlimpseWebDetailsRecord.InsightTracepointValue";
        public const string RandomizeInteractionToNextPaintKey = "GlimpseWebDetailsRecord.InteractionToNextPaint";
        public const string RandomizeInpDebugInfoKey = "GlimpseWebDetailsRecord.InpDebugInfo";
        public const string RandomizeIsBounceKey = "GlimpseWebDetailsRecord.IsBounce";
        public const string RandomizeIsConversionKey = "GlimpseWebDetailsRecord.IsConversion";
        public const string RandomizeIsDirtyKey = "GlimpseWebDetailsRecord.IsDirty";
        public const string RandomizeIsNewPageViewKey = "GlimpseWebDetailsRecord.IsNewPageView";
        public const string RandomizeIsNewSessionKey = "GlimpseWebDetailsRecord.IsNewSession";
        public const string RandomizeIsPageAbortKey = "GlimpseWebDetailsRecord.IsPageAbort";
        public const string RandomizeIsPreRenderedKey = "GlimpseWebDetailsRecord.IsPreRendered";
        public const string RandomizeIsSessionOriginatorKey = "GlimpseWebDetailsRecord.IsSessionOriginator";
        public const string RandomizeIsSessionTerminatorKey = "GlimpseWebDetailsRecord.IsSessionTerminator";
        public const string RandomizeIsSslKey = "GlimpseWebDetailsRecord.IsSsl";
        public const string RandomizeIsViewKey = "GlimpseWebDetailsRecord.IsView";
        public const string RandomizeJavaScriptErrorCountKey = "GlimpseWebDetailsRecord.JavaScriptErrorCount";
        public const string RandomizeJavascriptProviderMajorVersionKey = "GlimpseWebDetailsRecord.JavascriptProviderMajorVersion";
        public const string RandomizeJavascriptProviderMinorVersionKey = "GlimpseWebDetailsRecord.JavascriptProviderMinorVersion";
        public const string RandomizeJavascriptProviderRevisionVersionKey = "GlimpseWebDetailsRecord.JavascriptProviderRevisionVersion";
        public const string RandomizeLargestContentfulPaintTimeMSecKey = "GlimpseWebDetailsRecord.LargestContentfulPaintTimeMSec";
        public const string RandomizeLoadTimeMSecKey = "GlimpseWebDetailsRecord.LoadTimeMSec";
        public const string RandomizeLongTaskTimeMSecKey = "GlimpseWebDetailsRecord.LongTaskTimeMSec";
        public const string RandomizeMobileBrandTypeIdKey = "GlimpseWebDetailsRecord.MobileBrandTypeId";
        public const string RandomizeMobileDeviceMajorVersionKey = "GlimpseWebDetailsRecord.MobileDeviceMajorVersion";
        public const string RandomizeMobileDeviceTypeIdKey = "GlimpseWebDetailsRecord.MobileDeviceTypeId";
        public const string RandomizeNetworkScoreKey = "GlimpseWebDetailsRecord.NetworkScore";
        public const string RandomizeHasNetworkScoreKey = "GlimpseWebDetailsRecord.HasNetworkScore";
        public const string RandomizeNumberOfRequestsKey = "GlimpseWebDetailsRecord.NumberOfRequests";
        public const string RandomizeOSMajorVersionKey = "GlimpseWebDetailsRecord.OSTypeId";
        public const string RandomizeOSTypeIdKey = "GlimpseWebDetailsRecord.OSTypeId";
        public const string RandomizePageGroupIndexKey = "GlimpseWebDetailsRecord.PageGroupIndex";
        public const string RandomizePageUrlHostKey = "GlimpseWebDetailsRecord.PageUrl";
        public const string RandomizePageUrlIsSslKey = "GlimpseWebDetailsRecord.PageUrlIsSsl";
        public const string RandomizePageUrlPathKey = "GlimpseWebDetailsRecord.PageUrlPath";
        public const string RandomizePageViewIdKey = "GlimpseWebDetailsRecord.PageViewId";
        public const string RandomizeRedirectCountKey = "GlimpseWebDetailsRecord.RedirectCount";
        public const string RandomizeRedirectTimeMSecKey = "GlimpseWebDetailsRecord.RedirectTimeMSec";
        public const string RandomizeResponseTimeMSecKey = "GlimpseWebDetailsRecord.ResponseTimeMSec";
        public const string RandomizeSalesItemsKey = "GlimpseWebDetailsRecord.SalesItems";
        public const string RandomizeSalesRevenueKey = "GlimpseWebDetailsRecord.SalesRevenue";
        public const string RandomizeScreenHeightKey = "GlimpseWebDetailsRecord.ScreenHeight";
        public const string RandomizeScreenWidthKey = "GlimpseWebDetailsRecord.ScreenWidth";
        public const string RandomizeSiteIdKey = "GlimpseWebDetailsRecord.SiteId";
        public const string RandomizeStatusCodeKey = "GlimpseWebDetailsRecord.StatusCode";
        public const string RandomizeSslTimeMSecKey = "GlimpseWebDetailsRecord.SslTimeMSec";
        public const string RandomizeStorePageUrlKey = "GlimpseWebDetailsRecord.StorePageUrl";
        public const string RandomizeStoreUserAgentKey = "GlimpseWebDetailsRecord.StoreUserAgent";
        public const string RandomizeTimestampKey = "GlimpseWebDetailsRecord.Timestamp";
        public const string RandomizeTimeOnPageMSecKey = "GlimpseWebDetailsRecord.TimeOnPageMSec";
        public const string RandomizeTimeToInteractiveKey = "GlimpseWebDetailsRecord.TimeToInteractive";
        public const string RandomizeTimeToUserActionMarkKey = "GlimpseWebDetailsRecord.TimeToUserActionMark";
        public const string RandomizeTotalBlockingTimeMSecKey = "GlimpseWebDetailsRecord.TotalBlockingTimeMSec";
        public const string RandomizeUserAgentKey = "GlimpseWebDetailsRecord.UserAgent";
        public const string RandomizeUserIdKey = "GlimpseWebDetailsRecord.UserId";
        public const string RandomizeUserIPAddressKey = "GlimpseWebDetailsRecord.UserIPAddress";
        public const string RandomizeVariationIndexKey = "GlimpseWebDetailsRecord.VariationIndex";
        public const string RandomizeVisuallyCompleteTimeMSecKey = "GlimpseWebDetailsRecord.VisuallyCompleteTimeMSec";
        public const string RandomizeWaitTimeMSecKey = "GlimpseWebDetailsRecord.WaitTimeMSec";
        public const string RandomizePostTypeKey = "GlimpseWebDetailsRecord.PostType";
        public const string RandomizeViewCountKey = "GlimpseWebDetailsRecord.ViewCount";

        /// <summary>
        /// Zero is reserved as the not-found id, so valid ids start above it.
        /// </summary>
        public const int NotFoundId = 0;

        /// <summary>
        /// The Count properties below cast list sizes to byte. These caps keep the real counts
        /// inside the byte range, so the cast reports them exactly instead of truncating.
        /// </summary>
        public const byte MaxGlimpseProducts = 64; // Must be under 255
        public const byte MaxGlimpseZones = 64; // Must be under 255
        public const byte MaxAjaxRecords = 10;  // Must be under 255

        /// <summary>
        /// Private tuning constants used inside the class. None of them is part of the public
        /// surface, so changing them does not affect other assemblies at compile time.
        /// </summary>
        private const int JsonDictionaryInitialSize = 43;
        private const PostType DefaultPostTypeValue = PostType.OnLoad;
        /// <summary>
        /// Cap on script errors, kept far below the byte range of _javaScriptErrorCount.
        /// </summary>
        private const byte MaxJavaScriptErrors = 10;
        /// <summary>
        /// 1,800,000 ms is 30 × 60 × 1000, the ceiling for a single session-scale timing.
        /// </summary>
        private const int MaxTimingMSecSession = 1800000; // 30 Minutes
        /// <summary>
        /// 32768 bytes is 32 × 1024.
        /// </summary>
        private const int SeekThreshold = 32768; // 32 KBytes
        private const int MaxAdditionalKeys = 1;
        /// <summary>
        /// Composite format with major, minor and revision in order; for example, 3, 1 and 14 give
        /// "v3.1.14".
        /// </summary>
        public const string JavascriptProviderVersionFormat = "v{0}.{1}.{2}";

        private const uint SessionFlags = 272390u;

        /// <summary>
        /// The whole flag word is exposed as a single uint, so serialization carries every flag bit
        /// in one member rather than as separate booleans.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public uint BitFlags { get { return _bitFlags; } set { _bitFlags = value; } }

        [System.Runtime.Serialization.DataMember]
        public byte BrowserMajorVersion { get { return _browserMajorVersion; } set { _browserMajorVersion = value; } }

        [System.Runtime.Serialization.DataMember]
        public byte BrowserTypeId { get { return _browserTypeId; } set { _browserTypeId = value; } }

        /// <summary>
        /// Reports connect time without the SSL share. On an SSL record with both timings it
        /// returns full minus SSL. On an SSL record with no SSL timing it returns null, since no
        /// split can be made. On a non-SSL record, or when the full connect time is missing, it
        /// returns the full connect value as it is, which may be null.
        /// </summary>
        public ushort? ConnectTimeMSec
        {
            get
            {
                ushort? retVal = null;
                if( _fullConnectTimeMSec.HasValue && IsSsl )
                {
                    if( _sslTimeMSec.HasValue )
                    {
                        // The ushort operands are promoted to int, so the difference can be
                        // negative before Math.Max clamps it. For full 120 and SSL 45 the result
                        // is 75; for full 30 and SSL 50, -20 becomes 0 and the cast to ushort
                        // stays valid.
                        retVal = ( (ushort) Math.Max( 0, _fullConnectTimeMSec.Value - _sslTimeMSec.Value ) );
                    }
                }
                else
                {
                    retVal = _fullConnectTimeMSec;
                }
                return retVal;
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? ContentLoadTimeMSec { get { return _contentLoadTimeMSec; } set { _contentLoadTimeMSec = value; } }

        /// <summary>
        /// A null key list counts as zero. The size is cast to byte, matching the other count
        /// properties.
        /// </summary>
        public byte CountAdditionalKeys { get { return (byte) ( ListAdditionalKeys?.Count ?? 0 ); } }

        /// <summary>
        /// Each of these counts reports 0 for a null collection, so callers can read them without a
        /// null check. Lists are created lazily, and an absent list and an empty one read the same
        /// here.
        /// </summary>
        public byte CountGlimpseAjaxRecords { get { return (byte) ( _listAjaxRecords != null ? _listAjaxRecords.Count : 0 ); } }

        public byte CountGlimpseProducts { get { return (byte) ( _listGlimpseProducts != null ? _listGlimpseProducts.Count : 0 ); } }

        public byte CountGlimpseZones { get { return (byte) ( _listGlimpseZones != null ? _listGlimpseZones.Count : 0 ); } }

        public byte CountInsightIndicators { get { return (byte) ( _dictionaryInsightIndicators != null ? _dictionaryInsightIndicators.Count : 0 ); } }

        public byte CountInsightIndicatorsByToken { get { return (byte) ( _dictionaryInsightIndicatorsByToken != null ? _dictionaryInsightIndicatorsByToken.Count : 0 ); } }

        public byte CountInsightTracepoints { get { return (byte) ( _dictionaryInsightTracepoints != null ? _dictionaryInsightTracepoints.Count : 0 ); } }

        public byte CountInsightTracepointsByToken { get { return (byte) ( _dictionaryInsightTracepointsByToken != null ? _dictionaryInsightTracepointsByToken.Count : 0 ); } }

        [System.Runtime.Serialization.DataMember]
        public float? CumulativeLayoutShift { get; set; }

        /// <summary>
        /// The setter is internal, so only this assembly can attach the owning details record.
        /// Properties such as GeographyIpRangeData read through this link.
        /// </summary>
        public GlimpseDetailsRecord DetailsRecord { get { return _detailsRecord; } internal set { _detailsRecord = value; } }

        /// <summary>
        /// The setter replaces the whole dictionary reference and does not touch the by-token
        /// dictionary, so the two can differ after assignment.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, double> DictionaryInsightIndicators { get { return _dictionaryInsightIndicators; } set { _dictionaryInsightIndicators = value; } }

        /// <summary>
        /// Read-only and without DataMember, so this dictionary is not written by the data contract
        /// serializer and has to be filled through other members.
        /// </summary>
        public Dictionary<string, double> DictionaryInsightIndicatorsByToken => _dictionaryInsightIndicatorsByToken;

        [System.Runtime.Serialization.DataMember]
        public Dictionary<int, string> DictionaryInsightTracepoints { get { return _dictionaryInsightTracepoints; } set { _dictionaryInsightTracepoints = value; } }

        public Dictionary<string, string> DictionaryInsightTracepointsByToken => _dictionaryInsightTracepointsByToken;

        [System.Runtime.Serialization.DataMember]
        public ushort? DnsTimeMSec { get { return _dnsTimeMSec; } set { _dnsTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? DocCompleteTimeMSec { get { return _docCompleteTimeMSec; } set { _docCompleteTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public uint? DocumentFileSize { get { return _documentFileSize; } set { _documentFileSize = value; } }

        [System.Runtime.Serialization.DataMember]
        public ushort? DomInteractiveTimeMSec { get { return _domInteractiveTimeMSec; } set { _domInteractiveTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public ushort? DomLoadedTimeMSec { get { return _domLoadedTimeMSec; } set { _domLoadedTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? EngagementTimeMSec { get { return _engagementTimeMSec; } set { _engagementTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? EntryToLoadMSec { get { return _entryToLoadMSec; } set { _entryToLoadMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public AvailableRealUserWebNetworkError? Error { get { return _error; } set { _error = value; } }

        /// <summary>
        /// The enum cast to int?, so an unset error gives null rather than 0.
        /// </summary>
        public int? ErrorCode { get { return (int?) _error; } }

        /// <summary>
        /// Chooses one synthetic error category. A nonzero script-error count wins over any network
        /// error. After that the network error is tested against the predicates in order, and the
        /// first match decides. A nonzero error that matches none of them gives Unknown, and no
        /// error at all gives None.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                AvailableSyntheticErrorType retVal = AvailableSyntheticErrorType.None;
                if( 0 < _javaScriptErrorCount )
                {
                    retVal = AvailableSyntheticErrorType.ErrorJs;
                }
                else if( this.HasError )
                {
                    // Reading .Value is valid here because HasError has already checked that the
                    // error is present and nonzero.
                    AvailableRealUserWebNetworkError error = _error.Value;
                    // Keep this order of checks. An error that matches more than one predicate
                    // takes the category of the earliest one, so moving a branch changes the
                    // result for that error.
                    if( GlimpseSingleObjectRecord.IsErrorDns( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorDns;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorConnection( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorConnect;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorSsl( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorSsl;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorNoResponse( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorNoResponse;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorResponse( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorResponse;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorTimeout( error ) )
                    {
                        // Timeout errors map to the download category and content errors to the
                        // certificate category. Anything downstream that groups by ErrorType
                        // relies on this mapping.
                        retVal = AvailableSyntheticErrorType.ErrorDownload;
                    }
                    else if( GlimpseSingleObjectRecord.IsErrorContent( error ) )
                    {
                        retVal = AvailableSyntheticErrorType.ErrorTLSCertificate;
                    }
                    else
                    {
                        retVal = AvailableSyntheticErrorType.Unknown;
                    }
                }
                return retVal;
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? ExitToEntryMSec { get { return _exitToEntryMSec; } set { _exitToEntryMSec = value; } }

        /// <summary>
        /// Sum of the two legs only when both are known. For example, exit-to-entry 200 and
        /// entry-to-load 350 give 550. If either leg is null the result is null, never a partial
        /// sum.
        /// </summary>
        public int? ExitToLoadMSec
        {
            get
            {
                int? retVal = null;
                if( _exitToEntryMSec.HasValue && _entryToLoadMSec.HasValue )
                {
                    retVal = ( _exitToEntryMSec.Value + _entryToLoadMSec.Value );
                }
                return retVal;
            }
        }

        [System.Runtime.Serialization.DataMember]
        public int? FirstContentfulPaint { get { return _firstContentfulPaint; } set { _firstContentfulPaint = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? FirstInputDelay { get { return _firstInputDelay; } set { _firstInputDelay = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? FirstPaint { get { return _firstPaint; } set { _firstPaint = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? FirstEngagementTimeMSec { get { return _firstEngagementTimeMSec; } set { _firstEngagementTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public ushort? FullConnectTimeMSec { get { return _fullConnectTimeMSec; } set { _fullConnectTimeMSec = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? FullyLoadedMark { get { return _fullyLoadedMark; } set { _fullyLoadedMark = value; } }

        [System.Runtime.Serialization.DataMember]
        public int? FullyVisibleMark { get { return _fullyVisibleMark; } set { _fullyVisibleMark = value; } }

        /// <summary>
        /// Null when no details record is attached, so callers must handle a missing geography.
        /// </summary>
        public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData { get { return _detailsRecord?.GeographyIpRangeData; } }

        public bool HasError
        {
            get
            {
                // An error value whose underlying number is zero counts as no error, the same as a
                // missing one. Only nonzero codes make HasError true.
                return ( Error.HasValue && ( (uint) Error.Value ) != 0 );
            }
        }

        public bool HasErrorAny
        {
            get
            {
                // True when either a nonzero network error is present or at least one script error
                // was counted.
                return ( HasError || 0 < _javaScriptErrorCount );
            }
        }

        /// <summary>
        /// Both the DJB2 URL hash and a non-empty URL string are required, so a hash without text,
        /// or text without a hash, does not count as page-URL data.
        /// </summary>
        public bool HasPageUrlData { get { return ( 0 < _pageUrlHashDJB2 && !string.IsNullOrEmpty( _pageUrl ) ); } }

        /// <summary>
        /// Either of the two user-agent hashes is enough, but the user-agent string must also be
        /// non-empty.
        /// </summary>
        public bool HasUserAgentData { get { return ( ( 0 < _userAgentHashSDBM || 0 < _userAgentHashDJB2 ) && !string.IsNullOrEmpty( _userAgent ) ); } }

        #region mis-compilations
        /// <summary>
        /// Plain pass-through to _aboveTheFoldMark, with null meaning the mark was not reported.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public int? AboveTheFoldMark
        {
            get { return _aboveTheFoldMark; }
            set { _aboveTheFoldMark = value; }
        }
        #endregion

        #region primitives
        /// <summary>
        /// Small fixed-size values packed into bytes. Anything assigned to them must fit in 0 to
        /// 255.
        /// </summary>
        private uint _bitFlags;
        private byte _browserMajorVersion;
        private byte _browserTypeId;
        /// <summary>
        /// Read by ErrorType and HasErrorAny, where any value above zero marks the record as having
        /// a script error.
        /// </summary>
        private byte _javaScriptErrorCount;
        private byte _mobileBrandTypeId;
        private byte _mobileDeviceTypeId;
        private byte _osMajorVersion;
        private byte _osTypeId;
        private byte _pageGroupIndex;
        private byte _redirectCount;
        private byte _salesItems;
        private byte _variationIndex;
        #endregion

        #region primitive arrays
        private byte[] _pageUrlHashMD5;
        #endregion

        #region dictionaries
        /// <summary>
        /// Keyed by integer id. The by-token dictionaries further down hold the same kind of values
        /// keyed by string.
        /// </summary>
        private Dictionary<int, double> _dictionaryInsightIndicators;
        private Dictionary<int, string> _dictionaryInsightTracepoints;
        #endregion

        #region structures
        private float? _salesRevenue;
        private int _responseTimeMSec;
        private int _waitTimeMSec;
        private int? _contentLoadTimeMSec;
        private int? _docCompleteTimeMSec;
        private int? _engagementTimeMSec;
        private int? _exitToEntryMSec;
        private int? _entryToLoadMSec;
        private int? _firstEngagementTimeMSec;
        private int? _loadTimeMSec;
        private int? _redirectTimeMSec;
        #endregion

        #region classes
        private List<GlimpseDetailsScriptErrorData> _listJavaScriptErrors;
        /// <summary>
        /// Child collections can stay null until needed, and the Count properties treat null as
        /// empty.
        /// </summary>
        private List<GlimpseAjaxRecord> _listAjaxRecords;
        private List<GlimpseWebProductRecord> _listGlimpseProducts;
        private List<GlimpseWebZoneRecord> _listGlimpseZones;
        #endregion

        /// <summary>
        /// Two independent user-agent hashes. HasUserAgentData accepts either one being nonzero, so
        /// zero is treated as absent in both.
        /// </summary>
        private uint _userAgentHashSDBM;
        private uint? _documentFileSize;
        /// <summary>
        /// Zero means no URL hash, and HasPageUrlData depends on this being nonzero.
        /// </summary>
        private ulong _pageUrlHashDJB2;
        private ulong _userAgentHashDJB2;
        private ushort _pageViewId;
        private ushort _screenHeight;
        private ushort _screenWidth;
        private ushort _viewCount;
        private ushort? _dnsTimeMSec;
        private ushort? _domInteractiveTimeMSec;
        private ushort? _domLoadedTimeMSec;
        /// <summary>
        /// Together with _sslTimeMSec, this feeds ConnectTimeMSec, which subtracts the SSL part on
        /// SSL records.
        /// </summary>
        private ushort? _fullConnectTimeMSec;
        private ushort? _mobileDeviceMajorVersion;
        private ushort? _sslTimeMSec;
        private int? _timeOnPageMSec;
        private string _pageUrl;
        private string _userAgent;
        private PostType _postType;
        private int? _visuallyCompleteTimeMSec;
        private GlimpseWebWaterfallRecord _waterfall;

        #region mis-compilations
        private int? _aboveTheFoldMark;
        #endregion

        private int? _firstContentfulPaint;
        private int? _firstPaint;
        private int? _fullyLoadedMark;
        private int? _fullyVisibleMark;
        private int? _timeToUserActionMark;
        /// <summary>
        /// Null means no error was reported, while a value with an underlying number of zero is
        /// also treated as no error by HasError.
        /// </summary>
        private AvailableRealUserWebNetworkError? _error;
        private ushort? _statusCode;
        private int? _firstInputDelay;
        private int? _timeToInteractive;

        private int? _totalAjaxMSec;
        private string _inpDebugInfo = null;

        private bool _readFromJson;

        /// <summary>
        /// Token-keyed counterparts of the id-keyed insight dictionaries, exposed only through
        /// read-only properties.
        /// </summary>
        private Dictionary<string, double> _dictionaryInsightIndicatorsByToken;
        private Dictionary<string, string> _dictionaryInsightTracepointsByToken;

        /// <summary>
        /// Owning details record, set only through the internal DetailsRecord setter.
        /// GeographyIpRangeData reads through it.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;

        private string _pageGroupToken;
        private string _referrer;
        private string _variationToken;
    }
}
