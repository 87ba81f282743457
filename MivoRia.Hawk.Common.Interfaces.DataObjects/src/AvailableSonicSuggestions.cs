/*
 * Suggestion kinds numbered from UseCdn = 1. The implicit run ends at ServeScaledImages = 19, and
 * the explicit members carry on from 20 to 25 without a gap.
 */
namespace MivoRia.Hawk.Common.Interfaces.DataObjects
{
    public enum AvailableSonicSuggestions : int
    {
        UseCdn = 1,
        ReducePageSize,
        ReduceHttpRequests,
        UseHttpCompression,
        PngShouldBeJpeg,
        CacheStaticResources,
        AvoidUsingDocumentWrite,
        ReduceRenderBlockingJs,
        ReduceRenderBlockingCss,
        LoadExternalJsAsync,
        DefineImageTagDimensions,
        CombineCssBackgroundImages,
        MinifyHtml,
        MinifyJs,
        MinifyCss,
        InlineSmallJs,
        inlineSmallCss,
        AvoidMixedSecureInsecureContent,
        ServeScaledImages,
        // members the BackEndDataObjects code (022/084) uses
        EnableCompression = 20,
        LeverageBrowserCaching = 21,
        MainResourceServerResponseTime = 22,
        MinifyResources = 23,
        MinimizeRenderBlockingResources = 24,
        OptimizeImages = 25
    }
}
