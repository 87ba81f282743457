/*
 * Serializes a web-page detail record to a string-keyed map of JsonObject values and restores it
 * from one, with one JSON key per measurement. Write and Read are mirror images: Write leaves out
 * a key when its nullable field has no value, its counter is zero or its flag is off, and Read
 * treats a missing key as "leave the field as it is". Both call PrepareDetailsRecord before
 * touching the site, user and session identifiers. Nested data (script errors, insight maps,
 * product, zone and Ajax lists, and the waterfall) goes into sub-objects that Read only accepts in
 * the same shape Write produces.
 */
using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Randomize;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.Interfaces.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using MivoRia.Common.Interfaces.UserAgent;

namespace MivoRia.Hawk.Common.BackEndDataObjects.RealUser
{
    public partial class GlimpseWebDetailsRecord : BaseVersionedData, ICloneable, IComparable<GlimpseWebDetailsRecord>, IEquatable<GlimpseWebDetailsRecord>, IInvalidInput, IKey, IJsonReaderWriter, IRandomize, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, IUserAgentData
    {
        /// <summary>
        /// Fills the caller's map with this record's values, one key per field. Only the site, user
        /// and session keys are checked before adding, so an entry the caller already placed there
        /// is kept. Every other key is added with Add, so the writer must not already contain any
        /// of them. Passing true for useTrieforWaterfall makes the waterfall write its own trie
        /// layout instead of one serialized object.
        /// </summary>
        public void Write(IDictionary<string, JsonObject> writer, bool useTrieforWaterfall)
        {
            // Runs before SiteId, UserId and SessionId are read below, and Read calls it at the
            // same point.
            PrepareDetailsRecord();

            // Identifier keys are skipped when already present, so a map that already holds them
            // keeps the existing values rather than failing on a duplicate Add.
            if (!writer.ContainsKey("di"))
                writer.Add("di", new JsonObject((long)this.SiteId));

            if (!writer.ContainsKey("ui"))
                writer.Add("ui", new JsonObject(this.UserId));

            if (!writer.ContainsKey("si"))
                writer.Add("si", new JsonObject((long)this.SessionId));

            // Page-view id and post type are written unconditionally; Read likewise always runs
            // the page-view id validator.
            writer.Add(ParameterPageViewId, new JsonObject(this._pageViewId));
            writer.Add(ParameterPostType, new JsonObject((long)this._postType));

            // From here on, nullable timings and marks are emitted only when they hold a value, so
            // an absent key on Read means the field stays null.
            if (this._aboveTheFoldMark.HasValue)
                writer.Add(ParameterAboveTheFoldMark, new JsonObject(this._aboveTheFoldMark.Value));

            if (this.CumulativeLayoutShift.HasValue)
                writer.Add(ParameterCumulativeLayoutShift, new JsonObject(this.CumulativeLayoutShift.Value));

            if (this._contentLoadTimeMSec.HasValue)
                writer.Add(ParameterContentLoadTime, new JsonObject(this._contentLoadTimeMSec.Value));

            if (this._dnsTimeMSec.HasValue)
                writer.Add(ParameterDnsTime, new JsonObject(this._dnsTimeMSec.Value));

            if (this._docCompleteTimeMSec.HasValue)
                writer.Add(ParameterDocCompleteTime, new JsonObject(this._docCompleteTimeMSec.Value));

            if (this._domInteractiveTimeMSec.HasValue)
                writer.Add(ParameterDomInteractiveTime, new JsonObject(this._domInteractiveTimeMSec.Value));

            if (this._domLoadedTimeMSec.HasValue)
                writer.Add(ParameterDomLoadedTime, new JsonObject(this._domLoadedTimeMSec.Value));

            if (this._documentFileSize.HasValue)
                writer.Add(ParameterDocumentFileSize, new JsonObject(this._documentFileSize.Value));

            if (this._engagementTimeMSec.HasValue)
                writer.Add(ParameterEngagementTime, new JsonObject(this._engagementTimeMSec.Value));

            if (this._entryToLoadMSec.HasValue)
                writer.Add(ParameterEntryToLoadTime, new JsonObject(this._entryToLoadMSec.Value));

            if (this._error.HasValue)
                writer.Add(ParameterError, new JsonObject((byte)this._error.Value));

            if (this._exitToEntryMSec.HasValue)
                writer.Add(ParameterExitToEntryTime, new JsonObject(this._exitToEntryMSec.Value));

            if (this._firstContentfulPaint.HasValue)
                writer.Add(ParameterFirstContentfulPaint, new JsonObject(this._firstContentfulPaint.Value));

            if (this._firstInputDelay.HasValue)
                writer.Add(ParameterFirstInputDelay, new JsonObject(this._firstInputDelay.Value));

            if (this._firstPaint.HasValue)
                writer.Add(ParameterFirstPaint, new JsonObject(this._firstPaint.Value));

            if (this._firstEngagementTimeMSec.HasValue)
                writer.Add(ParameterFirstEngagementTime, new JsonObject(this._firstEngagementTimeMSec.Value));

            if (this._fullConnectTimeMSec.HasValue)
                writer.Add(ParameterFullConnectTime, new JsonObject(this._fullConnectTimeMSec.Value));

            if (this._fullyLoadedMark.HasValue)
                writer.Add(ParameterFullyLoadedMark, new JsonObject(this._fullyLoadedMark.Value));

            if (this._fullyVisibleMark.HasValue)
                writer.Add(ParameterFullyVisibleMark, new JsonObject(this._fullyVisibleMark.Value));

            // Encodes the session flag as 1 for a new session and 2 otherwise. Read sets
            // IsNewSession only on 1 and never clears it, so a 2 relies on Clear or the prior
            // state for false.
            writer.Add(ParameterPageViewCounter, new JsonObject(this.IsNewSession ? (short)1 : (short)2));

            // The explicit new-page-view flag is only written for records whose Version is greater
            // than 4. When Read finds no such key it defaults IsNewPageView to true.
            if (4 < this.Version)
                writer.Add(ParameterIsNewPageView, new JsonObject(this.IsNewPageView ? (byte)1 : (byte)0));

            // When IsView is set, the new-page-view flag is duplicated under a second key. Read
            // uses that key both to set IsView and to overwrite IsNewPageView, and because that
            // happens after the version-gated key is handled, the duplicate wins.
            if (this.IsView)
                // keep writing this to hopefully BW compatibility
                writer.Add(ParameterNewView, new JsonObject(this.IsNewPageView ? (byte)1 : (byte)0));

            // The error count and the error list are gated separately: the count uses the field,
            // while the list uses JavaScriptErrorDataCount.
            if ((byte)0 < this._javaScriptErrorCount)
                writer.Add(ParameterJavaScriptErrorCount, new JsonObject(this._javaScriptErrorCount));

            if ((byte)0 < this.JavaScriptErrorDataCount)
            {
                writer.Add(ParameterJavaScriptErrorData, JsonObject.ConvertListToJsonObject(this._listJavaScriptErrors));
            }

            if (this.LargestContentfulPaintTimeMSec.HasValue)
                writer.Add(ParameterLargestContentfulPaintTime, new JsonObject(this.LargestContentfulPaintTimeMSec.Value));

            if (this._loadTimeMSec.HasValue)
                writer.Add(ParameterLoadTime, new JsonObject(this._loadTimeMSec.Value));

            if (this.LongTaskTimeMSec.HasValue)
                writer.Add(ParameterLongTaskTime, new JsonObject(this.LongTaskTimeMSec.Value));

            // Page abort is always written as 0 or 1, unlike the other flags, which are omitted
            // when false.
            writer.Add(ParameterPageAbort, new JsonObject(this.IsPageAbort ? (short)1 : (short)0));

            if ((byte)0 < this._redirectCount)
                writer.Add(ParameterRedirectCount, new JsonObject(this._redirectCount));

            if (this._redirectTimeMSec.HasValue)
                writer.Add(ParameterRedirectTime, new JsonObject(this._redirectTimeMSec.Value));

            // Response and wait times are plain counters rather than nullables, so zero means "not
            // recorded" and is not written.
            if ((ushort)0 < this._responseTimeMSec)
                writer.Add(ParameterResponseTime, new JsonObject(this._responseTimeMSec));

            if ((byte)0 < this._salesItems)
                writer.Add(ParameterSalesItems, new JsonObject(this._salesItems));

            if (this._salesRevenue.HasValue)
                writer.Add(ParameterSalesRevenue, new JsonObject(this._salesRevenue.Value));

            if (this.IsConversion)
                writer.Add(ParameterConversion, new JsonObject((byte)1));

            if (this.IsPreRendered)
                writer.Add(ParameterPreRendered, new JsonObject((byte)1));

            // SSL time is written only for SSL pages, even if a value is stored; Read restores it
            // whenever the key exists.
            if (this.IsSsl && this._sslTimeMSec.HasValue)
                writer.Add(ParameterSslTime, new JsonObject(this._sslTimeMSec.Value));

            if (this._statusCode.HasValue)
                writer.Add(ParameterStatusCode, new JsonObject(this._statusCode.Value));

            if (this._timeToInteractive.HasValue)
                writer.Add(ParameterTimeToInterative, new JsonObject(this._timeToInteractive.Value));

            if (this._timeOnPageMSec.HasValue)
                writer.Add(ParameterTimeOnPage, new JsonObject(this._timeOnPageMSec.Value));

            if (this._timeToUserActionMark.HasValue)
                writer.Add(ParameterTimeToUserActionMark, new JsonObject(this._timeToUserActionMark.Value));

            if (this.TotalBlockingTimeMSec.HasValue)
                writer.Add(ParameterTotalBlockingTime, new JsonObject(this.TotalBlockingTimeMSec.Value));

            if (this._visuallyCompleteTimeMSec.HasValue)
                writer.Add(ParameterVisuallyCompleteTime, new JsonObject(this._visuallyCompleteTimeMSec.Value));

            if ((ushort)0 < this._waitTimeMSec)
                writer.Add(ParameterWaitTime, new JsonObject(this._waitTimeMSec));

            // Strings are skipped when null or empty, so Read leaves these fields unset instead of
            // storing an empty string.
            if (!String.IsNullOrEmpty(this._pageGroupToken))
                writer.Add(ParameterPageGroupToken, new JsonObject(this._pageGroupToken));

            if (!String.IsNullOrEmpty(this._variationToken))
                writer.Add(ParameterVariationIndex, new JsonObject(this._variationToken));

            if (0 < this._screenHeight)
                writer.Add(ParameterScreenHeight, new JsonObject(this._screenHeight));

            if (0 < this._screenWidth)
                writer.Add(ParameterScreenWidth, new JsonObject(this._screenWidth));

            if ((ushort)0 < this._viewCount)
                writer.Add(ParameterViewCount, new JsonObject(this._viewCount));

            // The provider version goes out as a single string under "v". Read accepts only a
            // "v"-prefixed three-part form and splits it back into major, minor and revision.
            if (this.HasJavascriptProviderVersion)
                writer.Add("v", new JsonObject(this.JavascriptProviderVersionString));

            // Insight indicators become a nested object keyed by token, with each value wrapped in
            // its own JsonObject.
            byte count = this.CountInsightIndicatorsByToken;
            if ((byte)0 < count)
            {
                // Capacity is sized from the byte count as 1 + 2·count; for example, 3 indicators
                // give an initial capacity of 7.
                var dictionary = new Dictionary<string, JsonObject>(1 + (count << 1));
                foreach(var pair in this._dictionaryInsightIndicatorsByToken)
                {
                    dictionary[pair.Key] = new JsonObject(pair.Value);
                }
                writer.Add(ParameterInsightIndicators, new JsonObject(dictionary));
            }

            // Tracepoints reuse the count variable and follow the same token-keyed nested-object
            // layout as the indicators.
            count = this.CountInsightTracepointsByToken;
            if ((byte)0 < count)
            {
                var dictionary = new Dictionary<string, JsonObject>(1 + (count << 1));
                foreach (var pair in this._dictionaryInsightTracepointsByToken)
                {
                    dictionary[pair.Key] = new JsonObject(pair.Value);
                }
                writer.Add(ParameterInsightTracepoints, new JsonObject(dictionary));
            }

            if (!String.IsNullOrEmpty(this._referrer))
                writer.Add(ParameterReferrer, new JsonObject(this._referrer));

            // A single provider sub-object is written if any one of the product, Ajax or zone
            // lists is non-empty, and each list is added only when it has entries.
            if ((0 < this.CountGlimpseProducts) || (0 < this.CountGlimpseAjaxRecords) ||
                (0 < this.CountGlimpseZones))
            {
                // The internal-communication marker set to true is required by Read; without it
                // the whole provider sub-object is ignored on input.
                IDictionary<string, JsonObject> glimpseProvider = new Dictionary<string, JsonObject>();
                glimpseProvider[ParameterGlimpseProviderInternalCommunication] = new JsonObject(true);

                if ((0 < this.CountGlimpseProducts))
                    glimpseProvider[ParameterGlimpseProviderList] = JsonObject.ConvertListToJsonObject(this._listGlimpseProducts);

                if ((0 < this.CountGlimpseZones))
                    glimpseProvider[ParameterGlimpseZoneList] = JsonObject.ConvertListToJsonObject(this._listGlimpseZones);

                if ((0 < this.CountGlimpseAjaxRecords))
                    glimpseProvider[ParameterGlimpseAjaxList] = JsonObject.ConvertListToJsonObject(this._listAjaxRecords);

                writer.Add(ParameterGlimpseProvider, new JsonObject(glimpseProvider));
            }

            // The waterfall is written only when one is attached to the record.
            if (null != this._waterfall)
            {
                // Write clears the waterfall summary on the live object before serializing it, so
                // calling Write changes the record and the summary is never part of the output.
                this._waterfall.Summary = null;

                Dictionary<string, JsonObject> waterFall = new Dictionary<string, JsonObject>();
                // In trie mode the waterfall fills the nested map itself. Otherwise the whole
                // waterfall is stored under the internal-communication key, which is the only
                // layout Read checks for before reading it back.
                if (useTrieforWaterfall)
                {
                    this._waterfall.WriteAsTrie(waterFall);
                }
                else
                {
                    waterFall[ParameterWaterfallInternalCommunication] = JsonObject.ConvertObjectToJsonObject(this._waterfall);
                }
                writer.Add(ParameterWaterfall, new JsonObject(waterFall));
            }
            if (this.InteractionToNextPaint.HasValue)
                writer.Add(ParameterInteractionToNextPaint, new JsonObject(this.InteractionToNextPaint.Value));
            
            // Click and cursor flags are written as JSON true only when set; Read assigns them
            // from BooleanObject whenever the key exists.
            if(this.HasDeadClick)
                writer.Add(ParameterDeadClicks, JsonObject.True);
            if (this.HasErrorClick)
                writer.Add(ParameterErrorClicks, JsonObject.True);
            if (this.UserNetworkScore.HasValue)
                writer.Add(ParameterNetworkScore, new JsonObject(this.UserNetworkScore.Value));
            if (this.NumberOfRequests.HasValue)
                writer.Add(ParameterNumberOfRequests, new JsonObject(this.NumberOfRequests.Value));
            if(this.HasRageClick)
                writer.Add(ParameterRageClicks, JsonObject.True);
            if(this.HasThrashedCursor)
                writer.Add(ParameterHasThrashedCursor, JsonObject.True);
        }

