using MivoRia.Common.Core.Har;
using MivoRia.Common.Interfaces.Core;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using System;
using System.Collections.Generic;
using System.Runtime.Versioning;

namespace MivoRia.Hawk.Common.BackEndDataObjects.Har {
    /// <summary>
    /// Some conversion utility methods for MiniHarEntry
    /// </summary>
    public static class MiniHarUtility {

        /// <summary>
        /// Apply synthetic macros to values from this HAR entry
        /// </summary>
        /// <param name="entry">this entry, any values that have valid macros will be overwritten with their evaluated values</param>
        /// <param name="utcNow">time to use when decoding macros</param>
        /// <param name="test">test parameters</param>
        /// <param name="syntheticLocationId">syntheticLocationId parameter</param>
        /// <param name="allowUserNamePasswordOnly">parameter to allow user name and/or passwords only, even if they're not marked allowed by their Apply This Credentials in field</param>
        public static void ApplyMacros (MiniHarEntry entry, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, bool? allowUserNamePasswordOnly = false) {
            if (entry == null) throw new ArgumentNullException(nameof(entry));
            string s;
            s = entry.RequestHeaders;
            // Headers and URL are composed with the same flags as the log-level lines and hosts,
            // so all four follow one macro policy. PostData is left untouched.
            if (s != null) entry.RequestHeaders = SyntheticNodeMacroUtility.ComposeData(s, utcNow, test, syntheticLocationId, allowUserNamePasswordOnly, true, false);
            s = entry.Url;
            if (s != null) entry.Url = SyntheticNodeMacroUtility.ComposeData(s, utcNow, test, syntheticLocationId, allowUserNamePasswordOnly, true, false);
        }

        /// <summary>
        /// Apply synthetic macros to values from this HAR entry
        /// </summary>
        /// <param name="miniLog">this mini log entry, any values that have valid macros will be overwritten with their evaluated values</param>
        /// <param name="utcNow">time to use when decoding macros</param>
        /// <param name="test">test parameters</param>
        /// <param name="syntheticLocationId">syntheticLocationId parameter</param>
        /// <param name="allowUserNamePasswordOnly">parameter to allow user name and/or passwords only, even if they're not marked allowed by their Apply This Credentials in field</param>
        public static void ApplyMacros (MiniHarLog miniLog, DateTime utcNow, SyntheticNodeTest test, short syntheticLocationId, bool? allowUserNamePasswordOnly = false) {
            if (miniLog == null) throw new ArgumentNullException(nameof(miniLog));
            // A null ListEntries would throw here; each entry is rewritten in place.
            IList<MiniHarEntry> l = miniLog.ListEntries;
            int len = l.Count;
            for (int i = 0; i < len; i++) {
                ApplyMacros(l[i], utcNow, test, syntheticLocationId, allowUserNamePasswordOnly);
            }
            if (0 < miniLog.CountDictionaryIndexedRequestHeaderLines) {
                Dictionary<short, string> src = miniLog.DictionaryIndexedRequestHeaderLines;
                // The new dictionary's capacity is sized from the count (for example, 5 lines give
                // room for 11). A fresh dictionary is built because the source is still being
                // enumerated, and writing to it during enumeration would throw.
                Dictionary<short, string> dst = new Dictionary<short, string>(1 + 2 * miniLog.CountDictionaryIndexedRequestHeaderLines);
                foreach (KeyValuePair<short, string> kvp in src) {
                    // Keys are kept as they are, so entries that refer to a line by its index
                    // still resolve after macros are applied.
                    dst[kvp.Key] = SyntheticNodeMacroUtility.ComposeData(kvp.Value, utcNow, test, syntheticLocationId, allowUserNamePasswordOnly, true, false);
                }
                miniLog.DictionaryIndexedRequestHeaderLines = dst;
            }
            if (0 < miniLog.CountDictionaryIndexedHosts) {
                Dictionary<short, string> src = miniLog.DictionaryIndexedHosts;
                Dictionary<short, string> dst = new Dictionary<short, string>(1 + 2 * miniLog.CountDictionaryIndexedHosts);
                foreach (KeyValuePair<short, string> kvp in src) {
                    dst[kvp.Key] = SyntheticNodeMacroUtility.ComposeData(kvp.Value, utcNow, test, syntheticLocationId, allowUserNamePasswordOnly, true, false);
                }
                miniLog.DictionaryIndexedHosts = dst;
            }
        }

        /// <summary>
        /// Create a HAR from the given Screenshot HAR
        /// </summary>
        /// <param name="har">Screenshot HAR</param>
        /// <returns>
        /// MiniHarLog with HAR Entries describing the main web page, including
        /// all resources requested, such as CSS, images, and scripts.
        /// </returns>
        [SupportedOSPlatform("windows")]
        public static MiniHarLog Create(ScreenShotHarLog har) {
            // Converts the screenshot HAR into results data and reuses the emulated-data path. A
            // null har throws here, because it is not checked first.
            MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeTestResultsData resultsData = har.CreateBrowserResultsData(null);
            return Create(resultsData);
        }

