/*
 * Holds the static setup and nested enums for GlimpseWebDetailsRecord, a versioned, serializable
 * record. It defines a shared key for records with no screen size and a set of RandomizeParameter
 * fields, each naming one generated field and giving the numbers or value lists it uses. It also
 * provides one shared seek buffer and a pool of BinaryWriter objects over MemoryStream, where the
 * pool's reset callback empties each stream. Last come the bit flags stored on a record, the post
 * type values, and the flags that choose which nested record lists a read skips.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using MivoRia.Common.Core;
using MivoRia.Common.Core.Extensions;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        #region Fields

        /// <summary>
        /// Built once, when the type is initialized, from
        /// GlimpseDetailsRecord.GetKeyScreenDimensions with width and height both zero. Every
        /// record with no screen size can compare against this one string without rebuilding it.
        /// </summary>
        public static readonly string NoScreenDimensionsKey = GlimpseDetailsRecord.GetKeyScreenDimensions(0, 0);

        /// <summary>
        /// Every RandomizeParameter below is private static readonly, so it is built once per type
        /// and shared by all instances. Each one takes a name string plus numbers or value lists.
        /// This first one passes the single number 30, while most others pass two or more.
        /// </summary>
        private static readonly RandomizeParameter RandomizeVersion = new RandomizeParameter("GlimpseWebDetailsRecord.Version", 30);
        private static readonly RandomizeParameter RandomizeAboveTheFoldMark = new RandomizeParameter("GlimpseWebDetailsRecord.AboveTheFoldMark", 1,5000);
        private static readonly RandomizeParameter RandomizeBrowserMajorVersion = new RandomizeParameter("GlimpseWebDetailsRecord.BrowserMajorVersion", 1, 10);
        private static readonly RandomizeParameter RandomizeBrowserTypeId = new RandomizeParameter("GlimpseWebDetailsRecord.BrowserTypeId", 0, 10);
        private static readonly RandomizeParameter RandomizeContentLoadTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.ContentLoadTimeMSec", 1, 5000);
        /// <summary>
        /// Passes its values as an explicit long array, 0 and 1, while the other fields list their
        /// numbers as separate arguments.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCountAdditionalKeys = new RandomizeParameter("GlimpseWebDetailsRecord.CountAdditionalKeys", new long[] { 0, 1 });
        private static readonly RandomizeParameter RandomizeCountGlimpseAjaxRecords = new RandomizeParameter("GlimpseWebDetailsRecord.CountAjaxRecords", 1, 10);
        private static readonly RandomizeParameter RandomizeCountGlimpseWebProductRecords = new RandomizeParameter("GlimpseWebDetailsRecord.CountProductRecords", 1, 10);
        private static readonly RandomizeParameter RandomizeCountGlimpseWebZones = new RandomizeParameter("GlimpseWebDetailsRecord.CountWebZones", 1, 10); 
        /// <summary>
        /// Both bounds here are the integers 0 and 1, unlike the millisecond fields around it,
        /// which start at 1.
        /// </summary>
        private static readonly RandomizeParameter RandomizeCumulativeLayoutShift = new RandomizeParameter("GlimpseWebDetailsRecord.CumulativeLayoutShift", 0,1);
        private static readonly RandomizeParameter RandomizeDnsTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.DnsTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeDocCompleteTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.DomCompleteTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeDomInteractiveTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.DomInteractiveTimeMSec", 1, 5000);
        private static readonly RandomizeParameter RandomizeDomLoadedTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.DomLoadedTimeMSec", 1, 5000);
        private static readonly RandomizeParameter RandomizeDocumentFileSize = new RandomizeParameter("GlimpseWebDetailsRecord.DocumentFileSize", 100, 1000000);
        private static readonly RandomizeParameter RandomizeEngagementTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.EngagementTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeEntryToLoadTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.EntryToLoadTimeMSec", 1, 50000);
        private static readonly RandomizeParameter RandomizeError = new RandomizeParameter("GlimpseWebDetailsRecord.Error", 1, 20); 
        private static readonly RandomizeParameter RandomizeExitToEntryTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.ExitToEntryTimeMSec", 1, 50000);
        private static readonly RandomizeParameter RandomizeFirstEngagementTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.FirstEngagementTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeFirstContentfulPaint = new RandomizeParameter("GlimpseWebDetailsRecord.FirstContentfulPaint", 1, 10000);
        private static readonly RandomizeParameter RandomizeFirstInputDelay = new RandomizeParameter("GlimpseWebDetailsRecordFirstInputDelay", 1, 10000);
        private static readonly RandomizeParameter RandomizeFirstPaint = new RandomizeParameter("GlimpseWebDetailsRecord.FirstPaint", 1, 10000);
        private static readonly RandomizeParameter RandomizeFullConnectTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.FullConnectTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeFullyLoadedMark = new RandomizeParameter("GlimpseWebDetailsRecord.FullyLoadedMark", 1, 10000);
        private static readonly RandomizeParameter RandomizeFullyVisibleMark = new RandomizeParameter("GlimpseWebDetailsRecord.FullyVisibleMark", 1, 10000);
        private static readonly RandomizeParameter RandomizeHasDeadClicks = new RandomizeParameter("GlimpseWebDetailsRecord.HasDeadClicks", 0, 255);
        /// <summary>
        /// The value list holds eight zeros and a single one, so zero makes up eight of the nine
        /// entries.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasError = new RandomizeParameter("GlimpseWebDetailsRecord.HasError", 0,0,0,0,0,0,0,0,1); 
        /// <summary>
        /// This field and the ones for rage clicks and network score pass an extra 50 to
        /// BooleanRandomizeParameter. The other boolean parameters pass only their name.
        /// </summary>
        private static readonly RandomizeParameter RandomizeHasErrorClicks = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasErrorClicks", 50);
        private static readonly RandomizeParameter RandomizeHasGeoIPData = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasGeoIPData");
        private static readonly RandomizeParameter RandomizeHasRageClicks = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasRageClicks", 50);
        private static readonly RandomizeParameter RandomizeHasRedirect = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasRedirect");
        private static readonly RandomizeParameter RandomizeHasSsl = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasSsl");
        private static readonly RandomizeParameter RandomizeHasThrashedCursor = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasThrashedCursor");
        private static readonly RandomizeParameter RandomizeHasTimestamp = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasTimestamp");
        private static readonly RandomizeParameter RandomizeHasUserIPAddress  = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasUserIPAddress");
        private static readonly RandomizeParameter RandomizeHasWaterfall = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasWaterfall");
        private static readonly RandomizeParameter RandomizeHasWebVitals = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasWebVitals");
        private static readonly RandomizeParameter RandomizeInsightId = new RandomizeParameter("GlimpseWebDetailsRecord.InsightId", 1, 20);
        /// <summary>
        /// The indicator and tracepoint counts share the list 0, 0, 0, 1, 2, so three of its five
        /// entries are zero.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInsightIndicatorCount = new RandomizeParameter("GlimpseWebDetailsRecord.InsightIndicatorCount",0,0,0,1,2);
        private static readonly RandomizeParameter RandomizeInsightIndicatorValue = new RandomizeParameter("GlimpseWebDetailsRecord.InsightIndicatorValue",1000,9999);
        private static readonly RandomizeParameter RandomizeInsightTracepointCount = new RandomizeParameter("GlimpseWebDetailsRecord.InsightTracepointCount", 0,0,0,1,2);
        /// <summary>
        /// The string parameters take a RandomizeStringCase value and two numbers. The insight
        /// tracepoint and INP debug strings use Clamp, while the URL host, URL path and user agent
        /// use Lower.
        /// </summary>
        private static readonly RandomizeParameter RandomizeInsightTracepointValue = new EnglishStringRandomizeParameter("GlimpseWebDetailsRecord.InsightTracepointValue", RandomizeStringCase.Clamp, 8, 16);
        private static readonly RandomizeParameter RandomizeInteractionToNextPaint = new RandomizeParameter("GlimpseWebDetailsRecord.InteractionToNextPaint", 1, 10000);
        private static readonly RandomizeParameter RandomizeInpDebugInfo = new EnglishStringRandomizeParameter("GlimpseWebDetailsRecord.InpDebugInfo", RandomizeStringCase.Clamp,1, 255);
        private static readonly RandomizeParameter RandomizeIsBounce = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsBounce");
        private static readonly RandomizeParameter RandomizeIsConversion = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsConversion"); 
        private static readonly RandomizeParameter RandomizeIsDirty = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsDirty");
        private static readonly RandomizeParameter RandomizeIsNewPageView = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsNewPageView");
        private static readonly RandomizeParameter RandomizeIsNewSession = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsNewSession");
        private static readonly RandomizeParameter RandomizeIsPageAbort = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsPageAbort"); 
        private static readonly RandomizeParameter RandomizeIsPreRendered = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsPreRendered"); 
        private static readonly RandomizeParameter RandomizeIsSessionOriginator = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsSessionOriginator");
        private static readonly RandomizeParameter RandomizeIsSessionTerminator = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsSessionTerminator");
        private static readonly RandomizeParameter RandomizeIsSsl = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsSsl"); 
        private static readonly RandomizeParameter RandomizeIsView = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.IsView"); 
        private static readonly RandomizeParameter RandomizeJavaScriptErrorCount = new RandomizeParameter("GlimpseWebDetailsRecord.JavaScriptErrorCount", 0, 3);
        private static readonly RandomizeParameter RandomizeJavascriptProviderMajorVersion = new RandomizeParameter("GlimpseWebDetailsRecord.JavascriptProviderMajorVersion", 1, 3);
        private static readonly RandomizeParameter RandomizeJavascriptProviderMinorVersion = new RandomizeParameter("GlimpseWebDetailsRecord.JavascriptProviderMinorVersion", 1, 3);
        private static readonly RandomizeParameter RandomizeJavascriptProviderRevisionVersion = new RandomizeParameter("GlimpseWebDetailsRecord.JavascriptProviderRevisionVersion", 1, 3);
        private static readonly RandomizeParameter RandomizeLargestContentfulPaintTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.LargestContentfulPaintTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeLoadTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.LoadTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeLongTaskTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.LongTaskTimeMSec", 1, 2000);
        private static readonly RandomizeParameter RandomizeMobileBrandTypeId = new RandomizeParameter("GlimpseWebDetailsRecord.MobileBrandTypeId", 0, 10);
        private static readonly RandomizeParameter RandomizeMobileDeviceMajorVersion = new RandomizeParameter("GlimpseWebDetailsRecord.MobileDeviceMajorVersion", 0, 1000);
        private static readonly RandomizeParameter RandomizeMobileDeviceTypeId = new RandomizeParameter("GlimpseWebDetailsRecord.MobileDeviceTypeId", 0, 10);
        private static readonly RandomizeParameter RandomizeHasNetworkScore = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.HasNetworkScore", 50);
        private static readonly RandomizeParameter RandomizeNetworkScore = new RandomizeParameter("GlimpseWebDetailsRecord.NetworkScore", 0, 2);
        private static readonly RandomizeParameter RandomizeNumberOfRequests = new RandomizeParameter("GlimpseWebDetailsRecord.NumberOfRequests", 0, 255);
        private static readonly RandomizeParameter RandomizeOSTypeId = new RandomizeParameter("GlimpseWebDetailsRecord.OSTypeId", 0, 10);
        private static readonly RandomizeParameter RandomizePageGroupIndex = new RandomizeParameter("GlimpseWebDetailsRecord.PageGroupIndex", 0, 10);
        private static readonly RandomizeParameter RandomizePageUrlHost = new EnglishStringRandomizeParameter("GlimpseWebDetailsRecord.PageUrl", RandomizeStringCase.Lower, 8, 16);
        /// <summary>
        /// The list holds four zeros and a single one, so one entry in five is nonzero.
        /// </summary>
        private static readonly RandomizeParameter RandomizePageUrlIsSsl = new RandomizeParameter("GlimpseWebDetailsRecord.PageUrlIsSsl", 0, 0,0,0,1);
        private static readonly RandomizeParameter RandomizePageUrlPath = new EnglishStringRandomizeParameter("GlimpseWebDetailsRecord.PageUrlPath", RandomizeStringCase.Lower, 8, 16);
        /// <summary>
        /// The upper bound 65535 is the largest value an unsigned 16-bit integer can hold.
        /// </summary>
        private static readonly RandomizeParameter RandomizePageViewId = new RandomizeParameter("GlimpseWebDetailsRecord.PageViewId", 0, 65535);
        private static readonly RandomizeParameter RandomizeRedirectCount = new RandomizeParameter("GlimpseWebDetailsRecord.RedirectCount", 1, 10);
        private static readonly RandomizeParameter RandomizeRedirectTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.RedirectTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeResponseTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.ResponseTimeMSec", 1000, 30000); 
        /// <summary>
        /// Zero appears twice in this list, which also holds each of 1 through 5 once.
        /// </summary>
        private static readonly RandomizeParameter RandomizeSalesItems = new RandomizeParameter("GlimpseWebDetailsRecord.SalesItems", 0, 0, 1, 2, 3, 4, 5);
        private static readonly RandomizeParameter RandomizeSalesRevenue = new RandomizeParameter("GlimpseWebDetailsRecord.SalesRevenue", 100, 1000);
        /// <summary>
        /// Screen heights and widths are given as fixed lists of pixel values, not as ranges. The
        /// height list contains 0 but the width list does not, so no pair taken from these two
        /// lists has both sides zero, the case that NoScreenDimensionsKey represents.
        /// </summary>
        private static readonly RandomizeParameter RandomizeScreenHeight = new RandomizeParameter("GlimpseWebDetailsRecord.ScreenHeight", 0, 400, 640, 724, 950, 1240, 1300); 
        private static readonly RandomizeParameter RandomizeScreenWidth = new RandomizeParameter("GlimpseWebDetailsRecord.ScreenWidth", 600, 860, 1024, 1440, 1710);
        private static readonly RandomizeParameter RandomizeSiteId = new RandomizeParameter("GlimpseWebDetailsRecord.SiteId", 1, 10000);
        /// <summary>
        /// These are three HTTP status codes: success, not found, and server error.
        /// </summary>
        private static readonly RandomizeParameter RandomizeStatusCode = new RandomizeParameter("GlimpseWebDetailsRecord.StatusCode", 200, 404, 500);
        private static readonly RandomizeParameter RandomizeStorePageUrl = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.StorePageUrl");
        private static readonly RandomizeParameter RandomizeStoreUserAgent = new BooleanRandomizeParameter("GlimpseWebDetailsRecord.StoreUserAgent");
        private static readonly RandomizeParameter RandomizeSslTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.SslTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeTimeOnPageMSec = new RandomizeParameter("GlimpseWebDetailsRecord.TimeOnPageMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeTimestamp = new RandomizeParameter("GlimpseWebDetailsRecord.Timestamp", 1, 1000); 
        private static readonly RandomizeParameter RandomizeTimeToInteractive = new RandomizeParameter("GlimpseWebDetailsRecord.TimeToInteractive", 1, 10000);
        private static readonly RandomizeParameter RandomizeTimeToUserActionMark = new RandomizeParameter("GlimpseWebDetailsRecord.TimeToUserActionMark", 1, 10000);
        private static readonly RandomizeParameter RandomizeUserAgent = new EnglishStringRandomizeParameter("GlimpseWebDetailsRecord.UserAgent", RandomizeStringCase.Lower, 32, 64);
        private static readonly RandomizeParameter RandomizeUserId = new RandomizeParameter("GlimpseWebDetailsRecord.UserId", 1000000, 9999999);
        /// <summary>
        /// Both 1 and 255 fit in a single byte, the range of one IPv4 octet.
        /// </summary>
        private static readonly RandomizeParameter RandomizeUserIPAddress = new RandomizeParameter("GlimpseWebDetailsRecord.UserIPAddress", 1, 255);
        private static readonly RandomizeParameter RandomizeTotalBlockingTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.TotalBlockingTimeMSec", 1, 100);
        private static readonly RandomizeParameter RandomizeVariationIndex = new RandomizeParameter("GlimpseWebDetailsRecord.VariationIndex", 0, 5);
        private static readonly RandomizeParameter RandomizeVisuallyCompleteTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.VisuallyCompleteTimeMSec", 1, 10000);
        private static readonly RandomizeParameter RandomizeWaitTimeMSec = new RandomizeParameter("GlimpseWebDetailsRecord.WaitTimeMSec", 0, 10000); 
        /// <summary>
        /// The numbers 0 and 3 match the lowest and highest values of the PostType enum declared
        /// below.
        /// </summary>
        private static readonly RandomizeParameter RandomizePostType = new RandomizeParameter("GlimpseWebDetailsRecord.PostType", 0, 3);  
        /// <summary>
        /// The value 1 is listed three times, and each of 2, 3 and 4 once.
        /// </summary>
        private static readonly RandomizeParameter RandomizeViewCount = new RandomizeParameter("GlimpseWebDetailsRecord.ViewCount", 1, 1, 1, 2, 3, 4);

        /// <summary>
        /// A single 32768-byte array shared by every instance and thread. Being static readonly
        /// fixes the reference but not the contents, so any code that writes into it writes into
        /// the same memory for everyone.
        /// </summary>
        private static readonly byte[] SeekBuffer = new byte[32768];

        /// <summary>
        /// The first argument, 20, is passed to the pool along with two lambdas. The factory lambda
        /// creates a BinaryWriter over a fresh, empty MemoryStream. The second lambda resets a
        /// writer so the pool can hand it out again without leftover bytes.
        /// </summary>
        private static readonly ConcurrentStackObjectPool<BinaryWriter> _memoryStreamWriterPool = new ConcurrentStackObjectPool<BinaryWriter>(20,
            () => new BinaryWriter(new MemoryStream()),
            writer =>
            {
                // The as cast gives null when the writer's stream is not a MemoryStream, and the
                // null check then leaves that stream untouched. The factory above only ever builds
                // MemoryStream-backed writers.
                var memoryStream = writer.BaseStream as MemoryStream;
                if (memoryStream != null)
                {
                    // SetLength(0) throws away the bytes already written. Because the position is
                    // past the new length, MemoryStream also moves it back to 0, so the next write
                    // starts at offset 0. The stream's internal buffer keeps its capacity, so a
                    // reused writer does not have to grow the buffer again for output of the same
                    // size.
                    memoryStream.SetLength(0);
                }
            });
        #endregion

        #region Enums

        /// <summary>
        /// Each member is a distinct power of two, or zero, so members combine with bitwise OR. For
        /// example, IsNewSession | IsBounce is 2 + 4 = 6, and testing it with HasFlag(IsBounce)
        /// checks bit value 4. The largest member, 262144, is 2 to the 18th power, well inside the
        /// int range.
        /// </summary>
        [Flags]
        public enum Flags
        {
            /// <summary>
            /// Because the value is zero, HasFlag(None) returns true for every value, so test for
            /// "no flags" by comparing with None rather than by calling HasFlag.
            /// </summary>
            None = 0,
            IsDirty = 1,
            IsNewSession = 2,
            IsBounce = 4,
            IsSsl = 8,
            IsConversion = 16,
            IsPreRendered = 32,
            StorePageUrl = 64,
            StoreUserAgent = 128,
            IsNewPageView = 256,
            HasWaterfall = 512,
            IsPageAbort = 1024,
            IsSessionOriginator = 2048,
            IsView = 4096,
            /// <summary>
            /// IsExit and IsSessionTerminator share the value 8192, so they name the same bit.
            /// Setting either makes HasFlag true for both, and formatting the value shows only one
            /// of the two names.
            /// </summary>
            IsExit = 8192,
            IsSessionTerminator = 8192,
            /// <summary>
            /// The four click and cursor flags take the bit values from 16384 through 131072, and
            /// HasSessionReplay takes the next bit, 262144. A new flag must use a power of two not
            /// already in use, or it will share a bit with an existing member, as IsExit does.
            /// </summary>
            HasDeadClick = 16384,
            HasErrorClick = 32768,
            HasRageClick = 65536,
            HasThrashedCursor = 131072,
            HasSessionReplay = 262144
        }

        /// <summary>
        /// These are plain sequential values, not flags, so a record holds exactly one of them. The
        /// numbers run 0 through 3 with no gaps.
        /// </summary>
        public enum PostType
        {
            OnLoad = 0,
            OnBeforeUnload = 1,
            OnAbort = 2,
            Flush = 3
        }

        [Flags]
        public enum ReadSkipFlags
        {
            /// <summary>
            /// Zero means no skip bit is set, so a read with this value processes every nested
            /// record list.
            /// </summary>
            ReadAll = 0,
            SkipJavascriptErrors = 1,
            SkipAjaxRecords = 2,
            SkipProviderRecords = 4,
            SkipZoneRecords = 8,
            /// <summary>
            /// The value 15 is 1 + 2 + 4 + 8, exactly the four skip bits above. If another skip
            /// flag is added, SkipAll must be raised to cover it, or passing SkipAll will leave the
            /// new list unskipped.
            /// </summary>
            SkipAll = 15
        }

        #endregion
    }
}
