using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.CaptureServer.Library.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
   using System.Runtime.Serialization;

   /// <summary>
   /// This is the data coming from the Glimpse JavaScript Logger
   /// </summary>
   [Serializable]
   [DataContract]
   public partial class GlimpseWebDetailsRecord
      : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
   {
      /// <summary>
      /// Version 1: Initial CURRENT code.
      /// Version 2: Add AjaxAll, PageGroupCount, PageViewCount, SiteCode to Waterfall and GlimpseId to both.
      /// Version 3: Added WaitTimeMSec
      /// Version 4: Added Missing MatchData in JSON converter
      /// Version 5: Added UserType and removed UserId which duplicates CustomerGUID. Also Changed view count to Int32 because Int16 was too small.
      /// 	Renamed UserIPAddress to IPAddress and made it an IPv6 Address.
      /// Version 6: Added BrowserNoPlugin
      /// Version 7: Added PageGroupIndex and PageCount.
      /// Version 8: Changed PageViewId to ushort
      /// Version 9: Added Latitude and Longitude
      /// Version 10: Changed minute to ushort and added weekday and language to the details.
      /// Version 11: remove latitude and longitude. Added partnerID. Removed fromCache, PageGroupAssetID and VariationIndex
      /// Version 12: Added InteractivitySpeed, Uptime, OperatingSystemMajorVersion, SalesTransctions
      /// Version 13: Removed ConversionType. Added conversion revenue and product count.
      /// Version 14: Changed Hash from MD5 to SDBM or DJB2.
      /// Version 15: Added salesAmount as a sum of product revenue
      /// Version 16: Changed timestamp to UTC.
      /// Version 17: Added Redirect and View
      /// Version 18: Added FullpageLoadTime, WidgetsAffected and MaxWidgetsPerCategory
      /// Version 19: Added Device Type (Phone, Handheld, Theater, Tablet_Touch, Tablet, Laptop_Touch, Laptop, Notebook, Desktop)
      /// Version 20: Added Age, Gender. Restructed liked, added interests and facebook_page_id
      /// Version 21: Added MPURL
      /// Version 22: Added ActionType and ActionValue
      /// Version 23: Added moneyAdded
      /// Version 24: Add ExposureTime
      /// Version 25: Add MobileBrandTypeId and MobileDeviceMajorVersion
      /// Version 26: Add Connection RTT, Downlink and EffectiveType
      /// Version 27: Add LatestViewDepth, HasVideo
      /// Version 28: Removed ExposureTime, AppName, InteractivitySpeed, CPActionType, and partner_id
      /// Version 29: Add LargestContentfulPaintTimeMSec, TimeToInteractive, LongTaskTimeMSec, TotalBlockingTimeMSec
      /// Version 30: Add setTimeOut, setInterval methods
      /// </summary>

      public override byte CurrentVersion
      {
         // Raise this whenever the serialized shape changes, and add a line to the version list
         // above. UserAgent and IsNewPageView branch on Version.
         get
         {
            return 30;
         }
      }  // CurrentVersion

      [DataMember]
      public int? InteractionToNextPaint { get; set; }

      [DataMember]
      public string InpDebugInfo
      {
         get { return _inpDebugInfo; }
         set { _inpDebugInfo = value; }
      }  // InpDebugInfo

      /// <summary>
      /// True only for the WebCrash error value.
      /// </summary>
      public bool IsCrash
      {
         get
         {
            return Error == AvailableRealUserWebNetworkError.WebCrash;
         }
      }  // IsCrash

      [DataMember]
      public byte JavaScriptErrorCount
      {
         get { return _javaScriptErrorCount; }
         set { _javaScriptErrorCount = value; }
      }  // JavaScriptErrorCount

      /// <summary>
      /// Counts the stored error entries, which can differ from JavaScriptErrorCount. A null list
      /// gives 0, and the cap in ListJavaScriptErrors keeps the value at 10 or below, so the byte
      /// cast cannot wrap.
      /// </summary>
      public byte JavaScriptErrorDataCount { get { return (byte)(_listJavaScriptErrors?.Count ?? 0); } }  // JavaScriptErrorDataCount

      /// <summary>
      /// Utility method for the string version of provider version
      /// </summary>
      public string JavascriptProviderVersionString
      {
         get
         {
            // Returns null unless at least one version part is above 0, so a version of 0.0.0
            // reads as no version. The formatted text is interned so that equal version strings
            // share one instance.
            if (HasJavascriptProviderVersion)
               return string.Intern(
                  string.Format(GlimpseWebDetailsRecord.JavascriptProviderVersionFormat, this.JavascriptProviderMajorVersion,
                      this.JavascriptProviderMinorVersion, this.JavascriptProviderRevisionVersion));
            else
               return null;
         }
      }  // JavascriptProviderVersionString

      public bool HasJavascriptProviderVersion { get { return 0 < JavascriptProviderMajorVersion || 0 < JavascriptProviderMinorVersion || 0 < JavascriptProviderRevisionVersion; } }  // HasJavascriptProviderVersion

      [DataMember]
      public byte JavascriptProviderMajorVersion { get; set; }  // JavascriptProviderMajorVersion
      [DataMember]
      public byte JavascriptProviderMinorVersion { get; set; }  // JavascriptProviderMinorVersion
      [DataMember]
      public byte JavascriptProviderRevisionVersion { get; set; }  // JavascriptProviderRevisionVersion
      [DataMember]
      public int? LargestContentfulPaintTimeMSec { get; set; }

      public List<GlimpseAjaxRecord> ListGlimpseAjaxRecords
      {
         get { return _listAjaxRecords; }
         set { _listAjaxRecords = value; }
      }  // ListGlimpseAjaxRecords

      [DataMember]
      public List<GlimpseWebProductRecord> ListGlimpseProducts
      {
         get { return _listGlimpseProducts; }
         set { _listGlimpseProducts = value; }
      }  // ListGlimpseProducts

      public List<GlimpseWebZoneRecord> ListGlimpseZones
      {
         get { return _listGlimpseZones; }
         set { _listGlimpseZones = value; }
      }  // ListGlimpseZones

      /// <summary>
      /// NOTE: This list is limited to 10 items
      /// </summary>
      [DataMember]
      public List<GlimpseDetailsScriptErrorData> ListJavaScriptErrors
      {
         get { return _listJavaScriptErrors; }
         set
         {
            _listJavaScriptErrors = value;

            // Caps the list at the first 10 entries by trimming the list that was passed in, so
            // the caller's own list loses everything past index 9. Because
            // JavaScriptErrorDataCount casts the count to byte, this cap keeps that count within
            // range. A null list is stored as null.
            if ((_listJavaScriptErrors != null) && (_listJavaScriptErrors.Count > 10))
               _listJavaScriptErrors.RemoveRange(10, _listJavaScriptErrors.Count - 10);
         }
      }  // ListJavaScriptErrors

      [DataMember]
      public List<(long, long, long)> ListAdditionalKeys { get; set; }

      /// <summary>
      /// The timestamp of the user (always in UTC).
      /// </summary>
      public DateTime LoggerTimestamp
      {
         // Reads and writes go straight to DetailsRecord with no null check, so this property
         // needs DetailsRecord to be set. The other forwarding properties below fall back to a
         // default value instead.
         get => this.DetailsRecord.LoggerTimestamp;
         set => this.DetailsRecord.LoggerTimestamp = value;
      }  // LoggerTimestamp


      [DataMember]
      public int? LoadTimeMSec
      {
         get { return _loadTimeMSec; }
         set { _loadTimeMSec = value; }
      }

      /// <summary>
      /// Sum of all long tasks
      /// </summary>
      [DataMember]
      public int? LongTaskTimeMSec { get; set; }

      /// <summary>
      /// A unique string to identify this record based on its timestamp.
      /// This is more handy as a dictionary lookup key than is the composite key by itself.  It is also quite useful when dealing
      /// with Binary Search.
      /// </summary>
      public string KeyRecordString { get { return GlimpseDetailsRecord.GetKeyRecordString(UserId, SessionId, _pageViewId, _viewCount, TimestampUtc); } }  // KeyRecordString

      /// <summary>
      /// A unique string to identify this record based on its partition.
      /// This is more handy as a dictionary lookup key than is the composite key by itself.  It is also quite useful when dealing
      /// with Binary Search.
      /// </summary>
      public string KeySessionString { get { return GlimpseDetailsRecord.GetKeySessionString(UserId, SessionId, _pageGroupIndex, _variationIndex); } }  // KeySessionString

      /// <summary>
      /// Built from the user and session only.
      /// </summary>
      public string KeyUserSessionString { get { return GlimpseDetailsRecord.GetKeyUserSessionString(UserId, SessionId); } }  // KeyUserSessionString

      [DataMember]
      public byte MobileBrandTypeId
      {
         get { return _mobileBrandTypeId; }
         set { _mobileBrandTypeId = value; }
      }  // MobileBrandTypeId

      [DataMember]
      public ushort? MobileDeviceMajorVersion
      {
         get { return _mobileDeviceMajorVersion; }
         set { _mobileDeviceMajorVersion = value; }
      }  // MobileDeviceMajorVersion

      [DataMember]
      public byte MobileDeviceTypeId
      {
         get { return _mobileDeviceTypeId; }
         set { _mobileDeviceTypeId = value; }
      }  // MobileDeviceTypeId

      /// <summary>
      /// Has a private setter, so only code inside this class can assign it.
      /// </summary>
      [DataMember]
      public byte? UserNetworkScore { get; private set; }

      /// <summary>
      /// Number of HTTP Requests the page generated (document and subresources), this number is a capped below (and) at 255.
      /// </summary>
      [DataMember]
      public ushort? NumberOfRequests { get; set; }

      [DataMember]
      public byte OperatingSystemMajorVersion
      {
         get { return _osMajorVersion; }
         set { _osMajorVersion = value; }
      }  // OperatingSystem

      [DataMember]
      public byte OperatingSystemTypeId
      {
         get { return _osTypeId; }
         set { _osTypeId = value; }
      }  // OperatingSystem

      [DataMember]
      public byte PageGroupIndex
      {
         get { return _pageGroupIndex; }
         set { _pageGroupIndex = value; }
      }  // PageGroupIndex

      [DataMember]
      public byte[] PageUrlHashMD5
      {
         get { return _pageUrlHashMD5; }
         set { _pageUrlHashMD5 = value; }
      }  // PageUrlHash

      [DataMember]
      public ulong PageUrlHashDJB2
      {
         get { return _pageUrlHashDJB2; }
         set { _pageUrlHashDJB2 = value; }
      }  // PageUrlHashDJB2

      /// <summary>
      /// Returns world URL of the page, this value can be null
      /// </summary>
      [DataMember]
      public string PageUrl
      {
         get { return _pageUrl; }
         // All writes go through SetPageUrl with a null second argument instead of assigning the
         // field directly.
         set { this.SetPageUrl(value, null); }
      }  // UserPageWorld

      [DataMember]
      public ushort PageViewId
      {
         get { return _pageViewId; }
         set { _pageViewId = value; }
      }  // PageViewId

      [DataMember]
      public byte RedirectCount
      {
         get { return _redirectCount; }
         set { _redirectCount = value; }
      }  // RedirectCount

      [DataMember]
      public int? RedirectTimeMSec
      {
         get { return _redirectTimeMSec; }
         set { _redirectTimeMSec = value; }
      }

      [DataMember]
      public int ResponseTimeMSec
      {
         get { return _responseTimeMSec; }
         set { _responseTimeMSec = value; }
      }

      [DataMember]
      public byte SalesItems
      {
         get { return _salesItems; }
         set { _salesItems = value; }
      }  // SalesItems

      [DataMember]
      public float? SalesRevenue
      {
         get { return _salesRevenue; }
         set { _salesRevenue = value; }
      }  // SalesRevenue

      [DataMember]
      public ushort ScreenHeight
      {
         get { return _screenHeight; }
         set { _screenHeight = value; }
      }  // ScreenHeight

      [DataMember]
      public ushort ScreenWidth
      {
         get { return _screenWidth; }
         set { _screenWidth = value; }
      }  // ScreenWidth

      /// <summary>
      /// Returns a ReportDimensionRegisterted value which corresponds to the screen width and height at the same time.
      /// </summary>
      public string ScreenDimensions
      {
         get
         {
            return GlimpseDetailsRecord.GetKeyScreenDimensions(_screenWidth, _screenHeight);
         }
      }  // ScreenDimensions

      /// <summary>
      /// Returns 0 when there is no details record. SessionId is part of every key string, so
      /// records without details share the session value 0.
      /// </summary>
      public int SessionId { get { return _detailsRecord != null ? _detailsRecord.SessionId : (int)0; } }  // SessionId

      [DataMember]
      public ushort? SslTimeMSec
      {
         get { return _sslTimeMSec; }
         set { _sslTimeMSec = value; }
      }

      [DataMember]
      public ushort? StatusCode
      {
         get { return _statusCode; }
         set { _statusCode = value; }
      }  // StatusCode

      /// <summary>
      /// Returns DateTime.MinValue when there is no details record, and that value then goes into
      /// KeyRecordString.
      /// </summary>
      public DateTime TimestampUtc { get { return _detailsRecord != null ? _detailsRecord.TimestampUtc : DateTime.MinValue; } }  // Timestamp

      [DataMember]
      public int? TimeToInteractive
      {
         get { return _timeToInteractive; }
         set { _timeToInteractive = value; }
      }  // TimeToInteractive

      [DataMember]
      public int? TimeOnPageMSec
      {
         get { return _timeOnPageMSec; }
         set { _timeOnPageMSec = value; }
      }  // TimeOnPageMsec

      [DataMember]
      public int? TimeToUserActionMark
      {
         get { return _timeToUserActionMark; }
         set { _timeToUserActionMark = value; }
      }  // TimeToUserActionMark

      [DataMember]
      public int? TotalBlockingTimeMSec { get; set; }

      /// <summary>
      /// The user agent of the user represented as a string.
      /// </summary>
      [IgnoreDataMember]
      public string UserAgent
      {
         get { return _userAgent; }
         set
         {
            // The hash algorithm depends on the record's Version, so Version must be set before
            // UserAgent. If the order is reversed, the wrong hash field is filled. Records below
            // 14 fill UserAgentHashSDBM and all later ones fill UserAgentHashDJB2, and the other
            // hash field keeps its previous value.
            if (Version < 14)
               _userAgent = GlimpseMatchDataFlyweight.PrepareUserAgentForHashSDBM(value, out _userAgentHashSDBM);
            else
               _userAgent = GlimpseMatchDataFlyweight.PrepareUserAgentForHashDJB2(value, out _userAgentHashDJB2);
         }
      }  // UserAgent

      /// <summary>
      /// The unsigned integer representing a hash of the user agent
      /// </summary>
      [DataMember]
      public uint UserAgentHashSDBM
      {
         get { return _userAgentHashSDBM; }
         set { _userAgentHashSDBM = value; }
      }  // UserAgentHash

      /// <summary>
      /// The unsigned integer representing a hash of the user agent
      /// </summary>
      [DataMember]
      public ulong UserAgentHashDJB2
      {
         get { return _userAgentHashDJB2; }
         set { _userAgentHashDJB2 = value; }
      }  // UserAgentHashDJB2

      /// <summary>
      /// Returns 0 when there is no details record. It is the first part of every key string below.
      /// </summary>
      public long UserId { get { return _detailsRecord != null ? _detailsRecord.UserId : (long)0; } }  // UserId

      /// <summary>
      /// Returns null when there is no details record.
      /// </summary>
      public IPAddress UserIPAddress { get { return _detailsRecord?.UserIPAddress; } }  // UserIPAddress

      [DataMember]
      public byte VariationIndex
      {
         get { return _variationIndex; }
         set { _variationIndex = value; }
      }  // VariationId

      [DataMember]
      public ushort ViewCount
      {
         get { return _viewCount; }
         set { _viewCount = value; }
      }  // ViewCount

      [DataMember]
      public int? VisuallyCompleteTimeMSec
      {
         get { return _visuallyCompleteTimeMSec; }
         set { _visuallyCompleteTimeMSec = value; }
      }  // VisuallyCompleteTimeMSec

      [DataMember]
      public int WaitTimeMSec
      {
         get { return _waitTimeMSec; }
         set { _waitTimeMSec = value; }
      }  // WaitTimeMSec

      [DataMember]
      public PostType PostTypeValue
      {
         get { return _postType; }
         set { _postType = value; }
      }  // PostTypeValue

      [DataMember]
      public GlimpseWebWaterfallRecord Waterfall
      {
         get { return _waterfall; }
         set { _waterfall = value; }
      }  // Waterfall

      /// <summary>
      /// Returns true if the user clicked on a page element but nothing changed with respect to the document. This value is
      /// derived when the record is de-serialized.
      /// </summary>
      public bool HasDeadClick { get { return this.GetFlag(Flags.HasDeadClick); } set { this.SetFlag(Flags.HasDeadClick, value); } }  // HasDeadClick
      /// <summary>
      /// Returns true if the user clicked on a page element but there was an error with the element or caused an error. This
      /// value is derived when the record is de-serialized.
      /// </summary>
      public bool HasErrorClick { get { return this.GetFlag(Flags.HasErrorClick); } set { this.SetFlag(Flags.HasErrorClick, value); } }  // HasErrorClick
      /// <summary>
      /// Returns true if the user clicked on a page element repeatedly within a short period of time, rage clicking. This
      /// value is derived when the record is de-serialized.
      /// </summary>
      public bool HasRageClick { get { return this.GetFlag(Flags.HasRageClick); } set { this.SetFlag(Flags.HasRageClick, value); } }  // HasRageClick
      /// <summary>
      /// Returns true if the user's mouse had any thrashed cursor activity in the logger.
      /// </summary>
      public bool HasThrashedCursor { get { return this.GetFlag(Flags.HasThrashedCursor); } set { this.SetFlag(Flags.HasThrashedCursor, value); } }  // HasThrashedCursor

      /// <summary>
      /// The flag properties from here down are marked IgnoreDataMember. They are kept in the
      /// shared flag bits rather than serialized as separate members.
      /// </summary>
      [IgnoreDataMember]
      public bool IsBounce
      {
         get
         {
            return this.GetFlag(Flags.IsBounce);
         }
         set
         {
            this.SetFlag(Flags.IsBounce, value);
         }
      }  // IsBounce

      /// <summary>
      /// Returns true if the Latest Call, Ajax call, or pageview contained a WCA action launch command.
      /// </summary>
      [IgnoreDataMember]
      public bool HasSessionReplay
      {
         get
         {
            return this.GetFlag(Flags.HasSessionReplay);
         }
         set
         {
            this.SetFlag(Flags.HasSessionReplay, value);
         }
      }  // HasSessionReplay

      /// <summary>
      /// Returns true if there a valid GlimpseWebWaterfallRecord
      /// </summary>
      [IgnoreDataMember]
      public bool HasWaterfall
      {
         get
         {
            return this.GetFlag(Flags.HasWaterfall);
         }
         set
         {
            this.SetFlag(Flags.HasWaterfall, value);
         }
      }  // HasWaterfall

      [IgnoreDataMember]
      public bool IsConversion
      {
         get
         {
            return this.GetFlag(Flags.IsConversion);
         }
         set
         {
            this.SetFlag(Flags.IsConversion, value);
         }
      }  // IsConversion

      [IgnoreDataMember]
      public bool IsDirty
      {
         get
         {
            return this.GetFlag(Flags.IsDirty);
         }
         set
         {
            this.SetFlag(Flags.IsDirty, value);
         }
      }  // IsDirty

      [IgnoreDataMember]
      public bool IsNewPageView
      {
         get
         {
            // Records below version 5 and records with an error always count as new page views,
            // whatever the stored flag says. Setting the flag to false does not stop this getter
            // from returning true for those records.
            return ((this.GetFlag(Flags.IsNewPageView) || (Version < 5)) || HasError);
         }
         set
         {
            this.SetFlag(Flags.IsNewPageView, value);
         }
      }  // IsNewPageView

      [IgnoreDataMember]
      public bool IsNewSession
      {
         get
         {
            // A new session also needs IsNewPageView to be true, so an old-version or error record
            // with the session flag set always reports a new session.
            return this.GetFlag(Flags.IsNewSession) && IsNewPageView;
         }

         set
         {
            this.SetFlag(Flags.IsNewSession, value);
         }
      }  // IsNewSession


      [IgnoreDataMember]
      public bool IsPageAbort
      {
         get
         {
            return this.GetFlag(Flags.IsPageAbort);
         }
         set
         {
            this.SetFlag(Flags.IsPageAbort, value);
         }
      }  // IsPageAbort

      [IgnoreDataMember]
      public bool IsPreRendered
      {
         get
         {
            return this.GetFlag(Flags.IsPreRendered);
         }
         set
         {
            this.SetFlag(Flags.IsPreRendered, value);
         }
      }  // IsPreRendered

      [IgnoreDataMember]
      public bool IsSessionOriginator
      {
         get
         {
            return this.GetFlag(Flags.IsSessionOriginator);
         }

         set
         {
            this.SetFlag(Flags.IsSessionOriginator, value);
         }
      }  // IsSessionOriginator

      /// <summary>
      /// Stored under the IsExit flag, so this property and any code that reads IsExit refer to the
      /// same bit.
      /// </summary>
      [IgnoreDataMember]
      public bool IsSessionTerminator
      {
         get
         {
            return this.GetFlag(Flags.IsExit);
         }
         set
         {
            this.SetFlag(Flags.IsExit, value);
         }
      }  // IsSessionTerminator

      [IgnoreDataMember]
      public bool IsSsl
      {
         get
         {
            return this.GetFlag(Flags.IsSsl);
         }
         set
         {
            this.SetFlag(Flags.IsSsl, value);
         }
      }  // IsSsl

      [IgnoreDataMember]
      public bool IsView
      {
         get
         {
            return this.GetFlag(Flags.IsView);
         }
         set
         {
            this.SetFlag(Flags.IsView, value);
         }
      }  // IsView

      [IgnoreDataMember]
      public bool StorePageUrl
      {
         get
         {
            return this.GetFlag(Flags.StorePageUrl);
         }
         set
         {
            this.SetFlag(Flags.StorePageUrl, value);
         }
      }  // StorePageUrl

      [IgnoreDataMember]
      public bool StoreUserAgent
      {
         get
         {
            return this.GetFlag(Flags.StoreUserAgent);
         }
         set
         {
            this.SetFlag(Flags.StoreUserAgent, value);
         }
      }  // StoreUserAgent

      public bool IsAlreadyProcessed { get; set; }

      public int SiteId
      {
         // Returns 0 when there is no details record.
         get => _detailsRecord?.SiteId ?? 0;
      }  // SiteCode

      public string PageGroupToken { get { return _pageGroupToken; } }  // PageGroupToken

      public string Referrer { get { return _referrer; } }

      public int TimeToFirstByteMSec
      {
         // Adds the wait, DNS, connect and SSL phases, with missing phases counted as 0. For
         // example, a wait of 120, DNS of 15, no connect time and SSL of 40 gives 175. The int sum
         // is not checked for overflow.
         get { return _waitTimeMSec + _dnsTimeMSec.GetValueOrDefault() + ConnectTimeMSec.GetValueOrDefault() + _sslTimeMSec.GetValueOrDefault(); }
      }

      /// <summary>
      /// This method calculate the total duration of the ajax in the page view.
      /// </summary>
      public int TotalAjaxMSec
      {
         // Recalculates on every read before returning the stored value. The getter relies on
         // CalculateTotalAjaxMSec always leaving _totalAjaxMSec with a value, or reading .Value
         // would throw.
         get { CalculateTotalAjaxMSec(); return _totalAjaxMSec.Value; }
      }  // TotalAjaxMSec


      public string VariationToken { get { return _variationToken; } }  // VariationToken



      public bool HasInvalidInput { get; set; }

      public string InvalidDataLabel { get; set; }

      /// <summary>
      /// The key is the string from KeyRecordString, so it is rebuilt on every read and follows the
      /// same rules.
      /// </summary>
      public object Key { get { return this.KeyRecordString; } }

      public string LabelPrefix
      {
         get
         {
            // Constant prefix for labels from this record type.
            return "web";
         }
      }

      public List<AvailableLightCustomReportNonDateKey> RegisteredDimensions
      {
         get
         {
            // A new list is built on every read, so callers can change the returned list without
            // affecting other callers.
            var listRegistration =
               new List<AvailableLightCustomReportNonDateKey>()
               {AvailableLightCustomReportNonDateKey.ViewCount, AvailableLightCustomReportNonDateKey.TimeOnPage, AvailableLightCustomReportNonDateKey.Viewtime,
            AvailableLightCustomReportNonDateKey.PageViewId, AvailableLightCustomReportNonDateKey.RedirectCount, AvailableLightCustomReportNonDateKey.InteractivitySpeed,
            AvailableLightCustomReportNonDateKey.ScreenHeight, AvailableLightCustomReportNonDateKey.ScreenWidth, AvailableLightCustomReportNonDateKey.ScreenDimensions,
            AvailableLightCustomReportNonDateKey.OsType, AvailableLightCustomReportNonDateKey.MobileDeviceTypeId, AvailableLightCustomReportNonDateKey.MobileBrandType,
            AvailableLightCustomReportNonDateKey.MobileDeviceMajorVersion, AvailableLightCustomReportNonDateKey.OsMajorVersion, AvailableLightCustomReportNonDateKey.BrandType,
            AvailableLightCustomReportNonDateKey.PageViewDeviceApp, AvailableLightCustomReportNonDateKey.PageGroup, AvailableLightCustomReportNonDateKey.PageGroupToken,
            AvailableLightCustomReportNonDateKey.VariationToken, AvailableLightCustomReportNonDateKey.Dataset, AvailableLightCustomReportNonDateKey.IPAddress,
            AvailableLightCustomReportNonDateKey.V4HostIPAddress, AvailableLightCustomReportNonDateKey.IPVersion, AvailableLightCustomReportNonDateKey.AgentIPAddress,
            AvailableLightCustomReportNonDateKey.AgentV4HostIPAddress, AvailableLightCustomReportNonDateKey.AgentIPVersion, AvailableLightCustomReportNonDateKey.NumRequests,
            AvailableLightCustomReportNonDateKey.NumFailedRequests, AvailableLightCustomReportNonDateKey.WebConversion, AvailableLightCustomReportNonDateKey.WebConversionRevenueAmount,
            AvailableLightCustomReportNonDateKey.WebConversionProductCount, AvailableLightCustomReportNonDateKey.WaterfallListLength, AvailableLightCustomReportNonDateKey.MaxRequestsPerWidget};

            return listRegistration;
         }
      }


   }  // class GlimpseWebDetailsRecord

}  // namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
