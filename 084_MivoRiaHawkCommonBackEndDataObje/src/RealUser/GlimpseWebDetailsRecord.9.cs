/*
 * Fills a web page-view record with random test data, finds the first part of it that reports
 * invalid input, and reads single bit flags. Randomize clears the record, prepares _detailsRecord
 * and sets Version. It then assigns fields in a fixed order, with later fields nested under rising
 * version thresholds, so a block runs only when every outer threshold also passes. It calls
 * RandomizeBitFlagsOnly once Version is known, and the HasWaterfall and IsView values set there
 * later steer the waterfall and view-count steps. GetFirstInvalidInputData checks the record
 * itself, then its ajax, product, zone and script-error lists in that order, and GetFlag tests a
 * mask against _bitFlags.
 */
#region Using Statements

using System;
using System.Collections.Generic;
using System.Globalization;
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

#endregion // Using Statements

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{

	#region Class GlimpseWebDetailsRecord

	/// <summary>
	/// Glimpse WebAPI Information
	/// </summary>
	public partial class GlimpseWebDetailsRecord:
		BaseVersionedData,
		ICloneable,
		IComparable<GlimpseWebDetailsRecord>,
		IEquatable<GlimpseWebDetailsRecord>,
		IInvalidInput,
		IKey,
		IJsonReaderWriter,
		IJsonReader,
		IJsonWriter,
		IRandomize,
		IReportAggregationData,
		IReportDimensionData,
		IReportDimensionRegistered,
		IUserAgentData
	{
		#region IRandomize Members

		/// <summary>
		/// Values are drawn through parameters keyed by the Randomize* names.
		/// allowWaterfallAssignment can block the waterfall child, and useDetailsVersionAssignment
		/// takes the version from _detailsRecord instead of drawing one.
		/// </summary>
		public void Randomize(IDictionary<string, RandomizeParameter> parameters, Boolean allowWaterfallAssignment, Boolean useDetailsVersionAssignment)
		{
			// Clear runs first, so any field the version gates below skip is left as Clear set it
			// rather than holding an earlier value.
			Clear();

			// Must come before the next line and the id steps, which read and write
			// _detailsRecord.
			PrepareDetailsRecord();

			// The local copy of this version drives every gate below. For example, with
			// useDetailsVersionAssignment true and a details version of 12, blocks up to the
			// version > 11 level run.
			Version = useDetailsVersionAssignment ? _detailsRecord.Version : RandomizeUtility.RandomByte(parameters, RandomizeVersion);
			Byte version = Version;

			// Each id is drawn only when it reads zero, so a non-zero id already present is not
			// replaced.
			if (SiteId == 0) _detailsRecord.SiteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
			if (UserId == 0) _detailsRecord.UserId = RandomizeUtility.RandomLong(parameters, GlimpseDetailsRecord.RandomizeUserId);
			if (SessionId == 0) _detailsRecord.SessionId = RandomizeUtility.RandomInt(parameters, GlimpseDetailsRecord.RandomizeSessionId);

			// Post type is drawn only from version 4 up; below that it keeps its cleared value.
			if (version > 3) _postType = (PostType)RandomizeUtility.RandomInt(parameters, RandomizePostType);

			_pageViewId = RandomizeUtility.RandomUShort(parameters, RandomizePageViewId);
			// Flags are set here because Version is already assigned; HasWaterfall and IsView set
			// by this call are read further down.
			RandomizeBitFlagsOnly(parameters);

			_contentLoadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeContentLoadTimeMSec);
			// A zero draw becomes null, so zero is never stored as a measured time. The same rule
			// applies to most nullable timings and sizes below.
			if (0 == _contentLoadTimeMSec) _contentLoadTimeMSec = null;

			// DNS time, like wait and response time, keeps a zero draw instead of mapping it to
			// null.
			_dnsTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDnsTimeMSec);
			_fullConnectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeFullConnectTimeMSec);
			if (0 == _fullConnectTimeMSec) _fullConnectTimeMSec = null;

			// SSL time exists only when the HasSsl draw is true. A non-null value here later makes
			// PageUrl use https.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSsl))
			{
				_sslTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSslTimeMSec);
				if (0 == _sslTimeMSec) _sslTimeMSec = null;
			}
			else
			{
				_sslTimeMSec = null;
			}

			_waitTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeWaitTimeMSec);

			_loadTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeLoadTimeMSec);
			// For an unsigned draw, 0 >= x holds only at zero, so these checks act like the == 0
			// checks elsewhere.
			if (0 >= _loadTimeMSec) _loadTimeMSec = null;

			_domInteractiveTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDomInteractiveTimeMSec);
			if (0 == _domInteractiveTimeMSec) _domInteractiveTimeMSec = null;

			_domLoadedTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDomLoadedTimeMSec);
			if (0 == _domLoadedTimeMSec) _domLoadedTimeMSec = null;

			_docCompleteTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDocCompleteTimeMSec);
			if (0 >= _docCompleteTimeMSec) _docCompleteTimeMSec = null;

			_entryToLoadMSec = RandomizeUtility.RandomUShort(parameters, RandomizeEntryToLoadTimeMSec);
			if (0 >= _entryToLoadMSec) _entryToLoadMSec = null;

			_exitToEntryMSec = RandomizeUtility.RandomUShort(parameters, RandomizeExitToEntryTimeMSec);
			if (0 >= _exitToEntryMSec) _exitToEntryMSec = null;

			_responseTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeResponseTimeMSec);

			_redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);
			if (0 >= _redirectTimeMSec) _redirectTimeMSec = null;

			// With a redirect, both count and time are drawn; without one, count is 0 and time is
			// null, whatever was drawn just above.
			if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirect))
			{
				_redirectCount = RandomizeUtility.RandomByte(parameters, RandomizeRedirectCount);
				_redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);
				if (0 >= _redirectTimeMSec) _redirectTimeMSec = null;
			}
			else
			{
				_redirectCount = 0;
				_redirectTimeMSec = null;
			}

			_documentFileSize = RandomizeUtility.RandomUInt(parameters, RandomizeDocumentFileSize);
			if (0 == _documentFileSize) _documentFileSize = null;

			_javaScriptErrorCount = RandomizeUtility.RandomByte(parameters, RandomizeJavaScriptErrorCount);
			// The error list needs both a positive count and a version above 5. For example,
			// version 5 with count 3 keeps the count but sets the list to null.
			if (0 < _javaScriptErrorCount && version > 5) RandomizeUtility.RandomizeList(ref _listJavaScriptErrors, parameters, _javaScriptErrorCount, true); else _listJavaScriptErrors = null;

			_variationIndex = RandomizeUtility.RandomByte(parameters, RandomizeVariationIndex);
			// The token is the invariant decimal text of the index, so index 7 gives "7". The
			// page-group token below follows the same rule.
			_variationToken = _variationIndex.ToString(CultureInfo.InvariantCulture);

			_browserTypeId = RandomizeUtility.RandomByte(parameters, RandomizeBrowserTypeId);
			// Browser major version, sales revenue and screen width are each drawn only when their
			// paired value is positive; otherwise they keep their cleared values.
			if (0 < _browserTypeId) _browserMajorVersion = RandomizeUtility.RandomByte(parameters, RandomizeBrowserMajorVersion);

			_osTypeId = RandomizeUtility.RandomByte(parameters, RandomizeOSTypeId);

			_pageGroupIndex = RandomizeUtility.RandomByte(parameters, RandomizePageGroupIndex);
			_pageGroupToken = _pageGroupIndex.ToString(CultureInfo.InvariantCulture);

			_salesItems = RandomizeUtility.RandomByte(parameters, RandomizeSalesItems);
			if (0 < _salesItems) _salesRevenue = RandomizeUtility.RandomFloat(parameters, RandomizeSalesRevenue);

			_screenHeight = RandomizeUtility.RandomUShort(parameters, RandomizeScreenHeight);
			if (0 < _screenHeight) _screenWidth = RandomizeUtility.RandomUShort(parameters, RandomizeScreenWidth);

			PageUrl = String.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}",
				_sslTimeMSec != null ? "s" : String.Empty,
				RandomizeUtility.RandomString(parameters, RandomizePageUrlHost),
				RandomizeUtility.RandomString(parameters, RandomizePageUrlPath));

			// A user agent is set only from version 2 up.
			if (version > 1) UserAgent = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);

			_mobileBrandTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileBrandTypeId);
			_mobileDeviceMajorVersion = RandomizeUtility.RandomUShort(parameters, RandomizeMobileDeviceMajorVersion);
			_mobileDeviceTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileDeviceTypeId);

			// Both dictionaries get capacity 1 + 2 * count, so a count of 4 gives 9.
			Byte count = RandomizeUtility.RandomByte(parameters, RandomizeInsightIndicatorCount);
			if (0 < count)
			{
				_dictionaryInsightIndicators = new Dictionary<Int32, Double>(1 + 2 * count);
				_dictionaryInsightIndicatorsByToken = new Dictionary<String, Double>(1 + 2 * count);

				for (Byte index = 0; count > index; index++)
				{
					// Indicator values are drawn as doubles above version 28, and as floats
					// widened to Double otherwise.
					Double value = version > 28 ? RandomizeUtility.RandomDouble(parameters, RandomizeInsightIndicatorValue) : RandomizeUtility.RandomFloat(parameters, RandomizeInsightIndicatorValue);
					AddInsightIndicator(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), value, 30);
				}

				// After adding, the token dictionary is rebuilt from the id dictionary, keyed by
				// each id's invariant text, so id 42 maps to key "42" with the same value.
				foreach (KeyValuePair<Int32, Double> pair in _dictionaryInsightIndicators)
				{
					_dictionaryInsightIndicatorsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
				}
			}

			// Tracepoints follow the same two-dictionary pattern as indicators, with string
			// values.
			count = RandomizeUtility.RandomByte(parameters, RandomizeInsightTracepointCount);
			if (0 < count)
			{
				_dictionaryInsightTracepoints = new Dictionary<Int32, String>(1 + 2 * count);
				_dictionaryInsightTracepointsByToken = new Dictionary<String, String>(1 + 2 * count);

				for (Byte index = 0; count > index; index++)
				{
					AddInsightTracepoint(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomString(parameters, RandomizeInsightTracepointValue), 30);
				}

				foreach (KeyValuePair<Int32, String> pair in _dictionaryInsightTracepoints)
				{
					_dictionaryInsightTracepointsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
				}
			}

			// The gates nest. Version 9, for instance, fills products, zones and ajax records but
			// stops before visually complete time.
			if (version > 6)
			{
				RandomizeUtility.RandomizeList(ref _listGlimpseProducts, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseWebProductRecords), true);

				if (version > 7)
				{
					RandomizeUtility.RandomizeList(ref _listGlimpseZones, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseWebZones), true);

					if (version > 8)
					{
						RandomizeUtility.RandomizeList(ref _listAjaxRecords, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseAjaxRecords), true);

						if (version > 9)
						{
							_visuallyCompleteTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeVisuallyCompleteTimeMSec);

							if (version > 10)
							{
								// A waterfall child needs a version above 10, permission from the
								// caller and the HasWaterfall flag. Its Summary is set to this
								// record's _detailsRecord.
								if (allowWaterfallAssignment && HasWaterfall)
								{
									_waterfall = new GlimpseWebWaterfallRecord();
									_waterfall.Randomize(parameters, false);
									_waterfall.Summary = _detailsRecord;
								}

								if (version > 11)
								{
									_engagementTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeEngagementTimeMSec);
									if (0 >= _engagementTimeMSec) _engagementTimeMSec = null;

									_firstEngagementTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstEngagementTimeMSec);
									if (0 >= _firstEngagementTimeMSec) _firstEngagementTimeMSec = null;

									_timeOnPageMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOnPageMSec);
									if (0 >= _timeOnPageMSec) _timeOnPageMSec = null;

									if (version > 12)
									{
										// View count is random only for views; every other record
										// gets 1.
										if (IsView) _viewCount = RandomizeUtility.RandomUShort(parameters, RandomizeViewCount); else _viewCount = 1;

										if (version > 14)
										{
											_aboveTheFoldMark = RandomizeUtility.RandomInt(parameters, RandomizeAboveTheFoldMark);
											_firstContentfulPaint = RandomizeUtility.RandomInt(parameters, RandomizeFirstContentfulPaint);
											_firstPaint = RandomizeUtility.RandomInt(parameters, RandomizeFirstPaint);
											_fullyLoadedMark = RandomizeUtility.RandomInt(parameters, RandomizeFullyLoadedMark);
											_fullyVisibleMark = RandomizeUtility.RandomInt(parameters, RandomizeFullyVisibleMark);
											_timeToUserActionMark = RandomizeUtility.RandomInt(parameters, RandomizeTimeToUserActionMark);

											if (version > 16)
											{
												if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasError)) _error = (AvailableRealUserWebNetworkError)RandomizeUtility.RandomByte(parameters, RandomizeError);

												if (version > 17)
												{
													_statusCode = RandomizeUtility.RandomUShort(parameters, RandomizeStatusCode);

													if (version > 18)
													{
														_firstInputDelay = RandomizeUtility.RandomInt(parameters, RandomizeFirstInputDelay);

														if (version > 19)
														{
															_timeToInteractive = RandomizeUtility.RandomInt(parameters, RandomizeTimeToInteractive);

															if (version > 20)
															{
																// Runs after the ajax list was filled by the version
																// > 8 step, so the total reflects those records.
																CalculateTotalAjaxMSec();

																if (version > 21)
																{
																	// Math.Min(1, ...) caps the count at one, so a draw
																	// of 5 adds a single key and a draw of 0 or less
																	// adds none.
																	Int32 countAdditionalKeys = Math.Min(1, RandomizeUtility.RandomInt(parameters, RandomizeCountAdditionalKeys));

																	if (0 < countAdditionalKeys)
																	{
																		(Int64, Int64, Int64) keyRecordTuple = _detailsRecord.KeyRecordTuple;
																		ListAdditionalKeys = new List<(Int64, Int64, Int64)>(countAdditionalKeys);

																		for (Int32 index = 0; countAdditionalKeys > index; index++)
																		{
																			// The tuple is a value type, so each Add stores a
																			// copy of the details key with Item3 replaced by
																			// random timestamp ticks.
																			keyRecordTuple.Item3 = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp).Ticks;
																			ListAdditionalKeys.Add(keyRecordTuple);
																		}
																	}

																	if (version > 22)
																	{
																		// The four web-vital values are set only when the
																		// HasWebVitals draw is true.
																		if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasWebVitals))
																		{
																			CumulativeLayoutShift = RandomizeUtility.RandomFloat(parameters, RandomizeCumulativeLayoutShift);
																			LargestContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLargestContentfulPaintTimeMSec);
																			LongTaskTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLongTaskTimeMSec);
																			TotalBlockingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalBlockingTimeMSec);
																		}

																		if (version > 23)
																		{
																			JavascriptProviderMajorVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderMajorVersion);
																			JavascriptProviderMinorVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderMinorVersion);
																			JavascriptProviderRevisionVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderRevisionVersion);

																			if (version > 24)
																			{
																				InteractionToNextPaint = RandomizeUtility.RandomInt(parameters, RandomizeInteractionToNextPaint);

																				if (version > 25)
																				{
																					HasDeadClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasDeadClicks);
																					HasErrorClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorClicks);
																					NumberOfRequests = RandomizeUtility.RandomUShort(parameters, RandomizeNumberOfRequests);
																					HasRageClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasRageClicks);
																					HasThrashedCursor = RandomizeUtility.RandomBoolean(parameters, RandomizeHasThrashedCursor);

																					if (version > 26)
																					{
																						InpDebugInfo = RandomizeUtility.RandomString(parameters, RandomizeInpDebugInfo);

																						// The threshold jumps from above 26 to above 29, so
																						// versions 27 to 29 get debug info but no network
																						// score.
																						if (version > 29)
																						{
																							// The network score is drawn only when the
																							// HasNetworkScore draw is true.
																							if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkScore))
																								UserNetworkScore = RandomizeUtility.RandomByte(parameters, RandomizeNetworkScore);
																						}
																					}
																				}
																			}
																		}
																	}
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads Version, so the caller must set it before calling. Gates here use &gt;=. For
		/// example, version 10 sets StorePageUrl, StoreUserAgent, IsNewPageView and HasWaterfall,
		/// but not the four flags that need 13.
		/// </summary>
		public void RandomizeBitFlagsOnly(IDictionary<string, RandomizeParameter> parameters)
		{
			Byte version = Version;

			IsDirty = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDirty);
			IsBounce = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBounce);
			IsSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
			IsConversion = RandomizeUtility.RandomBoolean(parameters, RandomizeIsConversion);
			IsPreRendered = RandomizeUtility.RandomBoolean(parameters, RandomizeIsPreRendered);

			if (version >= 4)
			{
				StorePageUrl = RandomizeUtility.RandomBoolean(parameters, RandomizeStorePageUrl);
				StoreUserAgent = RandomizeUtility.RandomBoolean(parameters, RandomizeStoreUserAgent);

				if (version >= 5)
				{
					IsNewPageView = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNewPageView);

					if (version >= 10)
					{
						HasWaterfall = RandomizeUtility.RandomBoolean(parameters, RandomizeHasWaterfall);

						if (version >= 13)
						{
							IsPageAbort = RandomizeUtility.RandomBoolean(parameters, RandomizeIsPageAbort);
							IsSessionOriginator = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSessionOriginator);
							IsSessionTerminator = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSessionTerminator);
							IsView = RandomizeUtility.RandomBoolean(parameters, RandomizeIsView);
						}
					}
				}
			}

			// IsNewPageView is only assigned from version 5 up, so below that this check sees
			// whatever value it held before the call.
			if (IsNewPageView) IsNewSession = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNewSession);
		}

		/// <summary>
		/// Returns the record itself before any child. Each list is walked only when its count
		/// property is positive, and null comes back when nothing reports invalid input.
		/// </summary>
		public IInvalidInput GetFirstInvalidInputData()
		{
			if (HasInvalidInput) return this;

			if (0 < CountGlimpseAjaxRecords)
			{
				foreach (GlimpseAjaxRecord record in _listAjaxRecords)
				{
					if (record.HasInvalidInput) return record;
				}
			}

			if (0 < CountGlimpseProducts)
			{
				foreach (GlimpseWebProductRecord record in _listGlimpseProducts)
				{
					if (record.HasInvalidInput) return record;
				}
			}

			if (0 < CountGlimpseZones)
			{
				foreach (GlimpseWebZoneRecord record in _listGlimpseZones)
				{
					if (record.HasInvalidInput) return record;
				}
			}

			if (0 < JavaScriptErrorDataCount)
			{
				foreach (GlimpseDetailsScriptErrorData record in _listJavaScriptErrors)
				{
					if (record.HasInvalidInput) return record;
				}
			}

			return null;
		}

		public Boolean GetFlag(Flags flag)
		{
			// True when any bit of the mask is set in _bitFlags. For example, mask 4 with flags 6
			// gives 6 & 4 = 4, so the result is true; with flags 3, 3 & 4 = 0, so it is false.
			return 0U < (_bitFlags & (UInt32)flag);
		}

		#endregion
	}

#endregion // Class GlimpseWebDetailsRecord

}
