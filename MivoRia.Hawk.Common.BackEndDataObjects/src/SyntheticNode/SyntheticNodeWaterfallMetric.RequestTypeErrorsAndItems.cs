using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

using MivoRia.Common.Core;
using MivoRia.Common.Core.IO;
using MivoRia.Common.Core.Log;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Core.Web;
using MivoRia.Common.Data;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Common.Server.Insight;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.Feeder;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode
{
    /// <summary>
    /// This class represents Synthetic Node Waterfall Metric Data passed from the Agent to the Backend.
    /// </summary>
    public partial class SyntheticNodeWaterfallMetric : BaseWaterfallMetric, IEquatable<SyntheticNodeWaterfallMetric>, IReportAggregationResultsData, IReportAggregationData, IReportDimensionData, IReportDimensionRegistered, ISyntheticNodeInsightData, IHasInternetServices
    {
        #region Functions Public - Request Type

        /// <summary>
        /// Is the specific metric type a match for the object's data container's test step request type.
        /// </summary>
        /// <param name="metricType">Type of metric to look for.</param>
        /// <returns>Returns True if the metric exists.</returns>
        public bool IsRequestTypeMatch(AvailablePartitionTestReportMetricType metricType)
        {
            // A null tag type never matches any metric type.
            AvailableTagType? tagType = TagType;

            if (!tagType.HasValue)
            {
                return false;
            }

            bool isMatch = false;

            // Metric types not listed here never match.
            switch (metricType)
            {
                case AvailablePartitionTestReportMetricType.BoomCore:
                    if (tagType.Value == AvailableTagType.Boom)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.DefaultCore:
                    if (tagType.Value == AvailableTagType.Default)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.InitialCore:
                    if (tagType.Value == AvailableTagType.Initial)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.MainCore:
                    if (tagType.Value == AvailableTagType.Main)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.TaggedCore:
                    if (tagType.Value == AvailableTagType.Tagged)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.UntaggedCore:
                    if (tagType.Value == AvailableTagType.Untagged)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ViewCore:
                    if (tagType.Value == AvailableTagType.View)
                    {
                        isMatch = true;
                    }
                    break;

                case AvailablePartitionTestReportMetricType.ViewEndCore:
                    if (tagType.Value == AvailableTagType.ViewEnd)
                    {
                        isMatch = true;
                    }
                    break;
            }

            return isMatch;
        }

        #endregion


        #region Functions Public - Load Checks and Error Codes

        /// <summary>
        /// Do some full checks to see if the metric is loaded (including the redirect, if one exists).
        /// </summary>
        /// <param name="ignoreSystemError">True to ignore a system error if one is flagged.</param>
        /// <returns>Returns True if the metric and the redirect are considered loaded.</returns>
        public bool IsLoadedFullCheck(bool ignoreSystemError)
        {
            bool isLoaded = IsLoadedFinalCheck(ignoreSystemError);

            // The redirect is checked only if this metric is loaded, so a failure at any level
            // makes the whole chain unloaded. The recursion covers every deeper redirect.
            if (isLoaded && _metricRedirect != null)
            {
                isLoaded = _metricRedirect.IsLoadedFullCheck(ignoreSystemError);
            }

            return isLoaded;
        }

        /// <summary>
        /// Do a check on whether the result is considered loaded.
        /// </summary>
        /// <param name="ignoreSystemError">True to ignore a system error if one is flagged.</param>
        /// <returns>Returns True if it is considered loaded.</returns>
        public bool IsLoadedFinalCheck(bool ignoreSystemError)
        {
            return CheckIsLoaded(true, false, ignoreSystemError);
        }

        /// <summary>
        /// Gets an error code with a look up to determine if a generic "Response HTTP Error" one exists that
        /// refers to a general error status code that is mapped as a catch-all.
        /// </summary>
        /// <param name="useErrorCodeAny">Whether to use the any error code which is the initial or first error code in case
        /// there were multiple attempts (i.e. if there were redirects and other redirects after), favoring the first one; true to
        /// use the any error code and false to use the latest error code.</param>
        /// <param name="errorCodeOverride">An overridden error code to use if one is passed.</param>
        /// <returns>The error code if found, or the result of <see cref="WinHttpErrorCode.ResponseHttpError"/>
        /// otherwise.</returns>
        public ushort GetErrorCodeWithLookup(bool useErrorCodeAny = false, ushort? errorCodeOverride = null)
        {
            ushort errorCode;

            // An explicit override wins over both the first-attempt error code and the latest one,
            // but it still goes through the status remapping below.
            errorCode = errorCodeOverride ?? (useErrorCodeAny ? ErrorCodeAnyWithoutLookup : _errorCode);

            if (errorCode == (ushort)WinHttpErrorCode.ResponseHttpError &&
                _returnCode >= 400 && _returnCode < 600)
            {
                // A generic HTTP error with a 4xx or 5xx return code is remapped into a per-status
                // block starting at 55400, e.g. return code 404 gives 55404 and 503 gives 55503.
                // Other error codes, and return codes outside 400 to 599, pass through unchanged.
                errorCode = (ushort)(55400 + (_returnCode - 400));
            }

            return errorCode;
        }

        /// <summary>
        /// Handles whether special agent monitor errors exist (server-side) for the object's browser results string.
        /// </summary>
        /// <param name="useAny">Whether to use the any browser error string which is the initial or first error string in case
        /// there were multiple attempts (i.e. if there were redirects and other redirects after), favoring the first one; true to
        /// use the any error string and false to use the latest error string.</param>
        /// <returns>The agent monitor error object if found, null otherwise.</returns>
        internal Feeder.FeederAgentMonitorError GetAgentBrowserError(bool useAny = false)
        {
            string browserErrorString = useAny ? BrowserErrorStringAny : _browserErrorString;

            // Both null and empty error strings mean no browser error, and no lookup is made.
            if (string.IsNullOrEmpty(browserErrorString))
            {
                return null;
            }

            return GetAgentMonitorError(browserErrorString);
        }

        /// <summary>
        /// Gets the agent monitor error (if one exists) for the specified browser error string.
        /// </summary>
        /// <param name="browserErrorString">The browser error string.</param>
        /// <returns>A populated <see cref="FeederAgentMonitorError"/> instance if the browser error string has a match; otherwise, null if no
        /// such error string has a match.</returns>
        public static Feeder.FeederAgentMonitorError GetAgentMonitorError(string browserErrorString)
        {
            // This returns null when no error job instance exists, as well as when nothing
            // matches.
            return FeederAgentMonitorErrorJob.Instance?.Find(AvailableMonitorType.WebBrowserProxy, browserErrorString);
        }

        /// <summary>
        /// Is the redirect error type a higher priority than the parent error type so that the redirect error type overrides the parent.
        /// </summary>
        /// <param name="errorTypeParent">Error type from the parent metric.</param>
        /// <param name="errorTypeRedirect">Error type from the redirect metric.</param>
        /// <returns>Returns True if the redirect error type is a higher priority than the parent error type.</returns>
        public static bool IsRedirectErrorTypeHigherPriorityThanParentErrorType(AvailableSyntheticErrorType errorTypeParent, AvailableSyntheticErrorType errorTypeRedirect)
        {
            // Lower non-zero enum values rank higher. The redirect wins only if it has a real
            // error and the parent either has none or a numerically larger error type, so a None
            // redirect never overrides.
            return errorTypeRedirect > AvailableSyntheticErrorType.None &&
                   (errorTypeParent == AvailableSyntheticErrorType.None || errorTypeRedirect < errorTypeParent);
        }

        #endregion


        #region Functions Public - Support Services Used

        /// <summary>
        /// Get all the internet services which are used for this metric and, if it exists, the redirect 
        /// metric (and the redirect's redirect, if one exists, and so on, recursively).
        /// </summary>
        /// <returns>Returns a list of all internet service ids. It can be empty and can contain duplicates.</returns>
        public IEnumerable<short> GetSystemServices()
        {
            // Without a redirect, the set itself is returned, which may be null. With a redirect,
            // a lazy walk of the chain is returned; it skips null sets and can repeat ids across
            // levels.
            return !HasRedirectMetric ? _setInternetServicesUsed : GetSystemServicesPrivate();
        }

        /// <summary>
        /// Get all the stackmap services which are used for this service.
        /// </summary>
        /// <returns>Returns a list of all stackmap service ids. It can be empty and can contain duplicates.</returns>
        public IEnumerable<int> GetStackMapServices()
        {
            // This behaves as GetSystemServices does: it can return null with no redirect, and a
            // lazy enumeration of the chain otherwise.
            return !HasRedirectMetric ? SetStackMapServicesUsed : GetStackMapServicesPrivate();
        }

        private IEnumerable<short> GetSystemServicesPrivate()
        {
            SyntheticNodeWaterfallMetric page = this;

            // The walk follows _metricRedirect until null and has no depth cap, unlike
            // SetToLatestVersion.
            while (page != null)
            {
                if (page._setInternetServicesUsed != null)
                {
                    foreach (short internetServiceId in page._setInternetServicesUsed)
                    {
                        yield return internetServiceId;
                    }
                }

                page = page._metricRedirect;
            }
        }

        private IEnumerable<int> GetStackMapServicesPrivate()
        {
            SyntheticNodeWaterfallMetric page = this;

            while (page != null)
            {
                if (page.SetStackMapServicesUsed != null)
                {
                    foreach (int stackmapServiceId in page.SetStackMapServicesUsed)
                    {
                        yield return stackmapServiceId;
                    }
                }

                page = page._metricRedirect;
            }
        }

        #endregion


        #region Functions Private (Internal) - Property Getters

        /// <summary>
        /// The checks run in a fixed order, so the first category that matches wins. For example, a
        /// DNS failure that also timed out is reported as Dns.
        /// </summary>
        private AvailableSyntheticErrorType GetErrorType(bool allowCancel)
        {
            AvailableSyntheticErrorType errorType = AvailableSyntheticErrorType.None;

            if (IsErrorNonCancelledCase)
            {
                if (IsDnsError)
                {
                    errorType = AvailableSyntheticErrorType.Dns;
                }
                else if (IsConnectionError)
                {
                    errorType = AvailableSyntheticErrorType.Connection;
                }
                else if (IsSslError)
                {
                    errorType = AvailableSyntheticErrorType.Ssl;
                }
                else if (IsNoResponseError)
                {
                    errorType = AvailableSyntheticErrorType.ResponseNone;
                }
                else if (IsResponseError)
                {
                    errorType = AvailableSyntheticErrorType.ResponseHasError;
                }
                else if (IsTimeoutError)
                {
                    errorType = AvailableSyntheticErrorType.Timeout;
                }
                else if (IsObjectContentSystemError)
                {
                    errorType = AvailableSyntheticErrorType.SystemResource;
                }
                else if (IsTransactionError)
                {
                    errorType = AvailableSyntheticErrorType.Transaction;
                }
                else if (IsPageContentError)
                {
                    errorType = AvailableSyntheticErrorType.Content;
                }
                else
                {
                    errorType = AvailableSyntheticErrorType.Other;
                }
            }
            else if (allowCancel && IsOtherError)
            {
                errorType = AvailableSyntheticErrorType.Other;
            }

            return errorType;
        }

        #endregion


        #region Functions Public - Add and Remove Items

        /// <summary>
        /// Adds the data string for a cookie to the internal dictionary.
        /// </summary>
        /// <param name="cookieData">The cookie data string to add.</param>
        /// <param name="addToDictionary">Whether to actually store the cookie string or to just ignore it.</param>
        /// <returns>Returns True if the cookie data string is added.</returns>
        public bool AddCookie(string cookieData, bool addToDictionary)
        {
            // A null cookie string throws. The dictionary is created on first use.
            if (cookieData == null)
            {
                throw new ArgumentNullException(nameof(cookieData));
            }

            if (_cookieDictionary == null)
            {
                _cookieDictionary = new SyntheticNodeCookieDictionary();
            }

            return _cookieDictionary.Add(cookieData, addToDictionary);
        }

        /// <summary>
        /// Same as AddCookie(cookieData, addToDictionary), optionally trimming a trailing ';' name-value separator first.
        /// </summary>
        public bool AddCookie(string cookieData, bool trimTrailingNameValueSeparator, bool addToDictionary = true)
        {
            return AddCookie(trimTrailingNameValueSeparator ? cookieData?.TrimEnd().TrimEnd(';') : cookieData, addToDictionary);
        }

        /// <summary>
        /// Adds a support internet service used.
        /// </summary>
        /// <param name="foundInternetServiceId">Internet service id to add.</param>
        public void AddInternetServiceUsed(short foundInternetServiceId)
        {
            // Id 0 is ignored and never stored.
            if (foundInternetServiceId == 0)
            {
                return;
            }

            if (_setInternetServicesUsed == null)
            {
                _setInternetServicesUsed = new HashSet<short> { foundInternetServiceId };
            }
            else if (_setInternetServicesUsed.Count < 32) // max internet services allowed
            {
                _setInternetServicesUsed.Add(foundInternetServiceId);
            }
        }

        /// <summary>
        /// Adds support internet services used.
        /// </summary>
        /// <param name="foundInternetServices">Collection of internet service ids to add.</param>
        public void AddInternetServicesUsed(IEnumerable<short> foundInternetServices)
        {
            if (foundInternetServices == null)
            {
                return;
            }

            foreach (short foundInternetService in foundInternetServices)
            {
                AddInternetServiceUsed(foundInternetService);
            }
        }

        /// <summary>
        /// Adds a support stackmap service used.
        /// </summary>
        /// <param name="foundInternetServiceId">Stackmap service id to add.</param>
        public void AddStackMapServicesUsed(int foundInternetServiceId)
        {
            if (foundInternetServiceId == 0)
            {
                return;
            }

            if (SetStackMapServicesUsed == null)
            {
                SetStackMapServicesUsed = new HashSet<int> { foundInternetServiceId };
            }
            else if (SetStackMapServicesUsed.Count < 32) // max services allowed
            {
                SetStackMapServicesUsed.Add(foundInternetServiceId);
            }
        }

        /// <summary>
        /// Adds support stackmap services used.
        /// </summary>
        /// <param name="foundInternetServices">Collection of stackmap service ids to add.</param>
        public void AddStackMapServicesUsed(IEnumerable<int> foundInternetServices)
        {
            if (foundInternetServices == null)
            {
                return;
            }

            foreach (int foundInternetService in foundInternetServices)
            {
                AddStackMapServicesUsed(foundInternetService);
            }
        }

        /// <summary>
        /// Clears the set of internet services and stackmap services used.
        /// </summary>
        public void ClearServicesUsed()
        {
            _setInternetServicesUsed = null;
            SetStackMapServicesUsed = null;
        }

        /// <summary>
        /// Adds the data string for a cookie to the request internal dictionary.
        /// </summary>
        /// <param name="cookieData">The cookie data string to add.</param>
        /// <param name="addToDictionary">Whether to actually store the cookie string or to just ignore it.</param>
        /// <returns>Returns True if the cookie data string is added.</returns>
        public bool AddCookieRequest(string cookieData, bool addToDictionary)
        {
            if (cookieData == null)
            {
                throw new ArgumentNullException(nameof(cookieData));
            }

            if (_cookieDictionaryRequest == null)
            {
                _cookieDictionaryRequest = new SyntheticNodeCookieDictionaryFlyweight();
            }

            return _cookieDictionaryRequest.Add(cookieData, addToDictionary);
        }

        /// <summary>
        /// Same as AddCookieRequest(cookieData, addToDictionary), optionally trimming a trailing ';' name-value separator first.
        /// </summary>
        public bool AddCookieRequest(string cookieData, bool trimTrailingNameValueSeparator, bool addToDictionary = true)
        {
            return AddCookieRequest(trimTrailingNameValueSeparator ? cookieData?.TrimEnd().TrimEnd(';') : cookieData, addToDictionary);
        }

        /// <summary>
        /// Check whether custom data should be set to the metric from the http response content (if any)
        /// and from the http headers response.
        /// </summary>
        /// <param name="listCustomElements">Collection of custom data elements.</param>
        /// <param name="watchTimeout">Watch to determine timeout limits.</param>
        /// <param name="preventDuplicates">Whether to prevent duplicate checking.</param>
        /// <returns>Returns the count of custom data that could be added from this call.</returns>
        public int CheckCustomData(IList<FeederCustomTestDataElementFlyweight> listCustomElements, StopWatch watchTimeout, bool preventDuplicates)
        {
            int countResult = 0;
            int countSize = listCustomElements == null ? 0 : listCustomElements.Count;

            if (countSize == 0)
            {
                return countResult;
            }

            int idCustom;
            FeederCustomTestDataElementFlyweight customElement;

            AvailableCustomTestDataSourceType availableCustomTestDataSourceType;

            string[] lines;
            string[] linesHeaders;

            double valueDouble;

            InsightResponseData insightResponseData = null;
            JsonObject jsonObject = null;

            bool isInsightParsed = false;
            bool doCheckContent = false;
            bool doCheckHeaders = false;

            string contentResponse = HttpResponseContent;
            bool hasContentResponse = !string.IsNullOrEmpty(contentResponse);

            Dictionary<int, bool> dictionaryPreventDuplicates = null;

            // Duplicate prevention applies only on the last metric of a redirect chain. Ids
            // already held as dimensions or metrics there are skipped, so a second pass does not
            // add them again.
            if (preventDuplicates && _metricRedirect == null) // only verify at the final step or metric
            {
                dictionaryPreventDuplicates = new Dictionary<int, bool>(17);

                if (0 < CountCustomDataElementDimensions)
                {
                    IList<SyntheticNodeCustomTestDataElementDimension> listDimensions = _customDataElements.ListDimensions;

                    foreach (SyntheticNodeCustomTestDataElementDimension dimension in listDimensions)
                    {
                        dictionaryPreventDuplicates[dimension.Id] = true;
                    }
                }

                if (0 < CountCustomDataElementMetrics)
                {
                    IList<SyntheticNodeCustomTestDataElementMetric> listMetrics = _customDataElements.ListMetrics;

                    foreach (SyntheticNodeCustomTestDataElementMetric metric in listMetrics)
                    {
                        dictionaryPreventDuplicates[metric.Id] = true;
                    }
                }
            }

            // First pass: this decides which sources are needed, so content lines, header lines,
            // JSON and insight headers are each parsed at most once. It never parses a source that
            // no element asks for.
            for (int i = 0; i < countSize; i++)
            {
                customElement = listCustomElements[i];

                if (customElement.InsightModuleDataType == AvailableInsightModuleDataType.None)
                {
                    if (!customElement.IsFormatJsonPath)
                    {
                        availableCustomTestDataSourceType = customElement.SourceType;

                        if (availableCustomTestDataSourceType == AvailableCustomTestDataSourceType.HttpContentResponse)
                        {
                            doCheckContent = true;
                        }
                        else if (availableCustomTestDataSourceType == AvailableCustomTestDataSourceType.HttpHeadersResponse)
                        {
                            doCheckHeaders = true;
                        }
                    }
                    else if (jsonObject == null && hasContentResponse)
                    {
                        jsonObject = new JsonObject();
                        Exception? exceptionParse;
                        if (jsonObject.ParseSafe(contentResponse, out exceptionParse) == -1)
                        {
                            jsonObject.Clear();
                            // Only the first 1000 characters of the content are logged, which
                            // keeps log lines bounded for large responses.
                            LoggerSingleton.Log?.From().Info(exceptionParse, "Unable to parse the http response content as json (1st-1K): " + contentResponse.Substring(0, Math.Min(1000, contentResponse.Length)));
                        }
                    }
                }
                else if (!isInsightParsed)
                {
                    insightResponseData = InsightResponseData.ParseResponseHeaders(_httpResponseHeaders);
                    isInsightParsed = true;
                }
            }

            // doCheckContent can be set while the content is empty or null. This relies on
            // GetTrimmedStringPartsWithLength tolerating that input.
            lines = doCheckContent ? contentResponse.GetTrimmedStringPartsWithLength('\n') : null;
            linesHeaders = doCheckHeaders ? _httpResponseHeaders.GetTrimmedStringPartsWithLength('\n') : null;

            // When no source was prepared, the element loop is skipped entirely. The redirect is
            // still checked below.
            if ((lines != null || linesHeaders != null || jsonObject != null || insightResponseData != null))
            {
                for (int i = 0; i < countSize; i++)
                {
                    customElement = listCustomElements[i];

                    idCustom = customElement.Id;

                    if (dictionaryPreventDuplicates?.ContainsKey(idCustom) == true)
                    {
                        // prevent checking an item more than once (for the dimensions and/or metrics)
                        continue;
                    }

                    if (customElement.InsightModuleDataType == AvailableInsightModuleDataType.None)
                    {
                        availableCustomTestDataSourceType = customElement.SourceType;

                        if (!customElement.IsFormatJsonPath)
                        {
                            // normal case - format is RegEx or XPath or string

                            string[]? checkLines =
                                availableCustomTestDataSourceType == AvailableCustomTestDataSourceType.HttpContentResponse ? lines : linesHeaders;

                            // NOTE: this call ensures that only one path through all the lines will be
                            // checked, thus adding a single dimension or a single metric result per element type.
                            if (checkLines != null && CheckCustomData(customElement, checkLines, watchTimeout))
                            {
                                ++countResult;
                            }
                        }
                        else if (availableCustomTestDataSourceType == AvailableCustomTestDataSourceType.HttpContentResponse)
                        {
                            // second case - format is JsonPath
                            JsonPath jsonPath = new JsonPath(customElement.DataFormat);
                            // When jsonObject is null because the content was empty, this still
                            // calls ReadSingle with null. A null result skips the element, and no
                            // timeout check is made for it.
                            JsonObject jsonObjectValueCustom = jsonPath.ReadSingle(jsonObject);

                            if (jsonObjectValueCustom == null)
                            {
                                continue;
                            }

                            if (customElement.DataType == AvailableCustomTestDataType.Dimension)
                            {
                                // Arrays and dictionaries are passed true to ToString, while
                                // scalars are passed false. The flag's exact effect lies in
                                // JsonObject.
                                AddCustomDataDimension(idCustom, jsonObjectValueCustom.ToString(jsonObjectValueCustom.IsArray || jsonObjectValueCustom.IsDictionary));
                                ++countResult;
                            }
                            else if (customElement.IsMetricMatch(jsonObjectValueCustom, out valueDouble))
                            {
                                AddCustomDataMetric(idCustom, valueDouble);
                                ++countResult;
                            }
                        }

                        // The timeout is checked only after content or header elements. Insight
                        // elements do not stop the loop.
                        if (watchTimeout?.IsRunning() == false) // break out after the timeout has been exceeded
                        {
                            break;
                        }
                    }
                    else if (insightResponseData != null && CheckCustomData(customElement, insightResponseData))
                    {
                        // special case - fetch info from http insight response headers (from custom insight processing)
                        ++countResult;
                    }
                }
            }

            // handle waterfall metrics with redirects, including finding the custom insight objects which are specific to each waterfall metric
            if (_metricRedirect != null)
            {
                // only do this if we are within the time boundary
                if (watchTimeout?.IsRunning() != false)
                {
                    // The redirect gets the same preventDuplicates flag, but only the final metric
                    // in the chain builds the duplicate dictionary.
                    countResult += _metricRedirect.CheckCustomData(listCustomElements, watchTimeout, preventDuplicates);
                }
            }

            return countResult;
        }

        /// <summary>
        /// Decrement the blocked time from the start time.
        /// </summary>
        /// <param name="blockedTimeMSec">Blocked time in msec.</param>
        public void DecrementBlockedTimeFromStartTime(int blockedTimeMSec)
        {
            // StartTimeMSec is clamped at 0 instead of going negative. When the blocked time
            // equals the start time, the result is also 0.
            if (blockedTimeMSec < StartTimeMSec)
            {
                StartTimeMSec -= blockedTimeMSec;
            }
            else
            {
                StartTimeMSec = 0;
            }

            // The same blocked time is subtracted at every level of the chain, which keeps the
            // redirects aligned with this metric.
            if (_metricRedirect != null)
            {
                _metricRedirect.DecrementBlockedTimeFromStartTime(blockedTimeMSec);
            }
        }

        /// <summary>
        /// Increment the start time (used for the waterfall and overlays).
        /// </summary>
        /// <param name="additionalStartTimeMSec">Additional start time delta in msec.</param>
        public void IncrementStartTime(int additionalStartTimeMSec)
        {
            StartTimeMSec += additionalStartTimeMSec;

            if (_metricRedirect != null)
            {
                _metricRedirect.IncrementStartTime(additionalStartTimeMSec);
            }
        }

        /// <summary>
        /// Checks whether this object is from a preceding step.
        /// </summary>
        /// <param name="rootMetricFirstByteTime">First byte time of the base root metric.</param>
        /// <returns>True if this object is from a preceding step.</returns>
        public bool CheckFromPrecedingStep(int rootMetricFirstByteTime)
        {
            // Metrics that started before the root's first byte are marked. The flag is only ever
            // set here, never cleared.
            bool is_from_preceding_step = StartTimeMSec < rootMetricFirstByteTime;

            if (is_from_preceding_step)
            {
                IsFromPrecedingStep = true;
            }

            return is_from_preceding_step;
        }

        /// <summary>
        /// Apply the waterfall index - the increments value is applied to the index parameter passed.
        /// </summary>
        /// <param name="index">Waterfall index (unsigned short).</param>
        /// <returns>Returns True if no max index overflow, False otherwise.</returns>
        public bool ApplyWaterfallIndex(ref ushort index)
        {
            // Index 65535 is refused, so a ushort never wraps to 0. On a refusal no index is
            // assigned at this level or any deeper one.
            bool is_good = (ushort.MaxValue > index);

            if (is_good)
            {
                if (_metricParent != null)
                {
                    // The parent's index is copied at assignment time. The parent must therefore
                    // have been indexed first to get a meaningful value.
                    _waterfallIndexParent = _metricParent._waterfallIndex;
                }

                // A post-increment is used: this metric gets the current value and the next metric
                // gets the value after it. For example, index 5 assigns 5 here and 6 to the
                // redirect.
                _waterfallIndex = index++;

                // update sequential check
                UpdateMetricInitiator(false);

                if (_metricRedirect != null)
                {
                    is_good = _metricRedirect.ApplyWaterfallIndex(ref index);
                }
            }

            return is_good;
        }

        /// <summary>
        /// Resets the caputre flags based on the parameters passed.
        /// </summary>
        /// <param name="headers">Whether to reset the headers capture flag.</param>
        /// <param name="responseContent">Whether to reset the response content capture flag.</param>
        public void ResetCaptureFlags(bool headers, bool responseContent)
        {
            if (headers)
            {
                HasCapturedHeaders = false;
            }

            if (responseContent)
            {
                HasCapturedResponseContent = false;
            }

            if (_metricRedirect != null)
            {
                _metricRedirect.ResetCaptureFlags(headers, responseContent);
            }
        }

        /// <summary>
        /// Assign the dns failure error code and zeros out accordingly.
        /// </summary>
        public void AssignDnsFailure()
        {
            AssignFailure(WinHttpErrorCode.DnsFailure);
        }

        /// <summary>
        /// Assign the connection failure error code and zeros out accordingly.
        /// </summary>
        public void AssignConnectionFailure()
        {
            AssignFailure(WinHttpErrorCode.ConnectionFailure);
        }

        /// <summary>
        /// Resets the error code if the result has a return code which is really
        /// a redirect to force an ignorable invalid url error.
        /// </summary>
        /// <returns>True if the error code is reset, false if not.</returns>
        public bool ResetErrorCodeIfIgnorableInvalidUrl()
        {
            bool isReset = IsIgnorableInvalidUrlWithErrorCode;

            if (isReset)
            {
                // Only the error code changes. The return code and the other results are kept.
                _errorCode = (ushort)WinHttpErrorCode.IgnorableInvalidUrl;
            }

            return isReset;
        }

        /// <summary>
        /// Resets the error code if the result has a return code that is
        /// an error versus having been set with an error code from the server.
        /// </summary>
        public void ResetErrorCodeWithResponseCodeCheck()
        {
            // A non-error return code resets to success, and an error return code resets to the
            // generic HTTP error. Any more specific code set earlier is overwritten in both cases.
            if (!IsErrorReturnCode(_returnCode))
            {
                _errorCode = (ushort)WinHttpErrorCode.HttpSuccess;
            }
            else
            {
                _errorCode = (ushort)WinHttpErrorCode.ResponseHttpError;
            }
        }

        /// <summary>
        /// Assigns ParentUrl to the metric and initiatorUrl (if there is one) based on a search of
        /// the metric with that index and it's redirects as well (starting with the first metric)
        /// to see if it's available.
        /// </summary>
        /// <param name="rootWaterfallIndex">Waterfall index of the first main metric.</param>
        /// <param name="dictionaryWaterfallIndexes">Dictionary of all the main and redirect Metrics (starting with the first).</param>
        public void AssignParentUrlToMetricWithParentFromPreviousStep(ushort rootWaterfallIndex, IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes)
        {
            // Parent
            if (_waterfallIndexParent < rootWaterfallIndex &&
                dictionaryWaterfallIndexes.TryGetValue(_waterfallIndexParent, out SyntheticNodeWaterfallMetric metric))
            {
                ParentUrl = metric.Name;
            }

            // Inititor URL
            if (_waterfallIndexInitiator.HasValue &&
                _waterfallIndexInitiator.Value < rootWaterfallIndex &&
                dictionaryWaterfallIndexes.TryGetValue(_waterfallIndexInitiator.Value, out metric))
            {
                _initiatorUrl = metric.Name;
            }
        }

        /// <summary>
        /// Assigns the parent to the SyntheticNodeWaterfallMetric (based on waterfallIndexOfParent) and adds self as a sibling.
        /// </summary>
        /// <param name="dictionaryWaterfallIndexes">Dictionary of all the main and redirect Metrics (starting with the first).</param>
        public void AssignParentMetric(IDictionary<ushort, SyntheticNodeWaterfallMetric> dictionaryWaterfallIndexes)
        {
            if (_metricParent == null)
            {
                // When the index is absent, TryGetValue leaves _metricParent null, so a later call
                // can try again.
                dictionaryWaterfallIndexes.TryGetValue(_waterfallIndexParent, out _metricParent);
            }
        }

        /// <summary>
        /// Convert from a WinHttp result object directly.
        /// </summary>
        /// <param name="winHttp">Result object from a WinHttp operation.</param>
        /// <param name="startTimeOffsetMSec">Start time offset from the beginning of the overall step.</param>
        /// <param name="doCollectCookies">Whether to store the cookies.</param>
        /// <param name="storeResponseContent">Whether to store the content of the response.</param>
        public void ConvertFromWinHttp(WinHttp winHttp, int startTimeOffsetMSec = 0, bool doCollectCookies = false, bool storeResponseContent = false)
        {
            int size_http_response_headers = winHttp.ResponseHeadersLength;
            IList<string>? listCookies = winHttp.ListCookies;
            IList<string>? listCookiesRequest = winHttp.ListCookiesRequest;

            int cookie_size = listCookies == null ? 0 : listCookies.Count;
            int cookie_request_size = listCookiesRequest == null ? 0 : listCookiesRequest.Count;

            Name = winHttp.Url;
            // A missing or unparsable IP address string leaves Address null rather than throwing.
            Address = winHttp.IpAddress == null || !System.Net.IPAddress.TryParse(winHttp.IpAddress, out System.Net.IPAddress ipAddress) ? null : ipAddress;
            ConnectionIndex = winHttp.ConnectionIndex;
            ContentType = winHttp.ContentType;
            ContentBytes = winHttp.ResponseDataLength;
            // Decompressed size is kept only when it differs from the wire size. Zero therefore
            // means uncompressed, or no difference.
            ContentBytesDecompressed = winHttp.ResponseDataDecompressedLength != winHttp.ResponseDataLength ? winHttp.ResponseDataDecompressedLength : 0;
            ErrorCode = (ushort)winHttp.ErrorCode;
            // Header size is capped at 32767, because the value is stored as a short. For example,
            // 40000 header bytes are recorded as 32767.
            HeaderBytes = size_http_response_headers <= ushort.MaxValue / 2 ? (short)size_http_response_headers : (short)(ushort.MaxValue / 2);
            MethodType = winHttp.HttpMethod;
            IsChunked = winHttp.IsChunked;
            IsDeflated = winHttp.IsDeflated;
            IsGzipped = winHttp.IsGzipped;
            IsHttpVersion1Point1 = 1 == winHttp.HttpVersion;
            IsHttpVersion2 = 2 == winHttp.HttpVersion;
            IsHttpVersion3 = 3 == winHttp.HttpVersion;
            IsKeepAlive = winHttp.IsKeepAlive;
            StartTimeMSec = startTimeOffsetMSec;
            BlockedTimeMSec = GetTimingMSec(winHttp.TimeBlocked);
            ConnectTimeMSec = GetTimingMSec(winHttp.TimeConnection);
            DnsTimeMSec = GetTimingMSec(winHttp.TimeDns);
            ReceiveTimeMSec = GetTimingMSec(winHttp.TimeReceive);
            RedirectLevel = winHttp.RedirectLevel;
            ReturnCode = winHttp.ReturnCode;
            SendTimeMSec = GetTimingMSec(winHttp.TimeSend);
            SslTimeMSec = GetTimingMSec(winHttp.TimeSsl);
            WaitTimeMSec = GetTimingMSec(winHttp.TimeWait);

            HttpRequestHeaders = winHttp.RequestHeaders;
            HttpResponseHeaders = winHttp.ResponseHeaders;
            PostData = winHttp.PostData;

            HttpResponseContentBinary = storeResponseContent ? winHttp.ResponseDataDecompressed : null;

            int i = 0;

            for (; i < cookie_size; i++)
            {
                // Each cookie is always passed on. The doCollectCookies flag decides inside the
                // dictionary whether it is stored.
                AddCookie(listCookies![i], doCollectCookies);
            }

            i = 0;

            for (; i < cookie_request_size; i++)
            {
                AddCookieRequest(listCookiesRequest![i], doCollectCookies);
            }

            // set timing - need to add back in the total delta time of the main step because it will
            // be subtracted out during the main conversion routine
            WinHttp redirectWinHttp = winHttp.RedirectWinHttp;

            if (redirectWinHttp != null)
            {
                // The redirect starts after the whole time of this request, so its offset is this
                // request's phase timings summed onto the incoming offset. For example, an offset
                // of 100 with phases summing to 250 gives 350.
                startTimeOffsetMSec += GetTimingMSec(winHttp.TimeBlocked + winHttp.TimeDns + winHttp.TimeConnection + winHttp.TimeSsl + winHttp.TimeSend + winHttp.TimeWait + winHttp.TimeReceive);

                int totalTimeMSec = TotalTimeMSec;
                // TotalTimeMSec may exceed the summed phases, and the larger value is used so the
                // redirect never starts before this request ends. The comparison is against this
                // metric's total, not against the offset plus that total.
                if (startTimeOffsetMSec < totalTimeMSec)
                {
                    startTimeOffsetMSec = totalTimeMSec;
                }

                // The redirect is built recursively, which forms a singly linked chain through
                // _metricRedirect. The chain's length follows the WinHttp redirect chain.
                MetricRedirect = new SyntheticNodeWaterfallMetric();
                _metricRedirect.ConvertFromWinHttp(redirectWinHttp, startTimeOffsetMSec, doCollectCookies, storeResponseContent);
            }
        }

        /// <summary>
        /// Set the object's data to the latest data version.
        /// </summary>
        public void SetToLatestVersion()
        {
            SetToLatestVersion(true);
        }

        /// <summary>
        /// Set the object's data to the latest data version.
        /// </summary>
        /// <param name="handleRedirects">True to also handle redirects, false to only set the latest version for this object.</param>
        public void SetToLatestVersion(bool handleRedirects)
        {
            VersionFull = 10;

            if (handleRedirects)
            {
                SyntheticNodeWaterfallMetric? metric = _metricRedirect;
                int level = 0;

                // At most 255 redirect levels are updated, which bounds the walk if the chain is
                // very long or cyclic. The top metric is updated even when handleRedirects is
                // false.
                while (metric != null && level++ < 255)
                {
                    metric.SetToLatestVersion(false);
                    metric = metric._metricRedirect;
                }
            }
        }

        #endregion


        #region Functions Private

        /// <summary>
        /// A DNS failure clears the IP address and connect time. A connection failure keeps both,
        /// since an address was resolved and a connect was attempted. Any other code clears the
        /// connect time but leaves the IP address.
        /// </summary>
        private void AssignFailure(WinHttpErrorCode errorCode)
        {
            bool doClearIpAddress = true;

            switch (errorCode)
            {
                case WinHttpErrorCode.DnsFailure:
                    _ipAddress = null;
                    break;

                case WinHttpErrorCode.ConnectionFailure:
                    doClearIpAddress = false;
                    break;
            }

            _connectionIndex = 0;

            if (doClearIpAddress)
            {
                _connectTimeMSec = 0;
            }

            _contentType = null;
            _contentBytes = 0;
            _contentBytesDecompressed = 0;
            _contentBytesExpected = 0;
            // Cookies, custom data, flags and both redirect links are dropped. A failed request
            // therefore carries no redirect chain and no captured response details.
            _cookieDictionary = null;
            _cookieDictionaryRequest = null;
            _customDataElements = null;
            _errorCode = (ushort)errorCode;
            // Clearing _flags also clears every flag-backed boolean such as the capture and
            // preceding-step flags.
            _flags = 0;
            _headerBytes = 0;
            _metricRedirectPrevious = null;
            _metricRedirect = null;
            _receiveTimeMSec = 0;
            _returnCode = 0;
            _sendTimeMSec = 0;
            _sslTimeMSec = 0;
            _waitTimeMSec = 0;
        }

        private bool CheckCustomData(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool isUsed = false;
            AvailableCustomTestDataType availableCustomTestDataType = customElement.DataType;

            switch (availableCustomTestDataType)
            {
                case AvailableCustomTestDataType.Metric:
                    isUsed = CheckCustomDataMetric(customElement, lines, watchTimeout);
                    break;

                case AvailableCustomTestDataType.Dimension:
                default:
                    isUsed = CheckCustomDataDimension(customElement, lines, watchTimeout);
                    break;
            }

            return isUsed;
        }

        private bool CheckCustomData(FeederCustomTestDataElementFlyweight customElement, InsightResponseData insightResponseData)
        {
            bool isUsed = false;
            AvailableCustomTestDataType availableCustomTestDataType = customElement.DataType;

            switch (availableCustomTestDataType)
            {
                case AvailableCustomTestDataType.Metric:
                    isUsed = CheckCustomDataMetric(customElement, insightResponseData);
                    break;

                case AvailableCustomTestDataType.Dimension:
                default:
                    isUsed = CheckCustomDataDimension(customElement, insightResponseData);
                    break;
            }

            return isUsed;
        }

        private bool CheckCustomDataDimension(FeederCustomTestDataElementFlyweight customElement, string[] lines, StopWatch watchTimeout)
        {
            bool isUsed = false;
            int countLines = lines.Length;
            string valueCustom;
            string lineTrimmed;
            for (int i = 0; i < countLines; i++)
            {
                // Lines are trimmed again here, because matching is done on each trimmed line
                // independently.
                lineTrimmed = lines[i].Trim();

                isUsed = customElement.IsDimensionMatch(lineTrimmed, out valueCustom);

                // Only the first matching line is used. When AddCustomDataDimension refuses the
                // value, the search still stops and false is returned.
                if (isUsed)
                {
                    isUsed = AddCustomDataDimension(customElement.Id, valueCustom);
                    break;
                }
                else if (watchTimeout != null && !watchTimeout.IsRunning()) // break out after the timeout has been exceeded
                {
                    break;
                }
            }

            return isUsed;
        }

        private bool CheckCustomDataDimension(FeederCustomTestDataElementFlyweight customElement, InsightResponseData insightResponseData)
        {
            bool isUsed = false;
            string? valueCustom = null;
            bool? isUsedForBooleans;
            byte? isUsedForBytes;
            int? isUsedForSeconds;

            AvailableInsightModuleDataType availableInsightModuleDataTypeMetric = customElement.InsightModuleDataType;

            switch (availableInsightModuleDataTypeMetric)
            {
                case AvailableInsightModuleDataType.HttpInsightCustom:
                    valueCustom = insightResponseData.GetCustom(customElement.DataFormat);
                    break;

                case AvailableInsightModuleDataType.HttpInsightMachineName:
                    valueCustom = insightResponseData.GetMachineName();
                    break;

                case AvailableInsightModuleDataType.HttpInsightMachineOSName:
                    valueCustom = insightResponseData.GetMachineOSName();
                    break;

                case AvailableInsightModuleDataType.HttpInsightMachineProcessorCount:
                    isUsedForBytes = insightResponseData.GetMachineProcessorCount();
                    if (isUsedForBytes != null)
                    {
                        // Numbers are formatted with the invariant culture so dimension values do
                        // not depend on the host locale.
                        valueCustom = isUsedForBytes.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;

                case AvailableInsightModuleDataType.HttpInsightMachineUpTimeSec:
                    isUsedForSeconds = insightResponseData.GetMachineUpTimeSec();
                    if (isUsedForSeconds != null)
                    {
                        valueCustom = isUsedForSeconds.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;

                case AvailableInsightModuleDataType.HttpInsightProcessIsBuildTypeRelease:
                    isUsedForBooleans = insightResponseData.GetProcessIsBuildTypeRelease();
                    if (isUsedForBooleans != null)
                    {
                        // Booleans are reported as "1" or "0" so they fit the string dimension
                        // format.
                        valueCustom = isUsedForBooleans.Value ? "1" : "0";
                    }
                    break;

                case AvailableInsightModuleDataType.HttpInsightProcessName:
                    valueCustom = insightResponseData.GetProcessName();
                    break;

                case AvailableInsightModuleDataType.HttpInsightProcessUpTimeSec:
                    isUsedForSeconds = insightResponseData.GetProcessUpTimeSec();
                    if (isUsedForSeconds != null)
                    {
                        valueCustom = isUsedForSeconds.Value.ToString(CultureInfo.InvariantCulture);
                    }
                    break;

                case AvailableInsightModuleDataType.HttpInsightProcessUserName:
                    valueCustom = insightResponseData.GetProcessUserName();
                    break;

                case AvailableInsightModuleDataType.HttpInsightProcessVersion:
                    valueCustom = insightResponseData.GetProcessVersion();
                    break;
            }

            // A null value means the insight header lacked that field, and then nothing is added.
            // An empty string is still added.
            if (valueCustom != null)
            {
                isUsed = AddCustomDataDimension(customElement.Id, valueCustom);
            }

            return isUsed;
        }

        #endregion
    }
}
