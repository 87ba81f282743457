namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    /// <summary>
    /// Holds the weights that scale each page measure when the page speed value is computed; every
    /// property starts at the matching default constant and can be overridden after construction.
    /// </summary>
    public class PageSpeedClientCharacteristics
    {
        private const double DefaultDnsRequestsWeight = 2.0;
        private const double DefaultRequestsWeight = 1.0;
        /// <summary>
        /// Response and request byte weights are small because they multiply raw byte counts, so
        /// 10000 response bytes at 0.0001 contribute 1.0, the same as one request at weight 1.0.
        /// </summary>
        private const double DefaultResponseBytesWeight = 0.0001;
        private const double DefaultPageReflowsWeight = 0.001;
        /// <summary>
        /// 0.0005 equals the 1 / 2000 given in the RequestBytesWeight summary; 2000 request bytes
        /// contribute 1.0.
        /// </summary>
        private const double DefaultRequestBytesWeight = 0.0005;
        private const double DefaultCriticalPathLengthWeight = 1;
        private const double DefaultConnectionWeight = 1;
        private const double DefaultJavascriptParseWeight = 0.00001;
        /// <summary>
        /// A rate rather than a weight; 0.5 means half of the requests are expected to be served
        /// from cache.
        /// </summary>
        private const double DefaultExpectedCacheHitRate = 0.5;
        private const double DefaultRenderBlockingRoundTripsWeight = 2.0;

        /// <summary>
        /// Weight for DocumentCompleteDnsRequests
        /// Higher weight means this Parameter is more significant in calculating Page Speed Value.
        /// Default is 2.0.
        /// </summary>
        public double DnsRequestsWeight { get; set; }

        /// <summary>
        /// Weight for DocumentCompleteResources
        /// Higher weight means this Parameter is more significant in calculating Page Speed Value.
        /// Default is 1.0.
        /// </summary>
        public double RequestsWeight { get; set; }

        /// <summary>
        /// Weight for SUM(InputInfo.AllResourcesDownloadedSize).
        /// Higher weight means this Parameter is more significant in calculating Page Speed Value.
        /// Default is 0.0001.
        /// </summary>
        public double ResponseBytesWeight { get; set; }

        /// <summary>
        /// Weight for DocumentCompleteReflows.
        /// Higher weight means this Parameter is more significant in calculating Page Speed Value.
        /// Default is 0.001.
        /// </summary>
        public double PageReflowsWeight { get; set; }

        /// <summary>
        /// Weight for DnsRequests * (Optimal resource size).
        /// This is to indicsate the more DNS lookup with optimising resource size reduces Page Speed Value.
        /// Higher weight means this Parameter is more significant in calculating Page Speed Value.
        /// Default is 1 / 2000.
        /// </summary>
        public double RequestBytesWeight { get; set; }

        /// <summary>
        /// Default weight for Critical Path
        /// </summary>
        public double CriticalPathLengthWeight { get; set; }

        /// <summary>
        /// Default weight for connection
        /// </summary>
        public double ConnectionWeight { get; set; }

        /// <summary>
        /// Default weight for Javascript Parse
        /// </summary>
        public double JavascriptParseWeight { get; set; }

        /// <summary>
        /// Default Expected Cache Hit Rate
        /// </summary>
        public double ExpectedCacheHitRate { get; set; }

        /// <summary>
        /// Default for Render Blocking Round Trips.
        /// </summary>
        public double RenderBlockingRoundTripsWeight { get; set; }

        #region Constructor(s)
        /// <summary>
        /// Every weight is set here, so a new instance never carries a zero weight unless a caller
        /// assigns one.
        /// </summary>
        public PageSpeedClientCharacteristics()
        {
            DnsRequestsWeight = DefaultDnsRequestsWeight;
            RequestsWeight = DefaultRequestsWeight;
            ResponseBytesWeight = DefaultResponseBytesWeight;
            PageReflowsWeight = DefaultPageReflowsWeight;
            RequestBytesWeight = DefaultRequestBytesWeight;
            CriticalPathLengthWeight = DefaultCriticalPathLengthWeight;
            ConnectionWeight = DefaultConnectionWeight;
            JavascriptParseWeight = DefaultJavascriptParseWeight;
            ExpectedCacheHitRate = DefaultExpectedCacheHitRate;
            RenderBlockingRoundTripsWeight = DefaultRenderBlockingRoundTripsWeight;
        }
        #endregion
    }
}
