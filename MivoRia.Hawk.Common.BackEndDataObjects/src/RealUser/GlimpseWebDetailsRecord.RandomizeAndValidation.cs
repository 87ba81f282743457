/*
 * Fills a web details record with random test data and offers two read helpers over it: a search
 * for the first invalid input and a bit flag test. Randomize clears the record, prepares the inner
 * details record it shares identity and version with, and picks a version. It then assigns fields
 * in a fixed order, with nested version checks deciding how far the fill goes.
 * RandomizeBitFlagsOnly runs partway through and sets flags that later branches read, such as
 * HasWaterfall, IsView and IsNewPageView. GetFirstInvalidInputData checks this record first, then
 * its child lists in a fixed order.
 */
using System;
using System.Collections.Generic;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System.Globalization;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    /// <summary>
    /// The Web Details Record. It is used for all Web visitors.
    /// </summary>
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, IInvalidInput, IKey, IReportDimensionData, IReportAggregationData
    {

        /// <summary>Randomizes the specified parameters.</summary>
        /// <param name="parameters">The parameters.</param>
        /// <param name="allowWaterfallAssignment">if set to <c>true</c> [allow waterfall assignment].</param>
        /// <param name="useDetailsVersionAssignment">
        /// - true: use the Version assigned to the details record
        /// - false: randomize the details version.
        /// </param>
        public void Randomize(IDictionary<string, RandomizeParameter> parameters, bool allowWaterfallAssignment, bool useDetailsVersionAssignment)
        {
            // Clear runs before any field is assigned, and PrepareDetailsRecord follows it.
            // _detailsRecord is read on the very next statements, so it must be ready before the
            // version is chosen.
            Clear();
            PrepareDetailsRecord();

            // With useDetailsVersionAssignment false the version comes from the RandomizeVersion
            // parameter. With it true the version is copied from the inner details record, so both
            // share one version. Every version gate below reads this value.
            Version = !useDetailsVersionAssignment ?
                RandomizeUtility.RandomByte(parameters, RandomizeVersion) : _detailsRecord.Version;

            // The local copy drives all version gates. For example, v = 12 passes the checks up to
            // "11 < v", so engagement and time on page are assigned, but it stops before view
            // count, which needs v above 12.
            var v = Version;

            // Site, user and session ids are drawn only when they are still zero, so ids already
            // held by the details record are kept. The user id is tested through the UserId
            // property but written into _detailsRecord.
            if (0 == _detailsRecord.SiteId)
            {
                _detailsRecord.SiteId = RandomizeUtility.RandomInt(parameters, RandomizeSiteId);
            }
            if (0 == UserId)
            {
                _detailsRecord.UserId = RandomizeUtility.RandomLong(parameters, GlimpseDetailsRecord.RandomizeUserId);
            }
            if (0 == _detailsRecord.SessionId)
            {
                _detailsRecord.SessionId = RandomizeUtility.RandomInt(parameters, GlimpseDetailsRecord.RandomizeSessionId);
            }
            
            // The post type is assigned only from version 4. The random integer is cast straight
            // to the PostType enum.
            if(4 <= v)
            {
                _postType = (PostType)RandomizeUtility.RandomInt(parameters, RandomizePostType);
            }
            _pageViewId = RandomizeUtility.RandomUShort(parameters, RandomizePageViewId);
            // Bit flags are set here, before the later branches, because HasWaterfall is read by
            // the version 11 branch and IsView by the version 13 branch further down.
            RandomizeBitFlagsOnly(parameters);

            // Zero stands for "not measured" in many timing fields, so a random 0 is turned into
            // null. DNS, wait and response times get no such conversion and may stay 0.
            _contentLoadTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeContentLoadTimeMSec);
            if (0 == _contentLoadTimeMSec)
            {
                _contentLoadTimeMSec = null;
            }
            _dnsTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDnsTimeMSec);
            _fullConnectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeFullConnectTimeMSec);
            if (0 == _fullConnectTimeMSec)
            {
                _fullConnectTimeMSec = null;
            }
            // SSL time exists only when RandomizeHasSsl comes up true and is null otherwise.
            // Whether it is null later picks the URL scheme: https when it has a value, http when
            // it is null.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasSsl))
            {
                _sslTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeSslTimeMSec);
                if (0 == _sslTimeMSec)
                {
                    _sslTimeMSec = null;
                }
            }
            else
            {
                _sslTimeMSec = null;
            }
            _waitTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeWaitTimeMSec);
            _loadTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeLoadTimeMSec);
            if (0 >= _loadTimeMSec)
            {
                _loadTimeMSec = null;
            }
            _domInteractiveTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDomInteractiveTimeMSec);
            if (0 == _domInteractiveTimeMSec)
            {
                _domInteractiveTimeMSec = null;
            }
            _domLoadedTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDomLoadedTimeMSec);
            if (0 == _domLoadedTimeMSec)
            {
                _domLoadedTimeMSec = null;
            }
            _docCompleteTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeDocCompleteTimeMSec);
            if (0 >= _docCompleteTimeMSec)
            {
                _docCompleteTimeMSec = null;
            }
            _entryToLoadMSec = RandomizeUtility.RandomUShort(parameters, RandomizeEntryToLoadTimeMSec);
            if (_entryToLoadMSec <= 0)
            {
                _entryToLoadMSec = null;
            }
            _exitToEntryMSec = RandomizeUtility.RandomUShort(parameters, RandomizeExitToEntryTimeMSec);
            if (_exitToEntryMSec <= 0)
            {
                _exitToEntryMSec = null;
            }
            _responseTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeResponseTimeMSec);
            _redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);
            if (_redirectTimeMSec <= 0)
            {
                _redirectTimeMSec = null;
            }
            // Redirect count and redirect time go together. With a redirect, both are drawn and a
            // non-positive time becomes null. Without one, the count is 0 and the time is null.
            if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasRedirect))
            {
                _redirectCount = RandomizeUtility.RandomByte(parameters, RandomizeRedirectCount);
                _redirectTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeRedirectTimeMSec);
                if (_redirectTimeMSec <= 0)
                {
                    _redirectTimeMSec = null;
                }
            }
            else
            {
                _redirectCount = 0;
                _redirectTimeMSec = null;
            }
            _documentFileSize = RandomizeUtility.RandomUInt(parameters, RandomizeDocumentFileSize);
            if (0 >= _documentFileSize)
            {
                _documentFileSize = null;
            }
            // The count is drawn first and becomes the length of the error list. The list is
            // filled only when the count is positive and the version is 6 or higher. Otherwise the
            // list is null, even though a positive count may remain on versions up to 5.
            _javaScriptErrorCount = RandomizeUtility.RandomByte(parameters, RandomizeJavaScriptErrorCount);
            if (0 < _javaScriptErrorCount && 5 < v)
            {
                RandomizeUtility.RandomizeList(ref _listJavaScriptErrors, parameters, _javaScriptErrorCount, true);
            }
            else
            {
                _listJavaScriptErrors = null;
            }
            // Tokens are the invariant-culture decimal text of their index, so index 7 gives token
            // "7" regardless of the machine's culture.
            _variationIndex = RandomizeUtility.RandomByte(parameters, RandomizeVariationIndex);
            _variationToken = _variationIndex.ToString(CultureInfo.InvariantCulture);

            _browserTypeId = RandomizeUtility.RandomByte(parameters, RandomizeBrowserTypeId);
            // Dependent values are drawn only when their partner is positive: browser major
            // version needs a browser type, sales revenue needs sales items, and screen width
            // needs screen height.
            if (0 < _browserTypeId)
            {
                _browserMajorVersion = RandomizeUtility.RandomByte(parameters, RandomizeBrowserMajorVersion);
            }
            _osTypeId = RandomizeUtility.RandomByte(parameters, RandomizeOSTypeId);

            _pageGroupIndex = RandomizeUtility.RandomByte(parameters, RandomizePageGroupIndex);
            _pageGroupToken = _pageGroupIndex.ToString(CultureInfo.InvariantCulture);

            _salesItems = RandomizeUtility.RandomByte(parameters, RandomizeSalesItems);
            if (0 < _salesItems)
            {
                _salesRevenue = RandomizeUtility.RandomFloat(parameters, RandomizeSalesRevenue);
            }

            _screenHeight = RandomizeUtility.RandomUShort(parameters, RandomizeScreenHeight);
            if (0 < _screenHeight)
            {
                _screenWidth = RandomizeUtility.RandomUShort(parameters, RandomizeScreenWidth);
            }

            PageUrl = string.Format(CultureInfo.InvariantCulture, "http{0}://www.{1}.com/{2}",
                _sslTimeMSec != null ? "s" : string.Empty,
                RandomizeUtility.RandomString(parameters, RandomizePageUrlHost),
                RandomizeUtility.RandomString(parameters, RandomizePageUrlPath));

            // User agent is assigned only from version 2.
            if (1 < v)
            {
                UserAgent = RandomizeUtility.RandomString(parameters, RandomizeUserAgent);
            }
            // Mobile brand, device version and device type are drawn on every version.
            _mobileBrandTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileBrandTypeId);
            _mobileDeviceMajorVersion = RandomizeUtility.RandomUShort(parameters, RandomizeMobileDeviceMajorVersion);
            _mobileDeviceTypeId = RandomizeUtility.RandomByte(parameters, RandomizeMobileDeviceTypeId);

            // Dictionaries are sized 1 + 2 × count; for example, a count of 3 gives a capacity of
            // 7. After AddInsightIndicator fills the int-keyed dictionary, the token-keyed copy is
            // built from it. Each id's invariant decimal text becomes the key, and the indexer
            // overwrites rather than throws.
            var indicatorCount = RandomizeUtility.RandomByte(parameters, RandomizeInsightIndicatorCount);
            if (0 < indicatorCount)
            {
                _dictionaryInsightIndicators = new Dictionary<int, double>(1 + 2 * indicatorCount);
                _dictionaryInsightIndicatorsByToken = new Dictionary<string, double>(1 + 2 * indicatorCount);

                for (var i = 0; i < indicatorCount; ++i)
                {
                    // From version 29 indicator values are drawn as doubles. Older versions draw a
                    // float, which is widened to double when it is stored.
                    var indicatorValue = v > 28 ?
                        RandomizeUtility.RandomDouble(parameters, RandomizeInsightIndicatorValue) :
                        RandomizeUtility.RandomFloat(parameters, RandomizeInsightIndicatorValue);
                    AddInsightIndicator(RandomizeUtility.RandomInt(parameters, RandomizeInsightId),  indicatorValue);
                }
                foreach (var pair in _dictionaryInsightIndicators)
                {
                    _dictionaryInsightIndicatorsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
                }
            }
            // Tracepoints follow the same pattern as indicators and reuse indicatorCount and the
            // RandomizeInsightId parameter for their ids. Values are random strings, mirrored into
            // a token-keyed dictionary.
            indicatorCount = RandomizeUtility.RandomByte(parameters, RandomizeInsightTracepointCount);
            if (0 < indicatorCount)
            {
                _dictionaryInsightTracepoints = new Dictionary<int, string>(1 + 2 * indicatorCount);
                _dictionaryInsightTracepointsByToken = new Dictionary<string, string>(1 + 2 * indicatorCount);

                for (var i = 0; i < indicatorCount; ++i)
                {
                    AddInsightTracepoint(RandomizeUtility.RandomInt(parameters, RandomizeInsightId), RandomizeUtility.RandomString(parameters, RandomizeInsightTracepointValue));
                }
                foreach (var pair in _dictionaryInsightTracepoints)
                {
                    _dictionaryInsightTracepointsByToken[pair.Key.ToString(CultureInfo.InvariantCulture)] = pair.Value;
                }
            }
            // Later data is nested by version, and each level needs every lower one. Products
            // start at 7, zones at 8, Ajax records at 9, visually complete time at 10 and the
            // waterfall at 11. Engagement starts at 12, view count at 13, paint marks at 15, error
            // at 17, status code at 18, first input delay at 19 and time to interactive at 20.
            if(6 < v)
            {
                RandomizeUtility.RandomizeList(ref _listGlimpseProducts, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseWebProductRecords), true);
                if(7 < v)
                {
                    RandomizeUtility.RandomizeList(ref _listGlimpseZones, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseWebZones), true);
                    if (8 < v)
                    {
                        RandomizeUtility.RandomizeList(ref _listAjaxRecords, parameters, RandomizeUtility.RandomInt(parameters, RandomizeCountGlimpseAjaxRecords), true);
                        if (9 < v)
                        {
                            _visuallyCompleteTimeMSec = RandomizeUtility.RandomUShort(parameters, RandomizeVisuallyCompleteTimeMSec);

                            if (10 < v)
                            {
                                // A waterfall is built only when the caller allows it and
                                // HasWaterfall, set in RandomizeBitFlagsOnly, is true. Its Summary
                                // is pointed at this record's inner details record.
                                if (allowWaterfallAssignment && HasWaterfall) 
                                {
                                    _waterfall = new GlimpseWebWaterfallRecord();
                                    _waterfall.Randomize(parameters, false);
                                    _waterfall.Summary = _detailsRecord;
                                }

                                if(11 < v)
                                {
                                    // Engagement, first engagement and time on page all turn a
                                    // non-positive random value into null.
                                    _engagementTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeEngagementTimeMSec);
                                    if(0 >= _engagementTimeMSec)
                                    {
                                        _engagementTimeMSec = null;
                                    }

                                    _firstEngagementTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeFirstEngagementTimeMSec);
                                    if (0 >= _firstEngagementTimeMSec)
                                    {
                                        _firstEngagementTimeMSec = null;
                                    }

                                    _timeOnPageMSec = RandomizeUtility.RandomInt(parameters, RandomizeTimeOnPageMSec);
                                    if (0 >= _timeOnPageMSec)
                                    {
                                        _timeOnPageMSec = null;
                                    }

                                    if (12 < v)
                                    {
                                        // Only records flagged as views get a random view count.
                                        // Every other record counts as exactly one view.
                                        if (IsView)
                                        {
                                            _viewCount = RandomizeUtility.RandomUShort(parameters, RandomizeViewCount);
                                        }
                                        else
                                        {
                                            _viewCount = 1;
                                        }

                                        if(14 < v)
                                        {
                                            // From version 15 the paint and mark timings are
                                            // assigned as drawn, with no zero-to-null conversion.
                                            _aboveTheFoldMark = RandomizeUtility.RandomInt(parameters, RandomizeAboveTheFoldMark);
                                            _firstContentfulPaint = RandomizeUtility.RandomInt(parameters, RandomizeFirstContentfulPaint);
                                            _firstPaint = RandomizeUtility.RandomInt(parameters, RandomizeFirstPaint);
                                            _fullyLoadedMark = RandomizeUtility.RandomInt(parameters, RandomizeFullyLoadedMark);
                                            _fullyVisibleMark = RandomizeUtility.RandomInt(parameters, RandomizeFullyVisibleMark);
                                            _timeToUserActionMark = RandomizeUtility.RandomInt(parameters, RandomizeTimeToUserActionMark);

                                            if(16 < v)
                                            {
                                                // An error is assigned only when RandomizeHasError
                                                // comes up true. The random byte is cast straight to
                                                // the error enum.
                                                if(RandomizeUtility.RandomBoolean(parameters, RandomizeHasError))
                                                {
                                                    _error = (AvailableRealUserWebNetworkError)RandomizeUtility.RandomByte(parameters, RandomizeError);
                                                }

                                                if(17 < v)
                                                {
                                                    _statusCode = RandomizeUtility.RandomUShort(parameters, RandomizeStatusCode);

                                                    if(18 < v)
                                                    {
                                                        _firstInputDelay = RandomizeUtility.RandomInt(parameters, RandomizeFirstInputDelay);

                                                        if(19 < v)
                                                        {
                                                            _timeToInteractive = RandomizeUtility.RandomInt(parameters, RandomizeTimeToInteractive);

                                                            if(20 < v)
                                                            {
                                                                // From version 21 the total Ajax time is calculated.
                                                                // This runs after the Ajax list was randomized at
                                                                // version 9, so that list is already in place.
                                                                CalculateTotalAjaxMSec();

                                                                if(21 < v)
                                                                {
                                                                    // Math.Min(1, …) caps the count at one. A random 4
                                                                    // gives 1, while 0 or a negative draw fails the
                                                                    // positive check, so no list is created. The added
                                                                    // key takes its first two items from the details
                                                                    // record's key tuple, and Item3 is replaced by the
                                                                    // ticks of a random timestamp.
                                                                    var count = Math.Min(1, RandomizeUtility.RandomInt(parameters, RandomizeCountAdditionalKeys));
                                                                    if(0 < count)
                                                                    {
                                                                        var tuple = _detailsRecord.KeyRecordTuple;
                                                                        ListAdditionalKeys = new List<(long, long, long)>(count);
                                                                        for(var i = 0; i < count; ++i)
                                                                        {
                                                                            tuple.Item3 = RandomizeUtility.RandomDateTime(parameters, RandomizeTimestamp).Ticks;
                                                                            ListAdditionalKeys.Add(tuple);
                                                                        }
                                                                    }

                                                                    if (22 < v)
                                                                    {
                                                                        // The four web vitals values are set together, and
                                                                        // only when RandomizeHasWebVitals comes up true.
                                                                        if (RandomizeUtility.RandomBoolean(parameters, RandomizeHasWebVitals))
                                                                        {
                                                                            CumulativeLayoutShift = RandomizeUtility.RandomFloat(parameters, RandomizeCumulativeLayoutShift);
                                                                            LargestContentfulPaintTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLargestContentfulPaintTimeMSec);
                                                                            LongTaskTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeLongTaskTimeMSec);
                                                                            TotalBlockingTimeMSec = RandomizeUtility.RandomInt(parameters, RandomizeTotalBlockingTimeMSec);
                                                                        }

                                                                        if(23 < v)
                                                                        {
                                                                            // From version 24 the JavaScript provider's major,
                                                                            // minor and revision numbers are each drawn as a
                                                                            // byte.
                                                                            JavascriptProviderMajorVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderMajorVersion);
                                                                            JavascriptProviderMinorVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderMinorVersion);
                                                                            JavascriptProviderRevisionVersion = RandomizeUtility.RandomByte(parameters, RandomizeJavascriptProviderRevisionVersion);

                                                                            if(24 < v)
                                                                            {
                                                                                InteractionToNextPaint = RandomizeUtility.RandomInt(parameters, RandomizeInteractionToNextPaint);

                                                                                if(25 < v)
                                                                                {
                                                                                    // From version 26 the click and cursor flags and the
                                                                                    // request count are drawn. From version 27 the INP
                                                                                    // debug text follows.
                                                                                    HasDeadClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasDeadClicks);
                                                                                    HasErrorClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasErrorClicks);
                                                                                    NumberOfRequests = RandomizeUtility.RandomUShort(parameters, RandomizeNumberOfRequests);
                                                                                    HasRageClick = RandomizeUtility.RandomBoolean(parameters, RandomizeHasRageClicks);
                                                                                    HasThrashedCursor = RandomizeUtility.RandomBoolean(parameters, RandomizeHasThrashedCursor);
                                                                                    
                                                                                    if(26 < v)
                                                                                    {
                                                                                        InpDebugInfo = RandomizeUtility.RandomString(parameters, RandomizeInpDebugInfo);

                                                                                        // The network score needs version 30 or higher and a
                                                                                        // true RandomizeHasNetworkScore draw. It sits inside
                                                                                        // the version 27 branch, so both gates apply.
                                                                                        if(29 < v && RandomizeUtility.RandomBoolean(parameters, RandomizeHasNetworkScore))
                                                                                        {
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

        /// <summary>Randomizes the bit flags only.</summary>
        /// <param name="parameters">The parameters.</param>
        public void RandomizeBitFlagsOnly(IDictionary<string, RandomizeParameter> parameters)
        {
            // Uses the record's current Version. Inside Randomize this is the version just chosen.
            // Called on its own, it uses whatever version the record already holds.
            var v = Version;

            // These five flags are drawn on every version.
            IsDirty = RandomizeUtility.RandomBoolean(parameters, RandomizeIsDirty);
            IsBounce = RandomizeUtility.RandomBoolean(parameters, RandomizeIsBounce);
            IsSsl = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSsl);
            IsConversion = RandomizeUtility.RandomBoolean(parameters, RandomizeIsConversion);
            IsPreRendered = RandomizeUtility.RandomBoolean(parameters, RandomizeIsPreRendered);

            // Gates here use "<=", so the store flags start at 4, IsNewPageView at 5, HasWaterfall
            // at 10, and page abort, session and view flags at 13. These match where Randomize
            // reads HasWaterfall (v above 10) and IsView (v above 12).
            if (4 <= v)
            {
                StorePageUrl =RandomizeUtility.RandomBoolean(parameters,  RandomizeStorePageUrl);
                StoreUserAgent = RandomizeUtility.RandomBoolean(parameters, RandomizeStoreUserAgent);

                if(5 <= v)
                {
                    IsNewPageView = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNewPageView);

                    if(10 <= v)
                    {
                        HasWaterfall = RandomizeUtility.RandomBoolean(parameters, RandomizeHasWaterfall);

                        if (13 <= v)
                        {
                            IsPageAbort = RandomizeUtility.RandomBoolean(parameters, RandomizeIsPageAbort);
                            IsSessionOriginator = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSessionOriginator);
                            IsSessionTerminator = RandomizeUtility.RandomBoolean(parameters, RandomizeIsSessionTerminator);
                            IsView = RandomizeUtility.RandomBoolean(parameters, RandomizeIsView);
                        }
                    }
                }
            }
            // IsNewSession is drawn only for a new page view. Otherwise it is not assigned here
            // and keeps its current value.
            if (IsNewPageView)
            {
                IsNewSession = RandomizeUtility.RandomBoolean(parameters, RandomizeIsNewSession);
            }
        }

        /// <summary>Gets the first invalid input data that is associated with this instance (including children).
        /// 
        /// <para>If the data has been validated, we recommend you invoke the boolean, "HasInvalidInput". 
        /// This method assumes the data has already been validated and is fairly efficient. 
        /// The method returns the first instance of the object associated with the invalid data 
        /// (which may be the current instance or one of the children if the instance is an aggregation
        /// that contains more data).
        /// </para>
        /// </summary>
        /// <returns></returns>
        public IInvalidInput GetFirstInvalidInputData()
        {
            // The record's own invalid state is reported before any child's, so a record that is
            // itself invalid returns itself.
            if(HasInvalidInput)
            {
                return this;
            }
            // Child lists are walked only when their count is positive, in the order Ajax records,
            // products, zones, JavaScript errors. The first child whose HasInvalidInput is true is
            // returned, and null means nothing is invalid.
            if(0 < CountGlimpseAjaxRecords)
            {
                foreach(var ajax in _listAjaxRecords)
                {
                    if(ajax.HasInvalidInput)
                    {
                        return ajax;
                    }
                }
            }
            if (0 < CountGlimpseProducts)
            {
                foreach (var product in _listGlimpseProducts)
                {
                    if (product.HasInvalidInput)
                    {
                        return product;
                    }
                }
            }
            if (0 < CountGlimpseZones)
            {
                foreach (var zone in _listGlimpseZones)
                {
                    if (zone.HasInvalidInput)
                    {
                        return zone;
                    }
                }
            }
            if (0 < JavaScriptErrorDataCount)
            {
                foreach (var js in _listJavaScriptErrors)
                {
                    if (js.HasInvalidInput)
                    {
                        return js;
                    }
                }
            }
            return null;
        }

        /// <summary>Gets the value of a specified flag.</summary>
        /// <param name="flag">The flag.</param>
        /// <returns></returns>
        public bool GetFlag(Flags flag)
        {
            // Masks _bitFlags with the flag's bits, and any remaining set bit gives true. For
            // example, _bitFlags 0b0110 with a flag of 0b0100 gives 4, so true. A flag combining
            // several bits is true when at least one of them is set.
            return 0 < (_bitFlags & (uint)flag);
        }
    }
}
