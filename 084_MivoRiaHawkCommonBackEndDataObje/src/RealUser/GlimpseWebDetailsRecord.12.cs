using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser;

/// <summary>Glimpse Details Web Data</summary>
/// <subsystem>Back End</subsystem>
/// <team>RWDPE</team>
/// <remarks>
/// <para>Details Record minimum size 11 bytes:</para>
/// <list type="table">
///   <item>
///     <term><strong>Type</strong></term>
///     <description></description>
///   </item>
///   <item>
///     <term><strong>U32</strong></term>
///     <description>Bit Flags</description>
///   </item>
///   <item>
///   <term><strong>U32</strong></term>
///   <description>Response Time in MSec</description>
/// </item>
///   <item>
///     <term><strong>U32</strong></term>
///     <description>Wait Time in MSec</description>
///   </item>
///   <item>
///     <term><strong>U8</strong></term>
///     <description>Javascript Error Count</description>
///   </item>
///   <item>
///     <term><strong>U8</strong></term>
///     <description>Redirect Count</description>
///   </item>
///   <item>
///     <term><strong>U8</strong></term>
///     <description>Sales Items</description>
///   </item>
/// </list>
/// </remarks>
#pragma warning disable CA1711
public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>,
    IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData,
    IReportDimensionData, IReportDimensionRegistered, IUserAgentData
