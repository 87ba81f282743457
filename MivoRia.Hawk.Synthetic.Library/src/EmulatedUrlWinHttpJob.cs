using System;
using MivoRia.Common.Core.Har;
using MivoRia.Common.Core.Threading;
using MivoRia.Common.Core.Web;
using MivoRia.Hawk.Common.BackEndDataObjects.Common;
using MivoRia.Hawk.Common.BackEndDataObjects.SyntheticNode;
using MivoRia.Hawk.Common.Interfaces.DataObjects;

namespace MivoRia.Hawk.Synthetic.Library
{
    /// <summary>
    /// Worker of an <see cref="EmulatedUrlWinHttpJobPool"/>: claims the child URLs (images, scripts,
    /// frames, ...) of the page its owning <see cref="BaseWinHttpJob"/> loads, fetches each over a
    /// connection of the URL's host, and hands the metric back to the owner.
    /// </summary>
    public class EmulatedUrlWinHttpJob : Job
    {
        #region Local Storage

        // Host and URL of the claimed URL after the test's header rules were applied.
        private string _host;
        private string _url;
        private string _requestHeaders;

        #endregion

        #region Properties

        /// <summary>
        /// Host of the claimed URL; another host than the URL's when a Host header rule moved it.
        /// </summary>
        public string Host
        {
            get { return _host; }
        }

        /// <summary>
        /// URL of the claimed URL, rewritten when a Host header rule moved it.
        /// </summary>
        public string Url
        {
            get { return _url; }
        }

        /// <summary>
        /// Host data of the claimed URL, assigned by the owner when it hands the URL out.
        /// </summary>
        public WinHttpHostData HostData { get; set; }

        /// <summary>
        /// Waterfall position of the claimed URL, assigned by the owner.
        /// </summary>
        public ushort WaterfallIndex { get; set; }

        /// <summary>
        /// Metric of the document that referenced the claimed URL, or null.
        /// </summary>
        public SyntheticNodeWaterfallMetric MetricParent { get; set; }

