/*
 * Renders one page-view record as an HTML key/value table for monitoring, compares two records
 * field by field, and forwards randomization to a fuller overload. The monitor output writes a row
 * only for values that are set (non-null or positive), nests tables for insight indicators and
 * tracepoints, and hands child collections to MonitorQuerySingleton with the caller's format.
 * Equality is a chain of gates that runs from cheap scalar checks to per-element list checks. Its
 * rules change when either record was read from JSON: the base comparison and numeric index,
 * type-id and hash fields are then skipped, and token strings and flag properties are compared
 * instead.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Monitor;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using MonitorFormat = MivoRia.Common.Interfaces.Core.MonitorFormat;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	/// <summary>
	/// Defines the data from a single Glimpse Web record sent by a phone/web/etc. agent.
	/// </summary>
	public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>,
												IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize,
												IReportAggregationData,
												IReportDimensionData, IReportDimensionRegistered,
												IUserAgentData

	{
		/// <summary>
		/// Gets the monitor content for this instance.
		/// </summary>
		/// <param name="format">The format.</param>
		/// <returns>string.</returns>
		public override string GetMonitorContent(MonitorFormat format)
		{
			// Every row goes through this one HtmlWriter, so the main table is always HTML; the
			// requested format is only passed on to the child collections further down.
			HtmlWriter result = new HtmlWriter();
			// Page-View-ID is written unconditionally, as are Post-Type, Response-Time and
			// Wait-Time further down; every other row appears only when its field is non-null or
			// greater than zero, so a zero count or id looks the same as an absent one in the
			// output.
			result.TableKeyValueRecord("Page-View-ID", _pageViewId);
			if (0 < _viewCount)
				result.TableKeyValueRecord("View-Count", _viewCount);
			if (null != _aboveTheFoldMark)
				result.TableKeyValueRecord("Above-The-Fold-Mark", _aboveTheFoldMark);
			if (0 < _bitFlags)
				result.TableKeyValueRecord("Bit-Flags", EnumerationUtility.GetBitFlagsString<Flags>(_bitFlags, false, true));
			// The browser major version is reported only under a positive browser type id and is
			// written before the id row, so a version without a type id is dropped; the OS and
			// mobile device blocks below follow the same pattern.
			if (0 < _browserTypeId)
			{
				if (0 < _browserMajorVersion)
					result.TableKeyValueRecord("Browser-Major-Version", _browserMajorVersion);
				result.TableKeyValueRecord("Browser-Type-ID", _browserTypeId);
			}
			if (null != _contentLoadTimeMSec)
				result.TableKeyValueRecord("Content-Load-Time", _contentLoadTimeMSec.Value);
			if (null != CumulativeLayoutShift)
				result.TableKeyValueRecord("Cumulative-Layout-Shift", CumulativeLayoutShift);
			if (null != _dnsTimeMSec)
				result.TableKeyValueRecord("Dns-Time", _dnsTimeMSec.Value);
			if (null != _docCompleteTimeMSec)
				result.TableKeyValueRecord("Doc-Complete-Time", _docCompleteTimeMSec.Value);
			if (null != _domInteractiveTimeMSec)
				result.TableKeyValueRecord("DOM-Interactive-Time", _domInteractiveTimeMSec.Value);
			if (null != _domLoadedTimeMSec)
				result.TableKeyValueRecord("DOM-Loaded-Time", _domLoadedTimeMSec.Value);
			if (null != _engagementTimeMSec)
				result.TableKeyValueRecord("Engagement-Time", _engagementTimeMSec.Value);
			if (null != _entryToLoadMSec)
				result.TableKeyValueRecord("Entry-to-Load-Time", _entryToLoadMSec.Value);
			if (null != _error)
				result.TableKeyValueRecord("Error", _error.Value.ToString());
			if (null != _exitToEntryMSec)
				result.TableKeyValueRecord("Exit-to-Entry-Time", _exitToEntryMSec.Value);
			if (null != _documentFileSize)
				result.TableKeyValueRecord("File-Size", _documentFileSize);
			if (null != _firstContentfulPaint)
				result.TableKeyValueRecord("First-Contentful-Paint", _firstContentfulPaint);
			if (null != _firstInputDelay)
				result.TableKeyValueRecord("First-Input-Delay", _firstInputDelay);
			if (null != _firstPaint)
				result.TableKeyValueRecord("First-Paint", _firstPaint);
			if (null != _firstEngagementTimeMSec)
				result.TableKeyValueRecord("First-Engagement-Time", _firstEngagementTimeMSec.Value);
			if (null != _fullConnectTimeMSec)
				result.TableKeyValueRecord("Full-Connect-Time", _fullConnectTimeMSec.Value);
			if (null != _fullyLoadedMark)
				result.TableKeyValueRecord("Fully-Loaded-Mark", _fullyLoadedMark);
			if (null != _fullyVisibleMark)
				result.TableKeyValueRecord("Fully-Visible-Mark", _fullyVisibleMark);
			if (null != InteractionToNextPaint)
				result.TableKeyValueRecord("Interaction-To-Next-Paint", InteractionToNextPaint.Value);
			if (null != InpDebugInfo)
				result.TableKeyValueRecord("INP-Debug-Info", InpDebugInfo);
			// The provider version is shown in its string form and only when
			// HasJavascriptProviderVersion reports one.
			if (HasJavascriptProviderVersion)
				result.TableKeyValueRecord("Javascript-Provider-Version", JavascriptProviderVersionString);
			if (0 < CountInsightIndicators)
			{
				// Opens a nested table inside a new row. Tr, Td, Table and the header must be
				// closed in reverse order by TableEnd, TdEnd and TrEnd after the loop, or the rows
				// that follow would end up inside the nested table.
				result.Tr().Td("Insight-Indicators").Td().Table().TableKeyValueHeader();
				foreach (KeyValuePair<int,double> pair in _dictionaryInsightIndicators)
					result.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
				result.TableEnd().TdEnd().TrEnd();
			}
			if (0 < CountInsightTracepoints)
			{
				result.Tr().Td("Insight-Tracepoints").Td().Table().TableKeyValueHeader();
				foreach (KeyValuePair<int,string> pair in _dictionaryInsightTracepoints)
					result.TableKeyValueRecord(pair.Key.ToString(CultureInfo.InvariantCulture), pair.Value);
				result.TableEnd().TdEnd().TrEnd();
			}
			if (0 < _javaScriptErrorCount)
				result.TableKeyValueRecord("JavaScript-Error-Count", _javaScriptErrorCount);
			if (0 < JavaScriptErrorDataCount)
				result.TableKeyValueRecord("JavaScript-Errors", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listJavaScriptErrors));
			if (null != LargestContentfulPaintTimeMSec)
				result.TableKeyValueRecord("Largest-Contentful-Paint-Time", LargestContentfulPaintTimeMSec.Value);
			if (null != _loadTimeMSec)
				result.TableKeyValueRecord("Load-Time", _loadTimeMSec.Value);
			if (null != LongTaskTimeMSec)
				result.TableKeyValueRecord("Long-Task-Time", LongTaskTimeMSec.Value);
			if (0 < _mobileBrandTypeId)
				result.TableKeyValueRecord("Mobile-Brand-Type-ID", _mobileBrandTypeId);
			if (0 < _mobileDeviceTypeId)
			{
				if (null != _mobileDeviceMajorVersion)
					result.TableKeyValueRecord("Mobile-Device-Major-Version", _mobileDeviceMajorVersion.Value);
				result.TableKeyValueRecord("Mobile-Device-Type-ID", _mobileDeviceTypeId);
			}
			if (null != NumberOfRequests)
				result.TableKeyValueRecord("Number-Of-Requests", NumberOfRequests.Value);
			if (0 < _osTypeId)
			{
				if (0 < _osMajorVersion)
					result.TableKeyValueRecord("OS-Major-Version", _osMajorVersion);
				result.TableKeyValueRecord("OS-Type-ID", _osTypeId);
			}
			if (0 < _pageGroupIndex)
				result.TableKeyValueRecord("Page-Group-Index", _pageGroupIndex);
			// The page URL block appears when either hash is present. MD5 wins when both exist and
			// is shown as a hex string; otherwise the DJB2 number is shown. The raw URL is added
			// only when StorePageUrl is set and the string is non-empty.
			if (null != _pageUrlHashMD5 || 0u < _pageUrlHashDJB2)
			{
				if (null != _pageUrlHashMD5)
					result.TableKeyValueRecord("Page-URL (Hash-MD5)", StringUtility.ConvertByteArrayToHexString(_pageUrlHashMD5));
				else
					result.TableKeyValueRecord("Page-URL (Hash-DJB2)", _pageUrlHashDJB2);
				if (StorePageUrl && !string.IsNullOrEmpty(_pageUrl))
					result.TableKeyValueRecord("Page-URL", _pageUrl);
			}
			result.TableKeyValueRecord("Post-Type", _postType);
			if (0 < _redirectCount)
				result.TableKeyValueRecord("Redirect-Count", _redirectCount);
			if (null != _redirectTimeMSec)
				result.TableKeyValueRecord("Redirect-Time", _redirectTimeMSec.Value);
			result.TableKeyValueRecord("Response-Time", _responseTimeMSec);
			if (0 < _salesItems)
				result.TableKeyValueRecord("Sales-Items", _salesItems);
			if (null != _salesRevenue)
				result.TableKeyValueRecord("Sales-Revenue", _salesRevenue.Value);
			if (0 < _screenHeight)
				result.TableKeyValueRecord("Screen-Height", _screenHeight);
			if (0 < _screenWidth)
				result.TableKeyValueRecord("Screen-Width", _screenWidth);
			if (null != _sslTimeMSec)
				result.TableKeyValueRecord("SSL-Time", _sslTimeMSec.Value);
			if (null != _statusCode)
				result.TableKeyValueRecord("Status-Code", _statusCode.Value);
			if (null != _timeOnPageMSec)
				result.TableKeyValueRecord("Time-On-Page", _timeOnPageMSec.Value);
			if (null != _timeToInteractive)
				result.TableKeyValueRecord("Time-To-Interactive", _timeToInteractive.Value);
			if (null != _timeToUserActionMark)
				result.TableKeyValueRecord("Time-To-User-Action-Mark", _timeToUserActionMark);
			if (null != TotalBlockingTimeMSec)
				result.TableKeyValueRecord("Total-Blocking-Time", TotalBlockingTimeMSec.Value);
			// The user agent uses the same preference scheme: the DJB2 hash if positive, otherwise
			// the SDBM hash. If both hashes are zero, the raw user agent is not shown even when it
			// is stored.
			if (0u < _userAgentHashDJB2)
			{
				result.TableKeyValueRecord("User-Agent (Hash-DJB2)", _userAgentHashDJB2);
				if (StoreUserAgent && !string.IsNullOrEmpty(_userAgent))
					result.TableKeyValueRecord("User-Agent", _userAgent);
			}
			else if (0u < _userAgentHashSDBM)
			{
				result.TableKeyValueRecord("User-Agent (Hash-SDBM)", _userAgentHashSDBM);
				if (StoreUserAgent && !string.IsNullOrEmpty(_userAgent))
					result.TableKeyValueRecord("User-Agent", _userAgent);
			}
			if (null != UserNetworkScore)
				result.TableKeyValueRecord("User-Network-Score", UserNetworkScore.Value);
			if (0 < _variationIndex)
				result.TableKeyValueRecord("Variation-Index", _variationIndex);
			if (null != _visuallyCompleteTimeMSec)
				result.TableKeyValueRecord("Visually-Complete-Time", _visuallyCompleteTimeMSec.Value);
			result.TableKeyValueRecord("Wait-Time", _waitTimeMSec);

			// The Glimpse child collections and the waterfall come last, after all scalar rows,
			// each as one row holding its rendered content.
			if (0 < CountGlimpseAjaxRecords)
				result.TableKeyValueRecord("Glimpse-Ajax", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listAjaxRecords));
			if (0 < CountGlimpseProducts)
				result.TableKeyValueRecord("Glimpse-Products", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGlimpseProducts));
			if (0 < CountGlimpseZones)
				result.TableKeyValueRecord("Glimpse-Zones", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _listGlimpseZones));
			if (null != _waterfall)
				result.TableKeyValueRecord("Glimpse-Waterfall", MonitorQuerySingleton.GetMonitorHeaderContentFooter(format, _waterfall));

			return result.ToString();
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
		public bool Equals(GlimpseWebDetailsRecord other)
		{
			// Runs the full comparison, including the waterfall and the heavy parts: child list
			// contents, flag bits, and the raw URL and user agent.
			return Equals(other, true, true);
		}

		/// <summary>
		/// Indicates whether the current object is equal to another object of the same type.
		/// </summary>
		/// <param name="other">An object to compare with this object.</param>
		/// <returns>true if the current object is equal to the <paramref name="other" /> parameter; otherwise, false.</returns>
		public bool Equals(GlimpseWebDetailsRecord other, bool checkWaterfall, bool checkHeavy)
		{
			// When either record was read from JSON, allowConflict switches the comparison mode.
			// The base class check is skipped, numeric ids, indexes and hashes are not compared,
			// and token strings, flag properties and token-keyed insight dictionaries are compared
			// instead. For example, a JSON record with variation index 3 and a stored one with
			// index 5 still pass the index gate, and are then judged by whether their variation
			// tokens match.
			bool allowConflict = (_readFromJson || other._readFromJson);
			if (allowConflict || base.Equals(other as BaseVersionedData))
			{
				// Page view id and post type must match in every mode.
				if (_pageViewId.Equals(other._pageViewId) &&
				    _postType.Equals(other._postType))
				{
					// These flag properties are compared only in JSON mode.
					if (!allowConflict ||
					    (IsNewSession.Equals(other.IsNewSession) &&
					     IsConversion.Equals(other.IsConversion) &&
					     IsPreRendered.Equals(other.IsPreRendered) &&
					     IsNewPageView.Equals(other.IsNewPageView)))
					{
						if (allowConflict ||
						    (_variationIndex.Equals(other._variationIndex) &&
						     _pageGroupIndex.Equals(other._pageGroupIndex)))
						{
							// Tokens and the referrer are compared as ordinal strings, and only in
							// JSON mode, taking the place of the index checks above.
							if (!allowConflict ||
							    (string.Equals(_pageGroupToken, other._pageGroupToken) &&
							     string.Equals(_variationToken, other._variationToken) &&
							     string.Equals(_referrer, other._referrer)))
							{
								// Browser and OS fields are skipped in JSON mode.
								if (allowConflict || (_browserMajorVersion.Equals(other._browserMajorVersion) &&
								                      _browserTypeId.Equals(other._browserTypeId) &&
								                      _osMajorVersion.Equals(other._osMajorVersion) &&
								                      _osTypeId.Equals(other._osTypeId)))
								{
									// Because && binds tighter than ||, this reads as (not JSON
									// and the integer-keyed counts match) or (JSON and the
									// token-keyed counts match). Matching counts here are what let
									// the dictionary loops further down check only the keys of
									// other.
									if (!allowConflict && (CountInsightIndicators.Equals(other.CountInsightIndicators) &&
									                       CountInsightTracepoints.Equals(other.CountInsightTracepoints)) ||
									    (allowConflict && CountInsightIndicatorsByToken.Equals(other.CountInsightIndicatorsByToken) &&
									     CountInsightTracepointsByToken.Equals(other.CountInsightTracepointsByToken)))
									{
										// With checkHeavy, the child list counts must match; this
										// also keeps the index loops further down inside the
										// bounds of both lists.
										if (!checkHeavy || (CountGlimpseProducts.Equals(other.CountGlimpseProducts) &&
										                    CountGlimpseZones.Equals(other.CountGlimpseZones) &&
										                    CountGlimpseAjaxRecords.Equals(other.CountGlimpseAjaxRecords)))
										{
											// This is the scalar gate. Most metrics are compared
											// in every mode. Terms wrapped in (allowConflict ||
											// ...) are skipped for JSON-read records:
											// InpDebugInfo, the mobile brand and device fields,
											// the MD5 page URL hash, total Ajax time, the SDBM and
											// DJB2 hashes, and the additional keys. The MD5 arrays
											// match when both are null or when their hex strings
											// are equal. The raw page URL and user agent are
											// compared only with checkHeavy and when the matching
											// Store flag is set, and the waterfall only with
											// checkWaterfall.
											if (ObjectUtility.Equals(_aboveTheFoldMark, other._aboveTheFoldMark) &&
											    ObjectUtility.Equals(_contentLoadTimeMSec, other._contentLoadTimeMSec) &&
											    CumulativeLayoutShift == other.CumulativeLayoutShift &&
											    ObjectUtility.Equals((int?)_dnsTimeMSec, (int?)other._dnsTimeMSec) &&
											    ObjectUtility.Equals(_docCompleteTimeMSec, other._docCompleteTimeMSec) &&
											    ObjectUtility.Equals((int?)_domInteractiveTimeMSec, (int?)other._domInteractiveTimeMSec) &&
											    ObjectUtility.Equals((int?)_domLoadedTimeMSec, (int?)other._domLoadedTimeMSec) &&
											    ObjectUtility.Equals(_documentFileSize, other._documentFileSize) &&
											    ObjectUtility.Equals(_engagementTimeMSec, other._engagementTimeMSec) &&
											    ObjectUtility.Equals(_entryToLoadMSec, other._entryToLoadMSec) &&
											    ObjectUtility.Equals((byte?)_error, (byte?)other._error) &&
											    ObjectUtility.Equals(_exitToEntryMSec, other._exitToEntryMSec) &&
											    ObjectUtility.Equals(_firstEngagementTimeMSec, other._firstEngagementTimeMSec) &&
											    ObjectUtility.Equals(_firstContentfulPaint, other._firstContentfulPaint) &&
											    ObjectUtility.Equals(_firstInputDelay, other._firstInputDelay) &&
											    ObjectUtility.Equals(_firstPaint, other._firstPaint) &&
											    ObjectUtility.Equals(_fullConnectTimeMSec, other._fullConnectTimeMSec) &&
											    ObjectUtility.Equals(_fullyLoadedMark, other._fullyLoadedMark) &&
											    ObjectUtility.Equals(_fullyVisibleMark, other._fullyVisibleMark) &&
											    ObjectUtility.Equals(InteractionToNextPaint, other.InteractionToNextPaint) &&
											    (allowConflict || ObjectUtility.Equals(InpDebugInfo, other.InpDebugInfo)) &&
											    _javaScriptErrorCount.Equals(other._javaScriptErrorCount) &&
											    JavaScriptErrorDataCount.Equals(other.JavaScriptErrorDataCount) &&
											    ObjectUtility.Equals(LargestContentfulPaintTimeMSec, other.LargestContentfulPaintTimeMSec) &&
											    ObjectUtility.Equals(_loadTimeMSec, other._loadTimeMSec) &&
											    ObjectUtility.Equals(LongTaskTimeMSec, other.LongTaskTimeMSec) &&
											    JavascriptProviderMajorVersion.Equals(other.JavascriptProviderMajorVersion) &&
											    JavascriptProviderMinorVersion.Equals(other.JavascriptProviderMinorVersion) &&
											    (allowConflict || _mobileBrandTypeId.Equals(other._mobileBrandTypeId)) &&
											    (allowConflict || ObjectUtility.Equals(_mobileDeviceMajorVersion, other._mobileDeviceMajorVersion)) &&
											    (allowConflict || _mobileDeviceTypeId.Equals(other._mobileDeviceTypeId)) &&
											    ObjectUtility.Equals(UserNetworkScore, other.UserNetworkScore) &&
											    ObjectUtility.Equals(NumberOfRequests, other.NumberOfRequests) &&
											    (allowConflict || ((null == _pageUrlHashMD5) && (null == other._pageUrlHashMD5)) || ((null != _pageUrlHashMD5) && (null != other._pageUrlHashMD5) && string.Equals(StringUtility.ConvertByteArrayToHexString(_pageUrlHashMD5), StringUtility.ConvertByteArrayToHexString(other._pageUrlHashMD5)))) &&
											    _redirectCount.Equals(other._redirectCount) &&
											    ObjectUtility.Equals(_redirectTimeMSec, other._redirectTimeMSec) &&
											    _responseTimeMSec.Equals(other._responseTimeMSec) &&
											    JavascriptProviderRevisionVersion.Equals(other.JavascriptProviderRevisionVersion) &&
											    _salesItems.Equals(other._salesItems) &&
											    ObjectUtility.Equals(_salesRevenue, other._salesRevenue) &&
											    _screenHeight.Equals(other._screenHeight) &&
											    _screenWidth.Equals(other._screenWidth) &&
											    ObjectUtility.Equals((int?)_sslTimeMSec, (int?)other._sslTimeMSec) &&
											    ObjectUtility.Equals((ushort?)_statusCode, (ushort?)other._statusCode) &&
											    ObjectUtility.Equals(HasThrashedCursor, other.HasThrashedCursor) &&
											    ObjectUtility.Equals(_timeOnPageMSec, other._timeOnPageMSec) &&
											    ObjectUtility.Equals(_timeToInteractive, other._timeToInteractive) &&
											    ObjectUtility.Equals(_timeToUserActionMark, other._timeToUserActionMark) &&
											    (allowConflict || ObjectUtility.Equals(_totalAjaxMSec, other._totalAjaxMSec)) &&
											    ObjectUtility.Equals(TotalBlockingTimeMSec, other.TotalBlockingTimeMSec) &&
											    _waitTimeMSec.Equals(other._waitTimeMSec) &&
											    _viewCount.Equals(other._viewCount) &&
											    ObjectUtility.Equals(_visuallyCompleteTimeMSec, other._visuallyCompleteTimeMSec) &&
											    (allowConflict || (_userAgentHashSDBM.Equals(other._userAgentHashSDBM) &&
											                       _userAgentHashDJB2.Equals(other._userAgentHashDJB2) &&
											                       _pageUrlHashDJB2.Equals(other._pageUrlHashDJB2) &&
											                       (!checkHeavy || !StorePageUrl || string.Equals(_pageUrl, other._pageUrl)) &&
											                       (!checkHeavy || !StoreUserAgent || string.Equals(_userAgent, other._userAgent)))) &&
											    (!checkWaterfall || ObjectUtility.Equals(_waterfall, other._waterfall)) &&
											    (allowConflict || ObjectUtility.Equals(ListAdditionalKeys, other.ListAdditionalKeys, true)))
											{
												bool isEqual;
												// Flag bits are compared only outside JSON mode and
												// only with checkHeavy; otherwise isEqual starts as
												// true and the remaining checks decide.
												if ((!allowConflict) && checkHeavy)
												{
													//Some hybrid NoSql DataObject were mangled as shorts instead of ushort
													//because the DataObject object was created at the time where only EF was used.
													if (Version == 0x1A || Version == 0x1B)
													{
														// Only the low 16 bits survive the ushort cast, so
														// for these two versions values that differ only
														// above bit 15 compare equal; for example, 0x18001
														// and 0x8001 both become 0x8001.
														isEqual = ((ushort)_bitFlags).Equals((ushort)other._bitFlags);
													}
													else
													{
														isEqual = _bitFlags.Equals(other._bitFlags);
													}
												}
												else
												{
													isEqual = true;
												}
												if (isEqual)
												{
													if (!allowConflict)
													{
														// Combined with the count check at the earlier gate,
														// finding each key of other in this dictionary with
														// an equal value is what establishes that the two
														// dictionaries match; double.Equals treats two NaN
														// values as equal. When the count is zero, the loop
														// is skipped and isEqual stays true.
														byte c = CountInsightIndicators;
														if (isEqual && 0 < c)
														{
															foreach (KeyValuePair<int,double> pair in other._dictionaryInsightIndicators)
															{
																isEqual = (_dictionaryInsightIndicators.TryGetValue(pair.Key, out double v) && pair.Value.Equals(v));
																if (!isEqual)
																	break;
															}
														}
														// The tracepoint dictionary is checked the same way,
														// and only if the indicators matched; string values
														// are compared with ordinal string.Equals.
														c = CountInsightTracepoints;
														if (isEqual && 0 < c)
														{
															foreach (KeyValuePair<int,string> pair in other._dictionaryInsightTracepoints)
															{
																isEqual = (_dictionaryInsightTracepoints.TryGetValue(pair.Key, out string s) && string.Equals(pair.Value, s));
																if (!isEqual)
																	break;
															}
														}
													}
													else
													{
														// JSON mode checks the token-keyed dictionaries in
														// the same way, with string keys in place of
														// integers.
														byte c = CountInsightIndicatorsByToken;
														if (isEqual && 0 < c)
														{
															foreach (KeyValuePair<string,double> pair in other._dictionaryInsightIndicatorsByToken)
															{
																isEqual = (_dictionaryInsightIndicatorsByToken.TryGetValue(pair.Key, out double v) && pair.Value.Equals(v));
																if (!isEqual)
																	break;
															}
														}
														c = CountInsightTracepointsByToken;
														if (isEqual && 0 < c)
														{
															foreach (KeyValuePair<string,string> pair in other._dictionaryInsightTracepointsByToken)
															{
																isEqual = (_dictionaryInsightTracepointsByToken.TryGetValue(pair.Key, out string s) && string.Equals(pair.Value, s));
																if (!isEqual)
																	break;
															}
														}
													}
													// Heavy lists are compared position by position with
													// each element's Equals, so the same items in a
													// different order make the records unequal.
													// JavaScript error data is compared here, although
													// its count is checked in every mode.
													if (isEqual && checkHeavy)
													{
														byte c = CountGlimpseProducts;
														if (0 < c)
														{
															// Both c and index are bytes, and c is at most 255,
															// so index never needs to pass 255 and the loop ends
															// normally.
															for (byte index = 0; index < c; ++index)
															{
																isEqual = _listGlimpseProducts[index].Equals(other._listGlimpseProducts[index]);
																if (!isEqual)
																	break;
															}
														}
														if (isEqual)
														{
															// Each list check runs only if every earlier one
															// matched, so the first mismatch stops all later
															// work.
															c = JavaScriptErrorDataCount;
															if (0 < c)
															{
																for (byte index = 0; index < c; ++index)
																{
																	isEqual = _listJavaScriptErrors[index].Equals(other._listJavaScriptErrors[index]);
																	if (!isEqual)
																		break;
																}
															}
														}
														if (isEqual)
														{
															c = CountGlimpseZones;
															if (0 < c)
															{
																for (byte index = 0; index < c; ++index)
																{
																	isEqual = _listGlimpseZones[index].Equals(other._listGlimpseZones[index]);
																	if (!isEqual)
																		break;
																}
															}
														}
														if (isEqual)
														{
															c = CountGlimpseAjaxRecords;
															if (0 < c)
															{
																for (byte index = 0; index < c; ++index)
																{
																	isEqual = _listAjaxRecords[index].Equals(other._listAjaxRecords[index]);
																	if (!isEqual)
																		break;
																}
															}
														}
													}
												}
												// This point is reached only when every gate above
												// passed; the result then depends on the flag bits,
												// the insight dictionaries and the heavy lists.
												return isEqual;
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Any failed gate falls through to this return.
			return false;
		}
		/// <summary>
		/// Converts the instance to a random instance of the same type.
		/// </summary>
		/// <param name="parameters">The parameters.</param>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters)
		{
			// Forwards to the three-argument overload, passing true and then false.
			Randomize(parameters, true, false);
		}
    }
}
