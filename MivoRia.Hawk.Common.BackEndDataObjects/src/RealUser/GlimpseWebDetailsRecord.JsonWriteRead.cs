/*
 * Turns a web page-view details record into a flat string-keyed dictionary of JsonObject values,
 * and reads one back from a JsonObject. Write first calls PrepareDetailsRecord, then adds the
 * three identity keys only when the writer lacks them, then the page view id, post type, page view
 * counter and page abort flag unconditionally. Optional metrics are added only when they hold a
 * value, are positive or are non-empty, followed by nested dictionaries for insight indicators,
 * tracepoints, provider lists and the waterfall. Read checks that its input is a dictionary and
 * hands the dictionary to an overload that takes it with a flag.
 */
using System.Collections.Generic;
using MivoRia.Common.Core.IO;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord
    {
        #region Functions

        #region Write/Read JSON

        /// <summary>
        /// Adds this record's fields to writer with Add, so on a standard Dictionary any key
        /// already present throws ArgumentException, except the three identity keys, which are
        /// checked first. useTrieforWaterfall only chooses how the waterfall is encoded.
        /// </summary>
        public void Write(IDictionary<string, JsonObject> writer, bool useTrieforWaterfall)
        {
            // Runs before any field is read, so every value added below is taken after it has
            // finished; moving it lower would write the fields as they stood before preparation.
            PrepareDetailsRecord();

            // If the writer already holds di, ui or si, the existing value is kept and this
            // record's value is skipped, so no exception is raised for these three keys.
            if (!writer.ContainsKey("di"))
            {
                writer.Add("di", new JsonObject(SiteId));
            }
            if (!writer.ContainsKey("ui"))
            {
                writer.Add("ui", new JsonObject(UserId));
            }
            if (!writer.ContainsKey("si"))
            {
                writer.Add("si", new JsonObject(SessionId));
            }
            // Written with no presence check, so a writer that already contains either key makes
            // Add throw; the post type goes out as its int value.
            writer.Add(GlimpseWebDetailsRecord.ParameterPageViewId, new JsonObject(_pageViewId));
            writer.Add(GlimpseWebDetailsRecord.ParameterPostType, new JsonObject((int)_postType));

            // Nullable metrics are written only when they have a value, so a missing key means
            // unset while a stored 0 is still written as 0.
            if (_aboveTheFoldMark.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterAboveTheFoldMark, new JsonObject(_aboveTheFoldMark.Value));
            }

            if (CumulativeLayoutShift.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterCumulativeLayoutShift, new JsonObject(CumulativeLayoutShift.Value));
            }

            if (_contentLoadTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterContentLoadTime, new JsonObject(_contentLoadTimeMSec.Value));
            }

            if (_dnsTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDnsTime, new JsonObject(_dnsTimeMSec.Value));
            }

            if (_docCompleteTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDocCompleteTime, new JsonObject(_docCompleteTimeMSec.Value));
            }

            if (_domInteractiveTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDomInteractiveTime, new JsonObject(_domInteractiveTimeMSec.Value));
            }

            if (_domLoadedTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDomLoadedTime, new JsonObject(_domLoadedTimeMSec.Value));
            }

            if (_documentFileSize.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDocumentFileSize, new JsonObject(_documentFileSize.Value));
            }

            if (_engagementTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterEngagementTime, new JsonObject(_engagementTimeMSec.Value));
            }

            if (_entryToLoadMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterEntryToLoadTime, new JsonObject(_entryToLoadMSec.Value));
            }

            if (_error.HasValue)
            {
                // The error value is cast to byte before wrapping, so the JSON carries its numeric
                // code rather than a name.
                writer.Add(GlimpseWebDetailsRecord.ParameterError, new JsonObject((byte)_error.Value));
            }

            if (_exitToEntryMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterExitToEntryTime, new JsonObject(_exitToEntryMSec.Value));
            }
            if (_firstContentfulPaint.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFirstContentfulPaint, new JsonObject(_firstContentfulPaint.Value));
            }
            if (_firstInputDelay.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFirstInputDelay, new JsonObject(_firstInputDelay.Value));
            }

            if (_firstPaint.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFirstPaint, new JsonObject(_firstPaint.Value));
            }

            if (_firstEngagementTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFirstEngagementTime, new JsonObject(_firstEngagementTimeMSec.Value));
            }

            if (_fullConnectTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFullConnectTime, new JsonObject(_fullConnectTimeMSec.Value));
            }
            if (_fullyLoadedMark.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFullyLoadedMark, new JsonObject(_fullyLoadedMark.Value));
            }
            if (_fullyVisibleMark.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterFullyVisibleMark, new JsonObject(_fullyVisibleMark.Value));
            }

            // The counter is not a real count, only a marker: 1 for a new session and 2 otherwise.
            writer.Add(GlimpseWebDetailsRecord.ParameterPageViewCounter, new JsonObject(IsNewSession ? 1 : 2));
            // Only records whose Version is 5 or above get this key; versions 4 and lower never
            // carry it.
            if (base.Version > 4)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterIsNewPageView, new JsonObject(IsNewPageView ? 1 : 0));
            }
            // For a view, the same IsNewPageView bit is written a second time under another key,
            // so a view at Version 5 carries two keys holding the same 0 or 1.
            if (IsView)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterNewView, new JsonObject(IsNewPageView ? 1 : 0));
            }

            // Plain numeric counts use a positive test rather than HasValue, so a count of 0 or
            // below leaves the key out instead of writing 0.
            if (0 < _javaScriptErrorCount)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterJavaScriptErrorCount, new JsonObject(_javaScriptErrorCount));
            }

            // The gate uses JavaScriptErrorDataCount, but the data written is
            // _listJavaScriptErrors converted as a whole list.
            if (0 < JavaScriptErrorDataCount)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterJavaScriptErrorData, JsonObject.ConvertListToJsonObject(_listJavaScriptErrors));
            }

            if (LargestContentfulPaintTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterLargestContentfulPaintTime, new JsonObject(LargestContentfulPaintTimeMSec.Value));
            }

            if (_loadTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterLoadTime, new JsonObject(_loadTimeMSec.Value));
            }
            if (LongTaskTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterLongTaskTime, new JsonObject(LongTaskTimeMSec.Value));
            }

            // Unlike the flags further down, page abort is always present, written as 1 or 0.
            writer.Add(GlimpseWebDetailsRecord.ParameterPageAbort, new JsonObject(IsPageAbort ? 1 : 0));

            if (0 < _redirectCount)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterRedirectCount, new JsonObject(_redirectCount));
            }

            if (_redirectTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterRedirectTime, new JsonObject(_redirectTimeMSec.Value));
            }

            // The response time is not nullable, so 0 is treated as absent; a real 0 ms response
            // is never written.
            if (0 < _responseTimeMSec)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterResponseTime, new JsonObject(_responseTimeMSec));
            }

            if (0 < _salesItems)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterSalesItems, new JsonObject(_salesItems));
            }

            if (_salesRevenue.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterSalesRevenue, new JsonObject(_salesRevenue.Value));
            }

            // Conversion and pre-rendered are written only as 1 when true; false leaves the key
            // absent rather than writing 0.
            if (IsConversion)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterConversion, new JsonObject(1));
            }
            if (IsPreRendered)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterPreRendered, new JsonObject(1));
            }

            // Both conditions must hold, so an SSL time stored on a record where IsSsl is false is
            // dropped from the output.
            if (IsSsl && _sslTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterSslTime, new JsonObject(_sslTimeMSec.Value));
            }

            if (_statusCode.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterStatusCode, new JsonObject(_statusCode.Value));
            }

            if (_timeToInteractive.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterTimeToInterative, new JsonObject(_timeToInteractive.Value));
            }

            if (_timeOnPageMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterTimeOnPage, new JsonObject(_timeOnPageMSec.Value));
            }
            if (_timeToUserActionMark.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterTimeToUserActionMark, new JsonObject(_timeToUserActionMark.Value));
            }
            if (TotalBlockingTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterTotalBlockingTime, new JsonObject(TotalBlockingTimeMSec.Value));
            }

            if (_visuallyCompleteTimeMSec.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterVisuallyCompleteTime, new JsonObject(_visuallyCompleteTimeMSec.Value));
            }

            if (0 < _waitTimeMSec)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterWaitTime, new JsonObject(_waitTimeMSec));
            }

            // Null and empty strings are both treated as absent here and for the variation token
            // and referrer below.
            if (!string.IsNullOrEmpty(_pageGroupToken))
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterPageGroupToken, new JsonObject(_pageGroupToken));
            }

            if (!string.IsNullOrEmpty(_variationToken))
            {
                // The string token is written as-is under the variation-index key, with no
                // conversion to a number.
                writer.Add(GlimpseWebDetailsRecord.ParameterVariationIndex, new JsonObject(_variationToken));
            }

            if (0 < _screenHeight)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterScreenHeight, new JsonObject(_screenHeight));
            }

            if (0 < _screenWidth)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterScreenWidth, new JsonObject(_screenWidth));
            }
            if (0 < _viewCount)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterViewCount, new JsonObject(_viewCount));
            }

            // The short literal key v is used for the provider version string instead of a named
            // parameter constant.
            if (HasJavascriptProviderVersion)
            {
                writer.Add("v", new JsonObject(JavascriptProviderVersionString));
            }

            // The byte-sized count only decides whether the block is written; the loop then copies
            // every entry of the source dictionary, whatever the count says.
            byte u = CountInsightIndicatorsByToken;
            Dictionary<string, JsonObject> jsonObjectDictionary;
            if (0 < u)
            {
                // The capacity grows with the count; for example, 3 indicators give 1 + 2 * 3 = 7
                // slots. Assigning through the indexer means a repeated key would overwrite rather
                // than throw.
                jsonObjectDictionary = new Dictionary<string, JsonObject>(1 + (2 * (int)u));
                foreach (KeyValuePair<string, double> pair in _dictionaryInsightIndicatorsByToken)
                {
                    jsonObjectDictionary[pair.Key] = new JsonObject(pair.Value);
                }
                writer.Add(GlimpseWebDetailsRecord.ParameterInsightIndicators, new JsonObject((IDictionary<string, JsonObject>)jsonObjectDictionary));
            }

            // The same local count and dictionary variable are reused for tracepoints, whose
            // values are strings instead of doubles.
            u = CountInsightTracepointsByToken;
            if (0 < u)
            {
                jsonObjectDictionary = new Dictionary<string, JsonObject>(1 + (2 * (int)u));
                foreach (KeyValuePair<string, string> pair in _dictionaryInsightTracepointsByToken)
                {
                    jsonObjectDictionary[pair.Key] = new JsonObject(pair.Value);
                }
                writer.Add(GlimpseWebDetailsRecord.ParameterInsightTracepoints, new JsonObject((IDictionary<string, JsonObject>)jsonObjectDictionary));
            }

            if (!string.IsNullOrEmpty(_referrer))
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterReferrer, new JsonObject(_referrer));
            }

            // The provider block is written if any one of the three lists is non-empty. Inside it,
            // the internal-communication flag is always true and each list appears only if its own
            // count is positive; for example, 2 products, 0 zones and 1 ajax record give the flag,
            // the product list and the ajax list.
            if (0 < CountGlimpseProducts || 0 < CountGlimpseAjaxRecords || 0 < CountGlimpseZones)
            {
                IDictionary<string, JsonObject> subwriter = new Dictionary<string, JsonObject>();
                subwriter[GlimpseWebDetailsRecord.ParameterGlimpseProviderInternalCommunication] = new JsonObject(true);

                if (0 < CountGlimpseProducts)
                {
                    subwriter[GlimpseWebDetailsRecord.ParameterGlimpseProviderList] = JsonObject.ConvertListToJsonObject(_listGlimpseProducts);
                }
                if (0 < CountGlimpseZones)
                {
                    subwriter[GlimpseWebDetailsRecord.ParameterGlimpseZoneList] = JsonObject.ConvertListToJsonObject(_listGlimpseZones);
                }

                if (0 < CountGlimpseAjaxRecords)
                {
                    subwriter[GlimpseWebDetailsRecord.ParameterGlimpseAjaxList] = JsonObject.ConvertListToJsonObject(_listAjaxRecords);
                }
                writer.Add(GlimpseWebDetailsRecord.ParameterGlimpseProvider, new JsonObject(subwriter));
            }

            // Summary is cleared on the record's own waterfall before encoding, so neither form
            // carries it and the waterfall stays cleared after Write returns.
            if (null != _waterfall)
            {
                _waterfall.Summary = null;
                Dictionary<string, JsonObject> subwriter = new Dictionary<string, JsonObject>();
                // In trie form the waterfall writes its own keys into the sub-dictionary;
                // otherwise the whole object is converted and stored under one
                // internal-communication key.
                if (useTrieforWaterfall)
                {
                    _waterfall.WriteAsTrie(subwriter);
                }
                else
                {
                    subwriter[GlimpseWebDetailsRecord.ParameterWaterfallInternalCommunication] = JsonObject.ConvertObjectToJsonObject(_waterfall);
                }
                writer.Add(GlimpseWebDetailsRecord.ParameterWaterfall, new JsonObject((IDictionary<string, JsonObject>)subwriter));
            }

            if (InteractionToNextPaint.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterInteractionToNextPaint, new JsonObject(InteractionToNextPaint.Value));
            }

            // Click and cursor flags are written only as the shared True value when set; when
            // unset the key is absent and is never false.
            if (this.HasDeadClick)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterDeadClicks, JsonObject.True);
            }
            if (this.HasErrorClick)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterErrorClicks, JsonObject.True);
            }

            if (UserNetworkScore.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterNetworkScore, new JsonObject(UserNetworkScore.Value));
            }
            if (NumberOfRequests.HasValue)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterNumberOfRequests, new JsonObject(NumberOfRequests.Value));
            }

            if (this.HasRageClick)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterRageClicks, JsonObject.True);
            }
            if (HasThrashedCursor)
            {
                writer.Add(GlimpseWebDetailsRecord.ParameterHasThrashedCursor, JsonObject.True);
            }
        }

        /// <summary>
        /// Accepts only a JsonObject that holds a dictionary; ValidateDictionary runs before
        /// DictionaryObject is read, so a non-dictionary input stops there.
        /// </summary>
        public void Read(JsonObject reader)
        {
            reader.ValidateDictionary();

            IDictionary<string, JsonObject> read = reader.DictionaryObject;
            // All per-key handling is passed to the dictionary overload, with true as its second
            // argument.
            Read(read, true);
        }

        #endregion Write/Read JSON
        #endregion Functions
    }
}
