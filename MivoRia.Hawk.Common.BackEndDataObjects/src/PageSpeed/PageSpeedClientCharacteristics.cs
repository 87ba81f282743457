namespace MivoRia.Hawk.Common.BackEndDataObjects.PageSpeed
{
    /// <summary>
    /// Weights used when scoring page speed; each defaults to the matching constant in the
    /// constructor and can be overridden per client.
    /// </summary>
    public class PageSpeedClientCharacteristics
    {
        private const double DefaultDnsRequestsWeight = 2;
        private const double DefaultRequestsWeight = 1;
        /// <summary>
        /// Byte weights are small because they multiply raw byte counts, which are far larger than
        /// request or connection counts.
        /// </summary>
        private const double DefaultResponseBytesWeight = 0.0001;
        private const double DefaultPageReflowsWeight = 0.001;
        private const double DefaultRequestBytesWeight = 0.0005;
        private const double DefaultCriticalPathLengthWeight = 1;
        private const double DefaultConnectionWeight = 1;
        private const double DefaultJavascriptParseWeight = 0.00001;
        /// <summary>
        /// Half of the resources are assumed to be cached unless a caller sets another rate; the
        /// documented range [0, 1) excludes a fully cached page.
        /// </summary>
        private const double DefaultExpectedCacheHitRate = .5;
        private const double DefaultRenderBlockingRoundTripsWeight = 2;

        ///<summary>
        /// Weight of DNS request to RequestsWeight.
        ///</summary>
        public double DnsRequestsWeight { get; set; }
        ///<summary>
        /// Weight of resource request to the other aspects of latency.
        ///</summary>
        public double RequestsWeight { get; set; }
        ///<summary>
        /// Each recievedByte weighs this.
        ///</summary>
        public double ResponseBytesWeight { get; set; }
        ///<summary>
        /// Each pageReflow is weighted by this.
        ///</summary>
        public double PageReflowsWeight { get; set; }
        ///<summary>
        /// Each sentByte is weighted by this.
        ///</summary>
        public double RequestBytesWeight { get; set; }
        ///<summary>
        /// Weights the entire length of the critical path.
        ///</summary>
        public double CriticalPathLengthWeight { get; set; }
        ///<summary>
        /// Weights connections.
        ///</summary>
        public double ConnectionWeight { get; set; }
        ///<summary>
        /// Weights JavascriptParse time.
        ///</summary>
        public double JavascriptParseWeight { get; set; }
        ///<summary>
        /// Percentage of resources expected to be cached on the client, expressed as a value between [0, 1).
        ///</summary>
        public double ExpectedCacheHitRate { get; set; }
        ///<summary>
        /// Weights of Render blocking resources.
        ///</summary>
        public double RenderBlockingRoundTripsWeight { get; set; }

        /// <summary>
        /// The defaults are set here rather than in property initializers so that all of them are
        /// listed together with their constants.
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
    }
}
