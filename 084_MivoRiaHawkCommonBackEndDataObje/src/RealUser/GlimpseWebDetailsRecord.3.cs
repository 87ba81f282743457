/*
 * Holds the constructors, the post type and the list of report metrics for a real-user web details
 * record, plus a static helper for version-dependent randomize parameters. The copy constructor
 * does most of the work. It attaches the new record to a details record, copies the scalar fields
 * from the source, and gives the copy its own hash array, dictionaries and lists, rebuilding each
 * nested item through its own copy constructor. When it is not in light mode it also copies
 * products, zones, ajax records and additional keys, then recomputes total ajax time from the
 * copied ajax records. It copies the waterfall last and points it at the same details record, so
 * the web record, its details record and its waterfall stay linked.
 */
using System;
using System.Collections.Generic;

using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Utilities;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Core.Randomize;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.Collections;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <remarks>
	/// Version history:<br />
	/// 0: Version added<br />
	/// 1: Added diagnostic reporting parameters<br />
	/// 2: Added JavascriptErrorCount<br />
	/// 3: Added FirstEngagement<br />
	/// 4: Added GlimpseDetailsScriptError<br />
	/// 5: Added Document File Size<br />
	/// 6: Added EU1LSteeringID<br />
	/// 7: Added LargestContenfulPaint<br />
	/// 8: Added CumulativeLayoutShift<br />
	/// 9: Added Javascript Provider<br />
	/// 10: Added User Network Score<br />
	/// 11: Added FirstInputDelay and TimeToInteractive<br />
	/// 12: Added TTU marks<br />
	/// 13: Added ignoring of the following fields from -1: ExitToEntryTime, WaitTime, ContentLoadTime, EngagementTime, EntryToLoadTime, LoadTime, TotalScriptFileCount, TotalScriptFileSize, TotalScriptTime, TotalStylesheetFileCount, TotalStylesheetFileSize, TotalStylesheetTime
	/// 14: Added PerformanceMark
	/// 15: Added Status Code
	/// 16: Added Number of Requests
	/// 17: Added DOM Ready and Interactive calculations
	/// 18: Added Additional Keys support
	/// 19: Added Total Blocking Time
	/// 20: Added Total Ajax MSec
	/// 21: Added DNS Time
	/// 22: Added DOM Interactive
	/// 23: Added INP debug info
	/// 24: Added Post Type
	/// 25: Added First Contentful Paint (FCP)
    /// </remarks>
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
		#region Fields
        /// <summary>
        /// Starts as OnLoad for records built by the parameterless or single-argument constructor;
        /// the copy constructor replaces it with the source's PostTypeValue.
        /// </summary>
        private PostType _postType = PostType.OnLoad;
		#endregion fields
        
		#region Constructors
		/// <summary>
		/// Leaves _detailsRecord null, every collection null and _postType at OnLoad, so later code
		/// must handle an unlinked record or attach one itself.
		/// </summary>
		public GlimpseWebDetailsRecord()
        {
        }

		/// <summary>
		/// Stores the given details record as is and does not set its WebRecord back to this
		/// instance, so the caller has to make that back-link if other code navigates from the
		/// details record.
		/// </summary>
		public GlimpseWebDetailsRecord(GlimpseDetailsRecord detailsRecord)
        {
            _detailsRecord = detailsRecord;
        }

        /// <summary>
        /// Builds a copy of copyFrom under detailsRecord. With isLight true, the product, zone,
        /// ajax and additional-key collections are skipped and only the cached ajax total is
        /// carried over. With copyWaterfall false, _waterfall stays null. The base constructor
        /// receives copyFrom first, then every field below is read from it, so copyFrom must not be
        /// null.
        /// </summary>
        public GlimpseWebDetailsRecord(GlimpseDetailsRecord detailsRecord, GlimpseWebDetailsRecord copyFrom, bool isLight = false, bool copyWaterfall = true) : base(copyFrom)
        {
            _detailsRecord = detailsRecord;
            // A null detailsRecord gets a fresh RealUser details record that points back at this
            // web record, so the copy always has a parent. A non-null detailsRecord is used
            // without changing its WebRecord.
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
                _detailsRecord.MonitorType = AvailableMonitorType.RealUser;
                _detailsRecord.WebRecord = this;
            }

            // Plain field-by-field assignment. Value fields become independent, while reference
            // fields such as the URL and user agent strings refer to the same objects as the
            // source. Some members are assigned through their properties instead of their fields,
            // so any logic in those setters runs during the copy.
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

            // The MD5 hash bytes are cloned into a new array, so changing one record's hash cannot
            // change the other's. A null hash in the source leaves this record's hash null.
            if (copyFrom._pageUrlHashMD5 != null)
            {
                _pageUrlHashMD5 = new byte[copyFrom._pageUrlHashMD5.Length];
                Array.Copy(copyFrom._pageUrlHashMD5, _pageUrlHashMD5, _pageUrlHashMD5.Length);
            }

            // Collection sizes are read into a byte and reused for each collection below. A count
            // of zero leaves the matching field null, not an empty collection.
            byte count = copyFrom.CountInsightIndicators;
            if (0 < count)
            {
                // The capacity is 1 + 2 × count. For example, 3 indicators reserve 7 slots, so
                // filling the dictionary never needs to grow it. Keys are copied from a dictionary
                // and so are already unique, which keeps Add from throwing.
                _dictionaryInsightIndicators = new Dictionary<int, double>(1 + (2 * count));

                foreach (KeyValuePair<int, double> keyValuePair in copyFrom._dictionaryInsightIndicators)
                    _dictionaryInsightIndicators.Add(keyValuePair.Key, keyValuePair.Value);
            }

            count = copyFrom.CountInsightTracepoints;
            if (0 < count)
            {
                // Same sizing rule as the indicator dictionary. The tracepoint string values are
                // shared with the source, not duplicated.
                _dictionaryInsightTracepoints = new Dictionary<int, string>(1 + (2 * count));

                foreach (KeyValuePair<int, string> keyValuePair in copyFrom._dictionaryInsightTracepoints)
                    _dictionaryInsightTracepoints.Add(keyValuePair.Key, keyValuePair.Value);
            }

            // Copied through the PostTypeValue property, not the field, so the source's post type
            // is taken exactly as that property reports it.
            _postType = copyFrom.PostTypeValue;

            // Script errors are deep-copied even in light mode. The loop indexes the source list
            // up to JavaScriptErrorDataCount, so that count must never exceed the list's real
            // length or indexing fails.
            count = copyFrom.JavaScriptErrorDataCount;
            if (0 < count)
            {
                _listJavaScriptErrors = new List<GlimpseDetailsScriptErrorData>(count);

                for (int i = 0; i < count; i++)
                    _listJavaScriptErrors.Add(new GlimpseDetailsScriptErrorData(copyFrom._listJavaScriptErrors[i]));
            }

            // The full copy duplicates every product, zone and ajax record through its copy
            // constructor, so edits to nested items never reach the source. The light copy skips
            // them all and copies _totalAjaxMSec directly, because there are no ajax records to
            // recompute it from.
            if (!isLight)
            {
                count = copyFrom.CountGlimpseProducts;
                if (0 < count)
                {
                    // The capacity is set to the exact count, and each product is rebuilt through
                    // the GlimpseWebProductRecord copy constructor instead of being shared.
                    _listGlimpseProducts = new List<GlimpseWebProductRecord>(count);

                    for (int i = 0; i < count; i++)
                        _listGlimpseProducts.Add(new GlimpseWebProductRecord(copyFrom._listGlimpseProducts[i]));
                }

                count = copyFrom.CountGlimpseZones;
                if (0 < count)
                {
                    // Zones follow the same rule as products: exact capacity, and one new
                    // GlimpseWebZoneRecord per source zone.
                    _listGlimpseZones = new List<GlimpseWebZoneRecord>(count);

                    for (int i = 0; i < count; i++)
                        _listGlimpseZones.Add(new GlimpseWebZoneRecord(copyFrom._listGlimpseZones[i]));
                }

                count = copyFrom.CountGlimpseAjaxRecords;
                if (0 < count)
                {
                    // Ajax records are copied before CalculateTotalAjaxMSec runs, because that
                    // call derives the total from this record's own ajax list.
                    _listAjaxRecords = new List<GlimpseAjaxRecord>(count);

                    for (int i = 0; i < count; i++)
                        _listAjaxRecords.Add(new GlimpseAjaxRecord(copyFrom._listAjaxRecords[i]));
                }

                // Recomputes the ajax total from the list just copied instead of trusting the
                // source's cached value. Moving this call above the ajax copy would compute the
                // total from an unfilled list.
                CalculateTotalAjaxMSec();

                // The additional keys are (long, long, long) tuples, which are value types, so
                // copying them into a new list makes each entry independent of the source.
                count = copyFrom.CountAdditionalKeys;
                if (0 < count)
                    ListAdditionalKeys = new List<(long key1Value, long key2Value, long key3Value)>(copyFrom.ListAdditionalKeys);
            }
            else
                _totalAjaxMSec = copyFrom._totalAjaxMSec;


            // The waterfall is rebuilt with false as its second argument, and its Summary is set
            // to this record's details record. That link depends on _detailsRecord already being
            // resolved at the top of the constructor.
            if (copyWaterfall && copyFrom._waterfall != null)
            {
                _waterfall = new GlimpseWebWaterfallRecord(copyFrom._waterfall, false);
                _waterfall.Summary = _detailsRecord;
            }
        }
		#endregion Constructors
        /// <summary>
        /// Tells which browser event produced the record. With no explicit values, OnLoad is 0,
        /// FirstInteraction is 1 and Error is 2, so inserting or reordering members changes the
        /// numbers any stored or serialized value maps to.
        /// </summary>
        public enum PostType
        {
            OnLoad,
            FirstInteraction,
            Error
        }

        /// <summary>
        /// Builds a new list on every get, so callers may change the result without touching other
        /// callers. The cost is one allocation of the full metric list per access. The order of the
        /// entries is the order written below.
        /// </summary>
        public List<AvailablePartitionTestReportMetricType> RegisteredMetrics
        {
            get
            {
                return new List<AvailablePartitionTestReportMetricType>
                {
                    AvailablePartitionTestReportMetricType.DetailsRecord_DetailsCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_SummaryCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_AvailabilityFailureCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_AtDataCenterResponseTimeTotalMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_AtDataCenterWaitTimeTotalMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_AtDataCenterResponseTimeTotalMSec2,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordLoadTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordDocCompleteTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordEntryToLoadMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordExitToEntryMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordContentLoadTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordEngagementTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordTimeOnPageMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordDOMLoadedTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordSSLTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFullConnectTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFirstPaintTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordVisuallyCompleteTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordAboveTheFoldTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFullyVisibleTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFullyLoadedTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordResponseTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordWaitTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordDocumentFileSize,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordScriptErrorCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordLargestContentfulPaintTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordCumulativeLayoutShift,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordJavascriptProviderMajorVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordJavascriptProviderMinorVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordJavascriptProviderRevisionVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordUserNetworkScore,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFirstInputDelay,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordTimeToInteractive,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordLongTaskTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordNumberOfRequests,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordTotalBlockingTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordAvailableRealUserWebNetworkError,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordHttpStatusCode,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordTimeToUserActionMark,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordInteractionToNextPaintTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordTotalAjaxMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordDnsTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordDomInteractiveMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFirstContentfulPaintTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordRedirectTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordRedirectCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordFirstEngagementTimeMSec,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordSalesItems,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordSalesRevenue,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordViewCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordScreenHeight,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordScreenWidth,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordBrowserMajorVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordOsMajorVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordMobileDeviceMajorVersion,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordAjaxRecordCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordProductCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordZoneCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordInsightIndicatorCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordInsightTracepointCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordAdditionalKeyCount,
                    AvailablePartitionTestReportMetricType.DetailsRecord_WebRecordPostType,
                    AvailablePartitionTestReportMetricType.DetailsRecord_AtDataCenterConnectTimeTotalMSec
                };
            }
        }

        #region Static Methods
        /// <summary>
        /// Hands the requested version, the caller's parameters, the fixed constant 30 and this
        /// class's RandomizeVersionKey to RandomizeUtility.GetVersionParameters, and returns that
        /// call's result unchanged.
        /// </summary>
        public static IDictionary<string, RandomizeParameter> GetVersionParameters(byte version, IDictionary<string, RandomizeParameter> parameters)
        =>
        RandomizeUtility.GetVersionParameters(version, parameters, 30, RandomizeVersionKey);
		#endregion Static Methods
    }
}