        /// <summary>
        /// Entry point for a whole JSON object: it checks that the object is a dictionary, then
        /// reads it with doClear set to true so no earlier state survives.
        /// </summary>
        public void Read(JsonObject reader)
        {
            // Validates that the object is a dictionary before DictionaryObject is taken on the
            // next line.
            reader.ValidateDictionary();
            IDictionary<string, JsonObject> dictionary = reader.DictionaryObject;
            Read(dictionary, true);
        }

        /// <summary>
        /// Restores fields from a key map produced by Write. Most fields change only when their key
        /// is present, so with doClear false this merges the input over the current state. Values
        /// pass through the GlimpseDetailsRecord validators, which receive this record along with
        /// the field label.
        /// </summary>
        public void Read(IDictionary<string, JsonObject> reader, bool doClear)
        {
            // Marks the record as having been populated from JSON before any field is touched.
            _readFromJson = true;
            // Without clearing, flags such as IsNewSession, IsConversion and IsPageAbort can only
            // be turned on by this method, never off, so earlier true values persist.
            if (doClear)
                this.Clear();
            // Prepared after the optional Clear so the identifier checks below see the prepared
            // details record.
            this.PrepareDetailsRecord();

            JsonObject valueObject;

            // The site id is taken from JSON only when the record has none yet, so a site id
            // already set is kept over the input.
            if (0 == this.SiteId)
            {
                if(reader.TryGetValue("di", out valueObject))
                    this._detailsRecord.SiteId = GlimpseDetailsRecord.ValidateIntId(valueObject, "site");
            }

            // User and session ids are filled only when not yet positive.
            if (0 >= this._detailsRecord.UserId)
            {
                // The TryGetValue result is not checked here, so the validator receives whatever
                // the lookup left in valueObject even when the key is missing.
                reader.TryGetValue("ui", out valueObject);
                this._detailsRecord.UserId = GlimpseDetailsRecord.ValidateUserId(valueObject);
            }

            if (0 >= this._detailsRecord.SessionId)
            {
                reader.TryGetValue("si", out valueObject);
                this._detailsRecord.SessionId = GlimpseDetailsRecord.ValidateIntId(valueObject, "session");
            }

            // The page-view id is always validated, even when its key is absent, in the same
            // unchecked way as the user id.
            reader.TryGetValue(ParameterPageViewId, out valueObject);
            this._pageViewId = GlimpseDetailsRecord.ValidateUShort(valueObject, "page-view-id", this);

            if (reader.TryGetValue(ParameterPostType, out valueObject))
                this._postType = ValidatePostType(valueObject, this);

            // Most timing fields go through the nullable int validator with 300000 as the
            // upper-bound argument. DNS, DOM, full-connect and SSL times use the ushort variant
            // instead.
            if (reader.TryGetValue(ParameterAboveTheFoldMark, out valueObject))
                this._aboveTheFoldMark = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "above-the-fold-mark", this, 300000);

