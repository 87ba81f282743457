/*
 * Builds a compact HAR log (MiniHarLog) from a synthetic test's request waterfall and fills macros
 * into its URLs and request headers. Create walks the waterfall metrics in order. It drops cached,
 * cancelled, unparsable and non-http requests and turns each remaining one into an entry with its
 * redirects chained. It marks the first kept entry as root and flags scripts that following
 * requests waited for. Then it builds the next step's log the same way and links it as NextStep.
 * ApplyMacros rewrites the text of one entry, or of every entry plus the log's indexed header
 * lines and hosts, through SyntheticNodeMacroUtility.ComposeData.
 */
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Utility;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har
{
    [SuppressMessage("Microsoft.Naming", "CA1704")] // The name reproduces the ValueTypeName.
    public static class MiniHarUtility
    {
        /// <summary>
        /// A null entry throws. Null headers or a null URL are left as they are, and PostData and
        /// Redirection are never touched.
        /// </summary>
        public static void ApplyMacros(MiniHarEntry entry, DateTime utcNow, SyntheticNodeTest test, Int16 syntheticLocationId, bool? allowUserNamePasswordOnly = false)
        {
            if (null == entry)
            {
                throw new ArgumentNullException(@"entry");
            }

            var requestHeaders_ = entry.RequestHeaders;
            if (null != requestHeaders_)
            {
                entry.RequestHeaders = SyntheticNodeMacroUtility.ComposeData(requestHeaders_, utcNow, test, syntheticLocationId,
                    allowUserNamePasswordOnly, true, false);
            }

            var url_ = entry.Url;
            if (null != url_)
            {
                entry.Url = SyntheticNodeMacroUtility.ComposeData(url_, utcNow, test, syntheticLocationId,
                    allowUserNamePasswordOnly, true, false);
            }
        }

        /// <summary>
        /// Every entry is rewritten through the single-entry overload. Each dictionary of indexed
        /// lines or hosts is then rebuilt with the same keys and composed values.
        /// </summary>
        public static void ApplyMacros(MiniHarLog miniLog, DateTime utcNow, SyntheticNodeTest test, Int16 syntheticLocationId, bool? allowUserNamePasswordOnly = false)
        {
            if (null == miniLog)
            {
                throw new ArgumentNullException(@"miniLog");
            }

            var entries_ = miniLog.ListEntries;
            var n = entries_.Count;
            for (int i = 0; i < n; i++)
            {
                ApplyMacros(entries_[i], utcNow, test, syntheticLocationId, allowUserNamePasswordOnly);
            }

            if (0 < miniLog.CountDictionaryIndexedRequestHeaderLines)
            {
                var dictionary = miniLog.DictionaryIndexedRequestHeaderLines;
                var dictionaryNew = new Dictionary<Int16, String>(1 + 2 * miniLog.CountDictionaryIndexedRequestHeaderLines);

                foreach (var pair in dictionary)
                {
                    dictionaryNew[pair.Key] = SyntheticNodeMacroUtility.ComposeData(pair.Value, utcNow, test, syntheticLocationId,
                        allowUserNamePasswordOnly, true, false);
                }

                // The new dictionary replaces the old one wholesale, so the dictionary being
                // enumerated is never modified.
                miniLog.DictionaryIndexedRequestHeaderLines = dictionaryNew;
            }

            if (0 < miniLog.CountDictionaryIndexedHosts)
            {
                var dictionary = miniLog.DictionaryIndexedHosts;
                var dictionaryNew = new Dictionary<Int16, String>(1 + 2 * miniLog.CountDictionaryIndexedHosts);

                foreach (var pair in dictionary)
                {
                    dictionaryNew[pair.Key] = SyntheticNodeMacroUtility.ComposeData(pair.Value, utcNow, test, syntheticLocationId,
                        allowUserNamePasswordOnly, true, false);
                }

                miniLog.DictionaryIndexedHosts = dictionaryNew;
            }
        }

        [SuppressMessage("Microsoft.Naming", "CA1704")]
        // The name reproduces the ValueTypeName.
        public static MiniHarLog Create(ScreenShotHarLog har)
        {
            // Turns the screenshot HAR into results data and builds the mini log from that; the
            // cast throws InvalidCastException if the object is of another type.
            var resultsData_ = (SyntheticNodeTestResultsData)har.CreateBrowserResultsData(null);

            return Create(resultsData_);
        }

        public static MiniHarLog Create(SyntheticNodeEmulatedTestResultsData resultsData)
        {
            // Null results give a null log.
            if (null == resultsData)
            {
                return null;
            }

            var miniHarLog_ = new MiniHarLog();

            MiniHarEntry miniHarEntry;
            MiniHarEntry miniHarEntryPrevious = null;

            var waterfallMetrics_ = resultsData.GetListWaterfallMetrics(true, true, true);
            var n = waterfallMetrics_.Count;
            int i;
            SyntheticNodeWaterfallMetric waterfallMetric;
            SyntheticNodeWaterfallMetric waterfallMetricPrevious = null;

            var waterfallEntriesNumber = 0;

            // True when this step has no PreviousStep. Such a step takes the transaction-wide
            // error code, and its root entry is never demoted below.
            var isPreviousTransaction = (null == resultsData.PreviousStep);

            bool isNextWaterfallMetricNewDomain = false;
            MiniHarEntry miniHarEntryBlockingScript = null;
            SyntheticNodeWaterfallMetric waterfallMetricBlockingScript = null;

            if (isPreviousTransaction)
            {
                miniHarLog_.ErrorCode = resultsData.ErrorCodeTransaction;
            }
            else
            {
                miniHarLog_.ErrorCode = resultsData.ErrorCode;
            }

            for (i = 0; i < n; i++)
            {
                waterfallMetric = waterfallMetrics_[i];

                // Requests whose name is not an absolute URI, or whose scheme does not start with
                // "http" (case-sensitive), are skipped along with cached and cancelled ones.
                if ((object)null == waterfallMetric
                    || waterfallMetric.IsCachedAny
                    || waterfallMetric.IsCancelledErrorAny
                    || !Uri.TryCreate(waterfallMetric.Name, UriKind.Absolute, out var uriParsed)
                    || !uriParsed.Scheme.StartsWith("http", StringComparison.Ordinal))
                {
                    continue;
                }

                // Second check on a script flagged on the last kept request: the next kept request
                // must also start at or after the script's end. Example: script ends at 800, next
                // starts at 820 so the script is flagged, the one after starts at 790, so the flag
                // is cleared again.
                if (isNextWaterfallMetricNewDomain)
                {
                    if (waterfallMetric.StartTimeMSec < waterfallMetricBlockingScript.TotalTimeMSecFull)
                    {
                        miniHarEntryBlockingScript.IsBlockingScript = false;
                    }

                    isNextWaterfallMetricNewDomain = false;
                }

                miniHarEntry = CreateEntry(waterfallMetric);
                miniHarLog_.Add(miniHarEntry);

                waterfallEntriesNumber++;

                if (null != waterfallMetricPrevious)
                {
                    // Demotes a root entry when the next request starts before the root's start
                    // plus its first-byte-minus-wait time. Example: root start 100, that time 50,
                    // next start 140 gives Default.
                    if ((MiniHarEntryFlags.Root == miniHarEntryPrevious.Flags)
                        && !isPreviousTransaction
                        && waterfallMetric.StartTimeMSec < waterfallMetricPrevious.StartTimeMSec + waterfallMetricPrevious.FirstByteTimeMinusWaitTimeMSecNormalizedFull)
                    {
                        miniHarEntryPrevious.Flags = MiniHarEntryFlags.Default;
                    }

                    // A script counts as blocking when the following kept request starts at or
                    // after the script's full end time.
                    if (waterfallMetric.StartTimeMSec >= waterfallMetricPrevious.TotalTimeMSecFull
                        && (byte)MivoRia.Hawk.Common.Interfaces.DataObjects.AvailableTagType.Script == TagUtility.GetTagTypeFromContentType(waterfallMetricPrevious.ContentType))
                    {
                        miniHarEntryPrevious.IsBlockingScript = true;
                        miniHarEntryBlockingScript = miniHarEntryPrevious;
                        waterfallMetricBlockingScript = waterfallMetricPrevious;
                        isNextWaterfallMetricNewDomain = true;
                    }
                }
                else
                {
                    // Only the first kept request gets IsRoot, since waterfallMetricPrevious is
                    // still null only then.
                    miniHarEntry.IsRoot = true;
                }

                // Skipped metrics never become the previous one, so each comparison is between
                // consecutive kept requests.
                waterfallMetricPrevious = waterfallMetric;
                miniHarEntryPrevious = miniHarEntry;
            }

            var resultsDataNextStep = resultsData.NextStep;
            if (null != resultsDataNextStep)
            {
                // Recurses along the NextStep chain, one level per step, each step producing its
                // own log.
                miniHarLog_.NextStep = MiniHarUtility.Create(resultsDataNextStep);
            }

            return miniHarLog_;
        }

        /// <summary>
        /// Copies the URL, request headers and post data. Each redirect becomes a nested
        /// Redirection entry built by recursion, one level per hop in the chain.
        /// </summary>
        public static MiniHarEntry CreateEntry(SyntheticNodeWaterfallMetric metric)
        {
            var miniHarEntry_ = new MiniHarEntry();

            miniHarEntry_.Url = metric.Name;
            miniHarEntry_.RequestHeaders = metric.HttpRequestHeaders;
            miniHarEntry_.PostData = metric.PostData;

            if ((object)null != metric.MetricRedirect)
            {
                miniHarEntry_.Redirection = MiniHarUtility.CreateEntry(metric.MetricRedirect);
            }

            return miniHarEntry_;
        }
    }
}
