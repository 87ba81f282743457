/*
 * Identifiers for page-speed rules, numbered 1 to 34 without gaps, with None as the zero default.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailablePageSpeedRule
    {
        /// <summary>
        /// None is 0, so a default-initialised value names no rule.
        /// </summary>
        None = 0,
        /// <summary>
        /// From AvoidBadRequest to SpriteImages (1 to 27) the members run in alphabetical order, so
        /// a rule's number follows its place in that order.
        /// </summary>
        AvoidBadRequest = 1,
        AvoidCSSImport = 2,
        AvoidDocumentWrite = 3,
        CombineExternalCSS = 4,
        CombineExternalJavaScript = 5,
        EnableGzipCompression = 6,
        LeverageBrowserCaching = 7,
        MinifyCSS = 8,
        MinifyHTML = 9,
        MinifyJavaScript = 10,
        MinimizeDnsLookups = 11,
        MinimizeRedirects = 12,
        MinimizeRequestSize = 13,
        OptimizeImages = 14,
        OptimizeTheOrderOfStylesAndScripts = 15,
        ParallelizeDownloadsAcrossHostnames = 16,
        PreferAsyncResources = 17,
        PutCssInTheDocumentHead = 18,
        RemoveQueryStringsFromStaticResources = 19,
        ServeResourcesFromAConsistentUrl = 20,
        ServeScaledImages = 21,
        ServeStaticContentFromACookielessDomain = 22,
        SpecifyACacheValidator = 23,
        SpecifyAVaryAcceptEncodingHeader = 24,
        SpecifyCharsetEarly = 25,
        SpecifyImageDimensions = 26,
        SpriteImages = 27,
        /// <summary>
        /// From DeferParsingJavaScript onward the members no longer follow alphabetical order; the
        /// numbering still continues, 28 to 34.
        /// </summary>
        DeferParsingJavaScript = 28,
        EnableKeepAlive = 29,
        InlineSmallCSS = 30,
        InlineSmallJavaScript = 31,
        MakeLandingPageRedirectsCacheable = 32,
        ServerResponseTime = 33,
        AvoidLandingPageRedirects = 34,
    }
}