        /// <summary>
        /// Create a HAR from the given Synthetic Node Test Results Data
        /// </summary>
        /// <param name="resultsData">data generated by Synthetic Node</param>
        /// <returns>
        /// MiniHarLog with HAR Entries describing the main web page, including
        /// all resources requested, such as CSS, images, and scripts.
        /// </returns>
        public static MiniHarLog Create(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeEmulatedTestResultsData resultsData) {
            if (resultsData == null) return null;
            MiniHarLog miniLog = new MiniHarLog();
            MiniHarEntry entry = null;
            MiniHarEntry previousEntry = null;
            IList<MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric> metrics = resultsData.GetListWaterfallMetrics(true, true, true);
            int count = metrics.Count;
            MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric metric = null, previousMetric = null;
            int entries = 0;
            // Only a step with no previous step is the root; it reports the transaction-wide error
            // code and never has its blocking flags cleared at line 115.
            bool isRoot = (null == resultsData.PreviousStep);
            bool findScriptBlocking = false;
            MiniHarEntry scriptEntry = null;
            MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric scriptMetric = null;
            if (isRoot) miniLog.ErrorCode = resultsData.ErrorCodeTransaction;
            else miniLog.ErrorCode = resultsData.ErrorCode;
            for (int i = 0; i < count; i++) {
                metric = metrics[i];
                // Skips null, cached or cancelled metrics and any name that is not an absolute URI
                // whose scheme starts with "http" (so both http and https pass); skipped metrics
                // become neither previousMetric nor previousEntry.
                if (null == metric || metric.IsCachedAny || metric.IsCancelledErrorAny || !Uri.TryCreate(metric.Name, UriKind.Absolute, out Uri u) || !u.Scheme.StartsWith("http", StringComparison.Ordinal))
                    continue;
                // Set when the previous kept entry was marked a blocking script; this metric is
                // the first chance to test whether that mark holds.
                if (findScriptBlocking) {
                    // A request that starts before the script's full total time ends shows the
                    // script did not block, so the mark is withdrawn.
                    if (metric.StartTimeMSec < scriptMetric.TotalTimeMSecFull) scriptEntry.IsBlockingScript = false;
                    findScriptBlocking = false;
                }
                entry = CreateEntry(metric);
                miniLog.Add(entry);
                entries++;
                if (null != previousMetric) {
                    // Only outside the first step: a request that starts before the previous one
                    // has its first byte (start plus first-byte time) clears the previous entry's
                    // blocking flag. The flag is compared for equality, so this applies only when
                    // IsBlockingRequest is its sole flag.
                    if (previousEntry.Flags == MiniHarEntryFlags.IsBlockingRequest && !isRoot && metric.StartTimeMSec < previousMetric.StartTimeMSec + previousMetric.FirstByteTimeMinusWaitTimeMSecNormalizedFull) {
                        previousEntry.Flags = MiniHarEntryFlags.None;
                    }
                    // A script whose full total time is over before this request starts is
                    // provisionally marked blocking; the next kept metric may revoke it.
                    if (metric.StartTimeMSec >= previousMetric.TotalTimeMSecFull && MivoRia.Hawk.Common.BackEndDataObjects.Common.TagUtility.GetTagTypeFromContentType(previousMetric.ContentType) == MivoRia.Hawk.Common.BackEndDataObjects.Common.TagType.Script) {
                        previousEntry.IsBlockingScript = true;
                        scriptEntry = previousEntry;
                        scriptMetric = previousMetric;
                        findScriptBlocking = true;// next metric can't start before totaltime of this one
                    }
                } else {
                    // The first kept metric has no predecessor and becomes the root entry.
                    entry.IsRoot = true;
                }
                previousMetric = metric;
                previousEntry = entry;
            }
            MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeEmulatedTestResultsData nextStep = resultsData.NextStep;
            // Steps are chained by recursion, one nested log per step, so a long chain of steps
            // gives equally deep recursion.
            if (null != nextStep) miniLog.NextStep = Create(nextStep);
            return miniLog;
        }

        /// <summary>
        /// Create a partial mini log entry (duration not set) from this waterfall metric
        /// </summary>
        public static MiniHarEntry CreateEntry(MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode.SyntheticNodeWaterfallMetric metric) {
            MiniHarEntry mini = new MiniHarEntry();
            mini.Url = metric.Name;
            mini.RequestHeaders = metric.HttpRequestHeaders;
            mini.PostData = metric.PostData;
            // The redirect chain is copied recursively, and each hop becomes its own nested entry.
            if (null != metric.MetricRedirect) mini.Redirection = CreateEntry(metric.MetricRedirect);
            return mini;
        }
    }
}