            if (reader.TryGetValue(ParameterContentLoadTime, out valueObject))
                this._contentLoadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "content-load", this, 300000);

            if (reader.TryGetValue(ParameterCumulativeLayoutShift, out valueObject))
                this.CumulativeLayoutShift = GlimpseDetailsRecord.ValidateFloatNullable(valueObject, "cumulative-layout-shift", this);

            if (reader.TryGetValue(ParameterDnsTime, out valueObject))
                this._dnsTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(valueObject, "dns", this);

            if (reader.TryGetValue(ParameterDocCompleteTime, out valueObject))
                this._docCompleteTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "doc-complete", this, 300000);

            if (reader.TryGetValue(ParameterDomInteractiveTime, out valueObject))
                this._domInteractiveTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(valueObject, "dom-interactive", this);

            if (reader.TryGetValue(ParameterDomLoadedTime, out valueObject))
                this._domLoadedTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(valueObject, "dom-loaded", this);

            if (reader.TryGetValue(ParameterDocumentFileSize, out valueObject))
                this._documentFileSize = GlimpseDetailsRecord.ValidateUIntNullable(valueObject, "document-file-size", this);

            // Engagement, first-engagement and time-on-page use the MaxTimingMSecSession bound
            // rather than 300000.
            if (reader.TryGetValue(ParameterEngagementTime, out valueObject))
                this._engagementTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "engagement", this, MaxTimingMSecSession);

            if (reader.TryGetValue(ParameterEntryToLoadTime, out valueObject))
                this._entryToLoadMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "entry-to-load", this, 300000);

            // The validated byte is cast straight to the network-error enum, with no check that it
            // names a defined member.
            if (reader.TryGetValue(ParameterError, out valueObject))
                this._error = (AvailableRealUserWebNetworkError)GlimpseDetailsRecord.ValidateByte(valueObject, "error", this);

            if (reader.TryGetValue(ParameterExitToEntryTime, out valueObject))
                this._exitToEntryMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "exit-to-entry", this, 300000);

            if (reader.TryGetValue(ParameterFirstContentfulPaint, out valueObject))
                this._firstContentfulPaint = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "first-contentful-paint", this, 300000);

            if (reader.TryGetValue(ParameterFirstInputDelay, out valueObject))
                this._firstInputDelay = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "first-input-delay", this, 300000);

            if (reader.TryGetValue(ParameterFirstPaint, out valueObject))
                this._firstPaint = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "first-paint", this, 300000);

            if (reader.TryGetValue(ParameterFirstEngagementTime, out valueObject))
                this._firstEngagementTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "first-engagement", this, MaxTimingMSecSession);

            if (reader.TryGetValue(ParameterFullConnectTime, out valueObject))
                this._fullConnectTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(valueObject, "full-connect", this);

            if (reader.TryGetValue(ParameterFullyLoadedMark, out valueObject))
                this._fullyLoadedMark = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "fully-loaded-mark", this, 300000);

            if (reader.TryGetValue(ParameterFullyVisibleMark, out valueObject))
                this._fullyVisibleMark = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "fully-visible-mark", this, 300000);

            // A present key sets IsNewPageView only when it equals 1. A missing key, as in records
            // written at Version 4 or below, defaults IsNewPageView to true.
            if (reader.TryGetValue(ParameterIsNewPageView, out valueObject))
            {
                if (1 == valueObject.IntegerObject)
                    this.IsNewPageView = true;
            }
            else
            {
                this.IsNewPageView = true;
            }

            // Only the value 1 turns on IsNewSession. The value 2 that Write uses for an existing
            // session leaves the field untouched.
            if (reader.TryGetValue(ParameterPageViewCounter, out valueObject))
            {
                if (1 == valueObject.IntegerObject)
                    this.IsNewSession = true;
            }

            // The duplicate key written for views sets IsView and then decides IsNewPageView. For
            // example, a value of 0 here overrides the true set from the version-gated key above.
            if (reader.TryGetValue(ParameterNewView, out valueObject))
            {
                this.IsView = true;
                this.IsNewPageView = (1 == valueObject.IntegerObject) ? true : false;
            }

            // The error count is read independently of the error list, so the two can disagree if
            // the input does.
            if (reader.TryGetValue(ParameterJavaScriptErrorCount, out valueObject))
                this._javaScriptErrorCount = GlimpseDetailsRecord.ValidateByte(valueObject, "javascript-error-count", this);

            // Read children, after I'm done with top parent.
            if (reader.TryGetValue(ParameterJavaScriptErrorData, out valueObject))
            {
                if (valueObject.IsArray)
                {
                    List<GlimpseDetailsScriptErrorData> listData = null;
                    JsonObject.ConvertJsonObjectToList<GlimpseDetailsScriptErrorData>(valueObject, ref listData);
                    this.ListJavaScriptErrors = listData;
                }
            }

            if (reader.TryGetValue(ParameterLargestContentfulPaintTime, out valueObject))
                this.LargestContentfulPaintTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "largest-contentful-paint", this, 300000);

            if (reader.TryGetValue(ParameterLoadTime, out valueObject))
                this._loadTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "load", this, 300000);

            if (reader.TryGetValue(ParameterLongTaskTime, out valueObject))
                this.LongTaskTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "long-task", this, 300000);

            if (reader.TryGetValue(ParameterPageAbort, out valueObject))
            {
                if (1 == valueObject.IntegerObject)
                    this.IsPageAbort = true;
            }

            if (reader.TryGetValue(ParameterRedirectCount, out valueObject))
                this._redirectCount = GlimpseDetailsRecord.ValidateByte(valueObject, "redirect-count", this);

            if (reader.TryGetValue(ParameterRedirectTime, out valueObject))
                this._redirectTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "redirect", this, 300000);

            // Response, time-to-user-action and wait times use the non-nullable timing validator.
            if (reader.TryGetValue(ParameterResponseTime, out valueObject))
                this._responseTimeMSec = GlimpseDetailsRecord.ValidateTimingInt(valueObject, "response", this);

            if (reader.TryGetValue(ParameterSalesItems, out valueObject))
                this._salesItems = GlimpseDetailsRecord.ValidateByte(valueObject, "sales-items", this);

            if (reader.TryGetValue(ParameterSalesRevenue, out valueObject))
                this._salesRevenue = GlimpseDetailsRecord.ValidateFloatNullable(valueObject, "sales-revenue", this);

            if (reader.TryGetValue(ParameterConversion, out valueObject))
            {
                if (1 == valueObject.IntegerObject)
                    this.IsConversion = true;
            }

            if (reader.TryGetValue(ParameterPreRendered, out valueObject))
            {
                if (1 == valueObject.IntegerObject)
                    this.IsPreRendered = true;
            }

            if (reader.TryGetValue(ParameterScreenHeight, out valueObject))
                this._screenHeight = GlimpseDetailsRecord.ValidateScreenDimension(valueObject, "height", this);

            if (reader.TryGetValue(ParameterScreenWidth, out valueObject))
                this._screenWidth = GlimpseDetailsRecord.ValidateScreenDimension(valueObject, "width", this);

            if (reader.TryGetValue(ParameterSslTime, out valueObject))
                this._sslTimeMSec = GlimpseDetailsRecord.ValidateTimingUShortNullable(valueObject, "ssl", this);

            // The status code is cast to ushort without going through a validator, unlike the
            // neighbouring fields.
            if (reader.TryGetValue(ParameterStatusCode, out valueObject))
                this._statusCode = (ushort)valueObject.IntegerObject;

            if (reader.TryGetValue(ParameterTimeOnPage, out valueObject))
                this._timeOnPageMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "on-page", this, MaxTimingMSecSession);

            if (reader.TryGetValue(ParameterTimeToInterative, out valueObject))
                this._timeToInteractive = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "to-interactive", this, 300000);

            if (reader.TryGetValue(ParameterTimeToUserActionMark, out valueObject))
                this._timeToUserActionMark = GlimpseDetailsRecord.ValidateTimingInt(valueObject, "time-to-user-action-mark", this);

            if (reader.TryGetValue(ParameterTotalBlockingTime, out valueObject))
                this.TotalBlockingTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "total-blocking", this, 300000);

            if (reader.TryGetValue(ParameterVisuallyCompleteTime, out valueObject))
                this._visuallyCompleteTimeMSec = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "visually-complete", this, 300000);

            if (reader.TryGetValue(ParameterWaitTime, out valueObject))
                this._waitTimeMSec = GlimpseDetailsRecord.ValidateTimingInt(valueObject, "wait", this);

            // Page-group, variation and referrer strings are copied as given, with no validation.
            if (reader.TryGetValue(ParameterPageGroupToken, out valueObject))
                this._pageGroupToken = valueObject.StringObject;

            if (reader.TryGetValue(ParameterVariationIndex, out valueObject))
                this._variationToken = valueObject.StringObject;

            if (reader.TryGetValue(ParameterViewCount, out valueObject))
                this._viewCount = GlimpseDetailsRecord.ValidateUShort(valueObject, "view-count", this);

            // The version is parsed only when "v" holds a string.
            if (reader.TryGetValue("v", out valueObject))
            {
                if (valueObject.IsString)
                {
                    string providerVersion = valueObject.StringObject;
                    // "v3.0.0"
                    if (!String.IsNullOrEmpty(providerVersion) && 'v' == providerVersion[0])
                    {
                        // For example, "v3.1.12" becomes "3.1.12", splits into three parts and
                        // sets major 3, minor 1 and revision 12. Text with a different number of
                        // parts, such as "v3.1", is ignored.
                        providerVersion = providerVersion.Substring(1);
                        string[] split = providerVersion.Split('.');
                        // Each part is parsed on its own, so a part that is not a valid byte (for
                        // example "300") leaves only that component unchanged.
                        if (3 == split.Length)
                        {
                            byte utilBy;
                            // Ignore false alarm, it is about not setting values to zero if error is produced.
                            if (byte.TryParse(split[0], out utilBy))
                                this.JavascriptProviderMajorVersion = utilBy;
                            if (byte.TryParse(split[1], out utilBy))
                                this.JavascriptProviderMinorVersion = utilBy;
                            if (byte.TryParse(split[2], out utilBy))
                                this.JavascriptProviderRevisionVersion = utilBy;
                        }
                    }
                }
            }

            if (reader.TryGetValue(ParameterInsightIndicators, out valueObject))
            {
                if (valueObject.IsDictionary)
                {
                    IDictionary<string, JsonObject> dictionary = valueObject.DictionaryObject;
                    int count = dictionary.Count;
                    // Both integer and float values are accepted and read through FloatObject;
                    // entries of any other type are skipped.
                    if (0 < count)
                    {
                        foreach(var pair in dictionary)
                        {
                            JsonObject valueToken = pair.Value;
                            if(valueToken.IsInteger || valueToken.IsFloat)
                            {
                                // The first token that AddInsightIndicatorByToken refuses stops
                                // the loop, so the remaining pairs in the dictionary's enumeration
                                // order are dropped.
                                if(!this.AddInsightIndicatorByToken(pair.Key,valueToken.FloatObject))
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }

            if (reader.TryGetValue(ParameterInsightTracepoints, out valueObject))
            {
                if (valueObject.IsDictionary)
                {
                    IDictionary<string, JsonObject> dictionary = valueObject.DictionaryObject;
                    int count = dictionary.Count;
                    if (0 < count)
                    {
                        string encodedValue;
                        foreach (var pair in dictionary)
                        {
                            // valueObject is reused as the loop variable here. Only non-empty
                            // strings are passed on, and the first rejected tracepoint ends the
                            // loop, as it does for indicators.
                            valueObject = pair.Value;
                            if (valueObject.IsString)
                            {
                                encodedValue = valueObject.StringObject;
                                if (!String.IsNullOrEmpty(encodedValue))
                                {
                                    if (!this.AddInsightTracepointByToken(pair.Key, encodedValue))
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (reader.TryGetValue(ParameterReferrer, out valueObject))
                this._referrer = valueObject.StringObject;

            // The provider sub-object is read only if it is a dictionary carrying the
            // internal-communication marker that Write always adds.
            if (reader.TryGetValue(ParameterGlimpseProvider, out valueObject) && valueObject.IsDictionary && valueObject.DictionaryObject.ContainsKey(ParameterGlimpseProviderInternalCommunication))
            {
                if (valueObject.DictionaryObject.TryGetValue(ParameterGlimpseProviderList, out JsonObject productList))
                {
                    // Each list is deserialized into the record's field by ref, so whatever
                    // instance ConvertJsonObjectToList leaves there replaces the field.
                    JsonObject.ConvertJsonObjectToList<GlimpseWebProductRecord>(productList, ref this._listGlimpseProducts);
                }
                if (valueObject.DictionaryObject.TryGetValue(ParameterGlimpseZoneList, out productList))
                {
                    JsonObject.ConvertJsonObjectToList<GlimpseWebZoneRecord>(productList, ref this._listGlimpseZones);
                }
                if (valueObject.DictionaryObject.TryGetValue(ParameterGlimpseAjaxList, out productList))
                {
                    JsonObject.ConvertJsonObjectToList<GlimpseAjaxRecord>(productList, ref this._listAjaxRecords);
                    // The Ajax total is recalculated right after the Ajax list is loaded, so it
                    // matches the list that was just read.
                    this.CalculateTotalAjaxMSec();
                }
            }

            // Only the layout stored under the internal-communication key is restored, which is
            // what Write produces when the trie flag is false.
            if (reader.TryGetValue(ParameterWaterfall, out valueObject) && valueObject.IsDictionary 
                && valueObject.DictionaryObject.ContainsKey(ParameterWaterfallInternalCommunication))
            {
                // An existing waterfall is reused and read into, and a new one is created only
                // when none is attached.
                if (null == _waterfall)
                    _waterfall = new GlimpseWebWaterfallRecord();
                _waterfall.Read(valueObject.DictionaryObject[ParameterWaterfallInternalCommunication]);
            }
            if (reader.TryGetValue(ParameterInteractionToNextPaint, out valueObject))
                this.InteractionToNextPaint = GlimpseDetailsRecord.ValidateTimingIntNullable(valueObject, "interaction-next-paint", this, 300000);
            // These keys are assigned directly from BooleanObject, so unlike the 0/1 flags above,
            // a false value present in the input does clear the flag.
            if (reader.TryGetValue(ParameterDeadClicks, out valueObject))
                this.HasDeadClick = valueObject.BooleanObject;
            if (reader.TryGetValue(ParameterErrorClicks, out valueObject))
                this.HasErrorClick = valueObject.BooleanObject;
            if (reader.TryGetValue(ParameterNetworkScore, out valueObject))
                this.UserNetworkScore = GlimpseDetailsRecord.ValidateByte(valueObject, "network-score", this);
            if (reader.TryGetValue(ParameterNumberOfRequests, out valueObject))
                this.NumberOfRequests = GlimpseDetailsRecord.ValidateUShort(valueObject, "number-of-requests", this);
            if(reader.TryGetValue(ParameterRageClicks, out valueObject))
                this.HasRageClick = valueObject.BooleanObject;
            if(reader.TryGetValue(ParameterHasThrashedCursor, out valueObject))
                this.HasThrashedCursor = valueObject.BooleanObject;
        }
    }
}
