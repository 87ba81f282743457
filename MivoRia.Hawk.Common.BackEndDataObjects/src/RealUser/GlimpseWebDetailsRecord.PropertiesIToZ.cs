/*
 * Holds the page-view metrics, derived keys and state bits of a web record. Most properties are
 * thin wrappers over private fields defined elsewhere in the class. Identity values (SessionId,
 * UserId, TimestampUtc, SiteId, UserIPAddress) are read from the linked details record and fall
 * back to zero, MinValue or null when it is absent. Record keys are built by static
 * GlimpseDetailsRecord helpers from those identity values plus the page-view fields. Most booleans
 * share one flag store through GetFlag and SetFlag. The record's Version decides how the user
 * agent is hashed and whether a view counts as new.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Net;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, IReportDimensionData, IReportAggregationData, IReportDimensionRegistered, ICloneable, IUserAgentData, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>
    {
        [DataMember]
        public int? InteractionToNextPaint { get; set; }

        [DataMember]
        public string InpDebugInfo
        {
            get => _inpDebugInfo;
            set => _inpDebugInfo = value;
        }

        ////////////////////////////
        /// Calculated Properties ///
        //////////////////////////

        [IgnoreDataMember]
        public string GlimpseKey => KeyRecordString;

        /// <summary>
        /// Only AbnormalTermination counts as a crash; any other Error value, including other
        /// failures, leaves this false.
        /// </summary>
        public bool IsCrash => (Error == AvailableRealUserWebNetworkError.AbnormalTermination);

        [DataMember]
        public byte JavaScriptErrorCount
        {
            get => _javaScriptErrorCount;
            set => _javaScriptErrorCount = value;
        }

        /// <summary>
        /// Counts the error entries actually held in the list, which can differ from the stored
        /// JavaScriptErrorCount; a null list gives 0. A list assigned through ListJavaScriptErrors
        /// holds at most 10 entries at that moment, so the byte cast fits.
        /// </summary>
        public byte JavaScriptErrorDataCount => (byte)((_listJavaScriptErrors == null) ? 0 : _listJavaScriptErrors.Count);

        public string JavascriptProviderVersionString
        {
            get
            {
                // Interning makes every record with the same version share one string instance.
                // For example, parts 2, 1 and 0 pass the check and go into
                // JavascriptProviderVersionFormat in major, minor, revision order.
                if (HasJavascriptProviderVersion)
                    return string.Intern(string.Format(JavascriptProviderVersionFormat, JavascriptProviderMajorVersion, JavascriptProviderMinorVersion, JavascriptProviderRevisionVersion));
                else
                    return null;
            }
        }

        /// <summary>
        /// Any part above zero counts, so 0.0.0 means no provider version and makes
        /// JavascriptProviderVersionString return null.
        /// </summary>
        public bool HasJavascriptProviderVersion => ((0 < JavascriptProviderMajorVersion) || (0 < JavascriptProviderMinorVersion) || (0 < JavascriptProviderRevisionVersion));

        [DataMember]
        public byte JavascriptProviderMajorVersion { get; set; }

        [DataMember]
        public byte JavascriptProviderMinorVersion { get; set; }

        [DataMember]
        public byte JavascriptProviderRevisionVersion { get; set; }

        [DataMember]
        public int? LargestContentfulPaintTimeMSec { get; set; }

        public List<GlimpseAjaxRecord> ListGlimpseAjaxRecords
        {
            get => _listAjaxRecords;
            set => _listAjaxRecords = value;
        }

        [DataMember]
        public List<GlimpseWebProductRecord> ListGlimpseProducts
        {
            get => _listGlimpseProducts;
            set => _listGlimpseProducts = value;
        }

        public List<GlimpseWebZoneRecord> ListGlimpseZones
        {
            get => _listGlimpseZones;
            set => _listGlimpseZones = value;
        }

        [DataMember]
        public List<GlimpseDetailsScriptErrorData> ListJavaScriptErrors
        {
            get => _listJavaScriptErrors;
            set
            {
                // The caller's list object is stored as is, not copied, so the trim below also
                // shortens the caller's own list.
                _listJavaScriptErrors = value;
                if (_listJavaScriptErrors != null)
                {
                    // Keeps only the first 10 entries: with 15 errors, RemoveRange(10, 5) drops
                    // indices 10 to 14. A list of 10 or fewer is left untouched.
                    if (10 < _listJavaScriptErrors.Count)
                    {
                        _listJavaScriptErrors.RemoveRange(10, (_listJavaScriptErrors.Count - 10));
                    }
                }
            }
        }

        [DataMember]
        public List<(long EpochMS, long HashCode, long Value)> ListAdditionalKeys { get; set; }

        /// <summary>
        /// Reads and writes go straight through DetailsRecord with no null fallback, so a details
        /// record must be attached before this is used.
        /// </summary>
        public DateTime LoggerTimestamp
        {
            get => DetailsRecord.LoggerTimestamp;
            set
            {
                DetailsRecord.LoggerTimestamp = value;
            }
        }

        [DataMember]
        public int? LoadTimeMSec
        {
            get => _loadTimeMSec;
            set => _loadTimeMSec = value;
        }

        [DataMember]
        public int? LongTaskTimeMSec { get; set; }

        /// <summary>
        /// Feeds GlimpseKey and Key. Without a details record, the user and session parts are 0 and
        /// the timestamp is DateTime.MinValue, so such records differ only by page view id and view
        /// count.
        /// </summary>
        public string KeyRecordString => GlimpseDetailsRecord.GetKeyRecordString(UserId, SessionId, _pageViewId, _viewCount, TimestampUtc);

        /// <summary>
        /// Unlike KeyRecordString, this leaves out page view and time, so all views in one session
        /// with the same page group and variation share a key.
        /// </summary>
        public string KeySessionString => GlimpseDetailsRecord.GetKeySessionString(UserId, SessionId, _pageGroupIndex, _variationIndex);

        public string KeyUserSessionString => GlimpseDetailsRecord.GetKeyUserSessionString(UserId, SessionId);

        [DataMember]
        public byte MobileBrandTypeId
        {
            get => _mobileBrandTypeId;
            set => _mobileBrandTypeId = value;
        }

        [DataMember]
        public ushort? MobileDeviceMajorVersion
        {
            get => _mobileDeviceMajorVersion;
            set => _mobileDeviceMajorVersion = value;
        }

        [DataMember]
        public byte MobileDeviceTypeId
        {
            get => _mobileDeviceTypeId;
            set => _mobileDeviceTypeId = value;
        }

        /// <summary>
        /// The private setter lets only code inside this class assign the score, although it still
        /// takes part in data-contract serialization.
        /// </summary>
        [DataMember]
        public byte? UserNetworkScore { get; private set; }

        [DataMember]
        public ushort? NumberOfRequests { get; set; }

        [DataMember]
        public byte OperatingSystemMajorVersion
        {
            get => _osMajorVersion;
            set => _osMajorVersion = value;
        }

        [DataMember]
        public byte OperatingSystemTypeId
        {
            get => _osTypeId;
            set => _osTypeId = value;
        }

        [DataMember]
        public byte PageGroupIndex
        {
            get => _pageGroupIndex;
            set => _pageGroupIndex = value;
        }

        [DataMember]
        public byte[] PageUrlHashMD5
        {
            get => _pageUrlHashMD5;
            set => _pageUrlHashMD5 = value;
        }

        [DataMember]
        public ulong PageUrlHashDJB2
        {
            get => _pageUrlHashDJB2;
            set => _pageUrlHashDJB2 = value;
        }

        [DataMember]
        public string PageUrl
        {
            get => _pageUrl;
            // Assigning goes through SetPageUrl with a null second argument instead of writing
            // _pageUrl directly, so the getter returns whatever that method stored.
            set => SetPageUrl(value, null);
        }

        [DataMember]
        public ushort PageViewId
        {
            get => _pageViewId;
            set => _pageViewId = value;
        }

        [DataMember]
        public byte RedirectCount
        {
            get => _redirectCount;
            set => _redirectCount = value;
        }

        [DataMember]
        public int? RedirectTimeMSec
        {
            get => _redirectTimeMSec;
            set => _redirectTimeMSec = value;
        }

        [DataMember]
        public int ResponseTimeMSec
        {
            get => _responseTimeMSec;
            set => _responseTimeMSec = value;
        }

        [DataMember]
        public byte SalesItems
        {
            get => _salesItems;
            set => _salesItems = value;
        }

        [DataMember]
        public float? SalesRevenue
        {
            get => _salesRevenue;
            set => _salesRevenue = value;
        }

        [DataMember]
        public ushort ScreenHeight
        {
            get => _screenHeight;
            set => _screenHeight = value;
        }

        [DataMember]
        public ushort ScreenWidth
        {
            get => _screenWidth;
            set => _screenWidth = value;
        }

        public string ScreenDimensions => GlimpseDetailsRecord.GetKeyScreenDimensions(_screenWidth, _screenHeight);

        /// <summary>
        /// 0 stands for "no details record attached", just as UserId and SiteId fall back to 0
        /// below.
        /// </summary>
        public int SessionId => _detailsRecord?.SessionId ?? 0;

        [DataMember]
        public ushort? SslTimeMSec
        {
            get => _sslTimeMSec;
            set => _sslTimeMSec = value;
        }

        [DataMember]
        public ushort? StatusCode
        {
            get => _statusCode;
            set => _statusCode = value;
        }

        /// <summary>
        /// DateTime.MinValue is returned when no details record is attached; this value also flows
        /// into KeyRecordString.
        /// </summary>
        public DateTime TimestampUtc => _detailsRecord?.TimestampUtc ?? DateTime.MinValue;

        [DataMember]
        public int? TimeToInteractive
        {
            get => _timeToInteractive;
            set => _timeToInteractive = value;
        }

        [DataMember]
        public int? TimeOnPageMSec
        {
            get => _timeOnPageMSec;
            set => _timeOnPageMSec = value;
        }

        [DataMember]
        public int? TimeToUserActionMark
        {
            get => _timeToUserActionMark;
            set => _timeToUserActionMark = value;
        }

        [DataMember]
        public int? TotalBlockingTimeMSec { get; set; }


        [IgnoreDataMember]
        public string UserAgent
        {
            get => _userAgent;
            set
            {
                // Version chooses the hash: below 14 the prepared text is hashed with SDBM into
                // _userAgentHashSDBM, and from 14 up with DJB2 into _userAgentHashDJB2. The other
                // hash field is left as it was. The text itself is ignored by serialization, so
                // only the hashes round-trip, and Version must already be set when this is
                // assigned.
                if (Version < 14)
                    _userAgent = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM(value, out _userAgentHashSDBM, 255);
                else
                    _userAgent = GlimpseMatchDataFlyweight.PrepareUserAgentForHashDJB2(value, out _userAgentHashDJB2, 255);
            }
        }

        [DataMember]
        public uint UserAgentHashSDBM
        {
            get => _userAgentHashSDBM;
            set => _userAgentHashSDBM = value;
        }

        [DataMember]
        public ulong UserAgentHashDJB2
        {
            get => _userAgentHashDJB2;
            set => _userAgentHashDJB2 = value;
        }

        public long UserId => _detailsRecord?.UserId ?? 0;

        public IPAddress UserIPAddress => _detailsRecord?.UserIPAddress ?? null;

        [DataMember]
        public byte VariationIndex
        {
            get => _variationIndex;
            set => _variationIndex = value;
        }

        [DataMember]
        public ushort ViewCount
        {
            get => _viewCount;
            set => _viewCount = value;
        }

        [DataMember]
        public int? VisuallyCompleteTimeMSec
        {
            get => _visuallyCompleteTimeMSec;
            set => _visuallyCompleteTimeMSec = value;
        }

        [DataMember]
        public int WaitTimeMSec
        {
            get => _waitTimeMSec;
            set => _waitTimeMSec = value;
        }

        [DataMember]
        public PostType PostTypeValue
        {
            get => _postType;
            set => _postType = value;
        }

        [DataMember]
        public GlimpseWebWaterfallRecord Waterfall
        {
            get => _waterfall;
            set => _waterfall = value;
        }

        /////////////////////////
        /// Buffers Will Not Serialize ///
        /////////////////////////

        public bool HasDeadClick
        {
            // This property and the boolean properties after it that call GetFlag keep no field of
            // their own. Each one reads or writes a single bit of the shared flag store.
            get => GetFlag(Flags.HasDeadClick);
            set => this.SetFlag(Flags.HasDeadClick, value);
        }

        public bool HasErrorClick
        {
            get => GetFlag(Flags.HasErrorClick);
            set => this.SetFlag(Flags.HasErrorClick, value);
        }

        public bool HasRageClick
        {
            get => GetFlag(Flags.HasRageClick);
            set => this.SetFlag(Flags.HasRageClick, value);
        }

        public bool HasThrashedCursor
        {
            get => GetFlag(Flags.HasThrashedCursor);
            set => this.SetFlag(Flags.HasThrashedCursor, value);
        }

        /// <summary>
        /// A plain auto-property, not a flag bit, so it is kept apart from the shared flags.
        /// </summary>
        public bool IsAlreadyProcessed { get; set; } = false;

        [IgnoreDataMember]
        public bool IsBounce
        {
            get => GetFlag(Flags.IsBounce);
            set => this.SetFlag(Flags.IsBounce, value);
        }

        [IgnoreDataMember]
        public bool HasSessionReplay
        {
            get => GetFlag(Flags.HasSessionReplay);
            set => this.SetFlag(Flags.HasSessionReplay, value);
        }

        [IgnoreDataMember]
        public bool HasWaterfall
        {
            get => GetFlag(Flags.HasWaterfall);
            set => this.SetFlag(Flags.HasWaterfall, value);
        }

        [IgnoreDataMember]
        public bool IsConversion
        {
            get => GetFlag(Flags.IsConversion);
            set => this.SetFlag(Flags.IsConversion, value);
        }

        [IgnoreDataMember]
        public bool IsDirty
        {
            get => GetFlag(Flags.IsDirty);
            set => this.SetFlag(Flags.IsDirty, value);
        }

        [IgnoreDataMember]
        public bool IsNewPageView
        {
            // Records with Version below 5 or with an error always read as new page views, so
            // setting this to false has no visible effect on them.
            get => GetFlag(Flags.IsNewPageView) || (Version < 5) || HasError;
            set => this.SetFlag(Flags.IsNewPageView, value);
        }

        [IgnoreDataMember]
        public bool IsNewSession
        {
            // Both conditions must hold. For example, a Version 10 record with no error, the
            // IsNewSession flag set and the IsNewPageView flag clear reads false.
            get => GetFlag(Flags.IsNewSession) && IsNewPageView;
            set => this.SetFlag(Flags.IsNewSession, value);
        }

        [IgnoreDataMember]
        public bool IsPageAbort
        {
            get => GetFlag(Flags.IsPageAbort);
            set => this.SetFlag(Flags.IsPageAbort, value);
        }

        [IgnoreDataMember]
        public bool IsPreRendered
        {
            get => GetFlag(Flags.IsPreRendered);
            set => this.SetFlag(Flags.IsPreRendered, value);
        }

        [IgnoreDataMember]
        public bool IsSessionOriginator
        {
            get => GetFlag(Flags.IsSessionOriginator);
            set => this.SetFlag(Flags.IsSessionOriginator, value);
        }

        [IgnoreDataMember]
        public bool IsSessionTerminator
        {
            // The session-terminator state is stored in the IsExit bit; the names differ but they
            // are the same flag.
            get => GetFlag(Flags.IsExit);
            set => this.SetFlag(Flags.IsExit, value);
        }

        [IgnoreDataMember]
        public bool IsSsl
        {
            get => GetFlag(Flags.IsSsl);
            set => this.SetFlag(Flags.IsSsl, value);
        }

        [IgnoreDataMember]
        public bool IsView
        {
            get => GetFlag(Flags.IsView);
            set => this.SetFlag(Flags.IsView, value);
        }

        [IgnoreDataMember]
        public bool StorePageUrl
        {
            get => GetFlag(Flags.StorePageUrl);
            set => this.SetFlag(Flags.StorePageUrl, value);
        }

        [IgnoreDataMember]
        public bool StoreUserAgent
        {
            get => GetFlag(Flags.StoreUserAgent);
            set => this.SetFlag(Flags.StoreUserAgent, value);
        }

        public int SiteId => _detailsRecord?.SiteId ?? 0;

        ////////////////////////
        /// Generated Fields ///
        //////////////////////

        public string PageGroupToken => _pageGroupToken;

        public string Referrer => _referrer;

        /// <summary>
        /// Sums wait, DNS, connect and SSL time, with null parts counted as zero. For example, wait
        /// 120, DNS 30, connect null and SSL 40 give 190.
        /// </summary>
        public int TimeToFirstByteMSec => _waitTimeMSec + _dnsTimeMSec.GetValueOrDefault() + ConnectTimeMSec.GetValueOrDefault() + _sslTimeMSec.GetValueOrDefault();

        public int TotalAjaxMSec
        {
            get
            {
                // The total is recalculated on every read. .Value then requires
                // CalculateTotalAjaxMSec to leave _totalAjaxMSec non-null; otherwise reading the
                // property throws InvalidOperationException.
                CalculateTotalAjaxMSec();
                return _totalAjaxMSec.Value;
            }
        }

        public string VariationToken => _variationToken;

        public override byte CurrentVersion => 30;

        public bool HasInvalidInput { get; set; } = false;

        public string InvalidDataLabel { get; set; }

        /// <summary>
        /// Returns the same string as GlimpseKey and KeyRecordString, typed as object for the IKey
        /// contract.
        /// </summary>
        public object Key => KeyRecordString;

        public string LabelPrefix => "web";

        /// <summary>
        /// A new list is built on every read, so a caller can change the returned list without
        /// affecting other callers or later reads.
        /// </summary>
        public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions => new List<AvailableLightCustomReportNonDateKey>()
        {
            AvailableLightCustomReportNonDateKey.ConnectionSpeed,
            AvailableLightCustomReportNonDateKey.Country,
            AvailableLightCustomReportNonDateKey.CountrySubdivision,
            AvailableLightCustomReportNonDateKey.CrUX_OverallGrade,
            AvailableLightCustomReportNonDateKey.CrUX_DeviceClass,
            AvailableLightCustomReportNonDateKey.DeviceCategory,
            AvailableLightCustomReportNonDateKey.ErrorCount,
            AvailableLightCustomReportNonDateKey.ErrorExists,
            AvailableLightCustomReportNonDateKey.ErrorMessage,
            AvailableLightCustomReportNonDateKey.ErrorType,
            AvailableLightCustomReportNonDateKey.FailureType,
            AvailableLightCustomReportNonDateKey.HostingProvider,
            AvailableLightCustomReportNonDateKey.Isp,
            AvailableLightCustomReportNonDateKey.Language,
            AvailableLightCustomReportNonDateKey.LocalTimezone,
            AvailableLightCustomReportNonDateKey.LogGroup,
            AvailableLightCustomReportNonDateKey.LoggerVersion,
            AvailableLightCustomReportNonDateKey.LookupMethod,
            AvailableLightCustomReportNonDateKey.Metro,
            AvailableLightCustomReportNonDateKey.MobileBrand,
            AvailableLightCustomReportNonDateKey.MobileDevice,
            AvailableLightCustomReportNonDateKey.OSFamily,
            AvailableLightCustomReportNonDateKey.OSName,
            AvailableLightCustomReportNonDateKey.Referrer,
            AvailableLightCustomReportNonDateKey.ReferrerDomain,
            AvailableLightCustomReportNonDateKey.ReferrerType,
            AvailableLightCustomReportNonDateKey.Region,
            AvailableLightCustomReportNonDateKey.RegionOrjCtyr,
            AvailableLightCustomReportNonDateKey.RumTest,
            AvailableLightCustomReportNonDateKey.Screen,
            AvailableLightCustomReportNonDateKey.Ssl,
            AvailableLightCustomReportNonDateKey.UserAgentFamily,
            AvailableLightCustomReportNonDateKey.UserAgentName,
        };
    }
}
