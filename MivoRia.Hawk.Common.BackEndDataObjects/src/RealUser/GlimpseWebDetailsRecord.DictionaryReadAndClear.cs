/*
 * Fills a page-view record from a parsed JSON dictionary keyed by short parameter tokens, and
 * resets the record to its empty state. Read can first call Clear, then calls PrepareDetailsRecord
 * before writing the site, user and session ids into the shared _detailsRecord. Nearly all other
 * values are looked up one key at a time and passed through the static validators on
 * GlimpseDetailsRecord, with this record handed over as the IInvalidInput target. Nested
 * dictionaries for insight data, provider lists and the waterfall are handled by their own
 * helpers. Clear does not touch _detailsRecord, so ids already stored there survive a cleared
 * re-read.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Text;
using System.Web;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.CaptureServer.Library;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using Enumerable = System.Linq.Enumerable;
using StringComparer = System.StringComparer;
using StringComparison = System.StringComparison;
using Encoding = System.Text.Encoding;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
	public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IJsonReader, IJsonWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
	{
		/// <summary>
		/// Applies every recognised key in reader to this record; keys that are absent usually
		/// leave the current value alone, so with doClear false a second call merges over the
		/// first. A few lookups run even when their key is missing, and several flags are only ever
		/// set to true here, never back to false.
		/// </summary>
		public void Read(IDictionary<string, JsonObject> reader, bool doClear)
		{
			// Records that the data came from JSON; Clear does not reset this flag.
			_readFromJson = true;

			if (doClear)
			{
				Clear();
			}

			// Must run before any access to _detailsRecord below, which the id checks and
			// assignments depend on.
			PrepareDetailsRecord();

			JsonObject jsonObject;

			// The site id is read only while it is still 0, so an id that is already set, for
			// example one kept through Clear, is never overwritten by the payload.
			if ((0 == SiteId) &&
			    reader.TryGetValue("di", out jsonObject))
			{
				_detailsRecord.SiteId = GlimpseDetailsRecord.ValidateIntId(jsonObject, "site");
			}

			// The user and session ids are filled only while they are not positive. The lookup's
			// result is ignored, so the validator is called even when the key is missing.
			if (0L >= _detailsRecord.UserId)
			{
				reader.TryGetValue("ui", out jsonObject);
				_detailsRecord.UserId = GlimpseDetailsRecord.ValidateUserId(jsonObject);
			}

			if (0 >= _detailsRecord.SessionId)
			{
				reader.TryGetValue("si", out jsonObject);

				_detailsRecord.SessionId = GlimpseDetailsRecord.ValidateIntId(jsonObject, "session");
			}

			// Like the user id, the page view id is validated whether or not its key was found.
			reader.TryGetValue(ParameterPageViewId, out jsonObject);
			_pageViewId = GlimpseDetailsRecord.ValidateUShort(jsonObject, "page-view-id", this);

			if (reader.TryGetValue(ParameterPostType, out jsonObject))
			{
				_postType = ValidatePostType(jsonObject, this);
			}

			if (reader.TryGetValue(ParameterAboveTheFoldMark, out jsonObject))
			{
				// Most timing values share the 300000 upper bound passed to
				// ValidateTimingIntNullable. Engagement, first engagement and time on page use
				// MaxTimingMSecSession instead.
				_aboveTheFoldMark =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "above-the-fold-mark", this, 300000);
			}

			if (reader.TryGetValue(ParameterContentLoadTime, out jsonObject))
			{
				_contentLoadTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "content-load", this, 300000);
			}

			if (reader.TryGetValue(ParameterCumulativeLayoutShift, out jsonObject))
			{
				CumulativeLayoutShift = GlimpseDetailsRecord.ValidateFloatNullable(jsonObject, "cumulative-layout-shift", (IInvalidInput)this);
			}

			if (reader.TryGetValue(ParameterDnsTime, out jsonObject))
			{
				_dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "dns", this);
			}

			if (reader.TryGetValue(ParameterDocCompleteTime, out jsonObject))
			{
				_docCompleteTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "doc-complete", this, 300000);
			}

			if (reader.TryGetValue(ParameterDomInteractiveTime, out jsonObject))
			{
				_domInteractiveTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "dom-interactive", this);
			}

			if (reader.TryGetValue(ParameterDomLoadedTime, out jsonObject))
			{
				_domLoadedTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "dom-loaded", this);
			}

			if (reader.TryGetValue(ParameterDocumentFileSize, out jsonObject))
			{
				_documentFileSize = GlimpseDetailsRecord.ValidateUIntNullable(jsonObject, "document-file-size", this);
			}

			if (reader.TryGetValue(ParameterEngagementTime, out jsonObject))
			{
				_engagementTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "engagement", this, MaxTimingMSecSession);
			}

			if (reader.TryGetValue(ParameterEntryToLoadTime, out jsonObject))
			{
				_entryToLoadMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "entry-to-load", this, 300000);
			}

			if (reader.TryGetValue(ParameterError, out jsonObject))
			{
				// The validated byte is widened to int and then cast to the enum, so any byte
				// value becomes an enum value, named or not.
				_error = (AvailableRealUserWebNetworkError)(int)GlimpseDetailsRecord.ValidateByte(jsonObject, "error", this);
			}

			if (reader.TryGetValue(ParameterExitToEntryTime, out jsonObject))
			{
				_exitToEntryMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "exit-to-entry", this, 300000);
			}

			if (reader.TryGetValue(ParameterFirstContentfulPaint, out jsonObject))
			{
				_firstContentfulPaint =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "first-contentful-paint", this, 300000);
			}

			if (reader.TryGetValue(ParameterFirstInputDelay, out jsonObject))
			{
				_firstInputDelay = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "first-input-delay", this, 300000);
			}

			if (reader.TryGetValue(ParameterFirstPaint, out jsonObject))
			{
				_firstPaint = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "first-paint", this, 300000);
			}

			if (reader.TryGetValue(ParameterFirstEngagementTime, out jsonObject))
			{
				_firstEngagementTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "first-engagement", this, MaxTimingMSecSession);
			}

			if (reader.TryGetValue(ParameterFullConnectTime, out jsonObject))
			{
				_fullConnectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "full-connect", this);
			}

			if (reader.TryGetValue(ParameterFullyLoadedMark, out jsonObject))
			{
				_fullyLoadedMark =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "fully-loaded-mark", this, 300000);
			}

			if (reader.TryGetValue(ParameterFullyVisibleMark, out jsonObject))
			{
				_fullyVisibleMark =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "fully-visible-mark", this, 300000);
			}

			// A missing key counts as a new page view, as does the value 1. Any other value leaves
			// IsNewPageView unchanged rather than setting it to false.
			if (!reader.TryGetValue(ParameterIsNewPageView, out jsonObject) ||
			    (1 == jsonObject.IntegerObject))
			{
				IsNewPageView = true;
			}

			// A page view counter equal to exactly 1 marks the start of a new session. Other
			// counts do not clear the flag.
			if (reader.TryGetValue(ParameterPageViewCounter, out jsonObject) &&
			    (1L == jsonObject.IntegerObject))
			{
				IsNewSession = true;
			}

			// This runs after the check above and overrides it. If the new-page-view key is
			// absent, the first check sets true; then a new-view value of 0 turns it back to
			// false.
			if (reader.TryGetValue(ParameterNewView, out jsonObject))
			{
				IsView = true;
				IsNewPageView = (1L == jsonObject.IntegerObject);
			}

			if (reader.TryGetValue(ParameterJavaScriptErrorCount, out jsonObject))
			{
				_javaScriptErrorCount = GlimpseDetailsRecord.ValidateByte(jsonObject, "javascript-error-count", this);
			}

			// The error list is converted only when the value is a JSON array. The list is
			// assigned through the property even if conversion leaves it null.
			if (reader.TryGetValue(ParameterJavaScriptErrorData, out jsonObject) &&
			    jsonObject.IsArray)
			{
				List<GlimpseDetailsScriptErrorData> list = null;

				JsonObject.ConvertJsonObjectToList(jsonObject, ref list);

				ListJavaScriptErrors = list;
			}

			if (reader.TryGetValue(ParameterLargestContentfulPaintTime, out jsonObject))
			{
				LargestContentfulPaintTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "largest-contentful-paint", this, 300000);
			}

			if (reader.TryGetValue(ParameterLoadTime, out jsonObject))
			{
				_loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "load", this, 300000);
			}

			if (reader.TryGetValue(ParameterLongTaskTime, out jsonObject))
			{
				LongTaskTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "long-task", this, 300000);
			}

			if (reader.TryGetValue(ParameterPageAbort, out jsonObject) &&
			    (1L == jsonObject.IntegerObject))
			{
				IsPageAbort = true;
			}

			if (reader.TryGetValue(ParameterRedirectCount, out jsonObject))
			{
				_redirectCount = GlimpseDetailsRecord.ValidateByte(jsonObject, "redirect-count", this);
			}

			if (reader.TryGetValue(ParameterRedirectTime, out jsonObject))
			{
				_redirectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "redirect", this, 300000);
			}

			if (reader.TryGetValue(ParameterResponseTime, out jsonObject))
			{
				_responseTimeMSec = GlimpseDetailsRecord.ValidateTimingInt(jsonObject, "response", this);
			}

			if (reader.TryGetValue(ParameterSalesItems, out jsonObject))
			{
				_salesItems = GlimpseDetailsRecord.ValidateByte(jsonObject, "sales-items", this);
			}

			if (reader.TryGetValue(ParameterSalesRevenue, out jsonObject))
			{
				_salesRevenue = GlimpseDetailsRecord.ValidateFloatNullable(jsonObject, "sales-revenue", (IInvalidInput)this);
			}

			if (reader.TryGetValue(ParameterConversion, out jsonObject) &&
			    (1L == jsonObject.IntegerObject))
			{
				IsConversion = true;
			}

			if (reader.TryGetValue(ParameterPreRendered, out jsonObject) &&
			    (1L == jsonObject.IntegerObject))
			{
				IsPreRendered = true;
			}

			if (reader.TryGetValue(ParameterScreenHeight, out jsonObject))
			{
				_screenHeight = GlimpseDetailsRecord.ValidateScreenDimension(jsonObject, "height", (IInvalidInput)this);
			}

			if (reader.TryGetValue(ParameterScreenWidth, out jsonObject))
			{
				_screenWidth = GlimpseDetailsRecord.ValidateScreenDimension(jsonObject, "width", (IInvalidInput)this);
			}

			if (reader.TryGetValue(ParameterSslTime, out jsonObject))
			{
				_sslTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(jsonObject, "ssl", this);
			}

			if (reader.TryGetValue(ParameterStatusCode, out jsonObject))
			{
				// The status code is cast straight to ushort without going through a validator.
				_statusCode = (ushort)jsonObject.IntegerObject;
			}

			if (reader.TryGetValue(ParameterTimeOnPage, out jsonObject))
			{
				_timeOnPageMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "on-page", this, MaxTimingMSecSession);
			}

			if (reader.TryGetValue(ParameterTimeToInterative, out jsonObject))
			{
				_timeToInteractive =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "to-interactive", this, 300000);
			}

			if (reader.TryGetValue(ParameterTimeToUserActionMark, out jsonObject))
			{
				_timeToUserActionMark = GlimpseDetailsRecord.ValidateTimingInt(jsonObject, "time-to-user-action-mark", this);
			}

			if (reader.TryGetValue(ParameterTotalBlockingTime, out jsonObject))
			{
				TotalBlockingTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "total-blocking", this, 300000);
			}

			if (reader.TryGetValue(ParameterVisuallyCompleteTime, out jsonObject))
			{
				_visuallyCompleteTimeMSec =
					GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "visually-complete", this, 300000);
			}

			if (reader.TryGetValue(ParameterWaitTime, out jsonObject))
			{
				_waitTimeMSec = GlimpseDetailsRecord.ValidateTimingInt(jsonObject, "wait", this);
			}

			if (reader.TryGetValue(ParameterPageGroupToken, out jsonObject))
			{
				_pageGroupToken = jsonObject.StringObject;
			}

			if (reader.TryGetValue(ParameterVariationIndex, out jsonObject))
			{
				_variationToken = jsonObject.StringObject;
			}

			if (reader.TryGetValue(ParameterViewCount, out jsonObject))
			{
				_viewCount = GlimpseDetailsRecord.ValidateUShort(jsonObject, "view-count", this);
			}

			// Parses a version string of the form "v<major>.<minor>.<revision>". For "v12.3.40"
			// the 'v' is dropped, the split gives three parts, and the versions become 12, 3 and
			// 40.
			if (reader.TryGetValue("v", out jsonObject) &&
			    jsonObject.IsString)
			{
				var valueString = jsonObject.StringObject;

				// A string without the leading 'v', or one with other than three dot-separated
				// parts such as "v1.2", is ignored entirely.
				if (!string.IsNullOrEmpty(valueString) && valueString[0] == 'v')
				{
					valueString = valueString.Substring(1);

					var splitValue = valueString.Split(new[] {'.'});

					if (3 == splitValue.Length)
					{
						// Each part is parsed on its own as a byte. For "v1.2.300" the major and
						// minor are set, but the revision keeps its previous value because 300
						// does not fit in a byte.
						if (byte.TryParse(splitValue[0], out var majorValue))
						{
							JavascriptProviderMajorVersion = majorValue;
						}

						if (byte.TryParse(splitValue[1], out var minorValue))
						{
							JavascriptProviderMinorVersion = minorValue;
						}

						if (byte.TryParse(splitValue[2], out var revisionValue))
						{
							JavascriptProviderRevisionVersion = revisionValue;
						}
					}
				}
			}

			// Only integer or float entries become insight indicators, and both are passed as
			// FloatObject. The loop stops at the first entry AddInsightIndicatorByToken rejects,
			// so later entries in the dictionary's enumeration order are not added.
			if (reader.TryGetValue(ParameterInsightIndicators, out jsonObject) &&
			    jsonObject.IsDictionary)
			{
				var dictionaryObjects = jsonObject.DictionaryObject;

				var dictionaryObjectsCount = dictionaryObjects.Count;

				if (0 < dictionaryObjectsCount)
				{
					foreach (var keyValuePair in dictionaryObjects)
					{
						var objectValue = keyValuePair.Value;

						if (objectValue.IsInteger ||
						    objectValue.IsFloat)
						{
							if (!AddInsightIndicatorByToken(keyValuePair.Key, objectValue.FloatObject))
							{
								break;
							}
						}
					}
				}
			}

			// Tracepoints take only non-empty string values. As with the indicators, the first
			// rejected token ends the loop.
			if (reader.TryGetValue(ParameterInsightTracepoints, out jsonObject) &&
			    jsonObject.IsDictionary)
			{
				var dictionaryObjects = jsonObject.DictionaryObject;

				var dictionaryObjectsCount = dictionaryObjects.Count;

				if (0 < dictionaryObjectsCount)
				{
					string stringValue;

					foreach (var keyValuePair in dictionaryObjects)
					{
						var objectValue = keyValuePair.Value;

						if (objectValue.IsString)
						{
							stringValue = objectValue.StringObject;

							if (!string.IsNullOrEmpty(stringValue))
							{
								if (!AddInsightTracepointByToken(keyValuePair.Key, stringValue))
								{
									break;
								}
							}
						}
					}
				}
			}

			if (reader.TryGetValue(ParameterReferrer, out jsonObject))
			{
				_referrer = jsonObject.StringObject;
			}

			// Provider data is read only when the value is a dictionary that also holds the
			// internal-communication key. Each list is converted directly into its field by ref.
			if (reader.TryGetValue(ParameterGlimpseProvider, out jsonObject) &&
			    jsonObject.IsDictionary &&
			    jsonObject.DictionaryObject.ContainsKey(ParameterGlimpseProviderInternalCommunication))
			{
				if (jsonObject.DictionaryObject.TryGetValue(ParameterGlimpseProviderList, out var jsonObject2))
				{
					JsonObject.ConvertJsonObjectToList(jsonObject2, ref _listGlimpseProducts);
				}

				if (jsonObject.DictionaryObject.TryGetValue(ParameterGlimpseZoneList, out jsonObject2))
				{
					JsonObject.ConvertJsonObjectToList(jsonObject2, ref _listGlimpseZones);
				}

				if (jsonObject.DictionaryObject.TryGetValue(ParameterGlimpseAjaxList, out jsonObject2))
				{
					JsonObject.ConvertJsonObjectToList(jsonObject2, ref _listAjaxRecords);

					// The total is recalculated only when a new ajax list was converted, so it
					// follows the list just read.
					CalculateTotalAjaxMSec();
				}
			}

			// push parameters in this condition into the waterfall record instance

			if (reader.TryGetValue(ParameterWaterfall, out jsonObject) &&
			    jsonObject.IsDictionary &&
			    jsonObject.DictionaryObject.ContainsKey(ParameterWaterfallInternalCommunication))
			{
				// An existing waterfall is reused and read into again. Clear sets it to null, so
				// after a cleared read a fresh instance is created.
				if (null == _waterfall)
				{
					_waterfall = new GlimpseWebWaterfallRecord();
				}

				_waterfall.Read(jsonObject.DictionaryObject[ParameterWaterfallInternalCommunication]);
			}

			if (reader.TryGetValue(ParameterInteractionToNextPaint, out jsonObject))
			{
				InteractionToNextPaint = GlimpseDetailsRecord.ValidateTimingIntNullable(jsonObject, "interaction-next-paint", this, 300000);
			}

			// The click and cursor flags take BooleanObject as it is, so a present key can set
			// them to false as well as true.
			if (reader.TryGetValue(ParameterDeadClicks, out jsonObject))
			{
				HasDeadClick = jsonObject.BooleanObject;
			}

			if (reader.TryGetValue(ParameterErrorClicks, out jsonObject))
			{
				HasErrorClick = jsonObject.BooleanObject;
			}

			if (reader.TryGetValue(ParameterNetworkScore, out jsonObject))
			{
				UserNetworkScore = GlimpseDetailsRecord.ValidateByte(jsonObject, "network-score", this);
			}

			if (reader.TryGetValue(ParameterNumberOfRequests, out jsonObject))
			{
				NumberOfRequests = GlimpseDetailsRecord.ValidateUShort(jsonObject, "number-of-requests", this);
			}

			if (reader.TryGetValue(ParameterRageClicks, out jsonObject))
			{
				HasRageClick = jsonObject.BooleanObject;
			}

			if (reader.TryGetValue(ParameterHasThrashedCursor, out jsonObject))
			{
				HasThrashedCursor = jsonObject.BooleanObject;
			}
		}

		/// <summary>
		/// Returns the record's own fields to their defaults: numeric fields become 0, nullable
		/// values and collections become null, and the invalid-input flag is reset. _detailsRecord
		/// and _readFromJson are left as they are, so Read's id guards still see the old site, user
		/// and session ids.
		/// </summary>
		public void Clear()
		{
			HasInvalidInput = false;

			_aboveTheFoldMark = null;
			// Zeroing the bit flags clears whatever flags are packed in it in one step.
			_bitFlags = 0;
			_browserMajorVersion = 0;
			_browserTypeId = 0;
			_contentLoadTimeMSec = null;
			CumulativeLayoutShift = null;
			// Both the insight dictionaries and their by-token counterparts are dropped together,
			// so neither keeps entries the other no longer has.
			_dictionaryInsightIndicators = null;
			_dictionaryInsightIndicatorsByToken = null;
			_dictionaryInsightTracepoints = null;
			_dictionaryInsightTracepointsByToken = null;
			_dnsTimeMSec = null;
			_docCompleteTimeMSec = null;
			_domInteractiveTimeMSec = null;
			_domLoadedTimeMSec = null;
			_documentFileSize = null;
			_entryToLoadMSec = null;
			_engagementTimeMSec = null;
			_error = null;
			_exitToEntryMSec = null;
			_firstContentfulPaint = null;
			_firstInputDelay = null;
			_firstPaint = null;
			_firstEngagementTimeMSec = null;
			_fullConnectTimeMSec = null;
			_fullyLoadedMark = null;
			_fullyVisibleMark = null;
			InteractionToNextPaint = null;
			InpDebugInfo = null;
			LargestContentfulPaintTimeMSec = null;
			ListAdditionalKeys = null;
			_listAjaxRecords = null;
			_listGlimpseProducts = null;
			_listGlimpseZones = null;
			_listJavaScriptErrors = null;
			_javaScriptErrorCount = 0;
			_loadTimeMSec = null;
			LongTaskTimeMSec = null;
			JavascriptProviderMajorVersion = 0;
			JavascriptProviderMinorVersion = 0;
			_mobileBrandTypeId = 0;
			_mobileDeviceMajorVersion = null;
			_mobileDeviceTypeId = 0;
			UserNetworkScore = null;
			NumberOfRequests = null;
			_osTypeId = 0;
			_osMajorVersion = 0;
			_pageGroupToken = null;
			_pageGroupIndex = 0;
			_pageUrl = null;
			_pageUrlHashDJB2 = 0;
			_pageUrlHashMD5 = null;
			_pageViewId = 0;
			// The post type goes back to PostType.OnLoad, which is the default Read keeps when no
			// post-type key is present.
			_postType = PostType.OnLoad;
			_redirectCount = 0;
			_redirectTimeMSec = null;
			_referrer = null;
			_responseTimeMSec = 0;
			// The revision version is reset here, apart from the major and minor lines above, so
			// all three version parts are cleared.
			JavascriptProviderRevisionVersion = 0;
			_salesItems = 0;
			_salesRevenue = null;
			_screenHeight = 0;
			_screenWidth = 0;
			_sslTimeMSec = null;
			_statusCode = null;
			_timeOnPageMSec = null;
			_timeToInteractive = null;
			_timeToUserActionMark = null;
			_totalAjaxMSec = null;
			TotalBlockingTimeMSec = null;
			_userAgent = null;
			_userAgentHashDJB2 = 0;
			_userAgentHashSDBM = 0;
			_variationIndex = 0;
			_variationToken = null;
			_viewCount = 0;
			_visuallyCompleteTimeMSec = null;
			_waitTimeMSec = 0;
			// Dropping the waterfall means the next Read that has waterfall data builds a new
			// GlimpseWebWaterfallRecord instead of reading into the old one.
			_waterfall = null;
		}
	}
}
