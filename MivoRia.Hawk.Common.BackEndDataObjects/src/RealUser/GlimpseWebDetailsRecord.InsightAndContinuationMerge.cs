/*
 * Keeps a page-view record consistent as its data arrives in pieces. It controls whether page URL
 * and user-agent strings are kept or only their hashes. It turns token-keyed insight indicators
 * and tracepoints into site-specific integer ids, capped by package limits. It merges a
 * continuation record into a page view, field by field, and can split a new page view into two
 * records that this merge can recombine. Shared state is the bit-flag word, the nullable timing
 * fields and the owned lists and dictionaries. The flag word can also be read or rewritten in
 * place inside a serialized stream, with its width chosen by format version.
 */
using MivoRia.Common.Core.IO;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, System.ICloneable, System.IComparable<GlimpseWebDetailsRecord>, System.IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, MivoRia.Common.Core.Randomize.IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        /// <summary>
        /// Clears the page-URL and user-agent store flags on this record, the message and URL store
        /// flags on every script error, and the URL store flag on every AJAX record. A null list
        /// counts as empty.
        /// </summary>
        public void ResetStorePageUrlUserAgentFlags()
        {
            SetFlag(Flags.StorePageUrl | Flags.StoreUserAgent, false);

            int countScriptErrors = _listJavaScriptErrors?.Count ?? 0;
            for (int i = 0; i < countScriptErrors; i++)
            {
                _listJavaScriptErrors[i].SetFlag(GlimpseDetailsScriptErrorData.Flags.StoreMessage | GlimpseDetailsScriptErrorData.Flags.StoreUrl, false);
            }

            int countAjaxRecords = _listAjaxRecords?.Count ?? 0;
            for (int i = 0; i < countAjaxRecords; i++)
            {
                _listAjaxRecords[i].SetFlags(GlimpseAjaxRecord.Flags.StoreUrl, false);
            }
        }

        /// <summary>
        /// Turns store flags on but never off: a flag is set only when the matching hash is
        /// positive, so a record with no computed hash keeps its current flag. Only script errors
        /// are told to store strings here; AJAX records are left as they are.
        /// </summary>
        public void StoreStrings()
        {
            if (0 < _pageUrlHashDJB2)
            {
                SetFlag(Flags.StorePageUrl, true);
            }

            // Records newer than version 13 test the DJB2 user-agent hash; older ones test the
            // SDBM hash.
            if (Version > 13 ? 0 < _userAgentHashDJB2 : 0 < _userAgentHashSDBM)
            {
                SetFlag(Flags.StoreUserAgent, true);
            }
            int countScriptErrors = _listJavaScriptErrors?.Count ?? 0; ;
            for (int i = 0; i < countScriptErrors; i++)
            {
                _listJavaScriptErrors[i].StoreStrings();
            }
        }

        /// <summary>
        /// Resolves the token-keyed insight entries gathered by AddInsightIndicatorByToken and
        /// AddInsightTracepointByToken into the integer-keyed dictionaries, using the site to map
        /// each token to an id. A null package returns at once, so script-error URLs are not
        /// refreshed either.
        /// </summary>
        public void ApplyInsight(FeederGlimpseSite site, FeederGlimpseSitePackage package)
        {
            if (package == null)
            {
                return;
            }

            int indexId;
            if (_dictionaryInsightIndicatorsByToken != null)
            {
                var limit = package.MaxIndicators;
                foreach (var keyValuePair in _dictionaryInsightIndicatorsByToken)
                {
                    // Tokens the site does not know are skipped without counting toward the limit.
                    if (site.TryGetInsightIndicatorId(keyValuePair.Key, out indexId))
                    {
                        // Stops at the first refusal, because once the dictionary is at the
                        // package limit every further add is refused as well.
                        if (!AddInsightIndicator(indexId, keyValuePair.Value, limit))
                        {
                            break;
                        }
                    }
                }
            }
            if (_dictionaryInsightTracepointsByToken != null)
            {
                var limit = package.MaxTracepoints;
                foreach (var keyValuePair in _dictionaryInsightTracepointsByToken)
                {
                    if (site.TryGetInsightTracepointId(keyValuePair.Key, out indexId))
                    {
                        if (!AddInsightTracepoint(indexId, keyValuePair.Value, limit))
                        {
                            break;
                        }
                    }
                }
            }

            // Re-prepares each script error URL with this site's context once the insight data has
            // been applied.
            UpdateScriptErrorsToPreventTruncatedUrls(site);
        }

        /// <summary>
        /// Adds or overwrites an entry only while the dictionary holds fewer than the maximum. With
        /// max 30 and 29 entries, the 30th add succeeds and the next returns false. At the limit,
        /// even an id already present is not updated.
        /// </summary>
        public bool AddInsightIndicator(int id, double value, byte maxInsightIndicators = 30)
        {
            if (_dictionaryInsightIndicators == null)
            {
                _dictionaryInsightIndicators = new Dictionary<int, double>();
            }

            var add = _dictionaryInsightIndicators.Count < maxInsightIndicators;
            if (add)
            {
                _dictionaryInsightIndicators[id] = value;
            }

            return add;
        }

        /// <summary>
        /// Has a fixed cap of 30 tokens. The package-specific limit is applied later, when
        /// ApplyInsight copies these entries into the integer-keyed dictionary.
        /// </summary>
        public bool AddInsightIndicatorByToken(string id, double value)
        {
            if (_dictionaryInsightIndicatorsByToken == null)
            {
                _dictionaryInsightIndicatorsByToken = new Dictionary<string, double>();
            }

            var add = _dictionaryInsightIndicatorsByToken.Count < 30;
            if (add)
            {
                _dictionaryInsightIndicatorsByToken[id] = value;
            }

            return add;
        }

        /// <summary>
        /// Same cap rule as AddInsightIndicator. The stored text is trimmed, cut to 255 characters
        /// and trimmed again, so it can end up shorter than 255. A 300-character value whose 255th
        /// character is a space becomes 254 characters.
        /// </summary>
        public bool AddInsightTracepoint(int id, string value, byte maxInsightTracepoints = 30)
        {
            if (_dictionaryInsightTracepoints == null)
            {
                _dictionaryInsightTracepoints = new Dictionary<int, string>();
            }

            var add = _dictionaryInsightTracepoints.Count < maxInsightTracepoints;
            if (add)
            {
                value = value.Trim();
                if (value.Length > 255)
                {
                    value = value.Substring(0, 255).Trim();
                }

                _dictionaryInsightTracepoints[id] = value;
            }

            return add;
        }

        /// <summary>
        /// Token-keyed form of AddInsightTracepoint, with the fixed cap of 30 and the same
        /// trim-and-cut rule.
        /// </summary>
        public bool AddInsightTracepointByToken(string id, string value)
        {
            if (_dictionaryInsightTracepointsByToken == null)
            {
                _dictionaryInsightTracepointsByToken = new Dictionary<string, string>();
            }

            var add = _dictionaryInsightTracepointsByToken.Count < 30;
            if (add)
            {
                value = value.Trim();
                if (value.Length > 255)
                {
                    value = value.Substring(0, 255).Trim();
                }

                _dictionaryInsightTracepointsByToken[id] = value;
            }

            return add;
        }

        public void SetPageUrl(string url, FeederGlimpseSite site = null)
        {
            _referrer = url;
            IsSsl = !string.IsNullOrEmpty(_referrer) && _referrer.StartsWith("https://");
            if (_sslTimeMSec.HasValue && !IsSsl)
            {
                _sslTimeMSec = null;
            }
            // Version 1 records use the MD5 hash; later versions use the DJB2 hash, prepared with
            // site context and a length argument of 1000.
            if (Version > 1)
            {
                _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_referrer, site, out _pageUrlHashDJB2, 1000);
            }
            else
            {
                _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashMD5(_referrer, out _pageUrlHashMD5);
            }
        }

        /// <summary>
        /// Replaces only _pageUrl. It does not touch the hash, _referrer or IsSsl.
        /// </summary>
        public void RestorePageUrl(string url)
        {
            _pageUrl = url;
        }

        /// <summary>
        /// Folds a later beacon of the same page view into this record. If the incoming record is a
        /// new page view and this one is not, the roles swap: the merged result ends up in the
        /// record argument, not in this object, so the caller must keep whichever record started
        /// the page view.
        /// </summary>
        public void MergeContinuationRecord(GlimpseWebDetailsRecord record, bool addKey = false)
        {
            if (record.IsNewPageView && !IsNewPageView)
            {
                // The mask keeps every bit of this record's flags except bit 0 when passing them
                // to the new page view. The URL and user agent are then copied over before the
                // recursive merge.
                record._bitFlags |= (_bitFlags & 4294967294);
                record._pageUrlHashDJB2 = _pageUrlHashDJB2;
                record._pageUrl = _pageUrl;
                record._userAgentHashDJB2 = _userAgentHashDJB2;
                record._userAgent = _userAgent;
                // The recursion ends after one level, because in the inner call the argument is
                // this non-new-page-view record, so the else branch runs.
                record.MergeContinuationRecord(this, addKey);
            }
            else
            {
                if (addKey)
                {
                    // When null, this record adopts the other record's list by reference, so both
                    // records share one list object.
                    if (ListAdditionalKeys == null)
                    {
                        ListAdditionalKeys = record.ListAdditionalKeys ?? new List<(long recordId, long visitorRecordId, long ipAddressRecordId)>(1);
                    }

                    // A key is added only while the list is empty, so this path never adds more
                    // than one key.
                    if (ListAdditionalKeys.Count < 1)
                    {
                        ListAdditionalKeys.Add(record.DetailsRecord.KeyRecordTuple);
                    }
                }

                // Bits 0, 6 and 7 of the incoming flags are not OR-ed into this record. All other
                // set bits accumulate, and no bit is ever cleared here.
                const uint flagsToRemove = 193u;

                // For nullable fields, the incoming value wins whenever it has one, and null keeps
                // the existing value. The counts below treat zero as absent, and the response and
                // wait times treat any non-positive value as absent.
                _aboveTheFoldMark = record._aboveTheFoldMark ?? _aboveTheFoldMark;
                _bitFlags |= (record._bitFlags & ~flagsToRemove);
                _contentLoadTimeMSec = record._contentLoadTimeMSec ?? _contentLoadTimeMSec;
                CumulativeLayoutShift = record.CumulativeLayoutShift ?? CumulativeLayoutShift;
                _dnsTimeMSec = record._dnsTimeMSec ?? _dnsTimeMSec;
                _docCompleteTimeMSec = record._docCompleteTimeMSec ?? _docCompleteTimeMSec;
                _domInteractiveTimeMSec = record._domInteractiveTimeMSec ?? _domInteractiveTimeMSec;
                _domLoadedTimeMSec = record._domLoadedTimeMSec ?? _domLoadedTimeMSec;
                _documentFileSize = record._documentFileSize ?? _documentFileSize;
                _engagementTimeMSec = record._engagementTimeMSec ?? _engagementTimeMSec;
                _entryToLoadMSec = record._entryToLoadMSec ?? _entryToLoadMSec;
                _exitToEntryMSec = record._exitToEntryMSec ?? _exitToEntryMSec;
                _firstContentfulPaint = record._firstContentfulPaint ?? _firstContentfulPaint;
                _firstInputDelay = record._firstInputDelay ?? _firstInputDelay;
                _firstPaint = record._firstPaint ?? _firstPaint;
                _firstEngagementTimeMSec = record._firstEngagementTimeMSec ?? _firstEngagementTimeMSec;
                _fullConnectTimeMSec = record._fullConnectTimeMSec ?? _fullConnectTimeMSec;
                _fullyLoadedMark = record._fullyLoadedMark ?? _fullyLoadedMark;
                _fullyVisibleMark = record._fullyVisibleMark ?? _fullyVisibleMark;
                InteractionToNextPaint = record.InteractionToNextPaint ?? InteractionToNextPaint;
                InpDebugInfo = record.InpDebugInfo ?? InpDebugInfo;
                _javaScriptErrorCount = record._javaScriptErrorCount != 0 ? record._javaScriptErrorCount : _javaScriptErrorCount;
                LargestContentfulPaintTimeMSec = record.LargestContentfulPaintTimeMSec ?? LargestContentfulPaintTimeMSec;
                _loadTimeMSec = record._loadTimeMSec ?? _loadTimeMSec;
                LongTaskTimeMSec = record.LongTaskTimeMSec ?? LongTaskTimeMSec;
                NumberOfRequests = record.NumberOfRequests ?? NumberOfRequests;
                UserNetworkScore = record.UserNetworkScore ?? UserNetworkScore;
                _redirectCount = record._redirectCount != 0 ? record._redirectCount : _redirectCount;
                _redirectTimeMSec = record._redirectTimeMSec ?? _redirectTimeMSec;
                _responseTimeMSec = record._responseTimeMSec > 0 ? record._responseTimeMSec : _responseTimeMSec;
                // Sales add up instead of overriding. For revenue: 10 plus null gives 10, null
                // plus 5 gives 5, and null plus null stays null.
                _salesItems += record._salesItems;
                _salesRevenue = _salesRevenue != null ? _salesRevenue + (record._salesRevenue ?? 0) : record._salesRevenue;
                _sslTimeMSec = record._sslTimeMSec ?? _sslTimeMSec;
                _timeToInteractive = record._timeToInteractive ?? _timeToInteractive;
                _timeOnPageMSec = record._timeOnPageMSec ?? _timeOnPageMSec;
                _timeToUserActionMark = record._timeToUserActionMark ?? _timeToUserActionMark;
                TotalBlockingTimeMSec = record.TotalBlockingTimeMSec ?? TotalBlockingTimeMSec;
                _visuallyCompleteTimeMSec = record._visuallyCompleteTimeMSec ?? _visuallyCompleteTimeMSec;
                _waitTimeMSec = record._waitTimeMSec > 0 ? record._waitTimeMSec : _waitTimeMSec;

                // Provider version components are taken from the incoming record only when all
                // three of this record's components are zero or less.
                if (JavascriptProviderMajorVersion <= 0 && JavascriptProviderMinorVersion <= 0 && JavascriptProviderRevisionVersion <= 0)
                {
                    JavascriptProviderMajorVersion = record.JavascriptProviderMajorVersion;
                    JavascriptProviderMinorVersion = record.JavascriptProviderMinorVersion;
                    JavascriptProviderRevisionVersion = record.JavascriptProviderRevisionVersion;
                }

                // If this record has no dictionary, it adopts the incoming one by reference.
                // Otherwise incoming entries overwrite same-id values without any cap, so the
                // merged count can exceed a package limit.
                if (_dictionaryInsightIndicators == null)
                {
                    _dictionaryInsightIndicators = record._dictionaryInsightIndicators;
                }
                else
                {
                    byte count = record.CountInsightIndicators;
                    if (0 < count)
                    {
                        foreach (KeyValuePair<int, double> keyValuePair in record._dictionaryInsightIndicators)
                        {
                            _dictionaryInsightIndicators[keyValuePair.Key] = keyValuePair.Value;
                        }
                    }
                }

                if (_dictionaryInsightTracepoints == null)
                {
                    _dictionaryInsightTracepoints = record._dictionaryInsightTracepoints;
                }
                else
                {
                    byte count = record.CountInsightTracepoints;
                    if (0 < count)
                    {
                        foreach (KeyValuePair<int, string> keyValuePair in record._dictionaryInsightTracepoints)
                        {
                            _dictionaryInsightTracepoints[keyValuePair.Key] = keyValuePair.Value;
                        }
                    }
                }

                // Page group and variation are filled in only when still zero; an existing
                // non-zero value is kept.
                if (_pageGroupIndex == 0)
                {
                    _pageGroupIndex = record._pageGroupIndex;
                }

                if (_variationIndex == 0)
                {
                    _variationIndex = record._variationIndex;
                }

                // The post type always follows the incoming record.
                _postType = record.PostTypeValue;

                MergeContinuationJavascriptErrors(record);
                MergeContinuationRecordProducts(record);
                MergeContinuationRecordZones(record);
                MergeContinuationRecordAjaxRequests(record);

                // The total is reset first because CalculateTotalAjaxMSec only computes when the
                // value is null. The AJAX list has just changed, so the old sum would be stale.
                _totalAjaxMSec = null;
                CalculateTotalAjaxMSec();

                if (_waterfall == null)
                {
                    _waterfall = record._waterfall;
                }
                else if (record._waterfall != null)
                {
                    _waterfall.MergeContinuationRecord(record._waterfall);
                }

                // The logger timestamp keeps the later of the two.
                if (LoggerTimestamp < record.LoggerTimestamp)
                {
                    LoggerTimestamp = record.LoggerTimestamp;
                }
            }
        }

        /// <summary>
        /// Merges AJAX entries by URL hash: a matching entry aggregates the incoming one, and an
        /// unmatched one is appended by reference. Existing entries must have distinct hashes, or
        /// ToDictionary throws. Appended entries are not added to the lookup, so two incoming
        /// entries with the same hash are both appended.
        /// </summary>
        private void MergeContinuationRecordAjaxRequests(GlimpseWebDetailsRecord record)
        {
            if (_listAjaxRecords == null)
            {
                // This list is adopted by reference when null, so it is shared with the incoming
                // record.
                _listAjaxRecords = record._listAjaxRecords;
            }
            else
            {
                byte count = record.CountGlimpseAjaxRecords;
                if (0 < count)
                {
                    var dictionary = _listAjaxRecords.ToDictionary(x => x.UrlHashDJB2, x => x);
                    for (int i = 0; i < count; i++)
                    {
                        var r = record._listAjaxRecords[i];
                        if (dictionary.TryGetValue(r.UrlHashDJB2, out GlimpseAjaxRecord x))
                        {
                            x.Aggregate(r);
                        }
                        else
                        {
                            _listAjaxRecords.Add(r);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Same merge pattern as the AJAX entries, keyed by zone id. Existing zone ids must be
        /// unique for ToDictionary to succeed.
        /// </summary>
        private void MergeContinuationRecordZones(GlimpseWebDetailsRecord record)
        {
            if (_listGlimpseZones == null)
            {
                _listGlimpseZones = record._listGlimpseZones;
            }
            else
            {
                byte count = record.CountGlimpseZones;
                if (0 < count)
                {
                    var dictionary = _listGlimpseZones.ToDictionary(x => x.ZoneId, x => x);
                    for (int i = 0; i < count; i++)
                    {
                        var r = record._listGlimpseZones[i];
                        if (dictionary.TryGetValue(r.ZoneId, out GlimpseWebZoneRecord x))
                        {
                            x.Aggregate(r);
                        }
                        else
                        {
                            _listGlimpseZones.Add(r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same merge pattern, keyed by product id. Existing product ids must be unique for
        /// ToDictionary to succeed.
        /// </summary>
        private void MergeContinuationRecordProducts(GlimpseWebDetailsRecord record)
        {
            if (_listGlimpseProducts == null)
            {
                _listGlimpseProducts = record._listGlimpseProducts;
            }
            else
            {
                byte count = record.CountGlimpseProducts;
                if (0 < count)
                {
                    var dictionary = _listGlimpseProducts.ToDictionary(x => x.ProductId, x => x);
                    for (int i = 0; i < count; i++)
                    {
                        var r = record._listGlimpseProducts[i];
                        if (dictionary.TryGetValue(r.ProductId, out GlimpseWebProductRecord x))
                        {
                            x.Aggregate(r);
                        }
                        else
                        {
                            _listGlimpseProducts.Add(r);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Merges script errors by KeyUniqueIdentifier. The existing list is deduplicated in place
        /// first, but only when the incoming record has errors. Each duplicate's counter is folded
        /// into the first occurrence, so [A(2), B(1), A(3)] becomes [A(5), B(1)].
        /// </summary>
        private void MergeContinuationJavascriptErrors(GlimpseWebDetailsRecord record)
        {
            if (_listJavaScriptErrors == null)
            {
                _listJavaScriptErrors = record._listJavaScriptErrors;
            }
            else
            {
                byte count = record.JavaScriptErrorDataCount;
                if (0 < count)
                {
                    // First we need to remove duplicates in the existing list
                    int listCount = _listJavaScriptErrors.Count;

                    // Pre-size dictionary to avoid resizing
                    Dictionary<string, GlimpseDetailsScriptErrorData> dictionary =
                        new Dictionary<string, GlimpseDetailsScriptErrorData>(listCount);

                    // oldScriptError is the first entry seen for a key; newScriptError is the
                    // element being examined at index i.
                    GlimpseDetailsScriptErrorData oldScriptError, newScriptError;
                    string uniqueId;

                    for (int i = 0; i < listCount; i++)
                    {
                        newScriptError = _listJavaScriptErrors[i];
                        uniqueId = newScriptError.KeyUniqueIdentifier;

                        if (!dictionary.TryGetValue(uniqueId, out oldScriptError))
                        {
                            oldScriptError = newScriptError;
                            dictionary[uniqueId] = oldScriptError;
                        }
                        else
                        {
                            // Remove duplicate by index
                            _listJavaScriptErrors.RemoveAt(i);
                            // Stepping the count and index back keeps the loop on the element that
                            // slid into position i after the removal.
                            listCount--;
                            i--; // adjust index since element was removed
                            dictionary[uniqueId].Counter += newScriptError.Counter;
                        }
                    }

                    // Now process incoming js errors from record
                    for (int i = 0; i < count; i++)
                    {
                        // A matching incoming error only adds its counter to the existing entry.
                        // An unmatched one is appended as a copy while the list has at most 10
                        // entries, so the list can reach 11. Appended copies are not added to the
                        // lookup, so repeated incoming keys are not combined with each other.
                        GlimpseDetailsScriptErrorData existingError;
                        var curNewScriptError = record._listJavaScriptErrors[i];

                        if (dictionary.TryGetValue(curNewScriptError.KeyUniqueIdentifier, out existingError))
                        {
                            existingError.Counter += curNewScriptError.Counter;
                        }
                        else if (_listJavaScriptErrors.Count <= 10)
                        {
                            _listJavaScriptErrors.Add(new GlimpseDetailsScriptErrorData(record._listJavaScriptErrors[i]));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops the page URL and user-agent strings when a DJB2 hash exists and the matching store
        /// flag is off, keeping only the hash. Then each AJAX record and script error prepares
        /// itself.
        /// </summary>
        public void PrepareForCache()
        {
            if (_pageUrlHashDJB2 > 0 && !StorePageUrl)
            {
                _pageUrl = null;
            }

            if (_userAgentHashDJB2 > 0 && !StoreUserAgent)
            {
                _userAgent = null;
            }

            int count = _listAjaxRecords?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                _listAjaxRecords[i].PrepareForCache();
            }

            count = _listJavaScriptErrors?.Count ?? 0;
            for (int i = 0; i < count; i++)
            {
                _listJavaScriptErrors[i].PrepareForCache();
            }
        }

        /// <summary>
        /// Clearing the total makes the next CalculateTotalAjaxMSec call sum the list again.
        /// </summary>
        public void ClearTotalAjaxMsec()
        {
            _totalAjaxMSec = null;
        }

        /// <summary>
        /// Returns null unless this is a new page view without an error. Otherwise the new record
        /// receives copies of the identity and dimension fields, and the later-arriving data is
        /// moved into it: sales, AJAX, products, zones, waterfall, engagement, paint, interaction
        /// and click values. Each moved field is cleared on this record. Navigation timings such as
        /// DNS, load, response and wait, along with script errors, stay on this record.
        /// </summary>
        public GlimpseWebDetailsRecord SplitRecordIntoPrimaryAndContinuation()
        {
            if (!IsNewPageView || HasError)
            {
                return null;
            }

            GlimpseWebDetailsRecord record = new GlimpseWebDetailsRecord();
            record._pageViewId = _pageViewId;
            record._viewCount = _viewCount;
            record._userAgent = _userAgent;
            record._userAgentHashDJB2 = _userAgentHashDJB2;
            record._browserMajorVersion = _browserMajorVersion;
            record._browserTypeId = _browserTypeId;
            record.JavascriptProviderMajorVersion = JavascriptProviderMajorVersion;
            record.JavascriptProviderMinorVersion = JavascriptProviderMinorVersion;
            record._mobileBrandTypeId = _mobileBrandTypeId;
            record._mobileDeviceTypeId = _mobileDeviceTypeId;
            record._mobileDeviceMajorVersion = _mobileDeviceMajorVersion;
            record._osMajorVersion = _osMajorVersion;
            record._osTypeId = _osTypeId;
            record._pageGroupIndex = _pageGroupIndex;
            record.JavascriptProviderRevisionVersion = JavascriptProviderRevisionVersion;
            record._screenHeight = _screenHeight;
            record._screenWidth = _screenWidth;
            record._statusCode = _statusCode;
            record._pageUrl = _pageUrl;
            record._pageUrlHashDJB2 = _pageUrlHashDJB2;
            record._variationIndex = _variationIndex;

            // This record's post type is set to OnBeforeUnload; the returned record's post type is
            // not set here.
            _postType = PostType.OnBeforeUnload;

            if (IsSsl)
            {
                record.IsSsl = true;
            }

            if (_salesItems > 0)
            {
                record._salesItems = _salesItems;
                _salesItems = 0;
            }

            if (_salesRevenue != null)
            {
                record._salesRevenue = _salesRevenue;
                _salesRevenue = null;
            }

            if (_listAjaxRecords != null)
            {
                record._listAjaxRecords = _listAjaxRecords;
                _listAjaxRecords = null;
            }

            if (_listGlimpseProducts != null)
            {
                record._listGlimpseProducts = _listGlimpseProducts;
                _listGlimpseProducts = null;
            }

            if (_listGlimpseZones != null)
            {
                record._listGlimpseZones = _listGlimpseZones;
                _listGlimpseZones = null;
            }

            if (_waterfall != null)
            {
                record._waterfall = _waterfall;
                _waterfall = null;
            }

            record.CumulativeLayoutShift = CumulativeLayoutShift;
            CumulativeLayoutShift = null;

            record.HasDeadClick = HasDeadClick;
            HasDeadClick = false;

            // Each timing field is passed by reference to MoveToContinuation, and the result is
            // stored on the returned record.
            record._engagementTimeMSec = MoveToContinuation(ref _engagementTimeMSec);
            record._exitToEntryMSec = MoveToContinuation(ref _exitToEntryMSec);
            record._entryToLoadMSec = MoveToContinuation(ref _entryToLoadMSec);
            record.HasErrorClick = HasErrorClick;
            HasErrorClick = false;
            record._firstContentfulPaint = MoveToContinuation(ref _firstContentfulPaint);
            record._firstEngagementTimeMSec = MoveToContinuation(ref _firstEngagementTimeMSec);
            record._firstInputDelay = MoveToContinuation(ref _firstInputDelay);
            record._firstPaint = MoveToContinuation(ref _firstPaint);
            record._fullyVisibleMark = MoveToContinuation(ref _fullyVisibleMark);

            record.InteractionToNextPaint = InteractionToNextPaint;
            InteractionToNextPaint = null;

            record.InpDebugInfo = InpDebugInfo;
            InpDebugInfo = null;

            record.LargestContentfulPaintTimeMSec = LargestContentfulPaintTimeMSec;
            LargestContentfulPaintTimeMSec = null;

            record.LongTaskTimeMSec = LongTaskTimeMSec;
            LongTaskTimeMSec = null;

            record.NumberOfRequests = NumberOfRequests;
            NumberOfRequests = null;

            record.UserNetworkScore = UserNetworkScore;
            UserNetworkScore = null;

            record.HasRageClick = HasRageClick;
            HasRageClick = false;

            record._timeOnPageMSec = MoveToContinuation(ref _timeOnPageMSec);
            record._timeToInteractive = MoveToContinuation(ref _timeToInteractive);
            record.HasThrashedCursor = HasThrashedCursor;
            HasThrashedCursor = false;
            record.TotalBlockingTimeMSec = TotalBlockingTimeMSec;
            TotalBlockingTimeMSec = null;
            record._visuallyCompleteTimeMSec = MoveToContinuation(ref _visuallyCompleteTimeMSec);

            // Both AJAX totals are nulled so each is recomputed from its own list when next
            // needed.
            record._totalAjaxMSec = null;
            _totalAjaxMSec = null;

            // Sets store flags only on this record, for whichever hashes are positive; the
            // returned record's store flags are not set here.
            StoreStrings();

            return record;
        }

        /// <summary>
        /// Re-applies each script error's original URL with site context. An empty or null list
        /// returns early.
        /// </summary>
        private void UpdateScriptErrorsToPreventTruncatedUrls(FeederGlimpseSite site)
        {
            int count = _listJavaScriptErrors?.Count ?? 0;
            if (count == 0)
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                GlimpseDetailsScriptErrorData error = _listJavaScriptErrors[i];
                error.SetUrl(error.UrlOriginal, site);
            }
        }

        /// <summary>
        /// Creates the details record lazily, only when none exists yet.
        /// </summary>
        private void PrepareDetailsRecord()
        {
            if (_detailsRecord == null)
            {
                _detailsRecord = new GlimpseDetailsRecord();
            }
        }

        /// <summary>
        /// Sums AJAX response times only when no total is cached. An empty or null list gives 0,
        /// and responses of 120 and 80 give 200.
        /// </summary>
        private void CalculateTotalAjaxMSec()
        {
            if (!_totalAjaxMSec.HasValue)
            {
                _totalAjaxMSec = 0;
                int count = CountGlimpseAjaxRecords;
                for (int i = 0; i < count; i++)
                {
                    _totalAjaxMSec = _totalAjaxMSec + _listAjaxRecords[i].ResponseTimeMSec;
                }
            }
        }

        /// <summary>
        /// Takes the SessionFlags bits from newBitFlags and keeps the old bits that the constant
        /// mask leaves set; the mask's cleared bits are dropped from the old value. Because the two
        /// parts are OR-ed, a bit in both SessionFlags and the mask stays set if either source has
        /// it.
        /// </summary>
        public void UpdateSessionBitFlags(uint newBitFlags)
        {
            _bitFlags =
                (newBitFlags & SessionFlags) |
                (_bitFlags & 4294694905u);
        }

        /// <summary>
        /// Rewrites only the flag field of a record already written to the stream, at its start
        /// position plus GetFlagOffset. The stream must be seekable, and its position is left just
        /// after the flags rather than restored.
        /// </summary>
        public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition)
        {
            var version = Version;
            int offset = GetFlagOffset();
            writer.BaseStream.Seek(recordStreamPosition + offset, SeekOrigin.Begin);
            // The field width follows the format version: 4 bytes after version 27, 2 bytes for
            // versions 5 to 27, and 1 byte before that. Narrower widths drop the upper flag bits.
            if (version > 27)
            {
                writer.Write(_bitFlags);
            }
            else if (version > 4)
            {
                writer.Write((ushort)_bitFlags);
            }
            else
            {
                writer.Write((byte)_bitFlags);
            }
        }

        /// <summary>
        /// Mirror of UpdateBitFlags for reading. It replaces _bitFlags entirely, so narrow stored
        /// fields read back with their upper bits zero. The stream position is left after the
        /// field.
        /// </summary>
        public void ReadBitFlags(BinaryReader reader, long recordStreamPosition)
        {
            var version = Version;
            int offset = GetFlagOffset();
            reader.BaseStream.Seek(recordStreamPosition + offset, SeekOrigin.Begin);
            if (version > 27)
            {
                _bitFlags = reader.ReadUInt32();
            }
            else if (version > 4)
            {
                _bitFlags = reader.ReadUInt16();
            }
            else
            {
                _bitFlags = reader.ReadByte();
            }
        }
    }
}
