/*
 * Resets a web page-view record to its empty state, renders it as an HTML key/value table for
 * monitoring, and implements typed equality. Clear writes defaults straight into the backing
 * fields and a few properties, so a reused instance starts from the same baseline as a new one.
 * GetMonitorContent walks the fields in a mostly alphabetical order. It writes a row only when a
 * nullable has a value or a numeric id, count or hash is positive, except for four rows that are
 * written every time. Dictionaries become nested sub-tables, while lists and the waterfall are
 * rendered by MonitorQuerySingleton using the caller's format.
 */
using MivoRia.Common.BackEndDataObjects.Common;
using MivoRia.Common.Core.Compression;
using MivoRia.Common.Core.Cryptography;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.ServiceClient;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using MivoRia.Hawk.Common.Interfaces.Synthetic;
using MivoRia.Hawk.Common.Interfaces.Upgrader;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	#region Main Class
	public partial class GlimpseWebDetailsRecord : MivoRia.Common.Core.IO.BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, MivoRia.Common.Interfaces.Core.IKey, MivoRia.Common.Core.IO.IJsonReaderWriter, MivoRia.Common.Core.IO.IJsonReader, MivoRia.Common.Core.IO.IJsonWriter, MivoRia.Common.Core.Randomize.IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
		#region Public Methods
		#region Public Methods - General

		/// <summary>
		/// Nullable measurements and references go back to null, numeric ids, counts and hashes go
		/// to 0, and the lists and dictionaries go to null rather than to empty collections, so any
		/// code reading them afterwards has to cope with null.
		/// </summary>
		public void Clear()
		{
			// Reset first so a record reused for new input does not keep an invalid-input mark
			// left by the previous data.
			HasInvalidInput=false;
			_aboveTheFoldMark=null;
			_bitFlags=0;
			_browserMajorVersion=0;
			_browserTypeId=0;
			_contentLoadTimeMSec=null;
			CumulativeLayoutShift=null;
			// The index-keyed and token-keyed dictionaries for indicators and tracepoints are
			// dropped in pairs, so neither view is left holding entries the other no longer has.
			_dictionaryInsightIndicators=null;
			_dictionaryInsightIndicatorsByToken=null;
			_dictionaryInsightTracepoints=null;
			_dictionaryInsightTracepointsByToken=null;
			_dnsTimeMSec=null;
			_docCompleteTimeMSec=null;
			_domInteractiveTimeMSec=null;
			_domLoadedTimeMSec=null;
			_documentFileSize=null;
			_entryToLoadMSec=null;
			_engagementTimeMSec=null;
			_error=null;
			_exitToEntryMSec=null;
			_firstContentfulPaint=null;
			_firstInputDelay=null;
			_firstPaint=null;
			_firstEngagementTimeMSec=null;
			_fullConnectTimeMSec=null;
			_fullyLoadedMark=null;
			_fullyVisibleMark=null;
			InteractionToNextPaint=null;
			InpDebugInfo=null;
			LargestContentfulPaintTimeMSec=null;
			ListAdditionalKeys=null;
			// The Ajax, product, zone and JavaScript-error lists are nulled here, not cleared; the
			// monitor output checks the matching Count values before touching them.
			_listAjaxRecords=null;
			_listGlimpseProducts=null;
			_listGlimpseZones=null;
			_listJavaScriptErrors=null;
			_javaScriptErrorCount=0;
			_loadTimeMSec=null;
			LongTaskTimeMSec=null;
			JavascriptProviderMajorVersion=0;
			JavascriptProviderMinorVersion=0;
			_mobileBrandTypeId=0;
			_mobileDeviceMajorVersion=null;
			_mobileDeviceTypeId=0;
			UserNetworkScore=null;
			NumberOfRequests=null;
			_osTypeId=0;
			_osMajorVersion=0;
			_pageGroupToken=null;
			_pageGroupIndex=0;
			_pageUrl=null;
			_pageUrlHashDJB2=0;
			_pageUrlHashMD5=null;
			_pageViewId=0;
			// This is the only field here reset to a named enumeration member instead of null or
			// zero, so a cleared record reports PostType.OnLoad.
			_postType=PostType.OnLoad;
			_redirectCount=0;
			_redirectTimeMSec=null;
			_referrer=null;
			// Response time is non-nullable, so after Clear it reads 0 and still shows up as a row
			// in the monitor output.
			_responseTimeMSec=0;
			JavascriptProviderRevisionVersion=0;
			_salesItems=0;
			_salesRevenue=null;
			_screenHeight=0;
			_screenWidth=0;
			_sslTimeMSec=null;
			_statusCode=null;
			_timeOnPageMSec=null;
			_timeToInteractive=null;
			_timeToUserActionMark=null;
			_totalAjaxMSec=null;
			TotalBlockingTimeMSec=null;
			_userAgent=null;
			_userAgentHashDJB2=0;
			_userAgentHashSDBM=0;
			_variationIndex=0;
			_variationToken=null;
			_viewCount=0;
			_visuallyCompleteTimeMSec=null;
			// Wait time is non-nullable like response time: 0 after Clear, and always written by
			// GetMonitorContent.
			_waitTimeMSec=0;
			_waterfall=null;
		}
        /// <summary>
        /// The outer table is built with HtmlWriter whatever format is asked for; format only
        /// reaches the nested calls to MonitorQuerySingleton. Every conditional row below follows
        /// the same rule: skip it when the value is null, zero or an empty collection.
        /// </summary>
        public override string GetMonitorContent(MonitorFormat format)
        {
            HtmlWriter html = new HtmlWriter();
            // Written unconditionally, so a cleared record still shows Page-View-ID 0.
            html.TableKeyValueRecord("Page-View-ID", _pageViewId);
            if (_viewCount > 0)
            {
                html.TableKeyValueRecord("View-Count", _viewCount);
            }
            if (_aboveTheFoldMark.HasValue)
            {
                html.TableKeyValueRecord("Above-The-Fold-Mark", _aboveTheFoldMark);
            }
			// The uint cast turns the test into "any bit set": a value whose top bit is set would
			// be negative as a signed int, but here it becomes greater than zero, so the row is
			// still written.
			if (0 < (uint)_bitFlags)
			{
				html.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));
			}
			// The browser version is shown only alongside a known browser type; type 0 with
			// version 120 produces neither row.
			if (0 < _browserTypeId)
			{
				if (0 < _browserMajorVersion)
				{
					html.TableKeyValueRecord("Browser-Major-Version", _browserMajorVersion);
				}
				html.TableKeyValueRecord("Browser-Type-ID", _browserTypeId);
			}
			if (_contentLoadTimeMSec.HasValue)
			{
				html.TableKeyValueRecord("Content-Load-Time", _contentLoadTimeMSec.Value);
			}
            if (CumulativeLayoutShift.HasValue)
            {
                html.TableKeyValueRecord("Cumulative-Layout-Shift", CumulativeLayoutShift);
            }
            if (_dnsTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Dns-Time", _dnsTimeMSec.Value);
            }
            if (_docCompleteTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Doc-Complete-Time", _docCompleteTimeMSec.Value);
            }
            if (_domInteractiveTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("DOM-Interactive-Time", _domInteractiveTimeMSec.Value);
            }
            if (_domLoadedTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("DOM-Loaded-Time", _domLoadedTimeMSec.Value);
            }
            if (_engagementTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Engagement-Time", _engagementTimeMSec.Value);
            }
            if (_entryToLoadMSec.HasValue)
            {
                html.TableKeyValueRecord("Entry-to-Load-Time", _entryToLoadMSec.Value);
            }
            // The error value is written through ToString, so the row shows its text form rather
            // than a raw number.
            if (_error.HasValue)
            {
                html.TableKeyValueRecord("Error", _error.Value.ToString());
            }
            if (_exitToEntryMSec.HasValue)
            {
                html.TableKeyValueRecord("Exit-to-Entry-Time", _exitToEntryMSec.Value);
            }
            if (_documentFileSize.HasValue)
            {
                html.TableKeyValueRecord("File-Size", _documentFileSize);
            }
            if (_firstContentfulPaint.HasValue)
            {
                html.TableKeyValueRecord("First-Contentful-Paint", _firstContentfulPaint);
            }
            if (_firstInputDelay.HasValue)
            {
                html.TableKeyValueRecord("First-Input-Delay", _firstInputDelay);
            }
            if (_firstPaint.HasValue)
            {
                html.TableKeyValueRecord("First-Paint", _firstPaint);
            }
            if (_firstEngagementTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("First-Engagement-Time", _firstEngagementTimeMSec.Value);
            }
            if (_fullConnectTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Full-Connect-Time", _fullConnectTimeMSec.Value);
            }
            if (_fullyLoadedMark.HasValue)
            {
                html.TableKeyValueRecord("Fully-Loaded-Mark", _fullyLoadedMark);
            }
            if (_fullyVisibleMark.HasValue)
            {
                html.TableKeyValueRecord("Fully-Visible-Mark", _fullyVisibleMark);
            }
            if (InteractionToNextPaint.HasValue)
            {
                html.TableKeyValueRecord("Interaction-To-Next-Paint", InteractionToNextPaint.Value);
            }
            if (InpDebugInfo != null)
            {
               html.TableKeyValueRecord("INP-Debug-Info", InpDebugInfo);
            }
            if (HasJavascriptProviderVersion)
            {
                html.TableKeyValueRecord("Javascript-Provider-Version", JavascriptProviderVersionString);
            }
            if (0 < CountInsightIndicators)
            {
                // This opens a row, a label cell and a second cell holding a sub-table with its
                // own key/value header; the chain at the matching TableEnd closes them in reverse
                // order, and the two must stay paired or the HTML nests wrongly.
                html.Tr().Td("Insight-Indicators").Td().Table().TableKeyValueHeader();
                foreach (KeyValuePair<int, double> kv in _dictionaryInsightIndicators)
                {
                    // Integer keys are formatted with the invariant culture, so the same key
                    // renders identically on servers set to any locale.
                    html.TableKeyValueRecord(kv.Key.ToString(CultureInfo.InvariantCulture), kv.Value);
                }
                // Closes the sub-table, cell and row opened above, in reverse order.
                html.TableEnd().TdEnd().TrEnd();
            }
            if (0 < CountInsightTracepoints)
            {
                html.Tr().Td("Insight-Tracepoints").Td().Table().TableKeyValueHeader();
                foreach (KeyValuePair<int, string> kv in _dictionaryInsightTracepoints)
                {
                    html.TableKeyValueRecord(kv.Key.ToString(CultureInfo.InvariantCulture), kv.Value);
                }
                html.TableEnd().TdEnd().TrEnd();
            }
            // The stored error count and the detailed error list are checked separately, so a
            // record can show a count with no details, or details with no count row.
            if (0 < _javaScriptErrorCount)
            {
                html.TableKeyValueRecord("JavaScript-Error-Count", _javaScriptErrorCount);
            }
            if (0 < JavaScriptErrorDataCount)
            {
                // The error list is handed off whole; MonitorQuerySingleton renders it in the
                // requested format and the result is placed into a single cell.
                html.TableKeyValueRecord("JavaScript-Errors", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listJavaScriptErrors, -1));
            }
            if (LargestContentfulPaintTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Largest-Contentful-Paint-Time", LargestContentfulPaintTimeMSec.Value);
            }
            if (_loadTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Load-Time", _loadTimeMSec.Value);
            }
            if (LongTaskTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Long-Task-Time", LongTaskTimeMSec.Value);
            }
            if (0 < _mobileBrandTypeId)
            {
                html.TableKeyValueRecord("Mobile-Brand-Type-ID", _mobileBrandTypeId);
            }
            // As with browser and OS, the mobile version is shown only when a device type id is
            // present.
            if (0 < _mobileDeviceTypeId)
            {
                if (_mobileDeviceMajorVersion.HasValue)
                {
                    html.TableKeyValueRecord("Mobile-Device-Major-Version", _mobileDeviceMajorVersion.Value);
                }
                html.TableKeyValueRecord("Mobile-Device-Type-ID", _mobileDeviceTypeId);
            }
            if (NumberOfRequests.HasValue)
            {
                html.TableKeyValueRecord("Number-Of-Requests", NumberOfRequests.Value);
            }
			if (0 < _osTypeId)
			{
				if (0 < _osMajorVersion)
				{
					html.TableKeyValueRecord("OS-Major-Version", _osMajorVersion);
				}
				html.TableKeyValueRecord("OS-Type-ID", _osTypeId);
			}
            if (0 < _pageGroupIndex)
            {
                html.TableKeyValueRecord("Page-Group-Index", _pageGroupIndex);
            }
			// At most one page-URL hash is shown, and MD5 wins over DJB2. For example, MD5 null
			// and DJB2 12345 gives the row "Page-URL (Hash-DJB2)" = 12345. With no hash at all,
			// the raw URL is skipped too, even when it is stored.
			if (_pageUrlHashMD5 != null || 0 < _pageUrlHashDJB2)
			{
				if (_pageUrlHashMD5 != null)
				{
					// The MD5 bytes are shown as a hex string.
					html.TableKeyValueRecord("Page-URL (Hash-MD5)", StringUtility.ConvertByteArrayToHexString(_pageUrlHashMD5));
				}
				else
				{
					html.TableKeyValueRecord("Page-URL (Hash-DJB2)", _pageUrlHashDJB2);
				}
				// The readable URL appears only when StorePageUrl allows it and the string is
				// non-empty.
				if (StorePageUrl && !string.IsNullOrEmpty(_pageUrl))
				{
					html.TableKeyValueRecord("Page-URL", _pageUrl);
				}
			}
            // Post type is written every time, even for the OnLoad value that Clear sets.
            html.TableKeyValueRecord("Post-Type", _postType);
			if (0 < _redirectCount)
			{
				html.TableKeyValueRecord("Redirect-Count", _redirectCount);
			}
			if (_redirectTimeMSec.HasValue)
			{
				html.TableKeyValueRecord("Redirect-Time", _redirectTimeMSec.Value);
			}
            html.TableKeyValueRecord("Response-Time", _responseTimeMSec);
			if (0 < _salesItems)
			{
				html.TableKeyValueRecord("Sales-Items", _salesItems);
			}
			if (_salesRevenue.HasValue)
			{
				html.TableKeyValueRecord("Sales-Revenue", _salesRevenue.Value);
			}
			if (0 < _screenHeight)
			{
				html.TableKeyValueRecord("Screen-Height", _screenHeight);
			}
			if (0 < _screenWidth)
			{
				html.TableKeyValueRecord("Screen-Width", _screenWidth);
			}
			if (_sslTimeMSec.HasValue)
			{
				html.TableKeyValueRecord("SSL-Time", _sslTimeMSec.Value);
			}
			if (_statusCode.HasValue)
			{
				html.TableKeyValueRecord("Status-Code", _statusCode.Value);
			}
            if (_timeOnPageMSec.HasValue)
            {
                html.TableKeyValueRecord("Time-On-Page", _timeOnPageMSec.Value);
            }
            if (_timeToInteractive.HasValue)
            {
                html.TableKeyValueRecord("Time-To-Interactive", _timeToInteractive.Value);
            }
            if (_timeToUserActionMark.HasValue)
            {
                html.TableKeyValueRecord("Time-To-User-Action-Mark", _timeToUserActionMark);
            }
            if (TotalBlockingTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Total-Blocking-Time", TotalBlockingTimeMSec.Value);
            }
			// The user-agent hashes follow the same preference idea: DJB2 first, then SDBM, never
			// both. A hash of 0, the Clear default, counts as absent, and with both hashes at 0 no
			// user-agent row appears even if the string is set.
			if (0 < _userAgentHashDJB2)
			{
				html.TableKeyValueRecord("User-Agent (Hash-DJB2)", _userAgentHashDJB2);
				// The raw user agent also needs StoreUserAgent and a non-empty string.
				if (StoreUserAgent && !string.IsNullOrEmpty(_userAgent))
				{
					html.TableKeyValueRecord("User-Agent", _userAgent);
				}
			}
			else if (0 < _userAgentHashSDBM)
			{
				html.TableKeyValueRecord("User-Agent (Hash-SDBM)", _userAgentHashSDBM);
				if (StoreUserAgent && !string.IsNullOrEmpty(_userAgent))
				{
					html.TableKeyValueRecord("User-Agent", _userAgent);
				}
			}
            if (UserNetworkScore.HasValue)
            {
                html.TableKeyValueRecord("User-Network-Score", UserNetworkScore.Value);
            }
			if (0 < _variationIndex)
			{
				html.TableKeyValueRecord("Variation-Index", _variationIndex);
			}
            if (_visuallyCompleteTimeMSec.HasValue)
            {
                html.TableKeyValueRecord("Visually-Complete-Time", _visuallyCompleteTimeMSec.Value);
            }
			// Wait time is the last unconditional row, written before the nested collections.
			html.TableKeyValueRecord("Wait-Time", _waitTimeMSec);
			// Ajax records, products and zones are each rendered by MonitorQuerySingleton only
			// when their count is positive, and the result is embedded as a single cell.
			if (0 < CountGlimpseAjaxRecords)
			{
				html.TableKeyValueRecord("Glimpse-Ajax", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAjaxRecords, -1));
			}
			if (0 < CountGlimpseProducts)
			{
				html.TableKeyValueRecord("Glimpse-Products", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGlimpseProducts, -1));
			}
			if (0 < CountGlimpseZones)
			{
				html.TableKeyValueRecord("Glimpse-Zones", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGlimpseZones, -1));
			}
			// The waterfall is a single object rather than a list, so it is gated on null and
			// passed through the overload that takes no extra argument.
			if (_waterfall != null)
			{
				html.TableKeyValueRecord("Glimpse-Waterfall", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _waterfall));
			}
			// Returns the accumulated HTML; nothing else is written to the writer after this
			// point.
			return html.ToString();
        }
		/// <summary>
		/// Typed equality delegates to the three-argument Equals with both options set to true, so
		/// any change to how records compare belongs in that overload.
		/// </summary>
		public bool Equals(GlimpseWebDetailsRecord other)
		{
			return Equals(other, true, true);
		}


		#endregion
		#endregion
	}
		#endregion
}
