/*
 * Holds one real-user web page-view measurement reported by a browser. It carries navigation and
 * paint timings, Web Vitals values, error state, browser, OS and device ids, page URL and
 * user-agent data with their hashes, and lists of ajax, product, zone, script-error and insight
 * records. Most properties are plain accessors over private fields, where a null nullable means
 * the value was not reported. A few read-only properties (ConnectTimeMSec, ExitToLoadMSec,
 * ErrorType, the Has... checks and the Count... getters) derive their answer from several of those
 * fields each time they are read. Properties marked DataMember take part in DataContract
 * serialization; the derived ones and GlimpseKey do not.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.Collections;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Metrics;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Strings;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Hawk;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    [Serializable, DataContract]
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        /// <summary>
        /// Version number of this record type, kept as a byte constant so it can be compared with a
        /// version read alongside the data.
        /// </summary>
        public const byte CurrentVersionValue = 30;

        /// <summary>
        /// Short field tokens, one per reported value. They are compile-time constants, so any code
        /// that references them is built with the literal string, and changing one changes the key
        /// that code writes or looks up.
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

        // not pushed into database
        public const string ParameterViewCount = "vc";
        /// <summary>
        /// These two tokens contain a slash, which keeps them distinct from all the plain letter
        /// tokens above.
        /// </summary>
        public const string ParameterGlimpseProviderInternalCommunication = "g/i";
        public const string ParameterWaterfallInternalCommunication = "w/i";

        // hash tables data 
        public const string ParameterGlimpseProviderList = "gp";
        /// <summary>
        /// Tokens for the provider, zone and ajax lists, grouped under the existing hash tables
        /// heading.
        /// </summary>
        public const string ParameterGlimpseZoneList = "gl";
        public const string ParameterGlimpseAjaxList = "ga";

        /// <summary>
        /// Built with nameof, so it follows a class rename; every Randomize key below uses it as
        /// its prefix, for example "GlimpseWebDetailsRecord.Version".
        /// </summary>
        public const string ClassName = nameof(GlimpseWebDetailsRecord);

        /// <summary>
        /// Declared with new because it hides a RandomizeVersionKey inherited from the base type.
        /// Code that reaches it through this class gets the class-prefixed key instead of the
        /// inherited one.
        /// </summary>
        new public const string RandomizeVersionKey = ClassName + "." + nameof(Version);
        public const string RandomizeAboveTheFoldMarkKey = ClassName + "." + nameof(AboveTheFoldMark);
        public const string RandomizeBrowserMajorVersionKey = ClassName + "." + nameof(BrowserMajorVersion);
        public const string RandomizeBrowserTypeIdKey = ClassName + "." + nameof(BrowserTypeId);
        public const string RandomizeContentLoadTimeMSecKey = ClassName + "." + nameof(ContentLoadTimeMSec);
        public const string RandomizeCountAdditionalKeysKey = ClassName + "." + nameof(CountAdditionalKeys);
        /// <summary>
        /// These keys use literal member names rather than nameof. For example ".CountAjaxRecords"
        /// does not match the property CountGlimpseAjaxRecords, so renaming properties leaves these
        /// strings unchanged.
        /// </summary>
        public const string RandomizeCountGlimpseAjaxRecordsKey = ClassName + ".CountAjaxRecords";
        public const string RandomizeCountGlimpseWebProductRecordsKey = ClassName + ".CountProductRecords";
        public const string RandomizeCountGlimpseWebZoneRecordsKey = ClassName + ".CountWebZones";
        public const string RandomizeCumulativeLayoutShiftKey = ClassName + "." + nameof(CumulativeLayoutShift);
        public const string RandomizeDnsTimeMSecKey = ClassName + "." + nameof(DnsTimeMSec);
        /// <summary>
        /// The literal "DomCompleteTimeMSec" here differs from the DocCompleteTimeMSec property
        /// name, and the key string is what callers match on.
        /// </summary>
        public const string RandomizeDocCompleteTimeMSecKey = ClassName + ".DomCompleteTimeMSec";
        public const string RandomizeDocumentFileSizeKey = ClassName + "." + nameof(DocumentFileSize);
        public const string RandomizeDomInteractiveTimeMSecKey = ClassName + "." + nameof(DomInteractiveTimeMSec);
        public const string RandomizeDomLoadedTimeMSecKey = ClassName + "." + nameof(DomLoadedTimeMSec);
        public const string RandomizeEntryToLoadTimeMSecKey = ClassName + ".EntryToLoadTimeMSec";
        public const string RandomizeEngagementTimeMSecKey = ClassName + "." + nameof(EngagementTimeMSec);
        public const string RandomizeErrorKey = ClassName + "." + nameof(Error);
        public const string RandomizeExitToEntryTimeMSecKey = ClassName + ".ExitToEntryTimeMSec";
        public const string RandomizeFirstEngagementTimeMSecKey = ClassName + "." + nameof(FirstEngagementTimeMSec);
        public const string RandomizeFirstContentfulPaintKey = ClassName + "." + nameof(FirstContentfulPaint);
        public const string RandomizeFirstInputDelayKey = ClassName + nameof(FirstInputDelay);
        public const string RandomizeFirstPaintKey = ClassName + "." + nameof(FirstPaint);
        public const string RandomizeFullConnectTimeMSecKey = ClassName + "." + nameof(FullConnectTimeMSec);
        public const string RandomizeFullyLoadedMarkKey = ClassName + "." + nameof(FullyLoadedMark);
        public const string RandomizeFullyVisibleMarkKey = ClassName + "." + nameof(FullyVisibleMark);
        public const string RandomizeHasDeadClicksKey = ClassName + "." + nameof(HasDeadClicks);
        public const string RandomizeHasErrorKey = ClassName + "." + nameof(HasError);
        public const string RandomizeHasErrorClicksKey = ClassName + "." + nameof(HasErrorClicks);
        public const string RandomizeHasGeoIPDataKey = ClassName + "." + nameof(HasGeoIPData);
        public const string RandomizeHasRageClicksKey = ClassName + "." + nameof(HasRageClicks);
        public const string RandomizeHasRedirectKey = ClassName + "." + nameof(HasRedirect);
        public const string RandomizeHasSslKey = ClassName + "." + nameof(HasSsl);
        public const string RandomizeHasTimestampKey = ClassName + "." + nameof(HasTimestamp);
        public const string RandomizeHasThrashedCursorKey = ClassName + "." + nameof(HasThrashedCursor);
        public const string RandomizeHasUserIPAddressKey = ClassName + "." + nameof(HasUserIPAddress);
        public const string RandomizeHasWaterfallKey = ClassName + "." + nameof(HasWaterfall);
        public const string RandomizeHasWebVitalsKey = ClassName + "." + nameof(HasWebVitals);
        public const string RandomizeInsightIdKey = ClassName + "." + nameof(InsightId);
        public const string RandomizeInsightIndicatorCountKey = ClassName + "." + nameof(InsightIndicatorCount);
        public const string RandomizeInsightIndicatorValueKey = ClassName + "." + nameof(InsightIndicatorValue);
        public const string RandomizeInsightTracepointCountKey = ClassName + "." + nameof(InsightTracepointCount);
        public const string RandomizeInsightTracepointValueKey = ClassName + "." + nameof(InsightTracepointValue);
        public const string RandomizeInteractionToNextPaintKey = ClassName + "." + nameof(InteractionToNextPaint);
        public const string RandomizeInpDebugInfoKey = ClassName + "." + nameof(InpDebugInfo);
        public const string RandomizeIsBounceKey = ClassName + "." + nameof(IsBounce);
        public const string RandomizeIsConversionKey = ClassName + "." + nameof(IsConversion);
        public const string RandomizeIsDirtyKey = ClassName + "." + nameof(IsDirty);
        public const string RandomizeIsNewPageViewKey = ClassName + "." + nameof(IsNewPageView);
        public const string RandomizeIsNewSessionKey = ClassName + "." + nameof(IsNewSession);
        public const string RandomizeIsPageAbortKey = ClassName + "." + nameof(IsPageAbort);
        public const string RandomizeIsPreRenderedKey = ClassName + "." + nameof(IsPreRendered);
        public const string RandomizeIsSessionOriginatorKey = ClassName + "." + nameof(IsSessionOriginator);
        public const string RandomizeIsSessionTerminatorKey = ClassName + "." + nameof(IsSessionTerminator);
        public const string RandomizeIsSslKey = ClassName + "." + nameof(IsSsl);
        public const string RandomizeIsViewKey = ClassName + "." + nameof(IsView);
        public const string RandomizeJavaScriptErrorCountKey = ClassName + "." + nameof(JavaScriptErrorCount);
        public const string RandomizeJavascriptProviderMajorVersionKey = ClassName + "." + nameof(JavascriptProviderMajorVersion);
        public const string RandomizeJavascriptProviderMinorVersionKey = ClassName + "." + nameof(JavascriptProviderMinorVersion);
        public const string RandomizeJavascriptProviderRevisionVersionKey = ClassName + "." + nameof(JavascriptProviderRevisionVersion);
        public const string RandomizeLargestContentfulPaintTimeMSecKey = ClassName + "." + nameof(LargestContentfulPaintTimeMSec);
        public const string RandomizeLoadTimeMSecKey = ClassName + "." + nameof(LoadTimeMSec);
        public const string RandomizeLongTaskTimeMSecKey = ClassName + "." + nameof(LongTaskTimeMSec);
        public const string RandomizeMobileBrandTypeIdKey = ClassName + "." + nameof(MobileBrandTypeId);
        public const string RandomizeMobileDeviceMajorVersionKey = ClassName + "." + nameof(MobileDeviceMajorVersion);
        public const string RandomizeMobileDeviceTypeIdKey = ClassName + "." + nameof(MobileDeviceTypeId);
        public const string RandomizeNetworkScoreKey = ClassName + "." + nameof(NetworkScore);
        public const string RandomizeHasNetworkScoreKey = ClassName + "." + nameof(HasNetworkScore);
        public const string RandomizeNumberOfRequestsKey = ClassName + "." + nameof(NumberOfRequests);
        public const string RandomizeOSMajorVersionKey = ClassName + "." + nameof(OSTypeId);
        public const string RandomizeOSTypeIdKey = ClassName + "." + nameof(OSTypeId);
        public const string RandomizePageGroupIndexKey = ClassName + "." + nameof(PageGroupIndex);
        public const string RandomizePageUrlHostKey = ClassName + "." + nameof(PageUrl);
        public const string RandomizePageUrlIsSslKey = ClassName + "." + nameof(PageUrlIsSsl);
        public const string RandomizePageUrlPathKey = ClassName + "." + nameof(PageUrlPath);
        public const string RandomizePageViewIdKey = ClassName + "." + nameof(PageViewId);
        public const string RandomizeRedirectCountKey = ClassName + "." + nameof(RedirectCount);
        public const string RandomizeRedirectTimeMSecKey = ClassName + "." + nameof(RedirectTimeMSec);
        public const string RandomizeResponseTimeMSecKey = ClassName + "." + nameof(ResponseTimeMSec);
        public const string RandomizeSalesItemsKey = ClassName + "." + nameof(SalesItems);
        public const string RandomizeSalesRevenueKey = ClassName + "." + nameof(SalesRevenue);
        public const string RandomizeScreenHeightKey = ClassName + "." + nameof(ScreenHeight);
        public const string RandomizeScreenWidthKey = ClassName + "." + nameof(ScreenWidth);
        public const string RandomizeSiteIdKey = ClassName + "." + nameof(SiteId);
        public const string RandomizeStatusCodeKey = ClassName + "." + nameof(StatusCode);
        public const string RandomizeSslTimeMSecKey = ClassName + "." + nameof(SslTimeMSec);
        public const string RandomizeStorePageUrlKey = ClassName + "." + nameof(StorePageUrl);
        public const string RandomizeStoreUserAgentKey = ClassName + "." + nameof(StoreUserAgent);
        public const string RandomizeTimestampKey = ClassName + "." + nameof(Timestamp);
        public const string RandomizeTimeOnPageMSecKey = ClassName + "." + nameof(TimeOnPageMSec);
        public const string RandomizeTimeToInteractiveKey = ClassName + "." + nameof(TimeToInteractive);
        public const string RandomizeTimeToUserActionMarkKey = ClassName + "." + nameof(TimeToUserActionMark);
        public const string RandomizeTotalBlockingTimeMSecKey = ClassName + "." + nameof(TotalBlockingTimeMSec);
        public const string RandomizeUserAgentKey = ClassName + "." + nameof(UserAgent);
        public const string RandomizeUserIdKey = ClassName + "." + nameof(UserId);
        public const string RandomizeUserIPAddressKey = ClassName + "." + nameof(UserIPAddress);
        public const string RandomizeVariationIndexKey = ClassName + "." + nameof(VariationIndex);
        public const string RandomizeVisuallyCompleteTimeMSecKey = ClassName + "." + nameof(VisuallyCompleteTimeMSec);
        public const string RandomizeWaitTimeMSecKey = ClassName + "." + nameof(WaitTimeMSec);
        public const string RandomizePostTypeKey = ClassName + "." + nameof(PostType);
        public const string RandomizeViewCountKey = ClassName + "." + nameof(ViewCount);
        /// <summary>
        /// Id value that stands for "not found".
        /// </summary>
        public const int NotFoundId = 0;
        /// <summary>
        /// Upper limits for the product, zone and ajax lists. All of them fit in a byte, like the
        /// Count... properties that report list sizes.
        /// </summary>
        public const byte MaxGlimpseProducts = 64;
        public const byte MaxGlimpseZones = 64;
        public const byte MaxAjaxRecords = 10;

        private const int JsonDictionaryInitialSize = 43;
        /// <summary>
        /// Post type used when none is given.
        /// </summary>
        private const PostType DefaultPostTypeValue = PostType.OnLoad;
        /// <summary>
        /// Limit on stored script errors; it is a byte, like the _javaScriptErrorCount field.
        /// </summary>
        private const byte MaxJavaScriptErrors = 10;
        private const int MaxTimingMSecSession = 1800000;    // 30 * 60 * 1000
        private const int SeekThreshold = 32768;             // record size (with padding / 32kb buffer)
        private const int MaxAdditionalKeys = 1; 

        /// <summary>
        /// Format for the provider version string, with arguments taken as major, minor and
        /// revision. For example, 3, 12 and 0 give "v3.12.0".
        /// </summary>
        public const string JavascriptProviderVersionFormat = "v{0}.{1}.{2}";

        private const uint SessionFlags = 272390u;

        /// <summary>
        /// All flag bits start cleared. The BitFlags setter replaces the whole word at once, not
        /// single bits.
        /// </summary>
        private uint _bitFlags = 0;
        private byte _browserMajorVersion;
        private byte _browserTypeId;
        private byte _javaScriptErrorCount;
        private byte _mobileBrandTypeId;
        private byte _mobileDeviceTypeId;
        private byte _osMajorVersion;
        private byte _osTypeId;
        private byte _pageGroupIndex;
        private byte _redirectCount;
        private byte _salesItems;
        private byte _variationIndex;

        /// <summary>
        /// Stays null until a page URL hash has been computed or read.
        /// </summary>
        private byte[] _pageUrlHashMD5 = null;
        /// <summary>
        /// Insight values keyed by integer id. Each dictionary stays null until it is filled, and
        /// the Count... getters report 0 for null.
        /// </summary>
        private Dictionary<int, double> _dictionaryInsightIndicators = null;
        private Dictionary<int, string> _dictionaryInsightTracepoints = null;

        /// <summary>
        /// For the nullable fields below, null means the browser did not report the value, which is
        /// different from a reported zero.
        /// </summary>
        private float? _salesRevenue = null;
        /// <summary>
        /// Unlike the nullable timings around them, these two use a negative sentinel. Callers must
        /// check the sign rather than HasValue.
        /// </summary>
        private int _responseTimeMSec; // in browser terms , will '< 0' if not defined
        private int _waitTimeMSec;     // in browser terms , will '< 0' if not defined
        private int? _contentLoadTimeMSec = null;
        private int? _docCompleteTimeMSec = null;
        private int? _engagementTimeMSec = null;
        private int? _exitToEntryMSec = null;
        private int? _entryToLoadMSec = null;
        private int? _firstEngagementTimeMSec = null;
        private int? _loadTimeMSec = null;
        private int? _redirectTimeMSec = null;

        /// <summary>
        /// Each list stays null until a first entry is added; the Count... getters turn null into
        /// 0.
        /// </summary>
        private List<GlimpseDetailsScriptErrorData> _listJavaScriptErrors = null;
        private List<GlimpseAjaxRecord> _listAjaxRecords = null;
        private List<GlimpseWebProductRecord> _listGlimpseProducts = null;
        private List<GlimpseWebZoneRecord> _listGlimpseZones = null;

        /// <summary>
        /// For the hashes, zero means no hash. HasUserAgentData counts the user agent as present
        /// when either user-agent hash is non-zero.
        /// </summary>
        private uint _userAgentHashSDBM = 0;
        private uint? _documentFileSize = null;
        private ulong _pageUrlHashDJB2 = 0;
        private ulong _userAgentHashDJB2 = 0;
        /// <summary>
        /// Starts at 0, which is also the NotFoundId value.
        /// </summary>
        private ushort _pageViewId = 0;
        private ushort _screenHeight;
        private ushort _screenWidth;
        private ushort _viewCount;
        /// <summary>
        /// These timings are ushort?, so a reported value can be at most 65535 ms.
        /// </summary>
        private ushort? _dnsTimeMSec = null;
        private ushort? _domInteractiveTimeMSec = null;
        private ushort? _domLoadedTimeMSec = null;
        private ushort? _fullConnectTimeMSec = null;
        private ushort? _mobileDeviceMajorVersion = null;
        private ushort? _sslTimeMSec = null;

        // From DetailsRecord
        private int? _timeOnPageMSec;
        /// <summary>
        /// Null until set. HasPageUrlData also requires a non-zero DJB2 hash, so a URL without its
        /// hash does not count as present.
        /// </summary>
        private string _pageUrl = null;
        private string _userAgent = null;

        // From DetailsRecord
        private int? _visuallyCompleteTimeMSec = null;
        /// <summary>
        /// Waterfall detail for the page; it has no initializer, so it is null until assigned.
        /// </summary>
        private GlimpseWebWaterfallRecord _waterfall;

        // Data Supplied from Browser
        private int? _aboveTheFoldMark = null;
        /// <summary>
        /// Marks and paint times as the browser supplied them; each stays null when not sent.
        /// </summary>
        private int? _firstContentfulPaint = null;
        private int? _firstPaint = null;
        private int? _fullyLoadedMark = null;
        private int? _fullyVisibleMark = null;
        private int? _timeToUserActionMark = null;
        private AvailableRealUserWebNetworkError? _error = null;
        private ushort? _statusCode = null;    // present and valid for HTTP(S) - 200, 301, 302, 500, etc.
        private int? _firstInputDelay = null;
        private int? _timeToInteractive = null;
        private int? _totalAjaxMSec = null;
        /// <summary>
        /// Text sent along with the INP value; null when none was sent.
        /// </summary>
        private string _inpDebugInfo = null;

        /// <summary>
        /// False unless set elsewhere; it starts false on every new instance.
        /// </summary>
        private bool _readFromJson = false;

        /// <summary>
        /// String-keyed versions of the insight dictionaries. Their properties have getters only,
        /// so code outside the class cannot replace them through those properties.
        /// </summary>
        private Dictionary<string, double> _dictionaryInsightIndicatorsByToken = null;
        private Dictionary<string, string> _dictionaryInsightTracepointsByToken = null;

        /// <summary>
        /// Parent details record. GeographyIpRangeData is read through it, and it is set through
        /// the internal setter of DetailsRecord.
        /// </summary>
        private GlimpseDetailsRecord _detailsRecord;

        /// <summary>
        /// Raw page group, referrer and variation tokens; none of them has an initializer.
        /// </summary>
        private string _pageGroupToken;
        private string _referrer;
        private string _variationToken;

        #region public properties

        /// <summary>
        /// A DataMember on each accessor below puts that value into DataContract serialization
        /// under the property name.
        /// </summary>
        [DataMember]
        public int? AboveTheFoldMark
        {
            get { return _aboveTheFoldMark; }
            set { _aboveTheFoldMark = value; }
        }
        /// <summary>
        /// The whole flag word is exposed raw. Reading and writing it bypasses any per-flag logic.
        /// </summary>
        [DataMember]
        public uint BitFlags
        {
            get { return _bitFlags; }
            set { _bitFlags = value; }
        }
        [DataMember]
        public byte BrowserTypeId
        {
            get { return _browserTypeId; }
            set { _browserTypeId = value; }
        }
        [DataMember]
        public byte BrowserMajorVersion
        {
            get { return _browserMajorVersion; }
            set { _browserMajorVersion = value; }
        }
        /// <summary>
        /// Connect time with SSL time taken out. It is null when no full connect time exists, or
        /// when the connection is SSL but no SSL time was reported. Example: full 120 and SSL 45
        /// give 75. If SSL time exceeds full time (40 and 60), the subtraction is done in int and
        /// Math.Max clamps it to 0 before the ushort cast. On a non-SSL connection the full time is
        /// returned unchanged. This property has no DataMember, so it is recomputed on every read
        /// and not serialized.
        /// </summary>
        public ushort? ConnectTimeMSec
        {
            get
            {
                ushort? u = null;
                if (_fullConnectTimeMSec.HasValue)
                {
                    if (IsSsl)
                    {
                        if (_sslTimeMSec.HasValue) u = (ushort)Math.Max(0, _fullConnectTimeMSec.Value - _sslTimeMSec.Value);
                    }
                    else
                    {
                        u = _fullConnectTimeMSec;
                    }
                }
                return u;
            }
        }
        [DataMember]
        public int? ContentLoadTimeMSec
        {
            get { return _contentLoadTimeMSec; }
            set { _contentLoadTimeMSec = value; }
        }
        /// <summary>
        /// A null ListAdditionalKeys counts as 0; the count is narrowed to a byte.
        /// </summary>
        public byte CountAdditionalKeys => (byte)(ListAdditionalKeys?.Count ?? 0);
        /// <summary>
        /// The byte cast depends on list sizes staying small; the Max... limits above are 64 and
        /// 10.
        /// </summary>
        public byte CountGlimpseAjaxRecords
        {
            get { return (byte)(_listAjaxRecords == null ? 0 : _listAjaxRecords.Count); }
        }

        public byte CountGlimpseProducts
        {
            get { return (byte)(_listGlimpseProducts == null ? 0 : _listGlimpseProducts.Count); }
        }

        public byte CountGlimpseZones
        {
            get { return (byte)(_listGlimpseZones == null ? 0 : _listGlimpseZones.Count); }
        }

        /// <summary>
        /// Number of integer-keyed insight indicators, or 0 when the dictionary is null.
        /// </summary>
        public byte CountInsightIndicators
        {
            get { return (byte)(_dictionaryInsightIndicators == null ? 0 : _dictionaryInsightIndicators.Count); }
        }

        /// <summary>
        /// Same as above, for the string-keyed dictionaries, which are counted separately from the
        /// integer-keyed ones.
        /// </summary>
        public byte CountInsightIndicatorsByToken
        {
            get { return (byte)(_dictionaryInsightIndicatorsByToken == null ? 0 : _dictionaryInsightIndicatorsByToken.Count); }
        }

        public byte CountInsightTracepoints
        {
            get { return (byte)(_dictionaryInsightTracepoints == null ? 0 : _dictionaryInsightTracepoints.Count); }
        }

        public byte CountInsightTracepointsByToken
        {
            get { return (byte)(_dictionaryInsightTracepointsByToken == null ? 0 : _dictionaryInsightTracepointsByToken.Count); }
        }
        /// <summary>
        /// Auto-property with no backing field of its own; null when the browser reported no layout
        /// shift.
        /// </summary>
        [DataMember]
        public float? CumulativeLayoutShift { get; set; }
        /// <summary>
        /// The setter is internal, so only code in this assembly can attach the parent record.
        /// </summary>
        public GlimpseDetailsRecord DetailsRecord
        {
            get { return _detailsRecord; }
            internal set { _detailsRecord = value; }
        }

        /// <summary>
        /// The setter stores the given dictionary reference as is, so later changes made by the
        /// caller show up in this record.
        /// </summary>
        [DataMember]
        public Dictionary<int, double> DictionaryInsightIndicators
        {
            get { return _dictionaryInsightIndicators; }
            set { _dictionaryInsightIndicators = value; }
        }
        /// <summary>
        /// Has a getter only; the backing dictionary can only be assigned inside the class.
        /// </summary>
        public Dictionary<string, double> DictionaryInsightIndicatorsByToken
        {
            get { return _dictionaryInsightIndicatorsByToken; }
        }

        [DataMember]
        public Dictionary<int, string> DictionaryInsightTracepoints
        {
            get { return _dictionaryInsightTracepoints; }
            set { _dictionaryInsightTracepoints = value; }
        }

        public Dictionary<string, string> DictionaryInsightTracepointsByToken
        {
            get { return _dictionaryInsightTracepointsByToken; }
        }
        [DataMember]
        public ushort? DnsTimeMSec
        {
            get { return _dnsTimeMSec; }
            set { _dnsTimeMSec = value; }
        }
        [DataMember]
        public int? DocCompleteTimeMSec
        {
            get { return _docCompleteTimeMSec; }
            set { _docCompleteTimeMSec = value; }
        }
        [DataMember]
        public uint? DocumentFileSize
        {
            get { return _documentFileSize; }
            set { _documentFileSize = value; }
        }
        [DataMember]
        public ushort? DomInteractiveTimeMSec
        {
            get { return _domInteractiveTimeMSec; }
            set { _domInteractiveTimeMSec = value; }
        }
        [DataMember]
        public ushort? DomLoadedTimeMSec
        {
            get { return _domLoadedTimeMSec; }
            set { _domLoadedTimeMSec = value; }
        }
        [DataMember]
        public int? EngagementTimeMSec
        {
            get { return _engagementTimeMSec; }
            set { _engagementTimeMSec = value; }
        }
        [DataMember]
        public int? EntryToLoadMSec
        {
            get { return _entryToLoadMSec; }
            set { _entryToLoadMSec = value; }
        }
        /// <summary>
        /// Null means no network error was reported. HttpErrorUnknown is a value, but HasError does
        /// not treat it as an error.
        /// </summary>
        [DataMember]
        public AvailableRealUserWebNetworkError? Error
        {
            get { return _error; }
            set { _error = value; }
        }
        /// <summary>
        /// Numeric value of the error enum, or null when Error is null.
        /// </summary>
        public int? ErrorCode
        {
            get { return _error == null ? null as int? : (int?)_error.Value; }
        }
        /// <summary>
        /// Sorts the record into one error category. Script errors come first: a record with 2
        /// JavaScript errors and a DNS error still gives JavaScriptError. After that, the network
        /// error is tested against the GlimpseSingleObjectRecord checks in the order written, and
        /// the first match wins. Anything unmatched becomes OtherFailure. With no script errors and
        /// Error null or HttpErrorUnknown, the result is NoError.
        /// </summary>
        public AvailableSyntheticErrorType ErrorType
        {
            get
            {
                AvailableSyntheticErrorType s = AvailableSyntheticErrorType.NoError;

                if (_javaScriptErrorCount > 0)
                {
                    s = AvailableSyntheticErrorType.JavaScriptError;
                }
                else if (HasError)
                {
                    // Non-null at this point, because HasError requires Error.HasValue.
                    AvailableRealUserWebNetworkError er = _error.Value;

                    if (GlimpseSingleObjectRecord.IsErrorDns(er)) s = AvailableSyntheticErrorType.DnsResolutionError;
                    else if (GlimpseSingleObjectRecord.IsErrorConnection(er)) s = AvailableSyntheticErrorType.ConnectFailure;
                    else if (GlimpseSingleObjectRecord.IsErrorSsl(er)) s = AvailableSyntheticErrorType.SslFailure;
                    else if (GlimpseSingleObjectRecord.IsErrorNoResponse(er)) s = AvailableSyntheticErrorType.NoResponseFailure;
                    else if (GlimpseSingleObjectRecord.IsErrorResponse(er)) s = AvailableSyntheticErrorType.ResponseFailure;
                    else if (GlimpseSingleObjectRecord.IsErrorTimeout(er)) s = AvailableSyntheticErrorType.TimeOut;
                    else if (GlimpseSingleObjectRecord.IsErrorContent(er)) s = AvailableSyntheticErrorType.ContentFailure;
                    else s = AvailableSyntheticErrorType.OtherFailure;
                }
                return s;
            }
        }
        [DataMember]
        public int? ExitToEntryMSec
        {
            get { return _exitToEntryMSec; }
            set { _exitToEntryMSec = value; }
        }
        /// <summary>
        /// Sum of the two legs, or null when either leg is missing. Example: 300 exit-to-entry plus
        /// 1200 entry-to-load gives 1500. It is not serialized.
        /// </summary>
        public int? ExitToLoadMSec
        {
            get
            {
                int? i = null;
                if (_exitToEntryMSec.HasValue && _entryToLoadMSec.HasValue) i = _exitToEntryMSec.Value + _entryToLoadMSec.Value;
                return i;
            }
        }
        [DataMember]
        public int? FirstContentfulPaint
        {
            get { return _firstContentfulPaint; }
            set { _firstContentfulPaint = value; }
        }
        [DataMember]
        public int? FirstInputDelay
        {
            get { return _firstInputDelay; }
            set { _firstInputDelay = value; }
        }
        [DataMember]
        public int? FirstPaint
        {
            get { return _firstPaint; }
            set { _firstPaint = value; }
        }
        [DataMember]
        public int? FirstEngagementTimeMSec
        {
            get { return _firstEngagementTimeMSec; }
            set { _firstEngagementTimeMSec = value; }
        }
        [DataMember]
        public ushort? FullConnectTimeMSec
        {
            get { return _fullConnectTimeMSec; }
            set { _fullConnectTimeMSec = value; }
        }
        [DataMember]
        public int? FullyLoadedMark
        {
            get { return _fullyLoadedMark; }
            set { _fullyLoadedMark = value; }
        }
        [DataMember]
        public int? FullyVisibleMark
        {
            get { return _fullyVisibleMark; }
            set { _fullyVisibleMark = value; }
        }
        /// <summary>
        /// Null when no parent details record is attached; otherwise the parent's value is returned
        /// as is.
        /// </summary>
        public GlimpseGeographyIpRangeFlyweight GeographyIpRangeData
        {
            get
            {
                return _detailsRecord == null ? null : _detailsRecord.GeographyIpRangeData;
            }
        }
        /// <summary>
        /// A reported HttpErrorUnknown counts as no error here, and so in ErrorType and HasErrorAny
        /// as well.
        /// </summary>
        public bool HasError => Error.HasValue && Error.Value != AvailableRealUserWebNetworkError.HttpErrorUnknown;
        /// <summary>
        /// True for either a network error, as HasError defines it, or at least one script error.
        /// </summary>
        public bool HasErrorAny => HasError || _javaScriptErrorCount > 0;

        /// <summary>
        /// Both the DJB2 hash and a non-empty URL string are needed; either one alone gives false.
        /// </summary>
        public bool HasPageUrlData => _pageUrlHashDJB2 > 0ul && !string.IsNullOrEmpty(_pageUrl);

        /// <summary>
        /// Needs a non-empty user-agent string and at least one of the two hashes to be non-zero.
        /// </summary>
        public bool HasUserAgentData => (_userAgentHashSDBM > 0u || _userAgentHashDJB2 > 0ul) && !string.IsNullOrEmpty(_userAgent);

        #endregion public properties

        #region IHasGlimpseKey

        /// <summary>
        /// IgnoreDataMember keeps this out of serialization; it is read from KeyRecordString on
        /// each access.
        /// </summary>
        [IgnoreDataMember]
        public string GlimpseKey => KeyRecordString;
        #endregion IHasGlimpseKey
    }
}