#pragma warning restore CA1711
{
    #region PUBLIC FUNCTIONS

    #region Bit Flag Settings

    public void ResetStorePageUrlUserAgentFlags()
    {
        // This clears the store flags on the record itself and on every child error and AJAX
        // entry, so none of them write their strings on the next serialization.
        SetFlag(Flags.StorePageUrl | Flags.StoreUserAgent, false);

        var c = _listJavaScriptErrors?.Count ?? 0;
        for (var i = 0; i < c; i++)
        {
            _listJavaScriptErrors[i].SetFlag(GlimpseDetailsScriptErrorData.Flags.StoreMessage |
                                             GlimpseDetailsScriptErrorData.Flags.StoreUrl, false);
        }

        c = _listAjaxRecords?.Count ?? 0;
        for (var i = 0; i < c; i++)
        {
            _listAjaxRecords[i].SetFlags(GlimpseAjaxRecord.Flags.StoreUrl, false);
        }
    }

    /// <summary>
    /// Set flag to indicate the strings should be stored the next time we serialize the object
    /// </summary>
    public void StoreStrings()
    {
        // A hash of zero is treated as "no string present", so no store flag is set for it.
        if (_pageUrlHashDJB2 > 0)
            SetFlag(Flags.StorePageUrl, true);

        // From version 14 onward the user agent hash is DJB2; older versions use SDBM.
        if (Version > 13
            ? _userAgentHashDJB2 > 0
            : _userAgentHashSDBM > 0
           ) SetFlag(Flags.StoreUserAgent, true);

        var c = _listJavaScriptErrors?.Count ?? 0;
        for (var i = 0; i < c; i++)
        {
            _listJavaScriptErrors[i].StoreStrings();
        }
    }

    #endregion Bit Flag Settings

    #region Application of Insights functions

    public void ApplyInsight(FeederGlimpseSite site, FeederGlimpseSitePackage package)
    {
        // Without a package there are no limits to apply, so the method returns before mapping
        // tokens. Script error URLs are also left untouched in that case.
        if (package == null) return;

        if (_dictionaryInsightIndicatorsByToken != null)
        {
            var max = package.MaxIndicators;

            foreach (var insight in _dictionaryInsightIndicatorsByToken)
            {
                // Tokens the site cannot map are skipped. The loop stops at the first rejected
                // add, which only happens once the dictionary is full.
                if (site.TryGetInsightIndicatorId(insight.Key, out var insightId))
                    if (!AddInsightIndicator(insightId, insight.Value, max))
                        break;
            }
        }

        if (_dictionaryInsightTracepointsByToken != null)
        {
            var max = package.MaxTracepoints;

            foreach (var insight in _dictionaryInsightTracepointsByToken)
            {
                if (site.TryGetInsightTracepointId(insight.Key, out var insightId))
                    if (!AddInsightTracepoint(insightId, insight.Value, max))
                        break;
            }
        }

        UpdateScriptErrorsToPreventTruncatedUrls(site);
    }

    /// <summary>
    /// Add insight indicator
    /// </summary>
    /// <returns>true if the indicator was added, false if dictionary is already full</returns>
    public bool AddInsightIndicator(
        int id,
        double value,
        byte maxInsightIndicators = 30
    )
    {
        _dictionaryInsightIndicators ??= new Dictionary<int, double>();

        // The limit is checked before adding, so overwriting an existing id is also refused once
        // the dictionary is full. With a maximum of 0, nothing is ever added.
        var result = _dictionaryInsightIndicators.Count < maxInsightIndicators;
        if (result) _dictionaryInsightIndicators[id] = value;

        return result;
    }

    /// <summary>
    /// Add insight indicator
    /// </summary>
    /// <returns>true if the indicator was added, false if dictionary is already full</returns>
    public bool AddInsightIndicatorByToken(string id, double value)
    {
        _dictionaryInsightIndicatorsByToken ??= new Dictionary<string, double>();

        // The limit of 30 token entries is fixed here and does not come from the package.
        var result = _dictionaryInsightIndicatorsByToken.Count < 30;
        if (result) _dictionaryInsightIndicatorsByToken[id] = value;

        return result;
    }

    /// <summary>
    /// Add insight tracepoints
    /// </summary>
    /// <returns>true if the tracepoint was added, false if dictionary is already full</returns>
    public bool AddInsightTracepoint(
        int id,
        string value,
        byte maxInsightTracepoints = 30
    )
    {
        _dictionaryInsightTracepoints ??= new Dictionary<int, string>();

        var result = _dictionaryInsightTracepoints.Count < maxInsightTracepoints;
        if (result)
        {
            // Trim before and after truncating so the stored text is at most 255 characters with
            // no edge whitespace. A null value throws here.
            value = value.Trim();
            if (value.Length > 255)
                value = value[..255].Trim();

            _dictionaryInsightTracepoints[id] = value;
        }

        return result;
    }

    /// <summary>
    /// Add insight tracepoints
    /// </summary>
    /// <returns>true if the tracepoint was added, false if dictionary is already full</returns>
    public bool AddInsightTracepointByToken(string id, string value)
    {
        _dictionaryInsightTracepointsByToken ??= new Dictionary<string, string>();

        var result = _dictionaryInsightTracepointsByToken.Count < 30;
        if (result)
        {
            value = value.Trim();
            if (value.Length > 255)
                value = value[..255].Trim();

            _dictionaryInsightTracepointsByToken[id] = value;
        }

        return result;
    }

    #endregion Application of Insights functions

    /// <summary>
    /// Set the URL and the base domain id
    /// </summary>
    public void SetPageUrl(string url, FeederGlimpseSite site = null)
    {
        _referrer = url;
        IsSsl = !string.IsNullOrEmpty(_referrer) &&
                _referrer.StartsWith("https://");

        // SSL time is meaningless for a non-SSL page, so it is dropped.
        if (_sslTimeMSec.HasValue && IsSsl == false)
            _sslTimeMSec = null;

        // Version 1 records hash the URL with MD5. Later versions use DJB2, with a limit of 1000
        // passed to the preparation step.
        if (Version > 1)
            _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashDJB2(_referrer, site, out _pageUrlHashDJB2, 1000);
        else _pageUrl = GlimpseMatchDataFlyweight.PrepareUrlForHashMD5(_referrer, out _pageUrlHashMD5);
    }

    /// <summary>
    /// Set the Url without setting the hash values.  This is used in conjunction with
    /// the "storage" options provided on the other setters
    /// </summary>
    public void RestorePageUrl(string url)
    {
        // Neither the hashes nor the SSL state change here.
        _pageUrl = url;
    }

    /// <summary>
    /// Merge continuation record into (first) record to create a single complete record.  If the (first) record is a "dangling" record
    /// (i.e., it does not indicate that this is a new page view), the (first) record is updated:
    /// <list type="number">
    ///   <item>Bit flags are updated (with the exception of IsNewPageView bit, which is reset)</item>
    ///   <item>Hash values are updated</item>
    /// </list>
    /// and this will then become the first record and the continuation record becomes the next continuation record.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Note on "dangling records" - These are records that do not indicate a new page view.
    /// <list type="bullet">
    ///   <item>serverSide, clientSide, and onBeforeUnload records are relatively short and transient</item>
    ///   <item>readyStateInteractive and pageReady records are longer lived</item>
    /// </list>
    /// </para>
    /// <para>
    /// This method should only be called for either:
    /// <list type="bullet">
    ///   <item>serverSide, readyStateInteractive, and pageReady records as input (continuation) records</item>
    ///   <item>serverSide, clientSide, onBeforeUnload, readyStateInteractive, and pageReady records as (first) records</item>
    /// </list>
    /// </para>
    /// </remarks>
    /// <param name="record">Continuation record</param>
    /// <param name="addKey">
    /// This is an irregular call flag to indicate the key should be added regardless - this is used when a record has been rejected
    /// due to bouncing but should not be ignored.
    /// </param>
    public void MergeContinuationRecord(GlimpseWebDetailsRecord record, bool addKey = false)
    {
        // When only the incoming record starts a page view, it becomes the primary: it takes this
        // record's flags (minus IsNewPageView), URL and user agent, and then absorbs this record
        // as its continuation. This record is left unchanged as the merge target, so callers must
        // keep the incoming record as the result.
        if (record.IsNewPageView && !IsNewPageView)
        {
            // Swap Data (i.e., make the input record the primary record, move the currently primary to continuation)
            record._bitFlags |= _bitFlags & ~(uint)Flags.IsNewPageView;

            record._pageUrlHashDJB2 = _pageUrlHashDJB2;
            record._pageUrl = _pageUrl;

            record._userAgentHashDJB2 = _userAgentHashDJB2;
            record._userAgent = _userAgent;

            record.MergeContinuationRecord(this, addKey);
        }
        else
        {
            if (addKey)
            {
                // At most one additional key is kept. Existing keys, or the continuation's list,
                // are reused before a new list is created.
                ListAdditionalKeys ??= record.ListAdditionalKeys ?? new List<(long, long, long)>(1);
                if (ListAdditionalKeys.Count < 1) ListAdditionalKeys.Add(record.DetailsRecord.KeyRecordTuple);
            }
            
            // For nullable metrics the continuation's value wins whenever it has one; a null keeps
            // the current value. Example: current LCP 1200 and incoming null keeps 1200, while
            // incoming 1500 gives 1500.
            _aboveTheFoldMark = record._aboveTheFoldMark ?? _aboveTheFoldMark;
            // IsNewPageView and the Store flags are masked out so a continuation can neither turn
            // the merged record into a new view nor force strings to be written. Every other bit
            // is OR-ed, so a flag once set is never cleared by a later beacon.
            _bitFlags |= record._bitFlags & ~(uint)Flags.IsNewPageView & ~(uint)Flags.StorePageUrl &
                         ~(uint)Flags.StoreUserAgent;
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
            // Counts use zero as "absent", so an incoming 0 keeps the current count rather than
            // resetting it.
            _javaScriptErrorCount =
                record._javaScriptErrorCount != 0 ? record._javaScriptErrorCount : _javaScriptErrorCount;
            LargestContentfulPaintTimeMSec = record.LargestContentfulPaintTimeMSec ?? LargestContentfulPaintTimeMSec;
            _loadTimeMSec = record._loadTimeMSec ?? _loadTimeMSec;
            LongTaskTimeMSec = record.LongTaskTimeMSec ?? LongTaskTimeMSec;
            NumberOfRequests = record.NumberOfRequests ?? NumberOfRequests;
            UserNetworkScore = record.UserNetworkScore ?? UserNetworkScore;
            _redirectCount = record._redirectCount != 0 ? record._redirectCount : _redirectCount;
            _redirectTimeMSec = record._redirectTimeMSec ?? _redirectTimeMSec;
            // Response and wait times only replace the current value when positive, so a
            // continuation reporting 0 cannot erase a measured time.
            _responseTimeMSec = record._responseTimeMSec > 0 ? record._responseTimeMSec : _responseTimeMSec;
            // Sales are summed, not replaced. With revenue, a null on both sides stays null; a
            // value on either side becomes the sum, for example 10 + null = 10.
            _salesItems += record._salesItems;
            _salesRevenue = _salesRevenue != null
                ? _salesRevenue.Value + (record._salesRevenue ?? 0)
                : record._salesRevenue;
            _sslTimeMSec = record._sslTimeMSec ?? _sslTimeMSec;
            _timeToInteractive = record._timeToInteractive ?? _timeToInteractive;
            _timeOnPageMSec = record._timeOnPageMSec ?? _timeOnPageMSec;
            _timeToUserActionMark = record._timeToUserActionMark ?? _timeToUserActionMark;
            TotalBlockingTimeMSec = record.TotalBlockingTimeMSec ?? TotalBlockingTimeMSec;
            _visuallyCompleteTimeMSec = record._visuallyCompleteTimeMSec ?? _visuallyCompleteTimeMSec;
            _waitTimeMSec = record._waitTimeMSec > 0 ? record._waitTimeMSec : _waitTimeMSec;

            // The provider version is copied only when all three parts are zero or less, so a
            // version already known is never overwritten by a later beacon.
            if (0 >= JavascriptProviderMajorVersion &&
                0 >= JavascriptProviderMinorVersion &&
                0 >= JavascriptProviderRevisionVersion)
            {
                JavascriptProviderMajorVersion = record.JavascriptProviderMajorVersion;
                JavascriptProviderMinorVersion = record.JavascriptProviderMinorVersion;
                JavascriptProviderRevisionVersion = record.JavascriptProviderRevisionVersion;
            }

            // When this side has no dictionary, the incoming instance is taken over by reference
            // rather than copied, so both records share it afterwards. The list merges below do
            // the same.
            if (_dictionaryInsightIndicators == null)
            {
                _dictionaryInsightIndicators = record._dictionaryInsightIndicators;
            }
            else
            {
                var c = record.CountInsightIndicators;
                if (c > 0)
                {
                    foreach (var kvp in record._dictionaryInsightIndicators)
                    {
                        // Matching ids take the continuation's value. No limit is applied here, so
                        // the merged dictionary may exceed the maximums that AddInsightIndicator
                        // enforces.
                        _dictionaryInsightIndicators[kvp.Key] = kvp.Value;
                    }
                }
            }

            if (_dictionaryInsightTracepoints == null)
            {
                _dictionaryInsightTracepoints = record._dictionaryInsightTracepoints;
            }
            else
            {
                var c = record.CountInsightTracepoints;
                if (c > 0)
                {
                    foreach (var kvp in record._dictionaryInsightTracepoints)
                    {
                        _dictionaryInsightTracepoints[kvp.Key] = kvp.Value;
                    }
                }
            }

            // Zero means "unassigned", so an index that is already set is kept.
            if (_pageGroupIndex == 0) _pageGroupIndex = record._pageGroupIndex;
            if (_variationIndex == 0) _variationIndex = record._variationIndex;

            _postType = record.PostTypeValue;

            MergeContinuationJavascriptErrors(record);
            MergeContinuationRecordProducts(record);
            MergeContinuationRecordZones(record);
            MergeContinuationRecordAjaxRequests(record);

            // The total must be cleared before recalculating, because CalculateTotalAjaxMSec only
            // computes when the value is null, and the AJAX list has just changed.
            _totalAjaxMSec = default;
            CalculateTotalAjaxMSec();

            if (_waterfall == null)
            {
                _waterfall = record._waterfall;
            }
            else if (record._waterfall != null)
            {
                _waterfall.MergeContinuationRecord(record._waterfall);
            }

            // LoggerTimestamp only moves forward, so the merged record carries the latest beacon
            // time.
            if (LoggerTimestamp < record.LoggerTimestamp)
                LoggerTimestamp = record.LoggerTimestamp;
        }
    }

    private void MergeContinuationRecordAjaxRequests(GlimpseWebDetailsRecord record)
    {
        if (_listAjaxRecords == null)
        {
            _listAjaxRecords = record._listAjaxRecords;
        }
        else
        {
            var c = record.CountGlimpseAjaxRecords;

            if (c > 0)
            {
                // ToDictionary throws on duplicate keys, so this relies on the existing list
                // holding no two entries with the same hash. Entries that match an existing key
                // are aggregated into it instead of being appended.
                var totalNumber = _listAjaxRecords.ToDictionary(x => x.UrlHashDJB2, x => x);

                for (var i = 0; i < c; i += 1)
                {
                    var ajaxRecord = record._listAjaxRecords[i];

                    if (totalNumber.TryGetValue(ajaxRecord.UrlHashDJB2, out var ajaxRecordCurrent))
                    {
                        ajaxRecordCurrent.Aggregate(ajaxRecord);
                    }
                    else
                    {
                        _listAjaxRecords.Add(ajaxRecord);
                    }
                }
            }
        }
    }

    private void MergeContinuationRecordZones(GlimpseWebDetailsRecord record)
    {
        if (_listGlimpseZones == null)
        {
            _listGlimpseZones = record._listGlimpseZones;
        }
        else
        {
            var c = record.CountGlimpseZones;

            if (c > 0)
            {
                // Zones are keyed by ZoneId, and the same uniqueness requirement applies for
                // ToDictionary.
                var totalNumber = _listGlimpseZones.ToDictionary(x => x.ZoneId, x => x);

                for (var i = 0; i < c; i += 1)
                {
                    var ajaxRecord = record._listGlimpseZones[i];

                    if (totalNumber.TryGetValue(ajaxRecord.ZoneId, out var ajaxRecordCurrent))
                    {
                        ajaxRecordCurrent.Aggregate(ajaxRecord);
                    }
                    else
                    {
                        _listGlimpseZones.Add(ajaxRecord);
                    }
                }
            }
        }
    }

    private void MergeContinuationRecordProducts(GlimpseWebDetailsRecord record)
    {
        if (_listGlimpseProducts == null)
        {
            _listGlimpseProducts = record._listGlimpseProducts;
        }
        else
        {
            var c = record.CountGlimpseProducts;

            if (c > 0)
            {
                // Products are keyed by ProductId, and the same uniqueness requirement applies for
                // ToDictionary.
                var totalNumber = _listGlimpseProducts.ToDictionary(x => x.ProductId, x => x);

                for (var i = 0; i < c; i += 1)
                {
                    var ajaxRecord = record._listGlimpseProducts[i];

                    if (totalNumber.TryGetValue(ajaxRecord.ProductId, out var ajaxRecordCurrent))
                    {
                        ajaxRecordCurrent.Aggregate(ajaxRecord);
                    }
                    else
                    {
                        _listGlimpseProducts.Add(ajaxRecord);
                    }
                }
            }
        }
    }

    private void MergeContinuationJavascriptErrors(GlimpseWebDetailsRecord record)
    {
        if (_listJavaScriptErrors == null)
        {
            _listJavaScriptErrors = record._listJavaScriptErrors;
        }
        else
        {
            // Move couner from duplicate errors in the _listJavaScriptErrors to the first record
            var c = record.JavaScriptErrorDataCount;
            if (c > 0)
            {
                var count = _listJavaScriptErrors.Count;
                var dictionary = new Dictionary<string, GlimpseDetailsScriptErrorData>(count);

                GlimpseDetailsScriptErrorData data, dataExisting;
                string hash;
                // This first pass removes duplicates already in this list and folds their counters
                // into the first occurrence. The index is stepped back after RemoveAt so the
                // shifted element is not skipped.
                for (int i = 0; i < count; i++)
                {
                    data = _listJavaScriptErrors[i];
                    hash = data.KeyUniqueIdentifier;

                    if (!dictionary.TryGetValue(hash, out dataExisting))
                    {
                        dataExisting = data;
                        dictionary[hash] = dataExisting;
                    }
                    else
                    {
                        _listJavaScriptErrors.RemoveAt(i);
                        count--;
                        i--;
                        dictionary[hash].Counter += data.Counter;
                    }
                }

                // Move all errors in the record to the first record (_listJavaScriptErrors) 
                // except if an identical error hash exists in the first record otherwise we will overwhelm the error list
                GlimpseDetailsScriptErrorData existing;
                for (int i = 0; i < c; i++)
                {
                    data = record._listJavaScriptErrors[i];
                    if (dictionary.TryGetValue(data.KeyUniqueIdentifier, out existing))
                    {
                        existing.Counter += data.Counter;
                    }
                    else if (_listJavaScriptErrors.Count <= 10)
                        _listJavaScriptErrors.Add(new GlimpseDetailsScriptErrorData(record._listJavaScriptErrors[i]));
                }
            }
        }
    }

    public void PrepareForCache()
    {
        // A string is dropped when its hash is present and it is not flagged for storing. When
        // there is no hash, the string is kept.
        _pageUrl = _pageUrlHashDJB2 > 0 && !StorePageUrl ? null : _pageUrl;
        _userAgent = _userAgentHashDJB2 > 0 && !StoreUserAgent ? null : _userAgent;

        var c = _listAjaxRecords?.Count ?? 0;
        for (var i = 0; i < c; i++) _listAjaxRecords[i].PrepareForCache();

        c = _listJavaScriptErrors?.Count ?? 0;
        for (var i = 0; i < c; i++) _listJavaScriptErrors[i].PrepareForCache();
    }

    /// <summary>
    /// Resets calculated Total AJAX Time in MS to avoid double summing it
    /// </summary>
    public void ClearTotalAjaxMsec()
    {
        _totalAjaxMSec = null;
    }

    #endregion PUBLIC FUNCTIONS

    /// <summary>
    /// <para>This function will separate this record into the primary snapshot and continuation snapshot.</para>
    /// <para>If this record already has an important error that should be sent immedieately,
    /// the function will return null and will not separate it from this record.</para>
    /// <para>The original record will be changed though! Its new data will become SecondaryData.</para>
    /// </summary>
    /// <returns>ContinuationData if successful; null otherwise.</returns>
    public GlimpseWebDetailsRecord SplitRecordIntoPrimaryAndContinuation()
    {
        // Only a new page view without an error is split. Any other record returns null and stays
        // intact.
        if (!(IsNewPageView == true) || (HasError)) return null;

        var continuation = new GlimpseWebDetailsRecord();
        // non null or repeat on continuation records

        continuation._pageViewId = _pageViewId;
        continuation._viewCount = _viewCount;
        continuation._userAgent = _userAgent;
        continuation._userAgentHashDJB2 = _userAgentHashDJB2;

        continuation._browserMajorVersion = _browserMajorVersion;
        continuation._browserTypeId = _browserTypeId;
        continuation.JavascriptProviderMajorVersion = JavascriptProviderMajorVersion;
        continuation.JavascriptProviderMinorVersion = JavascriptProviderMinorVersion;

        continuation._mobileBrandTypeId = _mobileBrandTypeId;
        continuation._mobileDeviceTypeId = _mobileDeviceTypeId;
        continuation._mobileDeviceMajorVersion = _mobileDeviceMajorVersion;

        continuation._osMajorVersion = _osMajorVersion;
        continuation._osTypeId = _osTypeId;
        continuation._pageGroupIndex = _pageGroupIndex;
        continuation.JavascriptProviderRevisionVersion = JavascriptProviderRevisionVersion;

        continuation._screenHeight = _screenHeight;
        continuation._screenWidth = _screenWidth;
        continuation._statusCode = _statusCode; // null for all old records

        continuation._pageUrl = _pageUrl;
        continuation._pageUrlHashDJB2 = _pageUrlHashDJB2;
        continuation._variationIndex = _variationIndex;

        // The remaining primary is relabelled OnBeforeUnload after the split.
        _postType = PostType.OnBeforeUnload;

        if (IsSsl) continuation.IsSsl = true;

        // move items that can occur only once per page view to the continuation "record", after header

        if (_salesItems > 0)
        {
            continuation._salesItems = _salesItems;
            _salesItems = 0;
        }

        if (_salesRevenue != null)
        {
            continuation._salesRevenue = _salesRevenue;
            _salesRevenue = null;
        }

        if (_listAjaxRecords != null)
        {
            continuation._listAjaxRecords = _listAjaxRecords;
            _listAjaxRecords = null;
        }

        if (_listGlimpseProducts != null)
        {
            continuation._listGlimpseProducts = _listGlimpseProducts;
            _listGlimpseProducts = null;
        }

        if (_listGlimpseZones != null)
        {
            continuation._listGlimpseZones = _listGlimpseZones;
            _listGlimpseZones = null;
        }

        if (_waterfall != null)
        {
            continuation._waterfall = _waterfall;
            _waterfall = null;
        }

        continuation.CumulativeLayoutShift = CumulativeLayoutShift;
        CumulativeLayoutShift = default;

        continuation.HasDeadClick = HasDeadClick;
        HasDeadClick = false;

        // MoveToContinuation takes a ref to each field, so the value goes to the continuation and
        // this record's copy is changed in place.
        continuation._engagementTimeMSec = MoveToContinuation(ref _engagementTimeMSec);
        continuation._exitToEntryMSec = MoveToContinuation(ref _exitToEntryMSec);
        continuation._entryToLoadMSec = MoveToContinuation(ref _entryToLoadMSec);
        continuation.HasErrorClick = HasErrorClick;
        HasErrorClick = false;
        continuation._firstContentfulPaint = MoveToContinuation(ref _firstContentfulPaint);
        continuation._firstEngagementTimeMSec = MoveToContinuation(ref _firstEngagementTimeMSec);
        continuation._firstInputDelay = MoveToContinuation(ref _firstInputDelay);
        continuation._firstPaint = MoveToContinuation(ref _firstPaint);
        continuation._fullyVisibleMark = MoveToContinuation(ref _fullyVisibleMark);

        continuation.InteractionToNextPaint = InteractionToNextPaint;
        InteractionToNextPaint = default;

        continuation.InpDebugInfo = InpDebugInfo;
        InpDebugInfo = null;

        continuation.LargestContentfulPaintTimeMSec = LargestContentfulPaintTimeMSec;
        LargestContentfulPaintTimeMSec = default;

        continuation.LongTaskTimeMSec = LongTaskTimeMSec;
        LongTaskTimeMSec = default;

        continuation.NumberOfRequests = NumberOfRequests;
        NumberOfRequests = default;

        continuation.UserNetworkScore = UserNetworkScore;
        UserNetworkScore = default;

        continuation.HasRageClick = HasRageClick;
        HasRageClick = false;
        continuation._timeOnPageMSec = MoveToContinuation(ref _timeOnPageMSec);
        continuation._timeToInteractive = MoveToContinuation(ref _timeToInteractive);
        continuation.HasThrashedCursor = HasThrashedCursor;
        HasThrashedCursor = false;

        continuation.TotalBlockingTimeMSec = TotalBlockingTimeMSec;
        TotalBlockingTimeMSec = default;

        continuation._visuallyCompleteTimeMSec = MoveToContinuation(ref _visuallyCompleteTimeMSec);

        // Both totals are nulled so that each side recalculates its total from its own AJAX list.
        continuation._totalAjaxMSec = null;
        _totalAjaxMSec = null;

        // Called after the split so the primary still writes its page URL and user agent strings
        // when it is next serialized.
        StoreStrings();

        return continuation;
    }

    private void UpdateScriptErrorsToPreventTruncatedUrls(FeederGlimpseSite site)
    {
        var c = _listJavaScriptErrors?.Count ?? 0;

        if (c == 0) return;

        for (var i = 0; i < c; i++)
        {
            var error = _listJavaScriptErrors[i];
            // The URL is set again from the original text using the site, so it is rebuilt rather
            // than keeping a possibly truncated stored form.
            error.SetUrl(error.UrlOriginal, site);
        }
    }

    private void PrepareDetailsRecord()
    {
        _detailsRecord ??= new GlimpseDetailsRecord();
    }

    private void CalculateTotalAjaxMSec()
    {
        // The total is computed only when it is null. An existing value is left as it is, which is
        // why ClearTotalAjaxMsec must be called before recalculating.
        if (!(_totalAjaxMSec is { }))
        {
            _totalAjaxMSec = 0;

            var c = CountGlimpseAjaxRecords;

            for (var i = 0; i < c; i++)
                _totalAjaxMSec += _listAjaxRecords[i].ResponseTimeMSec;
        }
    }

    /// <summary>
    /// Updates the bit flags related to the session.
    /// 
    /// This is here as I foresee having a central set of magoc numbers used throughout the system.
    /// </summary>
    public void UpdateSessionBitFlags(uint newBitFlags)
    {
        // For logic that we should skip posting the sesssion to the end user.
        // Everybody need a sanity check.
        _bitFlags = (newBitFlags & SessionFlags) | (_bitFlags & ~SessionFlags);
    }

    public void UpdateBitFlags(BinaryWriter writer, long recordStreamPosition)
    {
        // replace bitflags at beginning of record
        // jump back to start of stream
        var v = Version;
        // The flags width depends on the version: 32 bits above version 27, 16 bits above version
        // 4, and 8 bits otherwise. This must match the width used when the record was written, or
        // the neighbouring fields are overwritten.
        var offsetFlags = GetFlagOffset();
        // The stream is left positioned just after the flags. Callers that keep writing must seek
        // back themselves.
        writer.BaseStream.Seek(recordStreamPosition + offsetFlags, SeekOrigin.Begin);
        if (v > 27) writer.Write(_bitFlags);
        else if (v > 4) writer.Write((ushort)_bitFlags);
        else writer.Write((byte)_bitFlags);
    }

    public void ReadBitFlags(BinaryReader reader, long recordStreamPosition)
    {
        // replace bitflags at beginning of record
        // jump back to start of stream
        var v = Version;
        // The read width follows the same version rules as UpdateBitFlags, and the stream position
        // moves to just after the flags.
        var offsetFlags = GetFlagOffset();
        reader.BaseStream.Seek(recordStreamPosition + offsetFlags, SeekOrigin.Begin);
        if (v > 27) _bitFlags = reader.ReadUInt32();
        else if (v > 4) _bitFlags = reader.ReadUInt16();
        else _bitFlags = reader.ReadByte();
    }
}