        private BaseWinHttpJob Owner
        {
            get
            {
                EmulatedUrlWinHttpJobPool pool = Pool as EmulatedUrlWinHttpJobPool;
                return pool != null ? pool.BaseWinHttpJobObject : null;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Called by the owner, under its URL lock, when it is about to hand the URL to this job:
        /// builds the test's request headers for it. forceUrlOverride is true when a Host header
        /// rule moved the request to another host; Host and Url then give the new target.
        /// </summary>
        internal void PrepareRequestHeaders(ParsedUrlData urlData, out bool forceUrlOverride)
        {
            forceUrlOverride = false;
            _host = urlData.Host;
            _url = urlData.Url;
            _requestHeaders = null;

            BaseWinHttpJob owner = Owner;
            SyntheticNodeTest test = owner != null ? owner.Test : null;
            // Recorded (mini HAR) entries replay their own headers.
            if (test == null || _host == null || urlData.AssociatedObject is MiniHarEntry)
            {
                return;
            }

            string host = _host;
            string url = _url;
            _requestHeaders = test.GetRequestHeadersStringAndUrl(ref host, ref url, out forceUrlOverride);
            if (forceUrlOverride)
            {
                _host = host;
                _url = url;
            }
        }

        /// <summary>
        /// Fetches URLs as long as the owner has any ready; the pool is resumed when new ones come.
        /// </summary>
        public override bool DoWork()
        {
            BaseWinHttpJob owner = Owner;
            if (owner == null)
            {
                return false;
            }

            ParsedUrlData urlData;
            while (!HasPausedOrStopped && null != (urlData = owner.GetNextAvailableUrl(this)))
            {
                RunUrl(owner, urlData);
            }

            return true;
        }

        private void RunUrl(BaseWinHttpJob owner, ParsedUrlData urlData)
        {
            string url = _url ?? urlData.Url;
            string host = _host;
            WinHttpHostData hostData = HostData;
            WinHttpConnectionData connectionData = null;
            SyntheticNodeWaterfallMetric metric;

            try
            {
                MiniHarEntry entry = urlData.AssociatedObject as MiniHarEntry;
                if (entry != null)
                {
                    // The recorded entry's runner takes and releases its own connections.
                    SingleObjectWinHttpJob singleObjectJob = owner as SingleObjectWinHttpJob;
                    metric = singleObjectJob != null
                        ? EmulatedWinHttpJob.RunMiniHarEntryChild(singleObjectJob, owner.StopWatchSpanMSec, entry, hostData, null, 0)
                        : NonBrowserMonitorJob.RunMiniHarEntryChild(owner, owner.StopWatchSpanMSec, entry, hostData, null, 0);
                }
                else
                {
                    metric = RunHttpUrl(owner, urlData, url, host, hostData, out connectionData);
                }
            }
            catch (Exception ex)
            {
                if (Log != null)
                {
                    Log.Exception(ex, "EmulatedUrlWinHttpJob.RunUrl - url={0}", url);
                }
                if (connectionData != null)
                {
                    connectionData.ReleaseConnection();
                }
                metric = owner.HandleHostConnectionFailure(url, host, hostData, owner.StopWatchSpanMSec);
            }

            metric.WaterfallIndex = WaterfallIndex;
            if (metric.MetricParent == null)
            {
                metric.MetricParent = MetricParent;
            }

            owner.SignalCompletion(urlData, urlData.Url, host, metric, connectionData);
        }

        private SyntheticNodeWaterfallMetric RunHttpUrl(BaseWinHttpJob owner, ParsedUrlData urlData, string url, string host,
            WinHttpHostData hostData, out WinHttpConnectionData connectionData)
        {
            SyntheticNodeTest test = owner.Test;
            int startTimeOffsetMSec = owner.StopWatchSpanMSec;

            // Waits for a free connection of the host; null when the test ended meanwhile.
            connectionData = hostData != null ? hostData.GetConnection() : null;
            if (connectionData == null)
            {
                return owner.HandleHostConnectionFailure(url, host, hostData, startTimeOffsetMSec);
            }

            // The wait for the connection counts as blocked time.
            int blockedMSec = owner.StopWatchSpanMSec - startTimeOffsetMSec;
            WinHttp winHttp = connectionData.WinHttpObject;
            string headers = EmulatedWinHttpJob.GetRequestHeaders(_requestHeaders, url, urlData.UrlParent, hostData,
                owner.UserAgentHeader, connectionData.DictionaryCookies);
            string requestUrl = url;
            if (hostData.UseStrictTransportSecurity)
            {
                NonBrowserMonitorJob.AdjustUrlForStrictTransportSecurity(ref requestUrl);
            }

            bool isOk = winHttp.Run(requestUrl, headers, "GET", null,
                BaseWinHttpJob.GetAuthenticationScheme((AvailableAuthenticationMethodType)test.AuthenticationMethodTypeId),
                test.AuthenticationUserName, test.DecryptPassword(), test.IsAsync, test.DoIgnoreSslErrors,
                BaseWinHttpJob.GetAuthenticationCertificatesFromTest(test, Log));

            var metric = new SyntheticNodeWaterfallMetric(winHttp.Url);
            BaseWinHttpJob.ConvertWinHttpToSyntheticNodeWaterfallMetric(winHttp, metric, startTimeOffsetMSec, test.DoCollectCookies,
                test.IsTransactionalTest || test.NeedsResponseContentForAnalysisNonError || test.NeedsResponseContentForAnalysisError);
            if (0 < blockedMSec)
            {
                metric.BlockedTimeMSec = BaseWaterfallMetric.GetDenormalizedSumMSec(metric.BlockedTimeMSec, blockedMSec);
            }
            connectionData.Update(winHttp, metric);

            // A frame's document is parsed in turn, so that its own objects join the page. Its
            // metric is known to the owner first, as the parent of those objects.
            if (isOk && !metric.IsError && IsFrame(urlData))
            {
                WinHttp winHttpFinal = winHttp;
                while (winHttpFinal.RedirectWinHttp != null)
                {
                    winHttpFinal = winHttpFinal.RedirectWinHttp;
                }
                if (winHttpFinal.ResponseDataDecompressed != null)
                {
                    metric.WaterfallIndex = WaterfallIndex;
                    metric.MetricParent = MetricParent;
                    owner.AddMetric(metric);
                    UrlUtility.ParseHtmlUrls(winHttpFinal.ResponseDataDecompressed, url, owner.GetParsedUriDelegate());
                }
            }

            // With managed DNS the redirects are followed here, hop by hop; that also releases the
            // connection.
            if (isOk && EmulatedWinHttpJobPool.ManagedDns && SyntheticNodeWaterfallMetric.IsReturnCodeRedirect(metric.ReturnCode) && !metric.IsError)
            {
                owner.HandleManagedRedirection(metric, connectionData, hostData, test, owner.StopWatchSpanMSec, false);
            }
            else
            {
                connectionData.ReleaseConnection();
            }

            return metric;
        }

        private static bool IsFrame(ParsedUrlData urlData)
        {
            string type = urlData.HtmlElementType;
            return type != null && 0 <= type.IndexOf("frame", StringComparison.OrdinalIgnoreCase);
        }

        #endregion
    }
}
